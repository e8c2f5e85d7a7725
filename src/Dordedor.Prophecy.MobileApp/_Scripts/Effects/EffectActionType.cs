/// <summary>
/// The kinds of effect actions (the type IOEffectAction stores).
/// </summary>
public enum EffectActionType
{
    Attribute,
    Blast,
    ChangePlayer,
    Damage,
    Dispel,
    Heal,
    Leech,
    Modifier,
    NodeType,
    Reactivate,
    Transformation,
    Teleport,
    Kill,
    Revive,
    Replenish,
}
