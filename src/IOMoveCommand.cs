/*
 * Serializable move command holding a seed, the moving creature and the target navigation node.
 * Only the seed and the two IDs are written. After reading, Creature and Node stay null until Init
 * looks them up in the running game.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class IOMoveCommand : IOGameCommand
{
  private const ushort VERSION = 1;
  public IOMoveCommand(MoveCommand command)
    : base(command)
  {
    Seed = command.Seed;
    Creature = command.Creature;
    CreatureInstanceID = command.CreatureInstanceID;
    Node = command.Node;
    // command.Node must be non-null here, because its Id is read directly.
    NodeID = command.Node.Id;
  }
  public IOMoveCommand(IOMoveCommand other)
    : base(other)
  {
    Seed = other.Seed;
    Creature = other.Creature;
    CreatureInstanceID = other.CreatureInstanceID;
    Node = other.Node;
    NodeID = other.NodeID;
  }
  public IOMoveCommand(BinaryReader reader)
    : base(reader)
  {
    ushort version = reader.ReadUInt16();

    Seed = reader.ReadInt32();
    CreatureInstanceID = reader.ReadInt32();
    NodeID = reader.ReadInt32();
  }

  #region Properties

  public override byte Type { get { return (byte)eGameCommand.Move; } }

  public int Seed { get; private set; }
  public int CreatureInstanceID { get; private set; }
  public int NodeID { get; private set; }

  public CreatureInstance Creature { get; private set; }
  public NavNode Node { get; private set; }

  #endregion

  #region Methods

  public override void Write(BinaryWriter writer)
  {
    base.Write(writer);
    // Base fields come first, then this class's version, matching the order the reader constructor
    // reads them.
    writer.Write(VERSION);

    writer.Write(Seed);
    writer.Write(CreatureInstanceID);
    writer.Write(NodeID);
  }

  public override void Init(GameInstance game)
  {
    base.Init(game);

    // Both lookups use the IDs stored on disk, so Init has to run before Creature or Node is used.
    Creature = game.GetCreature(CreatureInstanceID);
    Node = game.GetNavNode(NodeID);
  }

  #endregion
}
