/*
 * Saves a damage effect action. After the base record come its version, the IgnoreShield flag and
 * OverrideDamageValue as a 32-bit integer, and the reader constructor reads them in that order.
 */
using System.IO;

public class IOEffectActionDamage : IOEffectAction
{
	private const ushort VERSION = 1;

	public IOEffectActionDamage(EffectActionDamage action) : base(action)
	{
		IgnoreShield = action.IgnoreShield;
		OverrideDamageValue = action.OverrideDamageValue;
	}

	public IOEffectActionDamage(IOEffectActionDamage other) : base(other)
	{
		IgnoreShield = other.IgnoreShield;
		OverrideDamageValue = other.OverrideDamageValue;
	}

	/// <summary>
	/// Create has already used up the type byte, so the type is passed to the base constructor,
	/// which reads the rest of the shared fields.
	/// </summary>
	public IOEffectActionDamage(BinaryReader reader) : base((byte)EffectActionType.Damage, reader)
	{
		ushort version = reader.ReadUInt16();
		IgnoreShield = reader.ReadBoolean();
		OverrideDamageValue = reader.ReadInt32();
	}

	public bool IgnoreShield { get; private set; }
	public int OverrideDamageValue { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(IgnoreShield);
		writer.Write(OverrideDamageValue);
	}
}
