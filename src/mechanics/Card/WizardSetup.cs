/*
 * Holds the spell and item cards equipped on one wizard, in arrays sized to that wizard's slot
 * counts, and saves and loads them as files keyed by wizard ID through IOWizardSetup. Other
 * methods look up cards by InventoryID, list candidate cards for a slot, and total the equipped
 * power cost. RefreshSpellCards refills the spell slots from Game.Inventory, using the slot
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class WizardSetup
{
  [SerializeField] private CreatureData _wizard;
	[SerializeField] private SpellCard[] _spellCards;
	[SerializeField] private ActionCard[] _itemCards;

	public WizardSetup ()
	{
		_wizard = null;
		_spellCards = new SpellCard[0];
    _itemCards = new ActionCard[0];
	}

	/// <summary>
	/// With a null wizard, both arrays stay empty from the chained constructor.
	/// </summary>
	public WizardSetup (CreatureData wizard):this()
	{
		_wizard = wizard;

		if (_wizard != null)
		{
			_spellCards = new SpellCard[_wizard.SpellSlotCount];
			_itemCards = new ActionCard[wizard.ItemSlotCount];
		}
	}

	/// <summary>
	/// Saved cards beyond the wizard's current slot counts are dropped, and missing ones leave null
	/// slots.
	/// </summary>
	public WizardSetup (IOWizardSetup io):this()
	{
		_wizard = io.Wizard;

		if (_wizard != null)
		{
		  _spellCards = new SpellCard[_wizard.SpellSlotCount];
      _itemCards = new ActionCard[_wizard.ItemSlotCount];
		}

		for (int i = 0; i < _spellCards.Length && i < io.SpellCards.Length; ++i)
		{
			_spellCards[i] = io.SpellCards[i];
		}
    for (int i = 0; i < _itemCards.Length && i < io.ItemCards.Length; ++i)
    {
      _itemCards[i] = io.ItemCards[i];
      // A SpellCard found in an item slot is cleared, so item slots never hold spell cards.
      if (_itemCards[i] is SpellCard)
      { // this is critical in case we have migrated items from spell cards to shields, etc 
          _itemCards[i] = null;
      }
    }
  }

  public CreatureData Wizard { get { return _wizard; } }
	public int WizardID { get { return (Wizard != null) ? Wizard.ID : 0; } }
	public SpellCard[] SpellCards { get { return _spellCards; } }
	public ActionCard[] ItemCards { get { return _itemCards; } }
	
	public static WizardSetup Load(CreatureData wizard, int playerID = 1)
	{
        if (wizard == null)
        {
            return null;
        }
        
		// The file name depends only on the wizard's ID, which is the same path that Save writes.
		string path = string.Format("wizard_{0}.setup", wizard.ID);

		IOWizardSetup io = IOFile.Read<IOWizardSetup>(path);

		if (io != null)
		{
		  // Init runs before the copy constructor reads the loaded data.
		  io.Init();
			WizardSetup setup = new WizardSetup(io);
			return setup;
		}

		// When there is no saved file, the setup comes back with empty slots sized for this
		// wizard.
		return new WizardSetup(wizard);
	}

	public void Save()
	{
		if (Wizard == null)
		{
			return;
		}

		string path = string.Format("wizard_{0}.setup", WizardID);

		IOWizardSetup io = new IOWizardSetup(this);
		
		IOFile.Write<IOWizardSetup>(path, io);
	}

  /// <summary>
  /// Matches by InventoryID rather than by reference and returns the first slot found.
  /// </summary>
  public int SlotIndexOf(SpellCard card)
  {
    if (card == null)
    {
      return -1;
    }

    for (int i = 0; i < _spellCards.Length; ++i)
    {
      if (_spellCards[i] != null && _spellCards[i].InventoryID == card.InventoryID)
      {
        return i;
      }
    }

    return -1;
  }

  public int SlotIndexOf(ActionCard card)
  {
    if (card == null)
    {
      return -1;
    }

    for (int i = 0; i < _itemCards.Length; ++i)
    {
      if (_itemCards[i] != null && _itemCards[i].InventoryID == card.InventoryID)
      {
        return i;
      }
    }

    return -1;
  }

  public List<SpellCard> GetAvailableCards(int slot, List<SpellCard> spellCards)
  {
    // A card is a candidate if its action is in the wizard's action list and it is not equipped in
    // any slot, or if it already sits in this slot. For example, a card equipped in slot 2 is
    // offered for slot 2 but not for slot 0.
    List<SpellCard> availableSpells = spellCards.Where((c) => (
        (
          c != null && c.Action != null
          && Wizard.Actions.Find((ActionData a) => a.ID == c.Action.ID) != null
          && SlotIndexOf(c) == -1
        )
        || SlotIndexOf(c) == slot
        )).ToList();

	  return availableSpells;
  }

  public List<ActionCard> GetAvailableCards(int slot, List<ActionCard> itemCards)
  {
    // Item candidates have no wizard check, only the slot rule.
    List<ActionCard> availableSpells = itemCards.Where((c) => (SlotIndexOf(c) == -1 || SlotIndexOf(c) == slot)).ToList();
      
    return availableSpells;
  }

  public int GetScrollCount(ScrollCard scroll)
  {
    return ItemCards.Count((c) => c is ScrollCard && (c as ScrollCard).Action.ID == scroll.Action.ID);
  }

	public ActionCard GetCard(int inventoryID)
	{
	  // An InventoryID of 0 is treated as no card. Spell slots are searched before item slots.
	  if (inventoryID == 0)
	  {
	    return null;
	  }
	    
		foreach (SpellCard card in SpellCards)
		{
			if (card != null && card.InventoryID == inventoryID)
			{
				return card;
			}
		}

		foreach (ActionCard card in ItemCards)
		{
			if (card != null && card.InventoryID == inventoryID)
			{
				return card;
			}
		}

		return null;
	}

  public int GetTotalPowerCost()
  {
    int cost = 0;

    foreach (SpellCard card in SpellCards)
    {
      if (card != null)
      {
          cost += card.PowerCost;
      }
    }

    foreach (ActionCard card in ItemCards)
    {
      if (card != null)
      {
          cost += card.PowerCost;
      }
    }

    return cost;
  }

	public List<Card> GetLoreSpells()
	{
	  List<Card> spells = new List<Card>();

	  if (Wizard == null)
	  {
	    return spells;
	  }

    // get all lore spells, owned ones from the inventory
    PlayerInventory inventory = Game.Inventory;
    List<ActionData> loreActions = Wizard.Actions;
	  // Sorts by ascending tier, in place, on the list that Actions returns.
	  loreActions.Sort((a1, a2) => a1.Tier.CompareTo(a2.Tier));

    foreach (ActionData action in loreActions)
    {
      Card card;

      // Owned spells are reused from the inventory, and the rest get a fresh card so they can
      // still be shown.
      if (inventory.HasSpell(action))
      {
        card = inventory.GetSpell(action.ID);
      }
      else
      {
        card = Card.Create(action, CardType.Spell);
      }

      spells.Add(card);
    }

    return spells;
	}

	public List<Card> GetItems()
	{
		List<Card> items = new List<Card>();

		if (Wizard == null)
		{
			return items;
		}

		// The result always has ItemSlotCount entries, with null standing for an empty slot.
		for (int i = 0; i < Wizard.ItemSlotCount; ++i)
		{
		  if (i < ItemCards.Length && ItemCards[i] != null)
		  {
				items.Add(ItemCards[i]);
			}
		  else
		  {
		    items.Add(null);
		  }
    }

		return items;
	}

  public Card GetCataclysmCard()
  {
    if (Wizard == null || Wizard.GrandMagicAction == null)
    {
      return null;
    }

    Card card = Card.Create(Wizard.GrandMagicAction, CardType.Spell);

    return card;
  }

  /// <summary>
  /// Slots are filled in order, and each takes the first candidate from the inventory. Because
  /// earlier slots are already assigned, slot 1 skips the card that slot 0 just took.
  /// </summary>
  public void RefreshSpellCards()
  {
    List<SpellCard> availableSpells = Game.Inventory.SpellCards;

    for (int i = 0; i < SpellCards.Length; ++i)
    {
      List<SpellCard> unequipped = GetAvailableCards(i, availableSpells);

      SpellCards[i] = unequipped.FirstOrDefault();
    }
  }
}
