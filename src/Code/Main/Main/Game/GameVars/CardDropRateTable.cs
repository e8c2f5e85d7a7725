using System.Collections.Generic;
using System.IO;
using System.Linq;

// Table that controls which cards plunder packs drop and how often.
public class CardDropRateTable
{
    // Default version for table.
    private const int DEFAULT_VERSION = 1;

    // Entries in the table.
    private readonly List<TableEntry> _entries = new List<TableEntry>();

    // Returns the version of the table.
    public int Version { get; private set; }

    // Returns a card of any drop type, picked by the drop rates.
    public Card GetCard()
    {
        return GetCard(_entries);
    }

    // Returns a card of the drop type, picked by the drop rates.
    public Card GetCard(CardDropType dropType)
    {
        return GetCard(_entries.Where(e => e.DropType == dropType).ToList());
    }

    // Loads the default table entries.
    public void LoadDefault()
    {
        // Set version
        Version = DEFAULT_VERSION;

        // Clear list
        _entries.Clear();

        // Add all entries
        _entries.Add(new TableEntry { DropType = CardDropType.Scroll, Rarity = CardRarity.Common, Rate = 60f });
        _entries.Add(new TableEntry { DropType = CardDropType.Scroll, Rarity = CardRarity.Rare, Rate = 20f });
        _entries.Add(new TableEntry { DropType = CardDropType.Scroll, Rarity = CardRarity.Epic, Rate = 8f });
        _entries.Add(new TableEntry { DropType = CardDropType.Scroll, Rarity = CardRarity.Legendary, Rate = 2f });
        _entries.Add(new TableEntry { DropType = CardDropType.Gold, Rate = 8f, MinAmount = 10, MaxAmount = 30 });
        _entries.Add(new TableEntry { DropType = CardDropType.Warpstone, Rate = 2f, MinAmount = 1, MaxAmount = 2 });
    }

    // Loads the card drop rate table.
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
            entry.DropType = (CardDropType)reader.ReadByte();
            entry.Rarity = (CardRarity)reader.ReadByte();
            entry.Rate = reader.ReadSingle();
            entry.MinAmount = reader.ReadInt32();
            entry.MaxAmount = reader.ReadInt32();

            _entries.Add(entry);
        }

        // Check if past version
        if (Version < DEFAULT_VERSION)
            LoadDefault();
    }

    // Saves the card drop rate table.
    public void Save(BinaryWriter writer)
    {
        // Write version
        writer.Write(Version);

        // Write entries
        writer.Write(_entries.Count);
        foreach (TableEntry entry in _entries)
        {
            writer.Write((byte)entry.DropType);
            writer.Write((byte)entry.Rarity);
            writer.Write(entry.Rate);
            writer.Write(entry.MinAmount);
            writer.Write(entry.MaxAmount);
        }
    }

    // Picks an entry by its rate and creates its card.
    private static Card GetCard(List<TableEntry> entries)
    {
        float total = entries.Sum(e => e.Rate);
        if (total <= 0f)
            return null;

        float roll = UnityEngine.Random.Range(0f, total);
        foreach (TableEntry entry in entries)
        {
            roll -= entry.Rate;
            if (roll < 0f)
                return entry.CreateCard();
        }

        return entries.Last(e => e.Rate > 0f).CreateCard();
    }

    // Table information.
    private struct TableEntry
    {
        public CardDropType DropType;
        public CardRarity Rarity;
        public float Rate;
        public int MinAmount;
        public int MaxAmount;

        // Creates the card the entry drops.
        public Card CreateCard()
        {
            switch (DropType)
            {
                case CardDropType.Scroll:
                    var rarity = Rarity;
                    var scrolls = GameResources.GetScrolls();
                    var ofRarity = scrolls.Where(s => s.SpellRarity == rarity).ToList();
                    if (ofRarity.Count > 0)
                        scrolls = ofRarity;
                    if (scrolls.Count == 0)
                        return null;
                    return Card.Create(scrolls[UnityEngine.Random.Range(0, scrolls.Count)], CardType.Scroll);

                case CardDropType.Gold:
                    return new ConsumableCard(ConsumableType.Gold, UnityEngine.Random.Range(MinAmount, MaxAmount + 1));

                case CardDropType.Warpstone:
                    return new ConsumableCard(ConsumableType.Warpstone, UnityEngine.Random.Range(MinAmount, MaxAmount + 1));

                default:
                    return null;
            }
        }
    }
}
