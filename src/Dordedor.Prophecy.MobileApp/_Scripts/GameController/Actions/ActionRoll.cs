/// <summary>
/// The kind of a dice roll: 1 is a fumble, 6 is unstoppable.
/// </summary>
public enum ActionRoll
{
    Normal,
    Fumble,
    Unstoppable,
}
