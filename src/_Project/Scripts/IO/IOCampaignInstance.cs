/*
 * Saves a campaign as its data record, one record per non-null scenario and the id of the current
 * scenario. Write and Read walk the same order: the version, the data record, a byte count of
 * scenarios, each scenario, and then the current id as an int32.
 */
using System.Collections.Generic;
using System.IO;

public class IOCampaignInstance : IReadable, IWritable
{
    const ushort VERSION = 1;

    /// <summary>
    /// Leaves Data null, so Read must run before Write, because Write calls Data.Write.
    /// </summary>
    public IOCampaignInstance()
    {
        Scenarios = new List<IOCampaignScenarioInstance>();
    }

    public IOCampaignInstance(CampaignInstance campaign) : this()
    {
        Data = new IOCampaignData(campaign.Data);

        foreach (var scenario in campaign.Scenarios)
        {
            // Null scenarios are skipped, so the written count can be smaller than
            // campaign.Scenarios.
            if (scenario == null)
            {
                continue;
            }
            var ioScenario = new IOCampaignScenarioInstance(scenario);
            Scenarios.Add(ioScenario);
        }

        // 0 is stored when no scenario is current.
        CurrentScenarioID = campaign.CurrentScenario != null ? campaign.CurrentScenario.Data.ID : 0;
    }

    public IOCampaignInstance(BinaryReader reader) : this()
    {
        Read(reader);
    }

    public IOCampaignData Data { get; private set; }
    public List<IOCampaignScenarioInstance> Scenarios { get; private set; }
    public int CurrentScenarioID { get; private set; }

    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);
        Data.Write(writer);

        writer.Write((byte)Scenarios.Count);
        foreach (var scenario in Scenarios)
        {
            scenario.Write(writer);
        }

        writer.Write(CurrentScenarioID);
    }

    public void Read(BinaryReader reader)
    {
        ushort version = reader.ReadUInt16();

        Data = new IOCampaignData(reader);

        // The count is one byte, matching Write's cast. Read appends to Scenarios, so reading into
        // a filled instance keeps the old entries.
        byte arrayLength = reader.ReadByte();
        for (int i = 0; i < arrayLength; ++i)
        {
            var ioScenario = new IOCampaignScenarioInstance(reader);
            Scenarios.Add(ioScenario);
        }

        CurrentScenarioID = reader.ReadInt32();
    }
}
