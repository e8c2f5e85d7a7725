using System.IO;

// The legacy save files c{campaignID}.save and <LastSaveGame>.save: a campaign and/or a game in progress.
// Game reads them once, takes them over into the savegame and deletes them.
public class IOGame : IReadable
{
	public IOCampaignInstance CampaignInstance { get; private set; }

	public IOGameInstance GameInstance { get; private set; }

	public void Read(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		CampaignInstance = reader.ReadBoolean() ? new IOCampaignInstance(reader) : null;
		GameInstance = reader.ReadBoolean() ? new IOGameInstance(reader) : null;
	}
}
