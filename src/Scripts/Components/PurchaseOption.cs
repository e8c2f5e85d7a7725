using System;
using UnityEngine;

/// <summary>
/// One buyable offer: what is bought (amount, card, image, description) and what it costs.
/// </summary>
public class PurchaseOption
{
    // Number of items bought.
    public int Amount { get; set; }

    // Card bought, if the offer is a card.
    public Card Card { get; set; }

    // Price in the currency (gold, warpstones or real money).
    public float Cost { get; set; }

    // Currency paid with; None for a free claim.
    public CurrencyType CurrencyType { get; set; }

    public string Description { get; set; }

    public Texture Image { get; set; }

    // Store product bought when paid with real money.
    public StoreProduct Product { get; set; }

    // Gives the player what was bought once paid with gold, warpstones or for free.
    public Action Grant { get; set; }
}
