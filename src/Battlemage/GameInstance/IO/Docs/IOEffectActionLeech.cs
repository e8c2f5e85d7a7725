/*
 * Saves a leech effect action. After the base record come its version, the damage type as a byte
 * and three flags (IgnoreShield, IgnoreDefense, FromOwner), and the reader constructor reads them
 * in that order.
 */
using System.IO;

public class IOEffectActionLeech : IOEffectAction
{
	private const ushort VERSION = 1;

	public IOEffectActionLeech(EffectActionLeech action) : base(action)
	{
		// DamageType holds the enum as a byte value, the same form that is written to the record.
		DamageType = (byte)action.DamageType;
		IgnoreShield = action.IgnoreShield;
		IgnoreDefense = action.IgnoreDefense;
		FromOwner = action.FromOwner;
	}

	public IOEffectActionLeech(IOEffectActionLeech other) : base(other)
	{
		DamageType = other.DamageType;
		IgnoreShield = other.IgnoreShield;
		IgnoreDefense = other.IgnoreDefense;
		FromOwner = other.FromOwner;
	}

	public IOEffectActionLeech(BinaryReader reader) : base((byte)EffectActionType.Leech, reader)
	{
		ushort version = reader.ReadUInt16();
		DamageType = reader.ReadByte();
		IgnoreShield = reader.ReadBoolean();
		IgnoreDefense = reader.ReadBoolean();
		FromOwner = reader.ReadBoolean();
	}

	public byte DamageType { get; private set; }
	public bool IgnoreShield { get; private set; }
	public bool IgnoreDefense { get; private set; }
	public bool FromOwner { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(DamageType);
		writer.Write(IgnoreShield);
		writer.Write(IgnoreDefense);
		writer.Write(FromOwner);
	}
}
