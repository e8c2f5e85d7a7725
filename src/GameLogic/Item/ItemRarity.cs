/// <summary>
/// The rarity of a container item.
/// </summary>
public enum ItemRarity
{
    Common,
    Legendary,
    Mythic,
}
