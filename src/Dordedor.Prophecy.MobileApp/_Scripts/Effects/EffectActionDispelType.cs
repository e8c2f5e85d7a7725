/// <summary>
/// What a dispel removes.
/// </summary>
public enum EffectActionDispelType
{
    Augment,
    Hex,
    SummonSpell,
}
