/// <summary>
/// The kind of damage an action deals.
/// </summary>
public enum DamageType
{
	Physical,
	Ranged,
	Magic,
	Other,
}
