/*
 * Saves a heal effect action under version 2. The heal type byte follows the version, and a
 * version 1 record has no heal type.
 */
using System.IO;

public class IOEffectActionHeal : IOEffectAction
{
	private const ushort VERSION = 2;

	public IOEffectActionHeal(EffectActionHeal action) : base(action)
	{
		Version = VERSION;
		HealType = action.HealType;
	}

	public IOEffectActionHeal(IOEffectActionHeal other) : base(other)
	{
		Version = other.Version;
		HealType = other.HealType;
	}

	public IOEffectActionHeal(BinaryReader reader) : base((byte)EffectActionType.Heal, reader)
	{
		Version = reader.ReadUInt16();
		// A version 1 record leaves HealType at its default, Normal. Write always writes version 2
		// with the type, so resaving an old record upgrades it.
		if (Version >= 2)
		{
			HealType = (EffectActionHealType)reader.ReadByte();
		}
	}

	// Version the heal was written with (the heal type is saved since version 2)
	public ushort Version { get; private set; }
	public EffectActionHealType HealType { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write((byte)HealType);
	}
}
