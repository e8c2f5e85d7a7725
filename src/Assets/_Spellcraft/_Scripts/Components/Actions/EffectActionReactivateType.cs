/// <summary>
/// What a reactivate effect reactivates.
/// </summary>
public enum EffectActionReactivateType
{
	Spell,
}
