/// <summary>
/// The tier of a spell (starting spells are tier 1 or lower).
/// </summary>
public enum ActionTier
{
	None,
	Tier1,
	Tier2,
	Tier3,
	Tier4,
	Tier5,
}
