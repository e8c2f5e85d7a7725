/*
 * Snapshots a Savegame into IO records and writes or reads them in one fixed order: build version,
 * inventory, campaigns and an optional game in progress. The default constructor prepares an empty
 * instance for Read, which fills it from a stream. The Savegame constructor builds one to pass to
 * Write.
 */
using System.Collections.Generic;
using System.IO;

public class IOSavegame : IReadable, IWritable
{
	private const ushort VERSION = 1;

	public IOSavegame()
	{
		GameVersion = string.Empty;
		// Read needs this list to exist, because it clears and refills the list rather than
		// creating it.
		Campaigns = new List<IOCampaignInstance>();
	}

	public IOSavegame(Savegame savegame)
		: this()
	{
		GameVersionID = BuildInfo.VersionID;
		GameVersion = BuildInfo.Version;
		Inventory = new IOPlayerInventory(savegame.Inventory);

		foreach (CampaignInstance campaign in savegame.Campaigns)
		{
			if (campaign != null)
			{
				Campaigns.Add(new IOCampaignInstance(campaign));
			}
		}

		// A running game is saved as it is now; otherwise keep the one loaded and not yet resumed
		GameInstance = savegame.GameInstance != null ? new IOGameInstance(savegame.GameInstance) : savegame.IOGameInstance;
	}

	public int GameVersionID { get; private set; }

	public string GameVersion { get; private set; }

	public IOPlayerInventory Inventory { get; private set; }

	public List<IOCampaignInstance> Campaigns { get; private set; }

	public IOGameInstance GameInstance { get; private set; }

	public void Write(BinaryWriter writer)
	{
		writer.Write(VERSION);
		writer.Write(GameVersionID);
		writer.Write(GameVersion);
		Inventory.Write(writer);

		writer.Write(Campaigns.Count);
		foreach (IOCampaignInstance campaign in Campaigns)
		{
			campaign.Write(writer);
		}

		// A flag comes before the game in progress so that Read knows whether one follows; false
		// means no game was saved.
		writer.Write(GameInstance != null);
		if (GameInstance != null)
		{
			GameInstance.Write(writer);
		}
	}

	public void Read(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		GameVersionID = reader.ReadInt32();
		GameVersion = reader.ReadString();
		Inventory = new IOPlayerInventory(reader);

		Campaigns.Clear();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			Campaigns.Add(new IOCampaignInstance(reader));
		}

		GameInstance = reader.ReadBoolean() ? new IOGameInstance(reader) : null;
	}
}
