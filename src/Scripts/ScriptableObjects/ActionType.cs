/// <summary>
/// The kind of an action.
/// </summary>
public enum ActionType
{
	Harm,
	Augment,
	Hex,
	Vortex,
	Summon,
	Instant,
}
