/*
 * Round-trips a drop item definition's ID, type and duration through a versioned binary record,
 * with the type narrowed to one byte.
 */
using System.IO;

public class IODropItemData
{
    private const ushort VERSION = 1;

    #region Properties

    public int ID { get; private set; }
    public byte Type { get; private set; }
    public int Duration { get; private set; }

    #endregion

    #region Constructors

    public IODropItemData(DropItemData data)
    {
        ID = data.ID;
        Type = (byte)data.Type;
        Duration = data.Duration;
    }

    public IODropItemData(IODropItemData other)
    {
        ID = other.ID;
        Type = other.Type;
        Duration = other.Duration;
    }

    public IODropItemData(BinaryReader reader)
    {
        // Version 1 is the only layout, so the value is read but not used for branching.
        var version = reader.ReadUInt16();

        ID = reader.ReadInt32();
        Type = reader.ReadByte();
        Duration = reader.ReadInt32();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Field order must stay identical to the reading constructor.
    /// </summary>
    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);

        writer.Write(ID);
        writer.Write(Type);
        writer.Write(Duration);
    }

    #endregion
}
