/*
 * Saves an effect action that changes a unit's player. Only the original player's ID is written
 * after the version, so a record read from a stream has a null OriginalPlayer until
 * Init(GameInstance) runs.
 */
using System.IO;

public class IOEffectActionChangePlayer : IOEffectAction
{
	private const ushort VERSION = 1;

	public IOEffectActionChangePlayer(EffectActionChangePlayer action) : base(action)
	{
		OriginalPlayer = action.OriginalPlayer;
		OriginalPlayerID = action.OriginalPlayerID;
	}

	public IOEffectActionChangePlayer(IOEffectActionChangePlayer other) : base(other)
	{
		OriginalPlayer = other.OriginalPlayer;
		OriginalPlayerID = other.OriginalPlayerID;
	}

	public IOEffectActionChangePlayer(BinaryReader reader) : base((byte)EffectActionType.ChangePlayer, reader)
	{
		ushort version = reader.ReadUInt16();
		OriginalPlayerID = reader.ReadInt32();
	}

	public int OriginalPlayerID { get; private set; }

	public PlayerInstance OriginalPlayer { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(OriginalPlayerID);
	}

	public override void Init(GameInstance game)
	{
		base.Init(game);
		// Binds the player after loading. An ID of 0 gives null without a lookup.
		OriginalPlayer = OriginalPlayerID != 0 ? game.GetPlayer(OriginalPlayerID) : null;
	}
}
