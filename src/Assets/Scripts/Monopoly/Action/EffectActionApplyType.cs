/// <summary>
/// When an effect action applies: once a target (Single), each turn (Continuous), or when the effect is added or removed.
/// </summary>
public enum EffectActionApplyType
{
    Single,
    Continuous,
    OnAdd,
    OnRemove,
}
