using System;
using System.Collections.Generic;

// A pack of loot (cards and items) found or bought by the player; its items go into the inventory.
public class PlunderPack : InventoryItem
{
    // Number of cards in a normal pack.
    public const int DEFAULT_SIZE = 3;

    // If set, the next pack returned by Get is created by this (once), e.g. a fixed tutorial loot table.
    public static Func<PlunderPack> NextPlunderPack;

    // Constructs an empty pack of the default size.
    public PlunderPack() : this(DEFAULT_SIZE) { }

    // Constructs an empty pack for the number of cards.
    public PlunderPack(int size)
    {
        Size = size;
        Items = new List<InventoryItem>(size);
    }

    // Type of inventory item.
    public override InventoryItemType ItemType
    {
        get { return InventoryItemType.PlunderPack; }
    }

    // Number of cards the pack is made for.
    public int Size { get; private set; }

    // Items in the pack.
    public List<InventoryItem> Items { get; private set; }

    // Builds a pack of the type from the game's drop tables.
    public static PlunderPack Get(PlunderPackType type)
    {
        if (NextPlunderPack != null)
        {
            Func<PlunderPack> next = NextPlunderPack;
            NextPlunderPack = null;
            return next();
        }

        PlunderPack pack;
        switch (type)
        {
            case PlunderPackType.Gold:
                pack = new PlunderPack(1);
                pack.Add(GameVars.GetCardDrop(CardDropType.Gold));
                break;

            default:
                pack = new PlunderPack();
                for (int i = 0; i < pack.Size; i++)
                {
                    pack.Add(GameVars.GetCardDrop());
                }

                int gold = GameVars.GetOpenedPlunderPackGold();
                if (gold > 0)
                {
                    pack.Add(new ConsumableCard(ConsumableType.Gold, gold));
                }
                break;
        }

        return pack;
    }

    // Adds an item to the pack, skipping null.
    private void Add(InventoryItem item)
    {
        if (item != null)
        {
            Items.Add(item);
        }
    }
}
