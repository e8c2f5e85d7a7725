/*
 * Serializes a scroll card: the base action card's data first, then this class's version number,
 * read back in the same order.
 */
using System.IO;

public class IOScrollCard : IOActionCard
{
	private const ushort VERSION = 1;

	public IOScrollCard(ScrollCard card)
		: base(card)
	{
	}

	public IOScrollCard(BinaryReader reader)
		: base(reader)
	{
		ushort version = reader.ReadUInt16();
	}

	public override byte Type
	{
		get { return (byte) CardType.Scroll; }
	}

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
	}
}
