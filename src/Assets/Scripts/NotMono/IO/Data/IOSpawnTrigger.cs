/*
 * Snapshot of a spawn trigger that stores its nodes as integer IDs and its creatures as groups of
 * IOCreatureData, so the trigger can go to and from a binary stream. A snapshot taken from a live
 * trigger holds both the IDs and the live objects. One read from a stream holds only IDs until
 * Init resolves them against a GameInstance. Write and the reader constructor must keep the same
 * field order and count widths.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IOSpawnTrigger
{
	/// <summary>
	/// Written first in every record, and read before any other field.
	/// </summary>
	private const ushort VERSION = 1;

	public IOSpawnTrigger(SpawnTrigger trigger)
	{
		ID = (ushort) trigger.ID;
		MaxActivations = trigger.MaxActivations;
		TriggerCount = trigger.TriggerCount;
		ApplyCount = trigger.ApplyCount;
		TargetRange = (byte) trigger.TargetRange;
		// -1 marks a trigger without a target node, and Init skips the lookup for that value.
		TargetNodeId = trigger.TargetNode != null ? trigger.TargetNode.Id : -1;
		TriggerNodeIds = new List<int>();
		foreach (NavNode node in trigger.Nodes)
		{
			TriggerNodeIds.Add(node.Id);
		}
		CreatureIOs = new List<List<IOCreatureData>>();
		foreach (SpawnTrigger.CreatureGroup group in trigger.Groups)
		{
			List<IOCreatureData> ios = new List<IOCreatureData>();
			foreach (CreatureData data in group.Creatures)
			{
				ios.Add(new IOCreatureData(data));
			}
			CreatureIOs.Add(ios);
		}
		// The live lists are copied here too, so a snapshot built from a trigger is usable without
		// calling Init.
		TriggerNodes = new List<NavNode>(trigger.Nodes);
		Creatures = new List<List<CreatureData>>();
		foreach (SpawnTrigger.CreatureGroup group in trigger.Groups)
		{
			Creatures.Add(new List<CreatureData>(group.Creatures));
		}
		TargetNode = trigger.TargetNode;
	}

	public IOSpawnTrigger(IOSpawnTrigger other)
	{
		ID = other.ID;
		MaxActivations = other.MaxActivations;
		TriggerCount = other.TriggerCount;
		ApplyCount = other.ApplyCount;
		TargetRange = other.TargetRange;
		TargetNodeId = other.TargetNodeId;
		TriggerNodeIds = new List<int>(other.TriggerNodeIds);
		// For CreatureIOs and Creatures only the outer lists are new. The inner group lists are
		// shared with other, so editing a group changes both objects.
		CreatureIOs = new List<List<IOCreatureData>>(other.CreatureIOs);
		TriggerNodes = new List<NavNode>(other.TriggerNodes);
		Creatures = new List<List<CreatureData>>(other.Creatures);
		TargetNode = other.TargetNode;
	}

	public IOSpawnTrigger(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		ID = reader.ReadUInt16();
		MaxActivations = reader.ReadInt32();
		TriggerCount = reader.ReadInt32();
		ApplyCount = reader.ReadInt32();
		TargetRange = reader.ReadByte();
		TargetNodeId = reader.ReadInt32();
		TriggerNodeIds = new List<int>();
		ushort num = reader.ReadUInt16();
		for (int i = 0; i < num; i++)
		{
			TriggerNodeIds.Add(reader.ReadInt32());
		}
		CreatureIOs = new List<List<IOCreatureData>>();
		num = reader.ReadByte();
		for (int j = 0; j < num; j++)
		{
			int num2 = reader.ReadByte();
			List<IOCreatureData> list = new List<IOCreatureData>();
			for (int k = 0; k < num2; k++)
			{
				list.Add(new IOCreatureData(reader));
			}
			CreatureIOs.Add(list);
		}
		// Left empty here and filled by Init once a GameInstance can resolve the stored IDs.
		TriggerNodes = new List<NavNode>();
		Creatures = new List<List<CreatureData>>();
	}

	public ushort ID { get; private set; }

	public int MaxActivations { get; private set; }

	public int TriggerCount { get; private set; }

	public int ApplyCount { get; private set; }

	public byte TargetRange { get; private set; }

	public int TargetNodeId { get; private set; }

	public List<int> TriggerNodeIds { get; private set; }

	public List<List<IOCreatureData>> CreatureIOs { get; private set; }

	public List<NavNode> TriggerNodes { get; private set; }

	public List<List<CreatureData>> Creatures { get; private set; }

	public NavNode TargetNode { get; private set; }

	public void Write(BinaryWriter writer)
	{
		writer.Write(VERSION);
		writer.Write(ID);
		writer.Write(MaxActivations);
		writer.Write(TriggerCount);
		writer.Write(ApplyCount);
		writer.Write(TargetRange);
		writer.Write(TargetNodeId);
		// The node count is a ushort, while the group count and the per-group creature counts are
		// single bytes, matching the reader. Larger counts wrap when cast.
		writer.Write((ushort)TriggerNodeIds.Count);
		foreach (int id in TriggerNodeIds)
		{
			writer.Write(id);
		}
		writer.Write((byte)CreatureIOs.Count);
		foreach (List<IOCreatureData> group in CreatureIOs)
		{
			writer.Write((byte)group.Count);
			foreach (IOCreatureData io in group)
			{
				io.Write(writer);
			}
		}
	}

	/// <summary>
	/// Appends to TriggerNodes and Creatures. Calling it twice, or on a snapshot built from a live
	/// trigger, adds every node and group again.
	/// </summary>
	public void Init(GameInstance game)
	{
		foreach (int id in TriggerNodeIds)
		{
			// Node IDs the game cannot resolve are dropped, so TriggerNodes can be shorter than
			// TriggerNodeIds.
			NavNode node = game.GetNavNode(id);
			if (node != null)
			{
				TriggerNodes.Add(node);
			}
		}
		foreach (List<IOCreatureData> list in CreatureIOs)
		{
			List<CreatureData> datas = new List<CreatureData>();
			foreach (IOCreatureData io in list)
			{
				io.Init(game.Data);
				CreatureData data = GameResources.GetCreature(io.ID);
				// A creature ID with no template is logged and left out of its group, so groups
				// can shrink but their order is kept.
				if (data == null)
				{
					Debug.LogError("No creature with id " + io.ID);
					continue;
				}
				// Init runs on a fresh clone rather than on the template returned by
				// GameResources.
				data = Object.Instantiate(data) as CreatureData;
				data.Init(io);
				datas.Add(data);
			}
			Creatures.Add(datas);
		}
		if (TargetNodeId != -1)
		{
			TargetNode = game.GetNavNode(TargetNodeId);
		}
	}
}
