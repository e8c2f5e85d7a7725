/*
 * Converts a Reward into IORewardItem records for saving and reads them back in the same order: a
 * version, a one-byte count, then each item.
 */
using System.Collections.Generic;
using System.IO;

public class IOReward
{
	private const ushort VERSION = 1;

	public IOReward(Reward reward)
	{
		Items = new List<IORewardItem>();
		foreach (RewardItem item in reward.Items)
		{
			// Null items are dropped, so the count written can be lower than the number of
			// Reward.Items.
			if (item != null)
			{
				Items.Add(new IORewardItem(item));
			}
		}
	}

	public IOReward(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		Items = new List<IORewardItem>();
		byte count = reader.ReadByte();
		for (int i = 0; i < count; i++)
		{
			Items.Add(new IORewardItem(reader));
		}
	}

	public List<IORewardItem> Items { get; private set; }

	public void Write(BinaryWriter writer)
	{
		writer.Write(VERSION);
		writer.Write((byte) Items.Count);
		foreach (IORewardItem item in Items)
		{
			item.Write(writer);
		}
	}
}
