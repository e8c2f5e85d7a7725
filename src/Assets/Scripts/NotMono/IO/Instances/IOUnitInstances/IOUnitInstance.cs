/*
 * Adds a unit's state and navigation node ID to the IOObjectInstance binary form. The constructors
 * are protected, so only subclasses create it. Init turns NodeID into a NavNode after the base
 * class has initialised.
 */
using System.IO;

public class IOUnitInstance : IOObjectInstance
{
	private const ushort VERSION = 1;

	protected IOUnitInstance(UnitInstance unit)
		: base(unit)
	{
		State = (byte) unit.State;
		NodeID = unit.NodeID;
		Node = unit.Node;
	}

	protected IOUnitInstance(IOUnitInstance other)
		: base(other)
	{
		State = other.State;
		NodeID = other.NodeID;
		Node = other.Node;
	}

	protected IOUnitInstance(BinaryReader reader)
		: base(reader)
	{
		ushort version = reader.ReadUInt16();
		State = reader.ReadByte();
		// Node stays null on this path until Init runs.
		NodeID = reader.ReadInt32();
	}

	public byte State { get; private set; }

	public int NodeID { get; private set; }

	public NavNode Node { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(State);
		writer.Write(NodeID);
	}

	public override void Init(GameInstance game)
	{
		base.Init(game);
		Node = game.GetNavNode(NodeID);
	}
}
