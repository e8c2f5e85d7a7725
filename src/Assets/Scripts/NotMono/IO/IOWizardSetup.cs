/*
 * Binary form of a wizard's loadout: a wizard ID plus arrays of spell and item cards. Empty slots
 * are kept as nulls and written as a false flag. Read branches on the stored layout number and
 * parses, then discards, card blocks it no longer keeps, so the stream stays aligned. After
 * reading, one of the two Init overloads turns IDs into objects: the parameterless one fetches
 * existing cards from the global inventory by InventoryID, while Init(GameData) builds new card
 * objects from the saved data.
 */
using System.IO;
using UnityEngine;

public class IOWizardSetup : IReadable, IWritable
{
	/// <summary>
	/// Current layout number. Read compares the stored number against it to parse streams written
	/// with lower numbers.
	/// </summary>
	private const ushort VERSION = 4;

	public IOWizardSetup()
	{
		IOSpellCards = new IOSpellCard[0];
		IOItemCards = new IOActionCard[0];
		SpellCards = new SpellCard[0];
		ItemCards = new ActionCard[0];
	}

	public IOWizardSetup(WizardSetup wizardSetup)
	{
		Wizard = wizardSetup.Wizard;
		// Without a wizard, WizardID keeps its default of 0.
		if (Wizard != null)
		{
			WizardID = Wizard.ID;
		}
		SpellCards = new SpellCard[wizardSetup.SpellCards.Length];
		IOSpellCards = new IOSpellCard[SpellCards.Length];
		for (int i = 0; i < wizardSetup.SpellCards.Length; i++)
		{
			SpellCard spell = wizardSetup.SpellCards[i];
			IOSpellCard io = spell != null ? new IOSpellCard(spell) : null;
			SpellCards[i] = spell;
			IOSpellCards[i] = io;
		}
		ItemCards = new ActionCard[wizardSetup.ItemCards.Length];
		IOItemCards = new IOActionCard[ItemCards.Length];
		for (int i = 0; i < wizardSetup.ItemCards.Length; i++)
		{
			ActionCard item = wizardSetup.ItemCards[i];
			// IOCard.Create picks the card's serializer type. A result that is not an IOActionCard
			// becomes null through the as cast.
			IOActionCard io = item != null ? IOCard.Create(item) as IOActionCard : null;
			ItemCards[i] = item;
			IOItemCards[i] = io;
		}
	}

	/// <summary>
	/// The arrays are assigned, not copied, so this object and other share the same card arrays.
	/// </summary>
	public IOWizardSetup(IOWizardSetup other)
		: this()
	{
		Wizard = other.Wizard;
		WizardID = other.WizardID;
		IOSpellCards = other.IOSpellCards;
		IOItemCards = other.IOItemCards;
		SpellCards = other.SpellCards;
		ItemCards = other.ItemCards;
	}

	public IOWizardSetup(BinaryReader reader)
		: this()
	{
		Read(reader);
	}

	public int WizardID { get; private set; }

	public IOSpellCard[] IOSpellCards { get; private set; }

	public IOActionCard[] IOItemCards { get; private set; }

	public CreatureData Wizard { get; private set; }

	public SpellCard[] SpellCards { get; private set; }

	public ActionCard[] ItemCards { get; private set; }

	public void Write(BinaryWriter writer)
	{
		writer.Write(VERSION);
		writer.Write(WizardID);
		// Slot counts are single bytes and each slot carries a presence flag, so null slots keep
		// their positions when read back.
		writer.Write((byte) IOSpellCards.Length);
		foreach (IOSpellCard io in IOSpellCards)
		{
			writer.Write(io != null);
			if (io != null)
			{
				io.Write(writer);
			}
		}
		writer.Write((byte) IOItemCards.Length);
		foreach (IOActionCard io in IOItemCards)
		{
			writer.Write(io != null);
			if (io != null)
			{
				io.Write(writer);
			}
		}
	}

