/// <summary>
/// The kinds of AI conditions (AIGraph transitions).
/// </summary>
public enum AIConditionType
{
    Invalid,
    Group,
    Creature,
    Power,
    Random,
    Hitpoint,
    KillChance,
    Victory,
    ArcaneFulcrum,
    Weight,
    Action,
    Modifier,
}
