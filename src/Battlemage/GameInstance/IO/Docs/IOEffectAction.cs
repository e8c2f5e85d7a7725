/*
 * Serializes effect actions as binary records. Write puts out the type byte, this class's version
 * and the shared fields (apply type, override flag, targets), and each subclass then appends its
 * own version and fields. Create(BinaryReader) reads the type byte first and hands the rest of the
 * stream to the matching reader constructor, so every field must be read in the order Write wrote
 * it. Create(EffectAction) snapshots a live action and Copy clones a record, and both choose the
 * class by type. References to game data or to a running game are bound afterwards through the
 * Init overloads.
 */
using System.IO;

// IO version of an EffectAction. Subtypes save the fields of their EffectAction; this class itself saves
// the effect actions that have none of their own (kill, teleport, revive, replenish).
public class IOEffectAction
{
	/// <summary>
	/// Written right after the type byte. Each subclass has its own VERSION, written after these
	/// base fields.
	/// </summary>
	private const ushort VERSION = 1;

	/// <summary>
	/// Only the shared fields are kept; the action type is stored as a byte and the targets as an
	/// int.
	/// </summary>
	protected IOEffectAction(EffectAction action)
	{
		Type = (byte)action.Type;
		ApplyType = (byte)action.ApplyType;
		OverrideTargets = action.OverrideTargets;
		Targets = (int)action.Targets;
	}

	protected IOEffectAction(IOEffectAction other)
	{
		Type = other.Type;
		ApplyType = other.ApplyType;
		OverrideTargets = other.OverrideTargets;
		Targets = other.Targets;
	}

	// The type byte written first by Write has been read by Create(BinaryReader).
	protected IOEffectAction(byte type, BinaryReader reader)
	{
		Type = type;
		// The base version is read before the shared fields so the stream stays in step with
		// Write.
		ushort version = reader.ReadUInt16();
		ApplyType = reader.ReadByte();
		OverrideTargets = reader.ReadBoolean();
		Targets = reader.ReadInt32();
	}

	public byte Type { get; private set; }
	public byte ApplyType { get; private set; }
	public bool OverrideTargets { get; private set; }
	public int Targets { get; private set; }

	public virtual void Write(BinaryWriter writer)
	{
		// The type byte comes first, outside the versioned block, so Create can pick the class
		// before any other field is read.
		writer.Write(Type);
		writer.Write(VERSION);
		writer.Write(ApplyType);
		writer.Write(OverrideTargets);
		writer.Write(Targets);
	}

	// Binds references to game data (assets)
	public virtual void Init(GameData data)
	{
	}

	// Binds references to the objects of a running game
	public virtual void Init(GameInstance game)
	{
	}

	public static IOEffectAction Create(EffectAction action)
	{
		// A null action gives a null record.
		if (action == null)
		{
			return null;
		}

		switch (action.Type)
		{
			case EffectActionType.Attribute: return new IOEffectActionAttribute((EffectActionAttribute)action);
			case EffectActionType.Blast: return new IOEffectActionBlast((EffectActionBlast)action);
			case EffectActionType.ChangePlayer: return new IOEffectActionChangePlayer((EffectActionChangePlayer)action);
			case EffectActionType.Damage: return new IOEffectActionDamage((EffectActionDamage)action);
			case EffectActionType.Dispel: return new IOEffectActionDispel((EffectActionDispel)action);
			case EffectActionType.Heal: return new IOEffectActionHeal((EffectActionHeal)action);
			case EffectActionType.Leech: return new IOEffectActionLeech((EffectActionLeech)action);
			case EffectActionType.Modifier: return new IOEffectActionModifier((EffectActionModifier)action);
			case EffectActionType.NodeType: return new IOEffectActionNodeType((EffectActionNodeType)action);
			case EffectActionType.Reactivate: return new IOEffectActionReactivate((EffectActionReactivate)action);
			case EffectActionType.Transformation: return new IOEffectActionTransformation((EffectActionTransformation)action);
			// Effect types with no fields of their own get a plain base record.
			default: return new IOEffectAction(action);
		}
	}

	public static IOEffectAction Create(BinaryReader reader)
	{
		byte type = reader.ReadByte();
		switch ((EffectActionType)type)
		{
			case EffectActionType.Attribute: return new IOEffectActionAttribute(reader);
			case EffectActionType.Blast: return new IOEffectActionBlast(reader);
			case EffectActionType.ChangePlayer: return new IOEffectActionChangePlayer(reader);
			case EffectActionType.Damage: return new IOEffectActionDamage(reader);
			case EffectActionType.Dispel: return new IOEffectActionDispel(reader);
			case EffectActionType.Heal: return new IOEffectActionHeal(reader);
			case EffectActionType.Leech: return new IOEffectActionLeech(reader);
			case EffectActionType.Modifier: return new IOEffectActionModifier(reader);
			case EffectActionType.NodeType: return new IOEffectActionNodeType(reader);
			case EffectActionType.Reactivate: return new IOEffectActionReactivate(reader);
			case EffectActionType.Transformation: return new IOEffectActionTransformation(reader);
			// An unknown type byte still reads the base fields, which leaves the reader just after
			// them.
			default: return new IOEffectAction(type, reader);
		}
	}

	public static IOEffectAction Copy(IOEffectAction other)
	{
		// The Type byte picks the subclass for the cast, so it has to match the record's class or
		// the cast throws.
		switch ((EffectActionType)other.Type)
		{
			case EffectActionType.Attribute: return new IOEffectActionAttribute((IOEffectActionAttribute)other);
			case EffectActionType.Blast: return new IOEffectActionBlast((IOEffectActionBlast)other);
			case EffectActionType.ChangePlayer: return new IOEffectActionChangePlayer((IOEffectActionChangePlayer)other);
			case EffectActionType.Damage: return new IOEffectActionDamage((IOEffectActionDamage)other);
			case EffectActionType.Dispel: return new IOEffectActionDispel((IOEffectActionDispel)other);
			case EffectActionType.Heal: return new IOEffectActionHeal((IOEffectActionHeal)other);
			case EffectActionType.Leech: return new IOEffectActionLeech((IOEffectActionLeech)other);
			case EffectActionType.Modifier: return new IOEffectActionModifier((IOEffectActionModifier)other);
			case EffectActionType.NodeType: return new IOEffectActionNodeType((IOEffectActionNodeType)other);
			case EffectActionType.Reactivate: return new IOEffectActionReactivate((IOEffectActionReactivate)other);
			case EffectActionType.Transformation: return new IOEffectActionTransformation((IOEffectActionTransformation)other);
			default: return new IOEffectAction(other);
		}
	}
}
