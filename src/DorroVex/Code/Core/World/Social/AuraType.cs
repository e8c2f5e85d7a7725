/// <summary>
/// The kind of an aura (AuraType.ToActionType gives the matching ActionType).
/// </summary>
public enum AuraType
{
    Harm,
    Hex,
}
