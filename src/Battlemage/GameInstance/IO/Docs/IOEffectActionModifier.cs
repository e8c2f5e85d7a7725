/*
 * Saves a modifier effect action together with the creatures it has been applied to. A record
 * holds those creatures twice: as references and as a parallel list of instance IDs. Only the IDs
 * are written, after a one-byte count. A record read from a stream therefore has an empty
 * reference list until Init(GameInstance) looks the creatures up by ID.
 */
using System.Collections.Generic;
using System.IO;

public class IOEffectActionModifier : IOEffectAction
{
	private const ushort VERSION = 1;

	public IOEffectActionModifier(EffectActionModifier action) : base(action)
	{
		Modifier = (int)action.Modifier;
		Mod = (byte)action.Mod;
		Value = action.Value;
		OriginalValue = action.OriginalValue;
		IsPermanent = action.IsPermanent;
		AppliedToCreatures = new List<CreatureInstance>();
		AppliedToCreaturesInstanceID = new List<int>();
		foreach (CreatureInstance creature in action.AppliedToCreatures)
		{
			// Null entries are left out of both lists, so the two lists stay the same length here.
			if (creature == null) continue;

			AppliedToCreatures.Add(creature);
			AppliedToCreaturesInstanceID.Add(creature.InstanceID);
		}
	}

	public IOEffectActionModifier(IOEffectActionModifier other) : base(other)
	{
		Modifier = other.Modifier;
		Mod = other.Mod;
		Value = other.Value;
		OriginalValue = other.OriginalValue;
		IsPermanent = other.IsPermanent;
		// New lists are built here, so adding to or removing from one record's lists leaves the
		// other record's lists as they were.
		AppliedToCreatures = new List<CreatureInstance>(other.AppliedToCreatures);
		AppliedToCreaturesInstanceID = new List<int>(other.AppliedToCreaturesInstanceID);
	}

	public IOEffectActionModifier(BinaryReader reader) : base((byte)EffectActionType.Modifier, reader)
	{
		ushort version = reader.ReadUInt16();
		Modifier = reader.ReadInt32();
		Mod = reader.ReadByte();
		Value = reader.ReadInt32();
		OriginalValue = reader.ReadInt32();
		IsPermanent = reader.ReadBoolean();
		AppliedToCreatures = new List<CreatureInstance>();
		AppliedToCreaturesInstanceID = new List<int>();
		byte count = reader.ReadByte();
		for (int i = 0; i < count; ++i)
		{
			AppliedToCreaturesInstanceID.Add(reader.ReadInt32());
		}
	}

	public int Modifier { get; private set; }
	public byte Mod { get; private set; }
	public int Value { get; private set; }
	public int OriginalValue { get; private set; }
	public bool IsPermanent { get; private set; }
	public List<int> AppliedToCreaturesInstanceID { get; private set; }

	public List<CreatureInstance> AppliedToCreatures { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(Modifier);
		writer.Write(Mod);
		writer.Write(Value);
		writer.Write(OriginalValue);
		writer.Write(IsPermanent);
		// The count is written as one byte ahead of the IDs, matching the ReadByte in the reader
		// constructor.
		writer.Write((byte)AppliedToCreaturesInstanceID.Count);
		foreach (int instanceID in AppliedToCreaturesInstanceID)
		{
			writer.Write(instanceID);
		}
	}

	public override void Init(GameInstance game)
	{
		base.Init(game);
		// Rebuilds the references from the IDs. An ID for which GetCreature gives null is dropped,
		// so IDs 4 and 9 with only 4 found leave one reference beside two IDs.
		AppliedToCreatures.Clear();
		foreach (int instanceID in AppliedToCreaturesInstanceID)
		{
			CreatureInstance creature = game.GetCreature(instanceID);
			if (creature != null)
			{
				AppliedToCreatures.Add(creature);
			}
		}
	}
}
