/*
 * Container item record that stores a container data id and the inventory id of an optional magic
 * item card after the inventory-item block. The reader constructor restores only the ids. The Init
 * overloads then load Data from GameResources, and only the inventory overload also looks up
 * MagicItem.
 */
using System.IO;

public class IOContainerItem : IOInventoryItem
{
    const ushort VERSION = 1;

    public IOContainerItem(ContainerItem item) : base(item)
    {
        DataID = item.Data.ID;
        Data = item.Data;
        MagicItem = item.MagicItem;
        if (MagicItem != null)
        {
            // MagicItemID stays 0 when there is no magic item.
            MagicItemID = MagicItem.InventoryID;
        }
    }

    public IOContainerItem(BinaryReader reader) : base(reader)
    {
        ushort version = reader.ReadUInt16();
        DataID = reader.ReadInt32();
        // Data and MagicItem stay null until one of the Init overloads runs.
        MagicItemID = reader.ReadInt32();
    }

    public int DataID { get; private set; }
    public int MagicItemID { get; private set; }

    // Dynamic
    public ContainerItemData Data { get; private set; }
    public MagicItemCard MagicItem { get; private set; }

    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        writer.Write(VERSION);
        writer.Write(DataID);
        writer.Write(MagicItemID);
    }

    public override void Init()
    {
        base.Init();
        Data = GameResources.GetContainerItem(DataID);
        if (Data == null)
        {
            UnityEngine.Debug.LogError("No such container item: " + DataID);
        }
    }

    /// <summary>
    /// The data argument goes only to the base, and Data itself still comes from GameResources. A
    /// miss is logged and leaves Data null.
    /// </summary>
    public override void Init(GameData data)
    {
        base.Init(data);
        Data = GameResources.GetContainerItem(DataID);
        if (Data == null)
        {
            UnityEngine.Debug.LogError("No such container item: " + DataID);
        }
    }

    /// <summary>
    /// This overload calls the parameterless base Init and then resolves MagicItem by inventory id.
    /// The as cast gives null whenever the card found is not a MagicItemCard.
    /// </summary>
    public void Init(PlayerInventory inventory)
    {
        base.Init();
        Data = GameResources.GetContainerItem(DataID);
        if (Data == null)
        {
            UnityEngine.Debug.LogError("No such container item: " + DataID);
        }
        MagicItem = inventory.GetCard(MagicItemID) as MagicItemCard;
    }
}
