/*
 * Holds one reward item as plain numbers, with its type and rarity enums stored as single bytes.
 * It writes and reads them in one fixed order.
 */
using System.IO;

public class IORewardItem
{
	private const ushort VERSION = 1;

	public IORewardItem(RewardItem item)
	{
		Type = (byte) item.Type;
		Amount = item.Amount;
		AssetID = item.Asset != null ? item.Asset.ID : 0;
		Rarity = (byte) item.Rarity;
	}

	public IORewardItem(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		Type = reader.ReadByte();
		Amount = reader.ReadInt32();
		AssetID = reader.ReadInt32();
		Rarity = reader.ReadByte();
	}

	public byte Type { get; private set; }

	public int Amount { get; private set; }

	// ID of the creature, spell or creature ability rewarded; 0 for gold, warpstones and plunder packs.
	public int AssetID { get; private set; }

	public byte Rarity { get; private set; }

	public void Write(BinaryWriter writer)
	{
		// The reading constructor must take the fields in exactly this order: version, type,
		// amount, asset ID, rarity.
		writer.Write(VERSION);
		writer.Write(Type);
		writer.Write(Amount);
		writer.Write(AssetID);
		writer.Write(Rarity);
	}
}
