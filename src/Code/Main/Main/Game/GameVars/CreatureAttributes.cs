// The base attributes of a creature (GameVars overrides those of a CreatureData asset with them).
public class CreatureAttributes
{
    public CreatureAttributes(IOCreatureAttributes io)
    {
        // Skill may be negative: it is saved as the byte of a signed value
        Skill = (sbyte)io.Skill;
        Hitpoints = io.Hitpoints;
        Speed = io.Speed;
        Dexterity = io.Dexterity;
        Toughness = io.Toughness;
        Willpower = io.Willpower;
    }

    public int Skill { get; private set; }
    public int Hitpoints { get; private set; }
    public int Speed { get; private set; }
    public int Dexterity { get; private set; }
    public int Toughness { get; private set; }
    public int Willpower { get; private set; }
}
