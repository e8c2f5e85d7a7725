/*
 * Binary form of a spell card that adds only its own version number after the IOActionCard fields,
 * under type code 2.
 */
using System.IO;

public class IOSpellCard : IOActionCard
{
	private const ushort VERSION = 1;

	public IOSpellCard(SpellCard card)
		: base(card)
	{
	}

	public IOSpellCard(BinaryReader reader)
		: base(reader)
	{
		ushort version = reader.ReadUInt16();
	}

	public override byte Type
	{
		get { return 2; }
	}

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
	}
}
