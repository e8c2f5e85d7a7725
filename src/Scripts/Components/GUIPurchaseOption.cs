/*
 * List item that displays one PurchaseOption: its cost with a currency icon or sign, image, card,
 * amount and description. It shows the buy button only when the player can afford the option, and
 * otherwise shows a buy-more label. Optional widgets are null-checked; CostLabel is not.
 */
using UnityEngine;

public class GUIPurchaseOption : TUIListItem
{
    public UILabel CostLabel;
    public UILabel AmountLabel;
    public UILabel DescriptionLabel;
    public UITexture Image;
    public UITexture CurrencyTexture;
    public GameObject BuyButton;
    public UILabel BuyMoreLabel;
    public GUICard Card;

    public PurchaseOption Option;

    // Instance methods
    protected override void OnDataChanged(object data)
    {
        // Data that is not a PurchaseOption clears Option and leaves every widget as it was.
        Option = data as PurchaseOption;
        if (Option == null)
        {
            return;
        }

        string currencySign = string.Empty;
        var canPurchase = false;

        switch (Option.CurrencyType)
        {
            case CurrencyType.Gold:
                if (CurrencyTexture != null)
                {
                    CurrencyTexture.enabled = true;
                    CurrencyTexture.mainTexture = Resources.Load<Texture2D>("Textures/GUI/Image_Consumable_Gold");
                }
                // With 90 gold and a cost of 100, canPurchase is false, so the buy button is
                // hidden and the buy-more label shown.
                canPurchase = (Game.Inventory.Gold >= Option.Cost);
                break;

            case CurrencyType.Warpstone:
                if (CurrencyTexture != null)
                {
                    CurrencyTexture.enabled = true;
                    CurrencyTexture.mainTexture = Resources.Load<Texture2D>("Textures/GUI/Image_Consumable_Warpstones");
                }
                canPurchase = (Game.Inventory.Warpstones >= Option.Cost);
                break;

            case CurrencyType.RealMoney:
                if (CurrencyTexture != null)
                {
                    CurrencyTexture.enabled = false;
                }
                // Real-money options always count as purchasable and show a euro sign in place of
                // an icon.
                canPurchase = true;
                currencySign = "€";
                break;
        }

        if (BuyButton != null)
        {
            BuyButton.SetActive(canPurchase);
        }

        if (BuyMoreLabel != null)
        {
            BuyMoreLabel.enabled = !canPurchase;
        }

        if (Image != null)
        {
            Image.mainTexture = Option.Image;
        }

        if (Card != null)
        {
            Card.Data = Option.Card;
            Card.SetGameObjectActive(Option.Card != null);
        }

        if (AmountLabel != null)
        {
            AmountLabel.text = string.Format("{0}: {1}", Localization.Get("LABEL_AMOUNT"), Option.Amount);
            // The amount is shown only when more than one item is bought.
            AmountLabel.SetGameObjectActive(Option.Amount > 1);
        }

        if (DescriptionLabel != null)
        {
            DescriptionLabel.text = Option.Description;
        }

        // A real-money cost of 5 shows "€5". Gold and warpstone costs show the bare number, as
        // does any other currency type, which also leaves canPurchase false.
        CostLabel.text = string.Format("{0}{1}", currencySign, Option.Cost);
    }
}
