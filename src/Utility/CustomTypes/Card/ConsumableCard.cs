/*
 * A card holding an amount of gold or warpstones. Its ID, name, description and image are built
 * from ConsumableType, and Use adds Amount to the matching total in Game.Inventory.
 */
using UnityEngine;

/// <summary>
/// Consumable card: an amount of gold or warpstones, used up when it enters the inventory.
/// </summary>
public class ConsumableCard : Card
{
    /// <summary>
    /// Loaded from Resources on the first Image access, then reused.
    /// </summary>
    private Texture2D _image;

    public ConsumableCard(ConsumableType consumableType, int amount)
    {
        ConsumableType = consumableType;
        Amount = amount;
    }

    public ConsumableCard(IOConsumableCard io) : base(io)
    {
        ConsumableType = (ConsumableType)io.ConsumableType;
        Amount = io.Amount;
    }

    public ConsumableType ConsumableType { get; private set; }

    public int Amount { get; private set; }

    public override string ItemID
    {
        get
        {
            // For example, Gold gives "CONSUMABLE_GOLD".
            return string.Format("CONSUMABLE_{0}", ConsumableType.ToString().ToUpper());
        }
    }

    public override CardType Type
    {
        get
        {
            return CardType.Consumable;
        }
    }

    public override string Name
    {
        get
        {
            // For example, 50 Gold gives "50 " followed by the localized text for
            // CONSUMABLE_NAME_GOLD.
            return string.Format("{0} {1}", Amount, Localization.Get(string.Format("CONSUMABLE_NAME_{0}", ConsumableType.ToString().ToUpper())));
        }
    }

    public override string Description
    {
        get
        {
            return Localization.Get(string.Format("CONSUMABLE_DESC_{0}", ConsumableType.ToString().ToUpper()));
        }
    }

    public override Texture2D Image
    {
        get
        {
            if (_image == null)
            {
                // Any type other than Gold gets the warpstone image.
                _image = Resources.Load<Texture2D>(ConsumableType == ConsumableType.Gold ? "Textures/GUI/Image_Consumable_Gold" : "Textures/GUI/Image_Consumable_Warpstones");
            }

            return _image;
        }
    }

    public override bool IsValid
    {
        get
        {
            // A zero or negative amount makes the card invalid.
            return Amount > 0;
        }
    }

    public override LoresOfMagic Lore
    {
        get
        {
            return LoresOfMagic.None;
        }
    }

    /// <summary>
    /// Adds the amount to the player's gold or warpstones.
    /// </summary>
    public void Use()
    {
        switch (ConsumableType)
        {
            case ConsumableType.Gold:
                Game.Inventory.Gold += Amount;
                break;

            case ConsumableType.Warpstone:
                Game.Inventory.Warpstones += Amount;
                break;
        }
    }
}
