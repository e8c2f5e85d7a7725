/*
 * Binary form of one player's win condition. Spawn IDs and occupied-node IDs are written as
 * byte-counted lists of ints, alongside the type, value and completion flag. After reading only
 * the IDs are present, and Init looks up the node objects through a GameInstance.
 */
using System.Collections.Generic;
using System.IO;

public class IOWinCondition
{
	private const ushort VERSION = 1;

	public IOWinCondition(WinCondition winCondition)
	{
		PlayerID = (byte) winCondition.PlayerID;
		Type = (byte) winCondition.Type;
		SpawnIDs = new List<int>(winCondition.SpawnIDs);
		// OccupyNodes keeps any null entries from the source, but OccupyNodesIDs skips them, so
		// the two lists can differ in length.
		OccupyNodes = new List<NavNode>(winCondition.OccupyNodes);
		OccupyNodesIDs = new List<int>();
		foreach (NavNode node in winCondition.OccupyNodes)
		{
			if (node != null)
			{
				OccupyNodesIDs.Add(node.Id);
			}
		}
		Value = winCondition.Value;
		IsCompleted = winCondition.IsCompleted;
	}

	public IOWinCondition(IOWinCondition other)
	{
		PlayerID = other.PlayerID;
		Type = other.Type;
		SpawnIDs = new List<int>(other.SpawnIDs);
		OccupyNodes = new List<NavNode>(other.OccupyNodes);
		OccupyNodesIDs = new List<int>(other.OccupyNodesIDs);
		Value = other.Value;
		IsCompleted = other.IsCompleted;
	}

	public IOWinCondition(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		PlayerID = reader.ReadByte();
		Type = reader.ReadByte();
		SpawnIDs = new List<int>();
		OccupyNodesIDs = new List<int>();
		OccupyNodes = new List<NavNode>();
		// Both lists use a one-byte count, matching the byte cast in Write, so each list holds at
		// most 255 entries in the stream.
		byte num = reader.ReadByte();
		for (int i = 0; i < num; i++)
		{
			SpawnIDs.Add(reader.ReadInt32());
		}
		num = reader.ReadByte();
		for (int j = 0; j < num; j++)
		{
			OccupyNodesIDs.Add(reader.ReadInt32());
		}
		Value = reader.ReadInt32();
		IsCompleted = reader.ReadBoolean();
	}

	public byte PlayerID { get; private set; }

	public byte Type { get; private set; }

	public List<int> SpawnIDs { get; private set; }

	public List<int> OccupyNodesIDs { get; private set; }

	public int Value { get; private set; }

	public bool IsCompleted { get; private set; }

	public List<NavNode> OccupyNodes { get; private set; }

	public void Write(BinaryWriter writer)
	{
		writer.Write(VERSION);
		writer.Write(PlayerID);
		writer.Write(Type);
		writer.Write((byte) SpawnIDs.Count);
		foreach (int spawnID in SpawnIDs)
		{
			writer.Write(spawnID);
		}
		writer.Write((byte) OccupyNodesIDs.Count);
		foreach (int nodeID in OccupyNodesIDs)
		{
			writer.Write(nodeID);
		}
		writer.Write(Value);
		writer.Write(IsCompleted);
	}

	public void Init(GameInstance game)
	{
		// Unknown node IDs are skipped. Nodes are appended to the existing list, which starts
		// empty only after the reader constructor.
		foreach (int id in OccupyNodesIDs)
		{
			NavNode node = game.GetNavNode(id);
			if (node != null)
			{
				OccupyNodes.Add(node);
			}
		}
	}
}
