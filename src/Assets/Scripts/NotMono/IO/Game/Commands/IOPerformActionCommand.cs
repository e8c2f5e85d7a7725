/*
 * Records a performed action for saving: the seed, the action's instance ID, the rolled die, the
 * strength and the nodes of its perform data, stored as node IDs. The command constructor flattens
 * a live PerformActionCommand into these numbers, and the stream constructor reads them back.
 * Init, which needs the GameInstance, turns the IDs into an ActionInstance and a fresh
 * ActionPerformData. Write and the stream constructor must keep the same field order.
 */
using System.Collections.Generic;
using System.IO;

public class IOPerformActionCommand : IOGameCommand
{
	private const ushort VERSION = 1;

	// Node ID saved for no node (as the Aer node)
	private const int NO_NODE = int.MaxValue;

	public IOPerformActionCommand(PerformActionCommand command)
		: base(command)
	{
		Seed = command.Seed;
		ActionInstanceID = command.ActionInstanceID;
		Action = command.Action;
		PerformData = command.PerformData;
		TargetNodeIDs = new List<int>();

		ActionPerformData data = command.PerformData;
		if (data != null)
		{
			D6 = (sbyte) data.D6;
			Strength = data.Strength;
			StartNodeID = GetID(data.StartNode);
			FromNodeID = GetID(data.FromNode);
			OriginTargetID = GetID(data.OriginTarget);
			TerminationTargetID = GetID(data.TerminationTarget);
			foreach (NavNode node in data.TargetNodes)
			{
				TargetNodeIDs.Add(GetID(node));
			}
		}
		else
		{
			// Without perform data, every node field holds the no-node marker and the target list
			// stays empty, so the record still writes a full, readable layout.
			StartNodeID = FromNodeID = OriginTargetID = TerminationTargetID = NO_NODE;
		}
	}

	public IOPerformActionCommand(IOPerformActionCommand other)
		: base(other)
	{
		Seed = other.Seed;
		ActionInstanceID = other.ActionInstanceID;
		Action = other.Action;
		PerformData = other.PerformData;
		D6 = other.D6;
		Strength = other.Strength;
		StartNodeID = other.StartNodeID;
		FromNodeID = other.FromNodeID;
		OriginTargetID = other.OriginTargetID;
		TerminationTargetID = other.TerminationTargetID;
		TargetNodeIDs = new List<int>(other.TargetNodeIDs);
	}

	public IOPerformActionCommand(BinaryReader reader)
		: base(reader)
	{
		// Create has already consumed the type byte and the base constructor the common version,
		// so this second version belongs to this class alone.
		ushort version = reader.ReadUInt16();
		Seed = reader.ReadInt32();
		ActionInstanceID = reader.ReadInt32();
		D6 = reader.ReadSByte();
		Strength = reader.ReadInt32();
		StartNodeID = reader.ReadInt32();
		FromNodeID = reader.ReadInt32();
		OriginTargetID = reader.ReadInt32();
		TerminationTargetID = reader.ReadInt32();
		TargetNodeIDs = new List<int>();
		byte count = reader.ReadByte();
		for (int i = 0; i < count; ++i)
		{
			TargetNodeIDs.Add(reader.ReadInt32());
		}
	}

	public override byte Type
	{
		get { return (byte) eGameCommand.PerformAction; }
	}

	public int Seed { get; private set; }

	public int ActionInstanceID { get; private set; }

	// The die rolled (0 if not rolled yet) and the resulting strength
	public sbyte D6 { get; private set; }

	public int Strength { get; private set; }

	public int StartNodeID { get; private set; }

	public int FromNodeID { get; private set; }

	public int OriginTargetID { get; private set; }

	public int TerminationTargetID { get; private set; }

	public List<int> TargetNodeIDs { get; private set; }

	public ActionInstance Action { get; private set; }

	public ActionPerformData PerformData { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(Seed);
		writer.Write(ActionInstanceID);
		writer.Write(D6);
		writer.Write(Strength);
		writer.Write(StartNodeID);
		writer.Write(FromNodeID);
		writer.Write(OriginTargetID);
		writer.Write(TerminationTargetID);
		writer.Write((byte) TargetNodeIDs.Count);
		foreach (int id in TargetNodeIDs)
		{
			writer.Write(id);
		}
	}

	public override void Init(GameInstance game)
	{
		base.Init(game);

		Action = game.GetAction(ActionInstanceID);

		ActionPerformData data = new ActionPerformData();
		data.Action = Action;
		// The roll is replayed only when one was made and the action resolved to an instance with
		// an owner.
		if (D6 > 0 && Action != null && Action.Owner != null)
		{
			// Sets the effect of the roll
			data.SetDice(D6);
		}
		// Assigned after SetDice, so the data ends up with the saved strength whatever SetDice
		// sets.
		data.Strength = Strength;
		data.StartNode = game.GetNavNode(StartNodeID);
		data.FromNode = game.GetNavNode(FromNodeID);
		data.OriginTarget = game.GetNavNode(OriginTargetID);
		data.TerminationTarget = game.GetNavNode(TerminationTargetID);
		foreach (int id in TargetNodeIDs)
		{
			NavNode node = game.GetNavNode(id);
			// IDs that resolve to no node are dropped, so the rebuilt list can be shorter than the
			// saved one.
			if (node != null)
			{
				data.TargetNodes.Add(node);
			}
		}
		PerformData = data;
	}

	private static int GetID(NavNode node)
	{
		return node != null ? node.Id : NO_NODE;
	}
}
