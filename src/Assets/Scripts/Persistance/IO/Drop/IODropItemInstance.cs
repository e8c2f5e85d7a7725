/*
 * Saves a drop item instance as a versioned record of its instance ID, remaining turns, nav node
 * ID and definition ID. After a read, Init links the node and definition objects back through a
 * GameInstance.
 */
using System.IO;

public class IODropItemInstance
{
    private const ushort VERSION = 1;

    #region Properties

    public int InstanceID { get; private set; }
    public int RemainingTurns { get; private set; }
    public int NodeID { get; private set; }
    public int DataID { get; private set; }

    public DropItemData Data { get; private set; }
    public NavNode Node { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Reads item.Node.Id and item.Data.ID, so the item must have both a node and a definition when
    /// it is captured.
    /// </summary>
    public IODropItemInstance(DropItemInstance item)
    {
        InstanceID = item.InstanceID;
        RemainingTurns = item.RemainingTurns;
        NodeID = item.Node.Id;
        DataID = item.Data.ID;

        Node = item.Node;
        Data = item.Data;
    }

    public IODropItemInstance(IODropItemInstance other)
    {
        InstanceID = other.InstanceID;
        RemainingTurns = other.RemainingTurns;
        NodeID = other.NodeID;
        DataID = other.DataID;

        Node = other.Node;
        Data = other.Data;
    }

    /// <summary>
    /// Node and Data stay null here until Init resolves them.
    /// </summary>
    public IODropItemInstance(BinaryReader reader)
    {
        var version = reader.ReadUInt16();

        InstanceID = reader.ReadInt32();
        RemainingTurns = reader.ReadInt32();
        NodeID = reader.ReadInt32();
        DataID = reader.ReadInt32();
    }

    #endregion

    #region Methods

    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);

        writer.Write(InstanceID);
        writer.Write(RemainingTurns);
        writer.Write(NodeID);
        writer.Write(DataID);
    }

    /// <summary>
    /// Looks up the node through game and the definition through game.Data, using the stored IDs.
    /// </summary>
    public void Init(GameInstance game)
    {
        Node = game.GetNavNode(NodeID);
        Data = game.Data.GetDropItem(DataID);
    }

    #endregion
}
