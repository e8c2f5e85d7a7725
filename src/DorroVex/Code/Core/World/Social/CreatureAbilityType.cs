/// <summary>
/// The kind of a creature ability.
/// </summary>
public enum CreatureAbilityType
{
    Unknown,
    Default,
    Generic,
}
