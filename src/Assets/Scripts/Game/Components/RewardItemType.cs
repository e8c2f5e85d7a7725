/// <summary>
/// The kinds of reward items.
/// </summary>
public enum RewardItemType
{
	Gold,
	Warpstone,
	Creature,
	Spell,
	Scroll,
	MagicItem,
	CreatureAbility,
	PlunderPack,
}
