/*
 * Saves and restores the reactivate type of an effect action and keeps the version each instance
 * came from, so older data can still be read.
 */
using System.IO;

public class IOEffectActionReactivate : IOEffectAction
{
	private const ushort VERSION = 2;

	public IOEffectActionReactivate(EffectActionReactivate action) : base(action)
	{
		Version = VERSION;
		ReactivateType = action.ReactivateType;
	}

	public IOEffectActionReactivate(IOEffectActionReactivate other) : base(other)
	{
		Version = other.Version;
		ReactivateType = other.ReactivateType;
	}

	public IOEffectActionReactivate(BinaryReader reader) : base((byte)EffectActionType.Reactivate, reader)
	{
		Version = reader.ReadUInt16();
		// Data written before version 2 has no type byte, so ReactivateType keeps the enum's
		// default (zero) value.
		if (Version >= 2)
		{
			ReactivateType = (EffectActionReactivateType)reader.ReadByte();
		}
	}

	// Version the effect was written with (the reactivate type is saved since version 2)
	public ushort Version { get; private set; }
	public EffectActionReactivateType ReactivateType { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write((byte)ReactivateType);
	}
}
