using System.Collections.Generic;
using System.IO;

// Table that overrides the attributes of creatures (wizards and monsters) by their asset ID.
public class CreatureAttributesTable
{
    // Default version for table.
    private const int DEFAULT_VERSION = 1;

    // Entries in the table.
    private readonly List<TableEntry> _entries = new List<TableEntry>();

    // Returns the version of the table.
    public int Version { get; private set; }

    // Returns the attributes set for the creature, or null if the table has none for it.
    public CreatureAttributes GetStats(CreatureData creature)
    {
        if (creature == null)
            return null;

        // Loop through all entries
        foreach (TableEntry entry in _entries)
        {
            if (entry.CreatureID == creature.ID)
                return entry.Attributes;
        }

        return null;
    }

    // Loads the default table entries.
    public void LoadDefault()
    {
        // Set version
        Version = DEFAULT_VERSION;

        // Clear list: by default every creature keeps the attributes of its data asset
        _entries.Clear();
    }

    // Loads the creature attributes table.
    public void Load(BinaryReader reader)
    {
        // Read version
        Version = reader.ReadInt32();

        // Clear list
        _entries.Clear();

        // Read entries
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            TableEntry entry;
            entry.CreatureID = reader.ReadInt32();
            IOCreatureAttributes io = new IOCreatureAttributes(reader);
            entry.Attributes = new CreatureAttributes(io);

            _entries.Add(entry);
        }

        // Check if past version
        if (Version < DEFAULT_VERSION)
            LoadDefault();
    }

    // Saves the creature attributes table.
    public void Save(BinaryWriter writer)
    {
        // Write version
        writer.Write(Version);

        // Write entries
        writer.Write(_entries.Count);
        foreach (TableEntry entry in _entries)
        {
            writer.Write(entry.CreatureID);
            IOCreatureAttributes io = new IOCreatureAttributes(entry.Attributes);
            io.Write(writer);
        }
    }

    // Table information.
    private struct TableEntry
    {
        public int CreatureID;
        public CreatureAttributes Attributes;
    }
}
