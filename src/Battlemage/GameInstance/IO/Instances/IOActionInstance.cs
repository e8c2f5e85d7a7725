/*
 * A serializable record of a live action, layered on IOObjectInstance. It holds the action data,
 * card, owner and summoned creature as IDs, along with turn state and modifiers. Write emits the
 * base block, a version and then the fields in the order the reader constructor reads them. Init
 * resolves the IDs back to objects: the card comes from Player.Data and everything else from the
 * game.
 */
using System.Collections.Generic;
using System.IO;

public class IOActionInstance : IOObjectInstance
{
	private const ushort VERSION = 1;
	
	public IOActionInstance(ActionInstance action): base(action)
	{
		Data = action.Data;
		DataID = action.Data.ID;
		Card = action.Card;
		// 0 marks an action that has no card.
		CardInventoryID = action.Card != null ? action.Card.InventoryID : 0;
		ReadyInTurns = (byte)action.ReadyInTurns;
		SummonedCreature = action.SummonedCreature;
		SummonedCreatureInstanceID = action.SummonedCreatureInstanceID;
		State = (byte)action.State;
		Owner = action.Owner;
		OwnerInstanceID = action.Owner.InstanceID;
		Modifiers = new Dictionary<byte, short>();
 		// Converted to byte keys and short values, the same pair layout that the action definition
 		// uses for its modifiers.
 		foreach (KeyValuePair<ActionModifier, int> pair in action.Modifiers)
 		{
			byte modifier = (byte)pair.Key;
			short value = (short)pair.Value;
			Modifiers.Add(modifier, value); 
 		}
 		
 		// The three modifiers are narrowed to signed bytes, so they round-trip only within -128 to
 		// 127.
 		RangeMod = (sbyte)action.RangeMod;
		StrengthMod = (sbyte)action.StrengthMod;
		SplashRangeMod = (sbyte)action.SplashRangeMod;
	}

	public IOActionInstance(IOActionInstance other) : base(other)
	{
		Data = other.Data;
		DataID = other.DataID;
		Card = other.Card;
		CardInventoryID = other.CardInventoryID;
		ReadyInTurns = other.ReadyInTurns;
		SummonedCreature = other.SummonedCreature;
		SummonedCreatureInstanceID = other.SummonedCreatureInstanceID;
		State = other.State;
		Owner = other.Owner;
		OwnerInstanceID = other.OwnerInstanceID;
		Modifiers = new Dictionary<byte, short>(other.Modifiers);
		RangeMod = other.RangeMod;
		StrengthMod = other.StrengthMod;
		SplashRangeMod = other.SplashRangeMod;
	}
	
	public IOActionInstance(BinaryReader reader): base(reader)
	{
 		ushort version = reader.ReadUInt16();
 		DataID = reader.ReadInt32();
		CardInventoryID = reader.ReadInt32();
		ReadyInTurns = reader.ReadByte();
		SummonedCreatureInstanceID = reader.ReadInt32();
		State = reader.ReadByte();
		OwnerInstanceID = reader.ReadInt32();
		Modifiers = new Dictionary<byte, short>();
		byte count = reader.ReadByte();
		for (int i = 0; i < count; ++i)
		{
			byte key = reader.ReadByte();
			short value = reader.ReadInt16();
			// For a duplicate key the first value is kept, but the pair is still read so the
			// following fields stay aligned.
			if(!Modifiers.ContainsKey(key))
			{
				Modifiers.Add(key, value);
			}
		}
		RangeMod = reader.ReadSByte();
		StrengthMod = reader.ReadSByte();
		SplashRangeMod = reader.ReadSByte();
	}

	public int DataID { get; private set; }
	public int CardInventoryID { get; private set; }
	public int OwnerInstanceID { get; private set; }
	public byte ReadyInTurns { get; private set; }
	public int SummonedCreatureInstanceID { get; private set; }
 	public byte State { get; private set; }
	public Dictionary<byte, short> Modifiers { get; private set; }
	public sbyte RangeMod { get; private set; }
	public sbyte StrengthMod { get; private set; }
	public sbyte SplashRangeMod { get; private set; }

	public ActionData Data { get; private set; }
	public ActionCard Card { get; private set; }
	public CreatureInstance Owner { get; private set; }
	public CreatureInstance SummonedCreature { get; private set; }

 	public override void Write(BinaryWriter writer)
 	{
 		base.Write(writer);
 		writer.Write(VERSION);
 		writer.Write(DataID);
		writer.Write(CardInventoryID);
		writer.Write(ReadyInTurns);
		writer.Write(SummonedCreatureInstanceID);
 		writer.Write(State);
 		writer.Write(OwnerInstanceID);
		// The count takes one byte, so at most 255 modifier pairs fit.
		writer.Write((byte)Modifiers.Count);
		foreach (KeyValuePair<byte, short> pair in Modifiers)
 		{
 			writer.Write(pair.Key);
			writer.Write(pair.Value);
 		}
 		writer.Write(RangeMod);
		writer.Write(StrengthMod);
		writer.Write(SplashRangeMod);
	}
	
	public override void Init(GameInstance game)
 	{
 		base.Init(game);
 		Data = game.Data.GetAction(DataID);
		// The card is looked up through Player.Data rather than through the game instance.
		Card = Player.Data.GetCard(CardInventoryID);
 		Owner = game.GetCreature(OwnerInstanceID);
		SummonedCreature = game.GetCreature(SummonedCreatureInstanceID);
	}
}
