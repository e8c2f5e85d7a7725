using System;

// Base class for inventory items.
public abstract class InventoryItem
{
    // Type of inventory item.
    public abstract InventoryItemType ItemType { get; }

    // ID of inventory item.
    public int InventoryID { get; set; }

    // True if item is loot, false otherwise.
    public bool IsLoot { get; set; }

    // Constructs an empty item.
    protected InventoryItem() { }

    // Constructs from the IO inventory item.
    protected InventoryItem(IOInventoryItem io)
    {
        // Both the ID and the loot flag are restored from the IO form.
        InventoryID = io.InventoryID;
        IsLoot = io.IsLoot;
    }

    // Constructs and copies the provided item.
    protected InventoryItem(InventoryItem other)
    {
        // Only IsLoot is copied, so the copy keeps InventoryID 0 until it is assigned.
        IsLoot = other.IsLoot;
    }
}
