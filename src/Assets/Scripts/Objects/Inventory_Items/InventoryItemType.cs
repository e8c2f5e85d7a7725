/// <summary>
/// The kinds of inventory items.
/// </summary>
public enum InventoryItemType
{
    Card,
    ContainerItem,
    PlunderPack,
}
