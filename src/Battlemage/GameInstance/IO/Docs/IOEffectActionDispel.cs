/*
 * Saves a dispel effect action. After the base record it writes its version and the dispel type as
 * a byte value, and the reader constructor reads them back in the same order.
 */
using System.IO;

public class IOEffectActionDispel : IOEffectAction
{
	private const ushort VERSION = 1;

	public IOEffectActionDispel(EffectActionDispel action) : base(action)
	{
		DispelType = (byte)action.DispelType;
	}

	public IOEffectActionDispel(IOEffectActionDispel other) : base(other)
	{
		DispelType = other.DispelType;
	}

	public IOEffectActionDispel(BinaryReader reader) : base((byte)EffectActionType.Dispel, reader)
	{
		ushort version = reader.ReadUInt16();
		DispelType = reader.ReadByte();
	}

	public byte DispelType { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(DispelType);
	}
}
