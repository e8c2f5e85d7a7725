/// <summary>
/// The rarity of a card, from common up.
/// </summary>
public enum CardRarity
{
	Common,
	Rare,
	Epic,
	Legendary,
	Mythic,
}
