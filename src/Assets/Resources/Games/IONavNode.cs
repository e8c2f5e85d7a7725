/*
 * Saves one navigation node's fog-of-war state and type by node ID, with a per-record version so
 * that records without the type still load.
 */
using System.IO;

public class IONavNode
{
  private const ushort VERSION = 2;
  public IONavNode(NavNode node)
  {
    Version = VERSION;
    Id = node.Id;
    FoWState = (byte)node.FoWState;
    Type = node.Type;
  }
  public IONavNode(IONavNode other)
  {
    Version = other.Version;
    Id = other.Id;
    FoWState = other.FoWState;
    Type = other.Type;
  }
  public IONavNode(BinaryReader reader)
  {
    Version = reader.ReadUInt16();

    Id = reader.ReadInt32();
    FoWState = reader.ReadByte();
    // Version 1 records end after the fog state, so Type keeps its default value; Write always
    // emits the current version together with the type, so saving again upgrades the record.
    if(Version >= 2)
    {
      Type = (NavNodeType)reader.ReadInt32();
    }
  }

  // Version the node was written with (the node type is saved since version 2)
  public ushort Version { get; private set; }
  public int Id { get; private set; }
  public byte FoWState { get; private set; }
  public NavNodeType Type { get; private set; }

  public void Write(BinaryWriter writer)
  {
    writer.Write(VERSION);

    writer.Write(Id);
    writer.Write(FoWState);
    writer.Write((int)Type);
  }
}
