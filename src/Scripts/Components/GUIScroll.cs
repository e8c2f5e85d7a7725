/*
 * List slot showing a scroll card and how many the player has available. It refreshes when its
 * data changes and when the shop reports a purchase of the card it displays, subscribing to
 * Shop.CardPurchased in Start and unsubscribing in OnDestroy.
 */
using System.Linq;
using UnityEngine;

public class GUIScroll : TUIListItem
{
    public UILabel CountLabel;
    public GUICard Card;
    public ScrollCard Scroll;
    public GameObject BuyButton;

    public bool InlcudeSelectedCount = false;
    public int CountValueMax = 99;

    // Public properties
    public int AvailableCount { get; private set; }

    // Instance methods
    public void Refresh()
    {
        // InlcudeSelectedCount decides whether scrolls already selected elsewhere count as
        // available.
        AvailableCount = Game.Inventory.GetAvailableScrollCount(Scroll, InlcudeSelectedCount);

        if (AvailableCount > 0)
        {
            // When the player owns some, the inventory card with the same action ID is shown
            // instead of the template scroll.
            this.Card.Data = Game.Inventory.ScrollCards.FirstOrDefault(s => s.Action.ID == Scroll.Action.ID);
        }
        else
        {
            this.Card.Data = Scroll;
        }

        CountLabel.transform.parent.SetGameObjectActive(Scroll != null);
        // Clamped for display, so 150 shows 99 with the default cap and a negative count shows 0.
        CountLabel.text = string.Format("{0}", Mathf.Clamp(AvailableCount, 0, CountValueMax));

        if (Scroll != null)
        {
            // Names the object after the count and scroll name; empty slots are named "Empty
            // slot".
            this.gameObject.name = string.Format("{0} - {1}", AvailableCount, Scroll.Name);
        }
        else
        {
            this.gameObject.name = "Empty slot";
        }

        // Only common scrolls get a buy button.
        BuyButton.SetActive(Scroll != null && Scroll.Rarity == CardRarity.Common);
    }

    protected override void OnDataChanged(object data)
    {
        Scroll = data as ScrollCard;
        Refresh();
    }

    private void OnCardPurchased(Card card)
    {
        if (card == null || this.Card == null || this.Card.Card == null)
            return;

        // Refreshes only when the purchased card's ItemID matches the one displayed.
        if (card.ItemID == this.Card.Card.ItemID)
        {
            Refresh();
        }
    }

    // Messages
    public void Start()
    {
        Shop.CardPurchased += OnCardPurchased;
    }

    public void OnDestroy()
    {
        Shop.CardPurchased -= OnCardPurchased;
    }
}
