using System.Collections.Generic;
using System.IO;

// Table that controls the gold value of cards (their price and sell value).
public class CardValueTable
{
    // Default version for table.
    private const int DEFAULT_VERSION = 1;

    // Entries in the table.
    private readonly List<TableEntry> _entries = new List<TableEntry>();

    // Returns the version of the table.
    public int Version { get; private set; }

    // Returns the gold value of the card.
    public int GetValue(Card card)
    {
        if (card == null)
            return 0;

        // Loop through all entries
        foreach (TableEntry entry in _entries)
        {
            if (entry.CardType == card.Type && entry.Rarity == card.Rarity)
                return entry.Value;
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

        // Add all entries: a base value per card type, doubled by each rarity step
        var rarities = new[] { CardRarity.Common, CardRarity.Rare, CardRarity.Epic, CardRarity.Legendary, CardRarity.Mythic };
        for (int i = 0; i < rarities.Length; i++)
        {
            int multiplier = 1 << i;
            _entries.Add(new TableEntry { CardType = CardType.Spell, Rarity = rarities[i], Value = 40 * multiplier });
            _entries.Add(new TableEntry { CardType = CardType.Scroll, Rarity = rarities[i], Value = 10 * multiplier });
            _entries.Add(new TableEntry { CardType = CardType.MagicItem, Rarity = rarities[i], Value = 50 * multiplier });
            _entries.Add(new TableEntry { CardType = CardType.Monster, Rarity = rarities[i], Value = 20 * multiplier });
            _entries.Add(new TableEntry { CardType = CardType.Ability, Rarity = rarities[i], Value = 10 * multiplier });
        }
    }

    // Loads the card value table.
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
            entry.CardType = (CardType)reader.ReadByte();
            entry.Rarity = (CardRarity)reader.ReadByte();
            entry.Value = reader.ReadInt32();

            _entries.Add(entry);
        }

        // Check if past version
        if (Version < DEFAULT_VERSION)
            LoadDefault();
    }

    // Saves the card value table.
    public void Save(BinaryWriter writer)
    {
        // Write version
        writer.Write(Version);

        // Write entries
        writer.Write(_entries.Count);
        foreach (TableEntry entry in _entries)
        {
            writer.Write((byte)entry.CardType);
            writer.Write((byte)entry.Rarity);
            writer.Write(entry.Value);
        }
    }

    // Table information.
    private struct TableEntry
    {
        public CardType CardType;
        public CardRarity Rarity;
        public int Value;
    }
}
