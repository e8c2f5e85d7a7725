/// <summary>
/// The attributes of a creature, in the order IOCreatureAttributes stores them.
/// </summary>
public enum CreatureAttribute
{
    Skill,
    Hitpoints,
    Speed,
    Dexterity,
    Toughness,
    Willpower,
    Shield,
}
