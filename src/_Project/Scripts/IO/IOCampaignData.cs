/*
 * Holds only a campaign data id, written as a ushort version followed by an int32 and read back in
 * that same order.
 */
using System.IO;

public class IOCampaignData
{
    const ushort VERSION = 1;

    public IOCampaignData(CampaignData data)
    {
        ID = data.ID;
    }

    public IOCampaignData(BinaryReader reader)
    {
        Read(reader);
    }

    public int ID { get; private set; }

    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);
        writer.Write(ID);
    }

    private void Read(BinaryReader reader)
    {
        // The version is read to advance the stream but is not used.
        ushort version = reader.ReadUInt16();
        ID = reader.ReadInt32();
    }
}
