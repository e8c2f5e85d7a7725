/// <summary>
/// The kinds of AI behaviors (AIGraph nodes).
/// </summary>
public enum AIBehaviorType
{
    Behavior,
    Attack,
    Move,
    Augment,
}
