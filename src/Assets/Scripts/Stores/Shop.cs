using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The shop: opens the purchase popups and buys cards, wizards, campaigns, plunder packs and warpstones,
/// with gold or warpstones from the inventory, or with real money through the Store.
/// </summary>
public static class Shop
{
    private const string PRODUCTS_PATH = "Products";

    // Plunder pack offers: number of packs, each costing PLUNDER_PACK_WARPSTONES.
    private static readonly int[] PLUNDER_PACK_AMOUNTS = { 1, 3 };
    private const int PLUNDER_PACK_WARPSTONES = 3;

    private static bool _isInitialized;

    /// <summary>
    /// Called when a card has been bought and added to the inventory.
    /// </summary>
    public static event Action<Card> CardPurchased;

    /// <summary>
    /// Called when a creature (wizard) has been bought or claimed and added to the inventory.
    /// </summary>
    public static event Action<CreatureData> CreaturePurchased;

    #region Methods

    public static void Init()
    {
        if (_isInitialized)
            return;

        Store.PurchaseSucceeded += OnStorePurchaseSucceeded;
        Store.PurchaseFailed += OnStorePurchaseFailed;
        _isInitialized = true;
    }

    /// <summary>
    /// Offers a card for its gold value.
    /// </summary>
    public static void OpenPurchaseCardOption(Card card)
    {
        if (card == null || !card.IsValid)
            return;

        var option = new PurchaseOption
        {
            Amount = 1,
            Card = card,
            Cost = card.GoldValue,
            CurrencyType = CurrencyType.Gold,
            Description = card.Description,
            Image = card.Image
        };
        option.Grant = () =>
        {
            if (Game.Inventory.AddCard(card) && CardPurchased != null)
                CardPurchased(card);
        };

        GUIConfirmPurhcasePopup.Show(option, () => Purchase(option));
    }

    /// <summary>
    /// Offers a wizard: for real money if the store sells it, else to claim.
    /// </summary>
    public static void OpenCreaturePurchaseOption(CreatureData creature)
    {
        if (creature == null || Game.Inventory.HasWizard(creature))
            return;

        var option = CreateOption(Store.GetProduct(creature), creature.Description, creature.PreviewImage);
        option.Grant = () =>
        {
            Game.Inventory.AddWizard(creature);
            if (CreaturePurchased != null)
                CreaturePurchased(creature);
        };

        GUIConfirmPurhcasePopup.Show(option, () => Purchase(option));
    }

    /// <summary>
    /// Offers a campaign: for real money if the store sells it, else to claim.
    /// </summary>
    public static void OpenCampaignPurchaseOption(CampaignData campaign)
    {
        if (campaign == null || Game.Inventory.HasCampaign(campaign))
            return;

        var option = CreateOption(Store.GetProduct(campaign), campaign.Description, campaign.PreviewImage);
        option.Grant = () => Game.Inventory.AddCampaign(campaign);

        GUIConfirmPurhcasePopup.Show(option, () => Purchase(option));
    }

    /// <summary>
    /// Offers the store's warpstone packs for real money.
    /// </summary>
    public static void OpenCurrencyOption()
    {
        var image = Resources.Load<Texture2D>("Textures/GUI/Image_Consumable_Warpstones");
        var options = new List<PurchaseOption>();
        foreach (var asset in Resources.LoadAll<StoreProduct>(PRODUCTS_PATH).Where(p => p.Type == StoreProduct.CategoryType.Warpstone))
        {
            var product = Store.GetProduct(asset.ID);
            if (product == null)
                continue;

            if (!product.IsInitialized)
                product.RequestProductData();

            var option = CreateOption(product, product.Description, image);
            option.Amount = product.Value;
            options.Add(option);
        }

        GUIConsumablePurchasePopup.Show(options, option => Purchase(option));
    }

    /// <summary>
    /// Offers plunder packs for warpstones.
    /// </summary>
    public static void OpenPlunderPackOption()
    {
        var options = new List<PurchaseOption>();
        foreach (int amount in PLUNDER_PACK_AMOUNTS)
        {
            int count = amount;
            var option = new PurchaseOption
            {
                Amount = count,
                Cost = count * PLUNDER_PACK_WARPSTONES,
                CurrencyType = CurrencyType.Warpstone,
                Description = Localization.Get("SHOP_PLUNDER_PACK_DESC")
            };
            option.Grant = () => OpenPlunderPacks(count);
            options.Add(option);
        }

        GUIConsumablePurchasePopup.Show(options, option => Purchase(option));
    }

    /// <summary>
    /// Buys the option. Gold and warpstones are taken from the inventory (refused if there is not enough);
    /// a real-money option starts the store purchase, and the product is granted when the store reports it paid.
    /// </summary>
    public static bool Purchase(PurchaseOption option)
    {
        if (option == null)
            return false;

        switch (option.CurrencyType)
        {
            case CurrencyType.RealMoney:
                if (!Store.Purchase(option.Product))
                {
                    OnStorePurchaseFailed(Localization.Get("SHOP_STORE_NOT_READY"), option.Product);
                    return false;
                }
                return true;

            case CurrencyType.None:
                break;

            default:
                if (!Game.Inventory.UseCurrency(option.CurrencyType, (int)Math.Ceiling(option.Cost)))
                {
                    GUIInfoBox.Show(Localization.Get("SHOP_NOT_ENOUGH_CURRENCY_HEADER"), Localization.Get(string.Format("SHOP_NOT_ENOUGH_{0}", option.CurrencyType.ToString().ToUpper())));
                    return false;
                }
                break;
        }

        if (option.Grant != null)
            option.Grant();

        Game.Save();
        return true;
    }

    private static PurchaseOption CreateOption(StoreProduct product, string description, Texture image)
    {
        var option = new PurchaseOption { Amount = 1, Description = description, Image = image, CurrencyType = CurrencyType.None };
        if (product == null)
            return option;

        float price;
        float.TryParse(product.Price.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out price);
        option.CurrencyType = CurrencyType.RealMoney;
        option.Cost = price;
        option.Product = product;
        if (!string.IsNullOrEmpty(product.Description))
            option.Description = product.Description;

        return option;
    }

    private static void OpenPlunderPacks(int count)
    {
        var shown = new PlunderPack(count * PlunderPack.DEFAULT_SIZE);
        for (int i = 0; i < count; i++)
        {
            var pack = PlunderPack.Get(PlunderPackType.Normal);
            Game.Inventory.AddPack(pack);
            shown.Items.AddRange(pack.Items);
        }

        GUIPlunderPopup.Show(shown);
    }

    private static void OnStorePurchaseSucceeded(StoreProduct product)
    {
        switch (product.Type)
        {
            case StoreProduct.CategoryType.Creature:
                if (CreaturePurchased != null)
                    CreaturePurchased(GameResources.GetCreature(product.Value));
                break;

            case StoreProduct.CategoryType.Card:
                var card = Card.Create(product.Value, product.CardType);
                if (card != null && CardPurchased != null)
                    CardPurchased(card);
                break;
        }

        Game.Save();
    }

    private static void OnStorePurchaseFailed(string error, StoreProduct product)
    {
        GUIInfoBox.Show(Localization.Get("SHOP_PURCHASE_FAILED_HEADER"), error);
    }

    #endregion
}
