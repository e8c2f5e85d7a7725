/// <summary>
/// The kind of a card. The value is the type byte IOCard writes (IOSpellCard 2, IOAbilityCard 5, IOConsumableCard 6).
/// </summary>
public enum CardType
{
	Monster = 1,
	Spell = 2,
	Scroll = 3,
	MagicItem = 4,
	Ability = 5,
	Consumable = 6,
}
