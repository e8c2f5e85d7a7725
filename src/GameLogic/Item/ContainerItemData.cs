using UnityEngine;

/// <summary>
/// Container item data
/// </summary>
public class ContainerItemData : AssetData
{
    [SerializeField]
    private ItemRarity _rarity;

    [SerializeField]
    private WindsOfMagic _wind;

    /// <summary>
    /// Gets item rarity
    /// </summary>
    public ItemRarity Rarity
    {
        get
        {
            return _rarity;
        }
    }

    /// <summary>
    /// Gets possible wind that can be created
    /// </summary>
    public WindsOfMagic Wind
    {
        get
        {
            return _wind;
        }
    }

    /// <summary>
    /// Gets localized item name
    /// </summary>
    public override string Name
    {
        get
        {
            // The key is built from the asset ID, so ID 12 looks up "ITEM_NAME_12". Description
            // uses the "ITEM_DESC_" prefix the same way.
            return Localization.Get(string.Format("ITEM_NAME_{0}", ID));
        }
    }

    /// <summary>
    /// Gets localized item description
    /// </summary>
    public override string Description
    {
        get
        {
            return Localization.Get(string.Format("ITEM_DESC_{0}", ID));
        }
    }

    /// <summary>
    /// Creates instance of this data as container item
    /// </summary>
    /// <returns>Container item</returns>
    public ContainerItem Create()
    {
        // The item keeps a reference to this data asset, not a copy.
        ContainerItem item = new ContainerItem(this);
        return item;
    }    
}
