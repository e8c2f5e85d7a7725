/*
 * Turns an action definition into a compact record of bytes, ints and floats that can be copied,
 * written to a binary stream and read back from one. When built from ActionData, enum and number
 * fields are narrowed to byte, short or int. Write emits a version number and then the fields in
 * the same order the BinaryReader constructor reads them. Object references are not stored:
 * SummonCreature, and whatever the nested effect records refer to, are restored only when Init is
 * called with the GameData after loading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class IOActionData
{	
	/// <summary>
	/// Written first by Write. The reader compares the stored value against 2 to decide whether a
	/// Tier byte follows, so a field appended later needs a new value and a matching check in the
	/// reader.
	/// </summary>
	private const ushort VERSION = 2;

	/// <summary>
	/// Shared by the ActionData and reader constructors so that Modifiers exists before they fill
	/// it. The copy constructor does not chain here and builds its own dictionary instead.
	/// </summary>
	private IOActionData()
	{
		Modifiers = new Dictionary<byte, short>();
	}
	
 	public IOActionData(ActionData data): this()
 	{
		ID = data.ID;
		Type = (byte)data.Type;
		Lore = (byte)data.Lore;
		VortexType = (byte)data.VortexType;
		DamageType = (byte)data.DamageType;
		Strength = (byte)data.Strength;
		Speed = (byte)data.Speed;
		TargetType = (byte)data.TargetType;
		Targeting = (int)data.Targeting;
		Targets = (int)data.Targets;
		Pattern = (byte)data.Pattern;
		PatternRange = (byte)data.PatternRange;
		ConeAngle = data.ConeAngle;
		TerminationTargets = (byte)data.TerminationTargets;
		SplashRange = (byte)data.SplashRange;
		ChainReactionDistance = (byte)data.ChainReactionDistance;
		Duration = (byte)data.Duration;
		DurationTime = (byte)data.DurationTime;
		// A negative cooldown is stored as 255, because a byte cannot hold it. For example, a
		// CooldownTime of -1 is written as 255 and read back as 255.
		CooldownTime = (data.CooldownTime < 0 ? (byte)255 : (byte)data.CooldownTime);
		Cost = (byte)data.Cost;
		CurrencyCost = (byte)data.CostCurrency;
		UsesActionPoint = data.UsesActionPoint;
		ProjectileSpeed = data.ProjectileSpeed;
		SummonCreature = data.SummonCreature;
		SummonCreatureID = data.SummonCreatureID;
		EffectRequiresDieRoll = data.EffectRequiresDieRoll;
		// Each effect is converted into its own record, and the three are later written and read
		// as nested blocks in this order: Effect, FumbleEffect, IrresistableEffect.
		Effect = new IOActionEffectData(data.Effect);
		FumbleEffect = new IOActionEffectData(data.FumbleEffect);
		IrresistableEffect = new IOActionEffectData(data.IrresistableEffect);
 		// Keys become bytes and values become shorts, which matches the one-byte key and two-byte
 		// value pairs that Write emits.
 		foreach (KeyValuePair<ActionModifier, int> pair in data.Modifiers)
 		{
			Modifiers.Add((byte)pair.Key, (short)pair.Value);
 		}
 		Tier = (byte)data.Tier;
	}

	/// <summary>
	/// The effect records and the modifier dictionary are new objects, so editing the copy leaves
	/// the source untouched. SummonCreature is shared by reference.
	/// </summary>
	public IOActionData(IOActionData other)
 	{
		ID = other.ID;
		Type = other.Type;
		Lore = other.Lore;
		VortexType = other.VortexType;
		DamageType = other.DamageType;
		Strength = other.Strength;
		Speed = other.Speed;
		TargetType = other.TargetType;
		Targeting = other.Targeting;
		Targets = other.Targets;
		Pattern = other.Pattern;
		PatternRange = other.PatternRange;
		ConeAngle = other.ConeAngle;
		TerminationTargets = other.TerminationTargets;
		SplashRange = other.SplashRange;
		ChainReactionDistance = other.ChainReactionDistance;
		Duration = other.Duration;
		DurationTime = other.DurationTime;
		CooldownTime = other.CooldownTime;
		Cost = other.Cost;
		CurrencyCost = other.CurrencyCost;
		UsesActionPoint = other.UsesActionPoint;
		ProjectileSpeed = other.ProjectileSpeed;
		SummonCreature = other.SummonCreature;
		SummonCreatureID = other.SummonCreatureID;
		EffectRequiresDieRoll = other.EffectRequiresDieRoll;
		Effect = new IOActionEffectData(other.Effect);
		FumbleEffect = new IOActionEffectData(other.FumbleEffect);
		IrresistableEffect = new IOActionEffectData(other.IrresistableEffect);
 		Modifiers = new Dictionary<byte, short>(other.Modifiers);
 		Tier = other.Tier;
	}

 	/// <summary>
 	/// Must read bytes in exactly the order Write produces them. Any change on one side shifts
 	/// every later field on the other.
 	/// </summary>
 	public IOActionData(BinaryReader reader) : this()
	{
		ushort version = reader.ReadUInt16();
		ID = reader.ReadInt32();
		Type = reader.ReadByte();
		Lore = reader.ReadByte();
		VortexType = reader.ReadByte();
		DamageType = reader.ReadByte();
		Strength = reader.ReadByte();
		Speed = reader.ReadByte();
		TargetType = reader.ReadByte();
		Targeting = reader.ReadInt32();
		Targets = reader.ReadInt32();
		Pattern = reader.ReadByte();
		PatternRange = reader.ReadByte();
		ConeAngle = reader.ReadSingle();
		TerminationTargets = reader.ReadByte();
		SplashRange = (byte)reader.ReadByte();
		ChainReactionDistance = (byte)reader.ReadByte();
		Duration = reader.ReadByte();
		DurationTime = reader.ReadByte();
		CooldownTime = reader.ReadByte();
		Cost = reader.ReadByte();
		CurrencyCost = reader.ReadByte();
		UsesActionPoint = reader.ReadBoolean();
		ProjectileSpeed = reader.ReadSingle();
		EffectRequiresDieRoll = reader.ReadBoolean();
		// The creature ID is in the stream only for summon actions, so the Type read above decides
		// whether these four bytes exist. For any other action, SummonCreatureID stays 0.
		if (Type == (byte)ActionType.Summon)
		{
 			SummonCreatureID = reader.ReadInt32();
		}
		Effect = new IOActionEffectData(reader);
		FumbleEffect =  new IOActionEffectData(reader);
		IrresistableEffect =  new IOActionEffectData(reader);
		// For a duplicate key the first value is kept. Later pairs with the same key are still
		// read, so the following fields stay aligned.
		byte count = reader.ReadByte();
		for (int i = 0; i < count; ++i)
		{
			byte key = reader.ReadByte();
			short value = reader.ReadInt16();
			if(!Modifiers.ContainsKey(key))
			{
				Modifiers.Add(key, value);
			}
		}
		
 		// Version 1 streams end before Tier, so Tier is set to 255. For example, a record written
 		// with VERSION 1 loads with Tier 255.
 		if (version >= 2U)
 		{
 			Tier = reader.ReadByte();

 		}
 		else
 		{
 			Tier = (byte)255;
 		}
 	}
 	
	public int ID { get; private set;}
 	public byte Type { get; private set;}
 	public byte Lore { get; private set;}
 	public byte VortexType { get; private set; }
 	public byte DamageType { get; private set; }
 	public byte Strength { get; private set;}
 	public byte Speed { get; private set;}
 	public byte TargetType { get; private set;}
 	public int Targeting { get; private set; }
 	public int Targets { get; private set; }
 	public byte Pattern { get; private set;}
 	public byte PatternRange { get; private set;}
 	public float ConeAngle { get; private set; }
 	public byte TerminationTargets { get; private set; }
 	public byte SplashRange { get; private set;}
 	public byte ChainReactionDistance { get; private set;}
 	public byte Duration { get; private set;}
 	public byte DurationTime { get; private set;}
 	public byte CooldownTime  { get; private set;}
 	public byte Cost { get; private set;}
 	public byte CurrencyCost { get; private set; }
 	public byte Tier { get; private set; }
	public bool UsesActionPoint { get; private set;}
	public float ProjectileSpeed { get; private set; }
 	public int SummonCreatureID { get; private set;}
 	public bool EffectRequiresDieRoll { get; private set; }
	public IOActionEffectData Effect { get; private set; }
	public IOActionEffectData FumbleEffect { get; private set; }
	public IOActionEffectData IrresistableEffect { get; private set; }
 	public Dictionary<byte, short> Modifiers { get; private set; }
 	/// <summary>
 	/// Not serialized. After reading from a stream it stays null until Init looks it up from
 	/// SummonCreatureID.
 	/// </summary>
 	public CreatureData SummonCreature{ get; private set;}

	public void Write(BinaryWriter writer)
 	{
 		writer.Write(VERSION);
 		writer.Write(ID);
		writer.Write(Type);
		writer.Write(Lore);
		writer.Write(VortexType);
		writer.Write(DamageType);
		writer.Write(Strength);
		writer.Write(Speed);
		writer.Write(TargetType);
		writer.Write(Targeting);
		writer.Write(Targets);
		writer.Write(Pattern);
		writer.Write(PatternRange);
		writer.Write(ConeAngle);
		writer.Write(TerminationTargets);
		writer.Write(SplashRange);
		writer.Write(ChainReactionDistance);
		writer.Write(Duration);
		writer.Write(DurationTime);
		writer.Write(CooldownTime);
		writer.Write(Cost);
		writer.Write(CurrencyCost);
		writer.Write(UsesActionPoint);
		writer.Write(ProjectileSpeed);
 	    writer.Write(EffectRequiresDieRoll);
		if(Type == (byte)ActionType.Summon)
		{
  			writer.Write(SummonCreatureID);
	    }
		Effect.Write(writer);
		FumbleEffect.Write(writer);
		IrresistableEffect.Write(writer);
		// The count takes one byte, so this layout carries at most 255 modifier pairs.
		writer.Write((byte)Modifiers.Count);
		foreach (KeyValuePair<byte, short> pair in Modifiers)
 		{
 			writer.Write(pair.Key);
			writer.Write(pair.Value);
 		}
 		writer.Write(Tier);
 	}
	
	/// <summary>
	/// Resolves references after loading. It looks up the summoned creature by its ID, then lets
	/// each of the three effects resolve its own actions. It does this for every action, whether or
	/// not it is a summon.
	/// </summary>
	public void Init(GameData data)
 	{
 		SummonCreature = data.GetCreature(SummonCreatureID);
		Effect.Init(data);
		FumbleEffect.Init(data);
		IrresistableEffect.Init(data);
 	}
}
