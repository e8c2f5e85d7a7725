/*
 * Saves an attribute effect action. After the base record it writes its own version, the attribute
 * and mod as bytes, Value and OriginalValue as 32-bit integers, and the permanence flag.
 */
using System.IO;

public class IOEffectActionAttribute : IOEffectAction
{
	private const ushort VERSION = 1;

	public IOEffectActionAttribute(EffectActionAttribute action) : base(action)
	{
		Attribute = (byte)action.Attribute;
		Mod = (byte)action.Mod;
		Value = action.Value;
		OriginalValue = action.OriginalValue;
		IsPermanent = action.IsPermanent;
	}

	public IOEffectActionAttribute(IOEffectActionAttribute other) : base(other)
	{
		Attribute = other.Attribute;
		Mod = other.Mod;
		Value = other.Value;
		OriginalValue = other.OriginalValue;
		IsPermanent = other.IsPermanent;
	}

	public IOEffectActionAttribute(BinaryReader reader) : base((byte)EffectActionType.Attribute, reader)
	{
		// The base constructor has already read the shared fields. This level's version comes
		// next, and the remaining fields follow in the order Write puts them out.
		ushort version = reader.ReadUInt16();
		Attribute = reader.ReadByte();
		Mod = reader.ReadByte();
		Value = reader.ReadInt32();
		OriginalValue = reader.ReadInt32();
		IsPermanent = reader.ReadBoolean();
	}

	public byte Attribute { get; private set; }
	public byte Mod { get; private set; }
	public int Value { get; private set; }
	public int OriginalValue { get; private set; }
	public bool IsPermanent { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(Attribute);
		writer.Write(Mod);
		writer.Write(Value);
		writer.Write(OriginalValue);
		writer.Write(IsPermanent);
	}
}
