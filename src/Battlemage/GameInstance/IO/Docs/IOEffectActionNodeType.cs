/*
 * Copies a node-type effect action into a form that can be written to a binary stream and read
 * back. The constructors take a live EffectActionNodeType, clone another instance, or read from a
 * stream. Reading follows the order Write uses: the base fields, a version, the flag, the node
 * type as an int, then a count followed by that many node ID and type pairs.
 */
using System.Collections.Generic;
using System.IO;

public class IOEffectActionNodeType : IOEffectAction
{
	private const ushort VERSION = 1;

	public IOEffectActionNodeType(EffectActionNodeType action) : base(action)
	{
		IgnoreIfUnitInNode = action.IgnoreIfUnitInNode;
		NodeType = action.NodeType;
		// A new dictionary, so later changes to the action's map don't alter the entries held
		// here.
		OriginalNodeTypes = new Dictionary<int, NavNodeType>(action.OriginalNodeTypes);
	}

	public IOEffectActionNodeType(IOEffectActionNodeType other) : base(other)
	{
		IgnoreIfUnitInNode = other.IgnoreIfUnitInNode;
		NodeType = other.NodeType;
		OriginalNodeTypes = new Dictionary<int, NavNodeType>(other.OriginalNodeTypes);
	}

	public IOEffectActionNodeType(BinaryReader reader) : base((byte)EffectActionType.NodeType, reader)
	{
		ushort version = reader.ReadUInt16();
		IgnoreIfUnitInNode = reader.ReadBoolean();
		NodeType = (NavNodeType)reader.ReadInt32();
		OriginalNodeTypes = new Dictionary<int, NavNodeType>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; ++i)
		{
			int nodeID = reader.ReadInt32();
			// Indexer assignment, so a repeated node ID keeps the last type read instead of
			// throwing.
			OriginalNodeTypes[nodeID] = (NavNodeType)reader.ReadInt32();
		}
	}

	public bool IgnoreIfUnitInNode { get; private set; }
	public NavNodeType NodeType { get; private set; }

	// The types the changed nodes had before (by node ID), restored when the effect is removed
	public Dictionary<int, NavNodeType> OriginalNodeTypes { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(IgnoreIfUnitInNode);
		writer.Write((int)NodeType);
		writer.Write(OriginalNodeTypes.Count);
		foreach (KeyValuePair<int, NavNodeType> pair in OriginalNodeTypes)
		{
			writer.Write(pair.Key);
			writer.Write((int)pair.Value);
		}
	}
}
