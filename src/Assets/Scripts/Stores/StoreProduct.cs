using UnityEngine;

/// <summary>
/// A product sold in the store (asset under Resources/Products). Pricing comes from the billing service.
/// </summary>
public class StoreProduct : ScriptableObject
{
    public enum CategoryType
    {
        Card,
        Campaign,
        Creature,
        Warpstone
    }

    [SerializeField] private string _id;
    [SerializeField] private CategoryType _type;
    // Asset ID of the card, campaign or creature; amount for warpstones.
    [SerializeField] private int _value;
    [SerializeField] private CardType _cardType;
    [SerializeField] private bool _isConsumable;

    private StoreProductData _data;

    public string ID
    {
        get { return _id; }
    }

    public CategoryType Type
    {
        get { return _type; }
    }

    public int Value
    {
        get { return _value; }
    }

    // Card type of a Card product.
    public CardType CardType
    {
        get { return _cardType; }
    }

    public bool IsConsumable
    {
        get { return _isConsumable; }
    }

    /// <summary>
    /// True once the billing service has sent the product's data.
    /// </summary>
    public bool IsInitialized
    {
        get { return _data != null; }
    }

    public string Price
    {
        get { return _data != null ? _data.Price : string.Empty; }
    }

    public string CurrencyCode
    {
        get { return _data != null ? _data.CurrencyCode : string.Empty; }
    }

    public string FormattedPricing
    {
        get { return _data != null ? _data.FormattedPricing : string.Empty; }
    }

    public string Description
    {
        get { return _data != null ? _data.Description : string.Empty; }
    }

    public void SetProductData(StoreProductData data)
    {
        _data = data;
    }

    public void RequestProductData()
    {
        Store.RequestProductData(ID);
    }

    /// <summary>
    /// Gives the player what the product sells; called once the purchase is paid (or restored).
    /// </summary>
    public void OnPurchaseSuccessfull()
    {
        var inventory = Game.Inventory;
        switch (_type)
        {
            case CategoryType.Card:
                inventory.AddCard(Card.Create(_value, _cardType));
                break;

            case CategoryType.Campaign:
                inventory.AddCampaign(_value);
                break;

            case CategoryType.Creature:
                var creature = GameResources.GetCreature(_value);
                if (creature != null && creature.Type == CreatureType.Wizard)
                    inventory.AddWizard(creature);
                else
                    inventory.AddMonster(creature);
                break;

            case CategoryType.Warpstone:
                inventory.Warpstones += _value;
                break;
        }
    }
}
