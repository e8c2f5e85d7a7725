/*
 * Serializable snapshot of a PlayerInventory, built from a live inventory or read from a
 * BinaryReader, and written with Write. The layout is a ushort version, the campaign and wizard ID
 * lists, the cards, the container items, three more ID lists, then five ints and two bools. Each
 * list is preceded by its Int32 count. Read must consume the fields in exactly the order Write
 * produces them.
 */
using System.Collections.Generic;
using System.IO;

public class IOPlayerInventory : IReadable, IWritable
{
    /// <summary>
    /// Written first. Read reads it, but the layout does not depend on it.
    /// </summary>
    const ushort VERSION = 1;

    /// <summary>
    /// The lists start empty so the copy constructor and Read can fill them.
    /// </summary>
    public IOPlayerInventory()
    {
        CampaignIDs = new List<int>();
        WizardIDs = new List<int>();
        Cards = new List<IOCard>();
        ContainerItems = new List<IOContainerItem>();
        ReceivedRewardsFrom = new List<int>();
        UnlockedAssets = new List<int>();
        EncounteredCreatures = new List<int>();
    }

    public IOPlayerInventory(PlayerInventory inventory) : this()
    {
        foreach (var campaign in inventory.Campaigns)
        {
            CampaignIDs.Add(campaign.ID);
        }

        foreach (var wizard in inventory.Wizards)
        {
            WizardIDs.Add(wizard.ID);
        }

        foreach (var card in inventory.Cards)
        {
            // Null cards, and cards IOCard.Create returns null for, are skipped, so Write never
            // meets a null entry.
            var ioCard = card != null ? IOCard.Create(card) : null;
            if (ioCard != null)
            {
                Cards.Add(ioCard);
            }
        }

        foreach (var item in inventory.ContainerItems)
        {
            ContainerItems.Add(new IOContainerItem(item));
        }

        ReceivedRewardsFrom.AddRange(inventory.ReceivedRewardsFrom);
        UnlockedAssets.AddRange(inventory.UnlockedAssets);
        EncounteredCreatures.AddRange(inventory.EncounteredCreatures);

        Gold = inventory.Gold;
        Warpstones = inventory.Warpstones;
        NextInventoryID = inventory.NextInventoryID;
        DailyRewardDay = inventory.DailyRewardDay;
        TutorialStep = inventory.TutorialStep;
        HasCompletedTutorial = inventory.HasCompletedTutorial;
        HasReceivedIAPBonus = inventory.HasReceivedIAPBonus;
        // Set only after every field has been copied.
        IsValid = true;
    }

    public IOPlayerInventory(BinaryReader reader) : this()
    {
        Read(reader);
    }

    // False until the inventory has been taken from a PlayerInventory or read completely.
    public bool IsValid { get; private set; }

    public List<int> CampaignIDs { get; private set; }
    public List<int> WizardIDs { get; private set; }
    public List<IOCard> Cards { get; private set; }
    public List<IOContainerItem> ContainerItems { get; private set; }
    public List<int> ReceivedRewardsFrom { get; private set; }
    public List<int> UnlockedAssets { get; private set; }
    public List<int> EncounteredCreatures { get; private set; }

    public int Gold { get; private set; }
    public int Warpstones { get; private set; }
    public int NextInventoryID { get; private set; }
    public int DailyRewardDay { get; private set; }
    public int TutorialStep { get; private set; }
    public bool HasCompletedTutorial { get; private set; }
    public bool HasReceivedIAPBonus { get; private set; }

    public void Write(BinaryWriter writer)
    {
        // The order below is the file format; changing it breaks reading of existing data.
        writer.Write(VERSION);

        WriteIDs(writer, CampaignIDs);
        WriteIDs(writer, WizardIDs);

        // The count comes first, so Read knows how many cards follow.
        writer.Write(Cards.Count);
        foreach (var card in Cards)
        {
            card.Write(writer);
        }

        writer.Write(ContainerItems.Count);
        foreach (var item in ContainerItems)
        {
            item.Write(writer);
        }

        WriteIDs(writer, ReceivedRewardsFrom);
        WriteIDs(writer, UnlockedAssets);
        WriteIDs(writer, EncounteredCreatures);

        writer.Write(Gold);
        writer.Write(Warpstones);
        writer.Write(NextInventoryID);
        writer.Write(DailyRewardDay);
        writer.Write(TutorialStep);
        writer.Write(HasCompletedTutorial);
        writer.Write(HasReceivedIAPBonus);
    }

    public void Read(BinaryReader reader)
    {
        // Cleared first, so a read that throws part-way leaves the inventory marked invalid.
        IsValid = false;
        // Read to advance the stream; its value is not used.
        ushort version = reader.ReadUInt16();

        ReadIDs(reader, CampaignIDs);
        ReadIDs(reader, WizardIDs);

        // Cleared so reading into an existing instance replaces its cards instead of adding to
        // them.
        Cards.Clear();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            Cards.Add(IOCard.Create(reader));
        }

        ContainerItems.Clear();
        count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            ContainerItems.Add(new IOContainerItem(reader));
        }

        ReadIDs(reader, ReceivedRewardsFrom);
        ReadIDs(reader, UnlockedAssets);
        ReadIDs(reader, EncounteredCreatures);

        Gold = reader.ReadInt32();
        Warpstones = reader.ReadInt32();
        NextInventoryID = reader.ReadInt32();
        DailyRewardDay = reader.ReadInt32();
        TutorialStep = reader.ReadInt32();
        HasCompletedTutorial = reader.ReadBoolean();
        HasReceivedIAPBonus = reader.ReadBoolean();
        // Reached only when every field has been read.
        IsValid = true;
    }

    static void WriteIDs(BinaryWriter writer, List<int> ids)
    {
        // Example: [4, 7] is written as the count 2, then 4 and 7, which is 12 bytes.
        writer.Write(ids.Count);
        foreach (var id in ids)
        {
            writer.Write(id);
        }
    }

    static void ReadIDs(BinaryReader reader, List<int> ids)
    {
        // Cleared first, so the list holds exactly the IDs read.
        ids.Clear();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            ids.Add(reader.ReadInt32());
        }
    }
}
