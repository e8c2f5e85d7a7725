/// <summary>
/// How a heal works.
/// </summary>
public enum EffectActionHealType
{
	Normal,
	Max,
}
