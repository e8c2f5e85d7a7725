using System.IO;

// The legacy save files c{campaignID}.save and <LastSaveGame>.save: a campaign and/or a game in progress.
// Game reads them once, takes them over into the savegame and deletes them.
public class IOGame : IReadable, IWritable
{
	private const ushort VERSION = 1;

	public IOGame()
	{
	}

	public IOGame(CampaignInstance campaign, GameInstance game)
	{
		CampaignInstance = campaign != null ? new IOCampaignInstance(campaign) : null;
		GameInstance = game != null ? new IOGameInstance(game) : null;
	}

	public IOGame(BinaryReader reader)
	{
		Read(reader);
	}

	public IOCampaignInstance CampaignInstance { get; private set; }

	public IOGameInstance GameInstance { get; private set; }

	public void Write(BinaryWriter writer)
	{
		writer.Write(VERSION);

		writer.Write(CampaignInstance != null);
		if (CampaignInstance != null)
		{
			CampaignInstance.Write(writer);
		}

		writer.Write(GameInstance != null);
		if (GameInstance != null)
		{
			GameInstance.Write(writer);
		}
	}

	public void Read(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		CampaignInstance = reader.ReadBoolean() ? new IOCampaignInstance(reader) : null;
		GameInstance = reader.ReadBoolean() ? new IOGameInstance(reader) : null;
	}
}
