using System.Collections.Generic;
using System.IO;

// Table that controls how kill rewards are generated.
public class KillBonusTable
{
    // Default version for table.
    private const int DEFAULT_VERSION = 3;

    // Entries in the table.
    private readonly List<TableEntry> _entries = new List<TableEntry>();
    
    // Returns the version of the table.
    public int Version { get; private set; }

    // Returns the gold and warpstone bonus for killing the creature.
    public int GetKillBonus(CreatureInstance creature, CurrencyType currencyType)
    {
        // Loop through all entries
        foreach (TableEntry entry in _entries)
        {
            // The first matching entry wins, so an entry with a specific AssetID must come before
            // the AssetID 0 entry of the same type.
            if (entry.Matches(creature))
            {
                switch (currencyType)
                {
                    case CurrencyType.Gold:
                        // Random.Range with ints excludes its max, so +1 makes MaxGold inclusive.
                        // For example, 2..4 yields 2, 3 or 4.
                        return UnityEngine.Random.Range(entry.MinGold, entry.MaxGold + 1);

                    case CurrencyType.Warpstone:
                        return UnityEngine.Random.Range(entry.MinWarpstones, entry.MaxWarpstones + 1);

                    default:
                        // Any other currency type gives no kill bonus.
                        return 0;
                }
            }
        }
        
        // With no matching entry, or an empty table, the bonus is 0.
        return 0;
    }

    // Returns the gold bonus for killing the creature for the first time.
    public int GetFirstKillBonus(CreatureInstance creature, CurrencyType currencyType)
    {
        // Loop through all entries
        foreach (TableEntry entry in _entries)
        {
            if (entry.Matches(creature))
            {
                switch (currencyType)
                {
                    case CurrencyType.Gold:
                        // The flat first-kill bonus is added to a normal roll. For example,
                        // Spellcaster gold is 20 + 8..14, giving 28..34.
                        return entry.FirstKillGoldBonus + UnityEngine.Random.Range(entry.MinGold, entry.MaxGold + 1);

                    case CurrencyType.Warpstone:
                        return entry.FirstKillWarpstoneBonus + UnityEngine.Random.Range(entry.MinWarpstones, entry.MaxWarpstones + 1);

                    default:
                        return 0;
                }
            }
        }

        return 0;
    }

    // Loads the default table entries.
    public void LoadDefault()
    {
        // Set version
        Version = DEFAULT_VERSION;

        // Clear list
        _entries.Clear();

        // Add all entries
        _entries.Add(new TableEntry { CreatureType = CreatureType.Monster, MinGold = 2, MaxGold = 4, FirstKillGoldBonus = 4 });
        // Default entries leave AssetID 0, so they match every creature of that type. They also
        // leave the warpstone fields 0, so warpstone rolls return 0.
        _entries.Add(new TableEntry { CreatureType = CreatureType.Spellcaster, MinGold = 8, MaxGold = 14, FirstKillGoldBonus = 20 });
        _entries.Add(new TableEntry { CreatureType = CreatureType.Wizard, MinGold = 14, MaxGold = 24, FirstKillGoldBonus = 24 });
    }

    // Loads the kill bonus table.
    public void Load(BinaryReader reader)
    {
        // Read version
        Version = reader.ReadInt32();

        // Clear list
        _entries.Clear();

        // Read entries
        int count = reader.ReadInt32();
        // Fields are read in exactly the order Save writes them.
        for (int i = 0; i < count; i++)
        {
            // Every field is assigned before Add, because the local struct must be definitely
            // assigned.
            TableEntry entry;
            // CreatureType is stored in a single byte.
            entry.CreatureType = (CreatureType)reader.ReadByte();
            entry.AssetID = reader.ReadInt32();
            entry.MinGold = reader.ReadInt32();
            entry.MaxGold = reader.ReadInt32();
            entry.MinWarpstones = reader.ReadInt32();
            entry.MaxWarpstones = reader.ReadInt32();
            entry.FirstKillGoldBonus = reader.ReadInt32();
            entry.FirstKillWarpstoneBonus = reader.ReadInt32();

            // Entries are still read when Version < 3, so the reader ends after the table even
            // though LoadDefault then replaces them.
            _entries.Add(entry);
        }

        // Check if past version
        if (Version < 3)
            LoadDefault();
    }

    // Saves the kill bonus table.
    public void Save(BinaryWriter writer)
    {
        // Write version
        writer.Write(Version);

        // Write entries
        writer.Write(_entries.Count);
        // Each entry is a 1-byte type followed by seven Int32s, 29 bytes in all. Load must use the
        // same order.
        foreach (TableEntry entry in _entries)
        {
            // CreatureType values must fit in a byte to round-trip.
            writer.Write((byte)entry.CreatureType);
            writer.Write(entry.AssetID);
            writer.Write(entry.MinGold);
            writer.Write(entry.MaxGold);
            writer.Write(entry.MinWarpstones);
            writer.Write(entry.MaxWarpstones);
            writer.Write(entry.FirstKillGoldBonus);
            writer.Write(entry.FirstKillWarpstoneBonus);
        }
    }

    // Table information.
    private struct TableEntry
    {
        public CreatureType CreatureType;
        public int AssetID;
        public int MinGold;
        public int MaxGold;
        public int MinWarpstones;
        public int MaxWarpstones;
        public int FirstKillGoldBonus;
        public int FirstKillWarpstoneBonus;

        // Returns true if the data matches the table.
        public bool Matches(CreatureData creature)
        {
            // Check for null
            if (creature == null)
                return false;
            
            // Check type and asset ID
            if (CreatureType != creature.Type)
                return false;
            // An AssetID of 0 acts as a wildcard for any creature ID of the matching type.
            if (AssetID != 0 && AssetID != creature.ID)
                return false;

            // We matched
            return true;
        }

        // Returns true if the instance matches the table.
        public bool Matches(CreatureInstance creature)
        {
            // A null instance never matches. Null Data is rejected by the other overload.
            return creature != null && Matches(creature.Data);
        }
    }
}
