/*
 * Holds one action effect as plain numbers plus two lists of effect actions, direct and splash. It
 * can be built from ActionEffectData, deep-copied, or written to and read from a binary stream in
 * one shared field order. Each list is stored as a byte count followed by entries that
 * IOEffectAction.Write emits and IOEffectAction.Create reads. After loading, Init passes the game
 * data, and optionally the game instance, to every contained action so it can resolve its
 * references.
 */
using System.Collections.Generic;
using System.IO;

public class IOActionEffectData
{	
	/// <summary>
	/// Written at the start of each effect block and read back first by the reader constructor.
	/// </summary>
	private const ushort VERSION = 1;

	private IOActionEffectData()
	{
		DirectActions = new List<IOEffectAction>();
		SplashActions = new List<IOEffectAction>();
	}
	
 	public IOActionEffectData(ActionEffectData data): this()
 	{
		OverrideMask = (int)data.OverrideMask;
		ActionTarget = (byte)data.ActionTarget;
		Type = (byte)data.Type;
		Duration = (byte)data.Duration;
		// Negative duration and cooldown times are stored as 255. For example, a DurationTime of
		// -1 is written, and read back, as 255.
		DurationTime = (data.DurationTime < 0 ? (byte)255 : (byte)data.DurationTime);
		CooldownTime = (data.CooldownTime < 0 ? (byte)255 : (byte)data.CooldownTime);
		PatternRange = (byte)data.PatternRange;
		SplashRange = (byte)data.SplashRange;
		ChainReactionRange = (byte)data.ChainReactionRange;
		Cost = (byte)data.Cost;
		IgnoreDefense = data.IgnoreDefense;
		// Null source entries are dropped, and so are entries for which Create returns null.
		// DirectActions can therefore be shorter than the source list, and the same holds for
		// SplashActions below.
		foreach (var effectAction in data.DirectActions)
 		{
			if (effectAction == null) continue;
			IOEffectAction halfEffectAction = IOEffectAction.Create(effectAction);
			if (halfEffectAction != null)
			{
				DirectActions.Add(halfEffectAction);
			}
 		}
 		foreach (var effectAction in data.SplashActions)
 		{
			if (effectAction == null) continue;
			IOEffectAction halfEffectAction = IOEffectAction.Create(effectAction);
			if (halfEffectAction != null)
			{
				SplashActions.Add(halfEffectAction);
			}
 		}
	}
	
	/// <summary>
	/// The two lists are new, and each entry comes from IOEffectAction.Copy rather than being the
	/// source's own entry.
	/// </summary>
	public IOActionEffectData(IOActionEffectData other) : this()
 	{
		OverrideMask = other.OverrideMask;
		ActionTarget = other.ActionTarget;
		Type = other.Type;
		Duration = other.Duration;
		DurationTime = other.DurationTime;
		CooldownTime = other.CooldownTime;
		PatternRange = other.PatternRange;
		SplashRange = other.SplashRange;
		ChainReactionRange = other.ChainReactionRange;
		Cost = other.Cost;
		IgnoreDefense = other.IgnoreDefense;
		foreach (var effectAction in other.DirectActions)
 		{
 			IOEffectAction newEffectAction = IOEffectAction.Copy(effectAction);
			DirectActions.Add(newEffectAction);
 		}
 		foreach (var effectAction in other.SplashActions)
 		{
 			IOEffectAction newEffectAction = IOEffectAction.Copy(effectAction);
			SplashActions.Add(newEffectAction);
 		}
	}

 	public IOActionEffectData(BinaryReader reader) : this()
	{
		ushort version = reader.ReadUInt16();
		OverrideMask = reader.ReadInt32();
		ActionTarget = reader.ReadByte();
		Type = reader.ReadByte();
		Duration = reader.ReadByte();
		DurationTime = reader.ReadByte();
		CooldownTime = reader.ReadByte();
		PatternRange = reader.ReadByte();
		SplashRange = (byte)reader.ReadByte();
		ChainReactionRange = (byte)reader.ReadByte();
		Cost = (byte)reader.ReadByte();
  		IgnoreDefense = reader.ReadBoolean();
		// The direct list is read first and the splash list second, matching Write. A null result
		// from Create is not added to the list.
		byte directActionsCount = reader.ReadByte();
		for (int i = 0; i < directActionsCount; ++i)
		{
			IOEffectAction halfEffectAction = IOEffectAction.Create(reader);
			if (halfEffectAction != null)
			{
				DirectActions.Add(halfEffectAction);
			}
		}
		byte splashActionsCount = reader.ReadByte();
		for (int i = 0; i < splashActionsCount; ++i)
		{
			IOEffectAction halfEffectAction = IOEffectAction.Create(reader);
			if (halfEffectAction != null)
			{
				SplashActions.Add(halfEffectAction);
			}
		}
 	}
 	
 	public int OverrideMask { get; private set;}
 	public byte ActionTarget { get; private set; }
 	public byte Type { get; private set; }
 	public byte Duration { get; private set; }
 	public byte DurationTime { get; private set; }
 	public byte CooldownTime  { get; private set; }
 	public byte PatternRange { get; private set; }
 	public byte SplashRange { get; private set; }
 	public byte ChainReactionRange { get; private set; } 
 	public byte Cost { get; private set; }
 	public bool IgnoreDefense { get; private set; }
	public List<IOEffectAction> DirectActions { get; private set; }
	public List<IOEffectAction> SplashActions { get; private set; }

	public void Write(BinaryWriter writer)
 	{
 		writer.Write(VERSION);
 		writer.Write(OverrideMask);
		writer.Write(ActionTarget);
		writer.Write(Type);
		writer.Write(Duration);
		writer.Write(DurationTime);
		writer.Write(CooldownTime);
		writer.Write(PatternRange);
		writer.Write(SplashRange);
		writer.Write(ChainReactionRange);
		writer.Write(Cost);
		writer.Write(IgnoreDefense);
		// Each count takes one byte, so in this format each list can carry at most 255 actions.
		writer.Write((byte)DirectActions.Count);
		foreach(IOEffectAction effectAction in DirectActions)
		{
			effectAction.Write(writer);
		}
		writer.Write((byte)SplashActions.Count);
		foreach(IOEffectAction effectAction in SplashActions)
		{
			effectAction.Write(writer);
		}
 	}
 	
 	public void Init(GameData data)
 	{
		foreach (var effectAction in DirectActions){ effectAction.Init(data);}
		foreach (var effectAction in SplashActions) { effectAction.Init(data); }
		
 	}

 	/// <summary>
 	/// Runs the GameData pass first, then gives each action the game instance.
 	/// </summary>
 	public void Init(GameInstance game)
 	{
		Init(game.Data);

 		foreach (var effectAction in DirectActions){ effectAction.Init(game);}
		foreach (var effectAction in SplashActions) { effectAction.Init(game); }
 	}
}
