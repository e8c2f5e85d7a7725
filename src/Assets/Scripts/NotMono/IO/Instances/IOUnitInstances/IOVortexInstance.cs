/*
 * Binary form of a vortex unit. After the unit fields it writes the move count, the vortex data
 * and the instance IDs of the action and creature that summoned it. Those references travel as IDs
 * and are resolved through the GameInstance in Init, which also initialises the vortex data.
 */
using System.IO;

public class IOVortexInstance : IOUnitInstance
{
	private const ushort VERSION = 2;

	private int _summonedByActionInstanceID;
	private int _summonedByCreatureInstanceID;

	public IOVortexInstance(VortexInstance vortex)
		: base(vortex)
	{
		MoveCount = (byte) vortex.MoveCount;
		Data = new IOVortexData(vortex.Data);
		SummonedByAction = vortex.SummonedByAction;
		SummonedByCreature = vortex.SummonedByCreature;
		// 0 stands for no summoner. It is what Write emits and what Init passes to the game lookup
		// in that case.
		_summonedByActionInstanceID = SummonedByAction != null ? SummonedByAction.InstanceID : 0;
		_summonedByCreatureInstanceID = SummonedByCreature != null ? SummonedByCreature.InstanceID : 0;
	}

	public IOVortexInstance(IOVortexInstance other)
		: base(other)
	{
		MoveCount = other.MoveCount;
		// The vortex data is copied, while the summoner references are shared with other.
		Data = new IOVortexData(other.Data);
		SummonedByAction = other.SummonedByAction;
		SummonedByCreature = other.SummonedByCreature;
		_summonedByActionInstanceID = other._summonedByActionInstanceID;
		_summonedByCreatureInstanceID = other._summonedByCreatureInstanceID;
	}

	public IOVortexInstance(BinaryReader reader)
		: base(reader)
	{
		ushort version = reader.ReadUInt16();
		MoveCount = reader.ReadByte();
		Data = new IOVortexData(reader);
		// Version 1 records lack the summoner IDs, which then stay 0.
		if (version >= 2)
		{
			_summonedByActionInstanceID = reader.ReadInt32();
			_summonedByCreatureInstanceID = reader.ReadInt32();
		}
	}

	public byte MoveCount { get; private set; }

	public IOVortexData Data { get; private set; }

	public ActionInstance SummonedByAction { get; private set; }

	public CreatureInstance SummonedByCreature { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(MoveCount);
		Data.Write(writer);
		writer.Write(_summonedByActionInstanceID);
		writer.Write(_summonedByCreatureInstanceID);
	}

	public override void Init(GameInstance game)
	{
		base.Init(game);
		Data.Init(game.Data);
		// Both lookups run after base.Init, so the node and the vortex data are already resolved
		// when the summoners are set.
		SummonedByAction = game.GetAction(_summonedByActionInstanceID);
		SummonedByCreature = game.GetCreature(_summonedByCreatureInstanceID);
	}
}
