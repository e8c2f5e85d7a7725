using UnityEngine;

/// <summary>
/// Greater / lesser magic item produced 
/// </summary>
public class ContainerItem : InventoryItem
{
    private ContainerItemData _data;
    private MagicItemCard _magicItem;

    /// <summary>
    /// Only creates instance of the type
    /// </summary>
    /// <param name="data">Data</param>
    public ContainerItem(ContainerItemData data)
    {
        _data = data;
    }

    /// <summary>
    /// Creates instance from IO object
    /// </summary>
    /// <param name="io">IO data</param>
    public ContainerItem(IOContainerItem io)
        : base(io)
    {
        _data = io.Data;
        _magicItem = io.MagicItem;
    }

    /// <summary>
    /// Copies the data and crafted card references, so both items then share the same
    /// MagicItemCard.
    /// </summary>
    public ContainerItem(ContainerItem other)
        : base(other)
    {
        _data = other.Data;
        _magicItem = other.MagicItem;
    }

    /// <summary>
    /// Item data
    /// </summary>
    public ContainerItemData Data
    {
        get
        {
            return _data;
        }
    }

    /// <summary>
    /// Magic item produced
    /// </summary>
    public MagicItemCard MagicItem
    {
        get
        {
            return _magicItem;
        }
    }

    /// <summary>
    /// Item type
    /// </summary>
    public override InventoryItemType ItemType
    {
        get
        {
            return InventoryItemType.ContainerItem;
        }
    }

    /// <summary>
    /// Crafts the magic item
    /// </summary>
    /// <param name="action">Creation action definition</param>
    /// <param name="d6">D6 result to use</param>
    /// <returns>Crafted magic item</returns>
    public MagicItemCard Craft(ActionData action, int d6)
    {
        // Any previous card is replaced. The field becomes null when the created card is not a
        // MagicItemCard.
        _magicItem = Card.Create(action, CardType.MagicItem) as MagicItemCard;
        if (_magicItem != null)
        {                        
            _magicItem.CostMod = GetCostMod(_data.Rarity, d6);
            _magicItem.AllowedWind = _data.Wind;
            // Every non-mythic rarity produces a rare card.
            _magicItem.Rarity = Data.Rarity == ItemRarity.Mythic ? CardRarity.Mythic : CardRarity.Rare;
        }

        return _magicItem;
    }

    /// <summary>
    /// Clears the item
    /// </summary>
    public void Clear()
    {
        _magicItem = null;
    }
    
    /// <summary>
    /// Gets the cost of the item based on rarity type
    /// </summary>
    /// <param name="rarity">Item rarity</param>
    /// <param name="d6">D6 result</param>
    /// <returns>Item cost</returns>
    public static int GetCostMod(ItemRarity rarity, int d6)
    {
        // Out-of-range rolls are clamped and then shifted to a 0-based index. Example: Mythic with
        // 6 gives 0, any other rarity with 1 gives 5, and a roll of 9 is read as 6.
        d6 = Mathf.Clamp(d6, 1, 6);
        d6--;
        
        int[] modifiers;
        if (rarity == ItemRarity.Mythic)
        {
            modifiers = new int[] { 4, 3, 3, 3, 2, 0 };   
        }
        else
        {
            modifiers = new int[] { 5, 4, 3, 3, 3, 2 };
        }

        return modifiers[d6];   
    }
}