	public void Read(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		WizardID = reader.ReadInt32();
		byte iospellCardCount;
		// Version 1 streams begin with an extra card list that is parsed only to move the reader
		// past it.
		if (version < 2)
		{
			iospellCardCount = reader.ReadByte();
			for (int i = 0; i < iospellCardCount; i++)
			{
				IOCard.Create(reader);
			}
		}
		iospellCardCount = reader.ReadByte();
		IOSpellCards = new IOSpellCard[iospellCardCount];
		for (int i = 0; i < iospellCardCount; i++)
		{
			// Up to version 2 slots carry no presence flag, and every slot is read as a card.
			bool exists = version <= 2;
			if (version > 2)
			{
				exists = reader.ReadBoolean();
			}
			IOSpellCard io = exists ? IOCard.Create(reader) as IOSpellCard : null;
			IOSpellCards[i] = io;
		}
		// Below version 4, two more card lists follow. They are read and discarded, and
		// IOItemCards is left unchanged, which means the empty array when reached through the
		// reader constructor.
		if (version < 4)
		{
			iospellCardCount = reader.ReadByte();
			for (int i = 0; i < iospellCardCount; i++)
			{
				bool exists = version <= 2;
				if (version > 2)
				{
					exists = reader.ReadBoolean();
				}
				if (exists)
				{
					IOCard.Create(reader);
				}
			}
		}
		if (version < 4)
		{
			iospellCardCount = reader.ReadByte();
			for (int i = 0; i < iospellCardCount; i++)
			{
				bool exists = version <= 2;
				if (version > 2)
				{
					exists = reader.ReadBoolean();
				}
				if (exists)
				{
					IOCard.Create(reader);
				}
			}
		}
		if (version >= 4)
		{
			iospellCardCount = reader.ReadByte();
			IOItemCards = new IOActionCard[iospellCardCount];
			for (int i = 0; i < iospellCardCount; i++)
			{
				bool exists = reader.ReadBoolean();
				IOActionCard io = exists ? IOCard.Create(reader) as IOActionCard : null;
				IOItemCards[i] = io;
			}
		}
	}

	public void Init()
	{
		Wizard = GameResources.GetWizard(WizardID);
		SpellCards = new SpellCard[IOSpellCards.Length];
		for (int i = 0; i < IOSpellCards.Length; i++)
		{
			SpellCard spell = null;
			IOSpellCard io = IOSpellCards[i];
			if (io != null)
			{
				// A card that is missing from the inventory, or is of another type, leaves the
				// slot null.
				spell = Game.Inventory.GetCard(io.InventoryID) as SpellCard;
			}
			SpellCards[i] = spell;
		}
		ItemCards = new ActionCard[IOItemCards.Length];
		for (int i = 0; i < IOItemCards.Length; i++)
		{
			ActionCard item = null;
			IOCard io = IOItemCards[i];
			if (io != null)
			{
				item = Game.Inventory.GetCard(io.InventoryID) as ActionCard;
			}
			ItemCards[i] = item;
		}
	}

	public void Init(GameData data)
	{
		Wizard = data.GetCreature(WizardID);
		SpellCards = new SpellCard[IOSpellCards.Length];
		for (int i = 0; i < IOSpellCards.Length; i++)
		{
			SpellCard spell = null;
			IOSpellCard io = IOSpellCards[i];
			if (io != null)
			{
				// Each saved card is initialised against the data and wrapped in a new card
				// object, so no inventory lookup is involved.
				io.Init(data);
				spell = new SpellCard(io);
			}
			SpellCards[i] = spell;
		}
		ItemCards = new ActionCard[IOItemCards.Length];
		for (int i = 0; i < IOItemCards.Length; i++)
		{
			ActionCard item = null;
			IOActionCard io = IOItemCards[i];
			if (io != null)
			{
				io.Init(data);
				item = Card.Create(io) as ActionCard;
			}
			ItemCards[i] = item;
		}
	}
}
