/// <summary>
/// How an effect action changes a value (EffectActionMod.ToText gives its sign).
/// </summary>
public enum EffectActionMod
{
    Add,
    Remove,
    Set,
    Double,
    Half,
}
