/// <summary>
/// How many hitpoints a revived wizard gets.
/// </summary>
public enum ReviveOption
{
	OneHitpoint,
	HalfHitpoints,
	FullHitpoints,
}
