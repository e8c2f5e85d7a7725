/*
 * Saves a blast effect action. After the base record it writes its own version and one flag,
 * Damage, and the reader constructor reads them back in the same order.
 */
using System.IO;

public class IOEffectActionBlast : IOEffectAction
{
	private const ushort VERSION = 1;

	public IOEffectActionBlast(EffectActionBlast action) : base(action)
	{
		Damage = action.Damage;
	}

	public IOEffectActionBlast(IOEffectActionBlast other) : base(other)
	{
		Damage = other.Damage;
	}

	public IOEffectActionBlast(BinaryReader reader) : base((byte)EffectActionType.Blast, reader)
	{
		ushort version = reader.ReadUInt16();
		Damage = reader.ReadBoolean();
	}

	public bool Damage { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(Damage);
	}
}
