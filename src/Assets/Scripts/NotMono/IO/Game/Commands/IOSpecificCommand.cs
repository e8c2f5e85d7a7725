/*
 * Binary form of a SpecificCommand that writes its subtype and random seed after the fields
 * written by IOGameCommand, with Type 3 identifying this command kind.
 */
using System.IO;

public class IOSpecificCommand : IOGameCommand
{
	private const ushort VERSION = 1;

	public IOSpecificCommand(SpecificCommand command)
		: base(command)
	{
		SpecificType = (byte) command.SpecificType;
		Seed = command.Seed;
	}

	public IOSpecificCommand(IOSpecificCommand other)
		: base(other)
	{
		SpecificType = other.SpecificType;
		Seed = other.Seed;
	}

	public IOSpecificCommand(BinaryReader reader)
		: base(reader)
	{
		// Read order matches Write: base fields first, then this class's version, the subtype byte
		// and the seed.
		ushort version = reader.ReadUInt16();
		SpecificType = reader.ReadByte();
		Seed = reader.ReadInt32();
	}

	public override byte Type
	{
		get { return 3; }
	}

	public byte SpecificType { get; private set; }

	public int Seed { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(SpecificType);
		writer.Write(Seed);
	}
}
