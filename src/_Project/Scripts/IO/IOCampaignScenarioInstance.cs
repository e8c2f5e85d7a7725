/*
 * Saves one scenario's progress: completion flags, kills made by each wizard, the wizards that
 * completed it, the wizards that earned the first-kill bonus, and the plunder packs opened. Write
 * always emits the version-6 layout. Read accepts older versions by reading only the fields each
 * version holds, and it leaves the rest false or empty. The lists here use int32 counts rather
 * than the byte or ushort counts of the other records.
 */
using System.Collections.Generic;
using System.IO;

public class IOCampaignScenarioInstance
{
    /// <summary>
    /// Pairs a wizard id with a reference to the creature that wizard killed, and the pair is
    /// written as the id followed by the reference's own block.
    /// </summary>
    public class KillEntry
    {
        public int WizardID;
        public IOCreatureInstanceRef KilledCreature;
    }

    /// <summary>
    /// Identifies one opened plunder pack by pack, level and spawn id, written as three int32
    /// values.
    /// </summary>
    public class PlunderPackEntry
    {
        public int PlunderPackID;
        public int LevelID;
        public int SpawnID;
    }

    const ushort VERSION = 6;

    public IOCampaignScenarioInstance(CampaignScenarioInstance scenario)
    {
        DataID = scenario.Data.ID;
        IsUnlocked = scenario.IsUnlocked;
        IsCompleted = scenario.IsCompleted;
        IsAllTilesExplored = scenario.IsAllTilesExplored;

        WizardKills = new List<KillEntry>();
        foreach (var kill in scenario.WizardKills)
        {
            KillEntry e = new KillEntry();
            e.WizardID = kill.WizardID;
            e.KilledCreature = new IOCreatureInstanceRef(kill.KilledCreature);
            WizardKills.Add(e);
        }

        CompletedWithWizards = new List<int>(scenario.CompletedWithWizards);
        FirstKillBonusCompletedWithWizards = new List<int>(scenario.CompletedFirstKillBonusWithWizards);

        PlunderPacksOpened = new List<PlunderPackEntry>();
        foreach(var p in scenario.PlunderPacksOpened)
        {
            PlunderPackEntry e = new PlunderPackEntry();
            e.PlunderPackID = p.PlunderPackID;
            e.LevelID = p.LevelID;
            e.SpawnID = p.SpawnID;
            PlunderPacksOpened.Add(e);
        }
    }

    public IOCampaignScenarioInstance(BinaryReader reader)
    {
        Read(reader);
    }

    /// <summary>
    /// Only here to denote deprecation
    /// </summary>
    [System.Obsolete]
    public bool IsUnlocked { get { return true; } private set { bool nothing = value; } }

    public int DataID { get; private set; }
    public bool IsCompleted { get; private set; }
    /// <summary>
    /// This is the only property with a public setter, so outside code can mark the scenario as
    /// fully explored.
    /// </summary>
    public bool IsAllTilesExplored { get; set; }
    public List<KillEntry> WizardKills { get; private set; }
    public List<int> CompletedWithWizards { get; private set; }
    public List<int> FirstKillBonusCompletedWithWizards { get; private set; }
    public List<PlunderPackEntry> PlunderPacksOpened { get; private set; }

    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);
        writer.Write(DataID);
        // IsUnlocked always returns true, but its byte is still written and read so the layout
        // keeps that slot.
        writer.Write(IsUnlocked);
        writer.Write(IsCompleted);
        writer.Write(IsAllTilesExplored);

        writer.Write(WizardKills.Count);
        foreach(var kill in WizardKills)
        {
            writer.Write(kill.WizardID);
            kill.KilledCreature.Write(writer);
        }

        writer.Write(CompletedWithWizards.Count);
        foreach(var id in CompletedWithWizards)
        {
            writer.Write(id);
        }

        writer.Write(FirstKillBonusCompletedWithWizards.Count);
        foreach (var id in FirstKillBonusCompletedWithWizards)
        {
            writer.Write(id);
        }

        writer.Write(PlunderPacksOpened.Count);
        foreach (var plunder in PlunderPacksOpened)
        {
            writer.Write(plunder.PlunderPackID);
            writer.Write(plunder.LevelID);
            writer.Write(plunder.SpawnID);
        }
    }

    private void Read(BinaryReader reader)
    {
        // A version-1 record holds only DataID and the two flags, so Read reaches the early return
        // with every list empty.
        ushort version = reader.ReadUInt16();
        DataID = reader.ReadInt32();
        IsUnlocked = reader.ReadBoolean();
        IsCompleted = reader.ReadBoolean();

        // This flag was added in version 6 and sits before the lists, so older records skip it and
        // it stays false.
        if (version >= 6)
        {
            IsAllTilesExplored = reader.ReadBoolean();
        }

        WizardKills = new List<KillEntry>();
        CompletedWithWizards = new List<int>();
        FirstKillBonusCompletedWithWizards = new List<int>();
        PlunderPacksOpened = new List<PlunderPackEntry>();

        // Versions below 2 end here, with all lists already created empty.
        if (version < 2)
        {
            return;
        }

        int killsCount = reader.ReadInt32();
        for (int i = 0; i < killsCount; ++i)
        {
            KillEntry k = new KillEntry();
            k.WizardID = reader.ReadInt32();
            k.KilledCreature = new IOCreatureInstanceRef(reader);
            WizardKills.Add(k);
        }

        int completedWithWizardsCount = reader.ReadInt32();
        for (int i = 0; i < completedWithWizardsCount; ++i)
        {
            int wizardID = reader.ReadInt32();
            CompletedWithWizards.Add(wizardID);
        }

        // The stream order is kills, completed wizards, first-kill wizards and then plunders,
        // while the versions added the plunders in 3 and the first-kill list in 4. A version-3
        // record therefore goes straight from completed wizards to plunders.
        if (version >= 4)
        {
            int firstKillBonusCompletedWithWizardsCount = reader.ReadInt32();
            for (int i = 0; i < firstKillBonusCompletedWithWizardsCount; ++i)
            {
                int wizardID = reader.ReadInt32();
                FirstKillBonusCompletedWithWizards.Add(wizardID);
            }
        }

        if (version >= 3)
        {
            int plundersCount = reader.ReadInt32();
            for (int i = 0; i < plundersCount; ++i)
            {
                PlunderPackEntry p = new PlunderPackEntry();
                p.PlunderPackID = reader.ReadInt32();

                // LevelID exists only from version 5, and older entries leave it as 0.
                if ( version >= 5 )
                {
                    p.LevelID = reader.ReadInt32();
                }
                
                p.SpawnID = reader.ReadInt32();

                // Entries from versions 3 and 4 are read to keep the stream aligned but are not
                // added. Only version-5-or-later entries, which carry a LevelID, are kept.
                if (version >= 5)
                {
                    PlunderPacksOpened.Add(p);
                }
            }
        }
    }
}
