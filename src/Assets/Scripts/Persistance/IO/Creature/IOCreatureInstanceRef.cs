/*
 * Stores a small reference to a creature (its instance, owning player, spawn and definition IDs)
 * as a versioned binary record, with no step that resolves objects.
 */
using System.IO;

public class IOCreatureInstanceRef
{
    private const ushort VERSION = 2;

    #region Properties

    public int InstanceID { get; private set; }
    public byte PlayerID { get; private set; }
    public int SpawnID { get; private set; }
    public int DataID { get; private set; }

    #endregion

    #region Constructors

    public IOCreatureInstanceRef(CreatureInstanceRef creatureRef)
    {
        InstanceID = creatureRef.InstanceID;
        PlayerID = (byte)creatureRef.PlayerID;
        SpawnID = creatureRef.SpawnID;
        // A reference with no definition records DataID 0.
        DataID = creatureRef.Data == null ? 0 : creatureRef.Data.ID;
    }

    public IOCreatureInstanceRef(IOCreatureInstanceRef other)
    {
        InstanceID = other.InstanceID;
        PlayerID = other.PlayerID;
        SpawnID = other.SpawnID;
        DataID = other.DataID;
    }

    public IOCreatureInstanceRef(BinaryReader reader)
    {
        var version = reader.ReadUInt16();

        InstanceID = reader.ReadInt32();

        // Version 1 records have no player field, so PlayerID stays 0.
        if (version >= 2)
        {
            PlayerID = reader.ReadByte();
        }

        SpawnID = reader.ReadInt32();
        DataID = reader.ReadInt32();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Always writes the version 2 layout, with PlayerID as one byte.
    /// </summary>
    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);

        writer.Write(InstanceID);
        writer.Write(PlayerID);
        writer.Write(SpawnID);
        writer.Write(DataID);
    }

    #endregion
}
