using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System;
using GameAnalyticsSDK;

/// <summary>
/// This class represents all data that the player carries around (their inventory).
/// It includes their campaigns, wizards, and cards.
/// </summary>
public class PlayerInventory
{
    public const string FILE_NAME = "player.inventory";
	
	#region Events

    /// <summary>
    /// Called when the player gains or loses warpstones.
    /// </summary>
    public event Action<PlayerInventory, int> WarpstonesChanged;

    /// <summary>
    /// Called when the player gains or loses gold.
    /// </summary>
    public event Action<PlayerInventory, int> GoldChanged;

    /// <summary>
    /// Called when a card is added to this inventory.
    /// </summary>
    public event Action<PlayerInventory, Card> CardAdded;

    /// <summary>
    /// Called when a card is removed from this inventory.
    /// </summary>
    public event Action<PlayerInventory, Card> CardRemoved;

    /// <summary>
    /// Called when the persistent daily reward day is set.
    /// </summary>
    public event Action<PlayerInventory, int> DailyRewardDayChanged;

    /// <summary>
    /// Called when a campaign is added to this inventory.
    /// </summary>
    public event Action<PlayerInventory, CampaignData> CampaignAdded;

    /// <summary>
    /// Called when a campaign is removed from this inventory.
    /// </summary>
    public event Action<PlayerInventory, CampaignData> CampaignRemoved;

    /// <summary>
    /// Called when a container item is added to this inventory.
    /// </summary>
    public event Action<PlayerInventory, ContainerItem> ContainerItemAdded;

    #endregion
	
    #region Fields

    private readonly List<CampaignData> _campaigns;
    private readonly List<CreatureData> _wizards;
    private readonly List<Card> _cards;
    private readonly List<ContainerItem> _containerItems;

    /// <summary>
    /// Starts at 1 so that 0 can mean "no inventory ID yet", as the scroll branch in AddCard tests.
    /// Clear does not reset it, so IDs are never reused within one inventory.
    /// </summary>
    private int _nextInventoryID = 1;
    private int _gold;
    private int _warpstones;
    private readonly HashSet<int> _receivedRewardsFrom;
    private int _dailyRewardDay;

    #endregion

    /// <summary>
    /// Creates a new PlayerInventory with default settings.
    /// </summary>
    public PlayerInventory()
    {
        _campaigns = new List<CampaignData>();
        _wizards = new List<CreatureData>();
        _cards = new List<Card>();
        _containerItems = new List<ContainerItem>();
        _receivedRewardsFrom = new HashSet<int>();
        UnlockedAssets = new HashSet<int>();
        EncounteredCreatures = new HashSet<int>();
    }

    /// <summary>
    /// Chains to the default constructor first so every collection exists before Init fills it.
    /// </summary>
    public PlayerInventory(IOPlayerInventory io)
        : this()
    {
        Init(io);
    }

    /// <summary>
    /// The ID that the next added card or container item will receive, saved so loading can
    /// continue the sequence.
    /// </summary>
    public int NextInventoryID
    {
        get { return _nextInventoryID; }
    }

    // Campaigns, Wizards, and Cards

    /// <summary>
    /// A list of campaigns in this inventory.
    /// </summary>
    public ReadOnlyCollection<CampaignData> Campaigns
    {
        // The wrapper reads the live list, so it shows later changes, but callers cannot add or
        // remove through it.
        get { return _campaigns.AsReadOnly(); }
    }

    /// <summary>
    /// A list of wizards in this inventory.
    /// </summary>
    public ReadOnlyCollection<CreatureData> Wizards
    {
        get { return _wizards.AsReadOnly(); }
    }

    /// <summary>
    /// A list of all cards in this inventory.
    /// </summary>
    public ReadOnlyCollection<Card> Cards
    {
        get { return _cards.AsReadOnly(); }
    }

    /// <summary>
    /// A list of monster cards in this inventory.
    /// </summary>
    public List<MonsterCard> MonsterCards
    {
        // Each access builds a new list from _cards, skipping invalid cards, so HasSpell,
        // HasScroll and similar checks cost a full scan per call. A card whose Type disagrees with
        // its class comes out as null through the as cast.
        get { return _cards.Where(c => c.Type == CardType.Monster && c.IsValid).Select(card => card as MonsterCard).ToList(); }
    }

    /// <summary>
    /// A list of spell cards in this inventory.
    /// </summary>
    public List<SpellCard> SpellCards
    {
        get { return _cards.Where(c => c.Type == CardType.Spell && c.IsValid).Select(card => card as SpellCard).ToList(); }
    }

    /// <summary>
    /// A list of scroll cards in this inventory.
    /// </summary>
    public List<ScrollCard> ScrollCards
    {
        get { return _cards.Where(c => c.Type == CardType.Scroll && c.IsValid).Select(card => card as ScrollCard).ToList(); }
    }

    /// <summary>
    /// A list of magic item cards in this inventory.
    /// </summary>
    public List<MagicItemCard> MagicItemCards
    {
        get { return _cards.Where(c => c.Type == CardType.MagicItem && c.IsValid).Select(card => card as MagicItemCard).ToList(); }
    }

    /// <summary>
    /// A list of ability cards in this inventory.
    /// </summary>
    public List<AbilityCard> AbilityCards
    {
        get { return _cards.Where(c => c.Type == CardType.Ability && c.IsValid).Select(card => card as AbilityCard).ToList(); }
    }

    /// <summary>
    /// A list of consumable cards in this inventory.
    /// </summary>
    public List<ConsumableCard> ConsumableCards
    {
        get { return _cards.Where(c => c.Type == CardType.Consumable && c.IsValid).Select(card => card as ConsumableCard).ToList(); }
    }

    /// <summary>
    /// A list of item cards in this inventory.
    /// </summary>
    public List<ActionCard> ItemCards
    {
        // Scrolls and magic items together, both exposed as ActionCard.
        get { return _cards.Where(c => (c.Type == CardType.Scroll || c.Type == CardType.MagicItem) && c.IsValid).Select(card => card as ActionCard).ToList(); }
    }

    // Container Items

    public ReadOnlyCollection<ContainerItem> ContainerItems
    {
        get { return _containerItems.AsReadOnly(); }
    }

    public bool HasEmptyContainerItem
    {
        // True when some container holds no magic item.
        get { return _containerItems.Any(ci => ci.MagicItem == null); }
    }

    #region Currency and Items

    /// <summary>
    /// Gets or sets the amount of gold. Gold is clamped between 0 and 1,000,000.
    /// </summary>
    public int Gold
    {
        get { return _gold; }
        set
        {
            // The value is clamped before it is compared, so the event reports the real change.
            // With 999,900 gold, adding 500 stores 1,000,000 and reports +100. Setting a value
            // equal to the current one raises nothing.
            value = Mathf.Clamp(value, 0, 1000000);

            if (_gold != value)
            {
                int changed = value - _gold;
                _gold = value;

                if (GoldChanged != null)
                    GoldChanged(this, changed);
            }
        }
    }

    /// <summary>
    /// Gets or sets the amount of warpstones. Warpstones are clamped between 0 and 1,000,000.
    /// </summary>
    public int Warpstones
    {
        get { return _warpstones; }
        set
        {
            // Same rule as Gold. With 3 warpstones, subtracting 10 stores 0 and reports -3.
            value = Mathf.Clamp(value, 0, 1000000);

            if (_warpstones != value)
            {
                int changed = value - _warpstones;
                _warpstones = value;

                if (WarpstonesChanged != null)
                    WarpstonesChanged(this, changed);
            }
        }
    }

    /// <summary>
    /// Gets the file path to where this player inventory is saved on the current platform.
    /// </summary>
    public string FilePath
    {
        // Joined with a forward slash onto the platform's persistent data folder.
        get { return string.Format("{0}/{1}", Application.persistentDataPath, FILE_NAME); }
    }

    #endregion
	
    #region Rewards

    /// <summary>
    /// A unique list of level IDs that the player has recieved rewards for.
    /// </summary>
    public HashSet<int> ReceivedRewardsFrom
    {
        // This is the live set, so changes made through it are saved but bypass SetReceivedReward.
        get { return _receivedRewardsFrom; }
    }

    /// <summary>
    /// Gets or sets the current daily reward day.
    /// </summary>
    public int DailyRewardDay
    {
        get { return _dailyRewardDay; }
        set
        {
            if (_dailyRewardDay != value)
            {
                _dailyRewardDay = value;

                // Unlike Gold and Warpstones, this passes the new day rather than a difference.
                if (DailyRewardDayChanged != null)
                    DailyRewardDayChanged(this, _dailyRewardDay);
            }
        }
    }

    public int TutorialStep { get; set; }

    public bool HasCompletedTutorial { get; set; }

    public bool HasReceivedIAPBonus { get; set; }

    public HashSet<int> UnlockedAssets { get; private set; }

    public HashSet<int> EncounteredCreatures { get; private set; }

    #endregion
	
    #region Campaigns

    public void AddCampaign(int campaignID)
    {
        CampaignData campaign = GameResources.GetCampaign(campaignID);

        if (campaign != null)
            AddCampaign(campaign);
        else
            Debug.LogError("Campaign not found: " + campaignID);
    }

    /// <summary>
    /// Adds a campaign to this inventory.
    /// </summary>
    /// <param name="campaign"></param>
	public void AddCampaign(CampaignData campaign)
    {
        // Campaigns are unique by ID, so adding one already held does nothing and raises no event.
        if (campaign == null || HasCampaign(campaign))
            return;

        _campaigns.Add(campaign);

        if (CampaignAdded != null)
            CampaignAdded(this, campaign);
    }

    /// <summary>
    /// Removes a campaign from this inventory.
    /// </summary>
    /// <param name="campaign"></param>
    public void RemoveCampaign(CampaignData campaign)
    {
        if (campaign == null || !HasCampaign(campaign))
            return;

        _campaigns.Remove(campaign);

        if (CampaignRemoved != null)
            CampaignRemoved(this, campaign);
    }

    /// <summary>
    /// Removes a campaign from this inventory.
    /// </summary>
    /// <param name="id"></param>
	public void RemoveCampaign(int id)
	{
        RemoveCampaign(GetCampaign(id));
	}

    /// <summary>
    /// Gets a campaign by its id.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public CampaignData GetCampaign(int id)
    {
        return _campaigns.Find(c => c.ID == id);
    }

    /// <summary>
    /// Determines whether this inventory has a campaign with a specified id.
    /// </summary>
    /// <param name="campaignID"></param>
    /// <returns></returns>
    public bool HasCampaign(int campaignID)
    {
        // ID 0 never counts as owned.
        if (campaignID == 0)
            return false;

        return _campaigns.Any(c => c.ID == campaignID);
    }

    /// <summary>
    /// Determines whether this inventory has a specified campaign.
    /// </summary>
    /// <param name="campaign"></param>
    /// <returns></returns>
    public bool HasCampaign(CampaignData campaign)
    {
        if (campaign == null)
            return false;

        return HasCampaign(campaign.ID);
    }

    #endregion

    #region Wizards

    /// <summary>
    /// Adds a wizard to this inventory.
    /// </summary>
    /// <param name="wizardID"></param>
    public void AddWizard(int wizardID)
    {
        // Returning here means a second add by ID does not even attempt the starting spells.
        if (HasWizard(wizardID))
            return;

        CreatureData wizard = GameResources.GetWizard(wizardID);

        if (wizard != null)
            AddWizard(wizard);
        else
            Debug.LogError("Wizard not found: " + wizardID);
    }

    /// <summary>
    ///  Adds a wizard to this inventory.
    /// </summary>
    /// <param name="wizard"></param>
    public void AddWizard(CreatureData wizard)
    {
        if (wizard == null)
            return;

        // Only the first add of a real wizard stores it and grants its IAP item. The starting
        // spells below are still attempted on every call and for any non-null creature. AddSpell
        // skips spells already held, so repeat calls add nothing.
        if (wizard.Type == CreatureType.Wizard && !HasWizard(wizard))
        {
            _wizards.Add(wizard);
            AddIAPWizardItem(wizard);
        }

        // Add all starting spells to the inventory
        if (wizard.Actions != null)
        {
            // Starting spells are those whose tier, read as an int, is 0 or 1.
            var startingSpells = wizard.Actions.Where(s => s != null && (int)s.Tier <= 1);
            foreach (var spell in startingSpells)
            {
                AddSpell(spell);
            }
        }
    }

    /// <summary>s
    /// Removes a wizard from this inventory.
    /// </summary>
    /// <param name="id"></param>
	public bool RemoveWizard(int id)
	{
        return RemoveWizard(GetWizard(id));
	}

    /// <summary>
    /// Removes a wizard from this inventory.
    /// </summary>
    /// <param name="wizard"></param>
    /// <returns></returns>
    public bool RemoveWizard(CreatureData wizard)
    {
        // Only the wizard entry is removed. Its starting spells and IAP item stay, and no event is
        // raised.
        return _wizards.Remove(wizard);
    }

    /// <summary>
    /// Gets a wizard by its id.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public CreatureData GetWizard(int id)
    {
        return _wizards.Find(w => w.ID == id);
    }

    /// <summary>
    /// Determines whether this inventory has a specified wizard.
    /// </summary>
    /// <param name="wizard"></param>
    /// <returns></returns>
    public bool HasWizard(CreatureData wizard)
    {
        if (wizard == null)
            return false;

        return HasWizard(wizard.ID);
    }

    /// <summary>
    /// Determines whether this inventory has a wizard with a specified id.
    /// </summary>
    /// <param name="wizardID"></param>
    /// <returns></returns>
    public bool HasWizard(int wizardID)
    {
        return _wizards.Any(w => w.ID == wizardID);
    }

    #endregion

    #region Cards

    #region Spells
    
    /// <summary>
    /// Adds a spell card to this inventory.
    /// </summary>
    /// <param name="spell"></param>
    public void AddSpell(ActionData spell)
    {
        if (HasSpell(spell))
            return;

        Card card = Card.Create(spell, CardType.Spell);

        if (card != null)
            AddCard(card);
    }

    /// <summary>
    /// Adds a spell card to this inventory.
    /// </summary>
    /// <param name="spellID"></param>
    public void AddSpell(int spellID)
    {
        if (HasSpell(spellID))
            return;

        Card card = Card.Create(spellID, CardType.Spell);

        if (card != null)
            AddCard(card);
        else
            Debug.LogError("Spell not found: " + spellID);
    }

    /// <summary>
    /// Determines whether this inventory has a spell with the specified id.
    /// </summary>
    /// <param name="spellID"></param>
    /// <returns></returns>
    public bool HasSpell(int spellID)
    {
        return SpellCards.Any(s => s.Action.ID == spellID);
    }

    /// <summary>
    /// Determines whether this inventory has a specified spell.
    /// </summary>
    /// <param name="spellCard"></param>
    /// <returns></returns>
    public bool HasSpell(SpellCard spellCard)
    {
        return spellCard != null && (SpellCards.Contains(spellCard) || SpellCards.Any(s => s.Action.ID == spellCard.Action.ID));
    }

    /// <summary>
    /// Determines whether this inventory has a specified spell.
    /// </summary>
    /// <param name="spell"></param>
    /// <returns></returns>
    public bool HasSpell(ActionData spell)
    {
        return spell != null && HasSpell(spell.ID);
    }

    /// <summary>
    /// Gets a spell card by its action's ID.
    /// </summary>
    /// <param name="spellID"></param>
    /// <returns></returns>
    public SpellCard GetSpell(int spellID)
    {
        return SpellCards.FirstOrDefault(s => s.Action.ID == spellID);
    }
	
	#endregion

    #region Monsters

    /// <summary>
    /// Adds a monster card to this inventory.
    /// </summary>
    /// <param name="monster"></param>
    public void AddMonster(CreatureData monster)
    {
        // Wizards are never stored as monster cards.
        if (monster == null || monster.Type == CreatureType.Wizard)
            return;

        Card card = Card.Create(monster, CardType.Monster);

        if (card != null)
            AddCard(card);
    }

    /// <summary>
    /// Adds a monster card to this inventory.
    /// </summary>
    /// <param name="monsterID"></param>
    public void AddMonster(int monsterID)
    {
        Card card = Card.Create(monsterID, CardType.Monster);
        
        if (card != null)
            AddCard(card);
		else
			Debug.LogError("Monster not found: " + monsterID);
    }

    #endregion

    #region Magic Items

    /// <summary>
    /// Adds a magic item card to this inventory.
    /// </summary>
    /// <param name="magicItem"></param>
    public void AddMagicItem(ActionData magicItem)
    {
        Card card = Card.Create(magicItem, CardType.MagicItem);

        if (card != null)
            AddCard(card);
    }

    /// <summary>
    /// Determines whether this inventory has a specified magic item.
    /// </summary>
    /// <param name="magicItemCard"></param>
    /// <returns></returns>
    public bool HasMagicItem(MagicItemCard magicItemCard)
    {
        return magicItemCard != null && MagicItemCards.Contains(magicItemCard);
    }

    #endregion

    #region Scrolls

    /// <summary>
    /// Adds a scroll card to this inventory.
    /// </summary>
    /// <param name="spell"></param>
    public void AddScroll(ActionData spell)
    {
        Card card = Card.Create(spell, CardType.Scroll);

        if (card != null)
            AddCard(card);
    }

    /// <summary>
    /// Adds a scroll card to this inventory.
    /// </summary>
    /// <param name="scrollID"></param>
    public void AddScroll(int scrollID)
    {
        Card card = Card.Create(scrollID, CardType.Scroll);

        if (card != null)
            AddCard(card);
        else
            Debug.LogError("Scroll not found: " + scrollID);
    }

    /// <summary>
    /// Determines whether this inventory has a specified scroll.
    /// </summary>
    /// <param name="scrollCard"></param>
    /// <returns></returns>
    public bool HasScroll(ScrollCard scrollCard)
    {
        return scrollCard != null && (ScrollCards.Contains(scrollCard) || ScrollCards.Any(s => s.Action.ID == scrollCard.Action.ID));
    }

    /// <summary>
    /// Determines whether this inventory has a specified scroll.
    /// </summary>
    /// <param name="scroll"></param>
    /// <returns></returns>
    public bool HasScroll(ActionData scroll)
    {
        return scroll != null && HasScroll(scroll.ID);
    }

    /// <summary>
    /// Determines whether this inventory has a specified scroll.
    /// </summary>
    /// <param name="scroll"></param>
    public bool HasScroll(int actionID)
    {
        return ScrollCards.Any(s => s.Action.ID == actionID);
    }

    /// <summary>
    /// Gets a scroll card by its action's ID.
    /// </summary>
    /// <param name="actionID"></param>
    /// <returns></returns>
    public ScrollCard GetScroll(int actionID)
    {
        return ScrollCards.FirstOrDefault(s => s.Action.ID == actionID);
    }

    #endregion

    #region Abilities

    /// <summary>
    /// Adds a creature ability card to this inventory.
    /// </summary>
    /// <param name="ability"></param>
    public void AddAbility(CreatureAbility ability)
    {
        Card card = Card.Create(ability, CardType.Ability);

        if (card != null)
            AddCard(card);
    }

    #endregion

    #region Others

    /// <summary>
    /// Add a card to this inventory.
    /// </summary>
    /// <param name="card"></param>
    public bool AddCard(Card card)
    {
        if (card == null || !card.IsValid)
            return false;

        switch (card.Type)
        {
            // If it's a duplicate, don't add it
            case CardType.Spell:
                // Spells are duplicates by action ID as well as by reference, so a spell can be
                // held only once per action.
                if (HasSpell(card as SpellCard))
                    return false;
                break;

            // Consumables are never stored. They are used immediately and reported as added, with
            // no inventory ID, no loot flag and no CardAdded event.
            case CardType.Consumable:
                ConsumableCard consumableCard = (ConsumableCard)card;
                consumableCard.Use();
                return true;

            // Multiple scrolls are able to be added
            case CardType.Scroll:
                if (card.InventoryID == 0)
                    card.InventoryID = _nextInventoryID;

                // The stored scroll is a new ScrollCard built from the argument. A caller holding
                // the passed object does not hold the instance in _cards, so compare scrolls by
                // inventory ID or action ID, not by reference.
                ScrollCard scroll = (ScrollCard)card; // Clone and validate the scroll
                card = new ScrollCard(scroll);
                break;

            case CardType.MagicItem:
                // Magic items count as duplicates only when the very same instance is already
                // held. Two different cards for the same action can both be stored.
                if (HasMagicItem(card as MagicItemCard))
                    return false;
                break;

            // Monsters have no duplicate check, so the same creature can be held several times
            // under different inventory IDs.
            case CardType.Monster:
                break;

            default:
                Debug.LogError("Can't add card type to inventory: " + card.Type);
                return false;
        }

        // Every stored card gets a fresh inventory ID here, replacing any ID it arrived with,
        // including the one set in the scroll branch. IDs come from a counter that only grows, so
        // two stored cards never share one unless loaded data already did.
        card.InventoryID = GetInventoryID();
        // Cards added while a game instance exists are marked as loot. RemoveLoot discards them
        // and ValidateLoot keeps them, so one of the two must run after play.
        card.IsLoot = GameInstance.Current != null;
        _cards.Add(card);

        if (CardAdded != null)
            CardAdded(this, card);

        return true;
    }

    /// <summary>
    /// Removes a card from the inventory.
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    public bool RemoveCard(Card card)
    {
        if (card == null)
            return false;

        // Removal goes by inventory ID, and the event receives the argument, which may be a
        // different instance from the one that was stored.
        if (RemoveCard(card.InventoryID))
        {
            if (CardRemoved != null)
                CardRemoved(this, card);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes a card from the inventory with a specified ID.
    /// </summary>
    /// <param name="inventoryID"></param>
    public bool RemoveCard(int inventoryID)
    {
        // Removes every card with this ID and raises no CardRemoved event; only the Card overload
        // raises it.
        return _cards.RemoveAll(c => c.InventoryID == inventoryID) > 0;
    }

    /// <summary>
    /// Determines whether a specified card ID exists in the inventory.
    /// </summary>
    /// <param name="inventoryID"></param>
    /// <returns></returns>
    public bool HasCard(int inventoryID)
    {
        return GetCard(inventoryID) != null;
    }

    /// <summary>
    /// Determines whether a specified card exists in the inventory.
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    public bool HasCard(Card card)
    {
        // Matches either the same instance or any stored card with the same inventory ID.
        return card != null && (_cards.Contains(card) || GetCard(card.InventoryID) != null);
    }

    /// <summary>
    /// Gets a card in the inventory with a specified inventory ID.
    /// </summary>
    /// <param name="inventoryID"></param>
    /// <returns></returns>
    public Card GetCard(int inventoryID)
    {
        return _cards.Find(c => c.InventoryID == inventoryID);
    }

    /// <summary>
    /// Gets a list of ability cards in the inventory that can be applied to a specified monster.
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    public List<AbilityCard> GetAbilityCards(MonsterCard card)
    {
        var cards = AbilityCards.Where(ac => ac.CanBeAppliedTo(card)).ToList();
        return cards;
    }

    #endregion

    #region Plunder Packs

    /// <summary>
    /// Opens a plunder pack and adds its contents to this PlayerInventory.
    /// </summary>
    /// <param name="pack"></param>
    public bool AddPack(PlunderPack pack)
    {
        if (pack == null)
            return false;

        bool hasAddedAnything = false;
        // Returns true when at least one item was added. Analytics are sent only for cards that
        // were actually added, and nested packs report their own contents through the recursive
        // AddItem call.
        foreach (var item in pack.Items)
        {
            if (item == null)
                continue;

            if (AddItem(item))
            {
                hasAddedAnything = true;

                if (item.ItemType != InventoryItemType.Card)
                    continue;

                Card card = (Card)item;
                switch (card.Type)
                {
                    case CardType.Scroll:
                        // Each scroll is counted as one unit; consumables below report their own
                        // amount.
                        GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.Source, "Scrolls", 1, "plunderPack", card.ItemID);
                        break;

                    case CardType.Consumable:
                        ConsumableCard consumable = (ConsumableCard)card;
                        switch (consumable.ConsumableType)
                        {
                            case ConsumableType.Gold:
                                GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.Source, "Gold", consumable.Amount, "plunderPack", card.ItemID);
                                break;

                            case ConsumableType.Warpstone:
                                GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.Source, "Warpstones", consumable.Amount, "plunderPack", card.ItemID);
                                break;
                        }
                        break;
                }
            }
        }

        return hasAddedAnything;
    }

    #endregion

    #region Container Items

    /// <summary>
    /// Adds an item container to this inventory.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool AddContainerItem(ContainerItem item)
    {
        if (item == null)
            return false;

        // There is no duplicate check; every call stores the item under a fresh inventory ID.
        item.InventoryID = GetInventoryID();
        item.IsLoot = GameInstance.Current != null;
        _containerItems.Add(item);

        if (ContainerItemAdded != null)
            ContainerItemAdded(this, item);

        return true;
    }

    /// <summary>
    /// Removes a container item from this inventory;
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool RemoveContainerItem(ContainerItem item)
    {
        if (item == null)
            return false;

        return RemoveContainerItem(item.InventoryID);
    }

    /// <summary>
    /// Removes a container item from this inventory with a specified ID.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool RemoveContainerItem(int inverntoryID)
    {
        return _containerItems.RemoveAll(i => i.InventoryID == inverntoryID) > 0;
    }

    /// <summary>
    /// Gets a container item from this inventory with a specified ID.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public ContainerItem GetContainerItem(int id)
    {
        return _containerItems.FirstOrDefault(i => i.InventoryID == id);
    }

    #endregion

    /// <summary>
    /// Adds an item to this inventory of an unknown type.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool AddItem(InventoryItem item)
    {
        if (item is Card)
            return AddCard((Card)item);

        if (item is PlunderPack)
            return AddPack((PlunderPack)item);

        if (item is ContainerItem)
            return AddContainerItem((ContainerItem)item);

        return false;
    }

    /// <summary>
    /// Resolves a reward item
    /// </summary>
    /// <param name="item"></param>
    public void AddReward(RewardItem item)
    {
        switch (item.Type)
        {
            case RewardItemType.Gold:
                // Goes through the clamped setter, so a large or negative Amount still leaves gold
                // within 0 to 1,000,000.
                Gold += item.Amount;
                break;

            case RewardItemType.Warpstone:
                Warpstones += item.Amount;
                break;

            case RewardItemType.Creature:
                CreatureData creature = item.Asset as CreatureData;
                if (creature != null)
                {
                    // Locked creatures are only unlocked and not added. Wizards and monsters are
                    // added only when already unlocked.
                    if(creature.IsLocked)
                        SetUnlocked(creature);
                    else if (creature.Type == CreatureType.Wizard)
                        AddWizard(creature);
                    else
                        AddMonster(creature);
                }
                break;

            case RewardItemType.Spell:
                AddSpell(item.Asset as ActionData);
                break;

            case RewardItemType.Scroll:
                AddScroll(item.Asset as ActionData);
                break;

            case RewardItemType.MagicItem:
                AddMagicItem(item.Asset as ActionData);
                break;

            case RewardItemType.CreatureAbility:
                AddAbility(item.Asset as CreatureAbility);
                break;

            case RewardItemType.PlunderPack:
                // Grants Amount normal packs; an Amount of 0 or less grants none.
                for (int i = 0; i < item.Amount; i++)
                {
                    var pack = PlunderPack.Get(PlunderPackType.Normal);
                    AddPack(pack);
                }
                break;
        }
    }

    /// <summary>
    /// Resolves all of a reward's items.
    /// </summary>
    /// <param name="item"></param>
    public void AddReward(Reward reward)
    {
        if (reward == null)
            return;

        var rewards = reward.Items;
        foreach (var item in rewards)
        {
            AddReward(item);
        }
    }

    /// <summary>
    /// Removes loot cards.
    /// </summary>
    public void RemoveLoot()
    {
        _cards.RemoveAll(c => c.IsLoot);
        _containerItems.RemoveAll(item => item.IsLoot);
    }

    /// <summary>
    /// Validates loot cards.
    /// </summary>
    public void ValidateLoot()
    {
        foreach (var card in _cards)
        {
            card.IsLoot = false;
        }

        foreach (var item in _containerItems)
        {
            item.IsLoot = false;
        }
    }

    /// <summary>
    /// Loads the inventory with the default settings.
    /// </summary>
    public void LoadDefault()
    {
        // Clearing first keeps repeated loads from stacking. AddWizard here also grants that
        // wizard's starting spells and, if the ID is one of the hard-coded IAP wizards, its
        // container item and card.
        Clear();
        AddWizard(191); // Ea
        AddCampaign(195); // Ghost Isle (Tutorial)
        AddCampaign(196); // Tulin Fields (Tutorial)
        Gold = 400;
        Warpstones = 2;
        TutorialStep = 0;
        HasCompletedTutorial = false;
        // Set after the wizard is added, so this flag is on even when no IAP item was granted.
        HasReceivedIAPBonus = true;
    }

    /// <summary>
    /// Loads the default inventory for the tutorial part 1.
    /// </summary>
    public void LoadTutorialPart1()
    {
        Clear();
        Gold = 400;
        Warpstones = 2;
        TutorialStep = 1;
        HasCompletedTutorial = false;
        
        // Adding this wizard also grants its starting spells and its IAP container item and card,
        // because the ID is in the hard-coded list in AddIAPWizardItem. Any AddSpell below that
        // repeats a starting spell is skipped.
        AddWizard(133); // Tarien
        AddWizard(191); // Ea
        AddCampaign(195); // Ghost Isle (Tutorial)
        AddCampaign(196); // Tulin Fields (Tutorial)

        // Tarien
        AddSpell(26); // Wart
        AddSpell(155); // Bark Armor
        AddSpell(177);
        AddSpell(174);
        AddSpell(142);
        AddSpell(175);

        // Ea
        AddScroll(34);
        AddScroll(49);
        AddScroll(189);
    }

    /// <summary>
    /// Loads the inventory for the second tutorial part. HasReceivedIAPBonus is not set here, so it
    /// keeps whatever value it had before, since Clear does not reset it.
    /// </summary>
    public void LoadTutorialPart2()
    {
        Clear();
        Gold = 400;
        Warpstones = 5;
        TutorialStep = 2;
        HasCompletedTutorial = false;

        AddWizard(191); // Ea
        AddCampaign(195); // Ghost Isle (Tutorial)
        AddCampaign(196); // Tulin Fields (Tutorial)

        // Tarien
        AddSpell(26); // Wart

        // Ea
        AddScroll(189);
        AddScroll(87);
        AddScroll(21);
    }

    /// <summary>
    /// Determines whether this inventory has received the reward granted from beating a specified level. Uses level ID.
    /// </summary>
    /// <param name="levelID"></param>
    /// <returns></returns>
	public bool HasReceivedReward(LevelInstance level)
	{
        return HasReceivedReward(level.Data);
	}

    /// <summary>
    /// Determines whether this inventory has received the reward granted from beating a specified level. Uses level ID.
    /// </summary>
    /// <param name="levelID"></param>
    /// <returns></returns>
    public bool HasReceivedReward(LevelData level)
    {
        return _receivedRewardsFrom.Contains(level.ID);
    }

    /// <summary>
    /// Determines whether this inventory has received the reward granted from beating a specified scenario.
    /// </summary>
    /// <param name="scenarioID"></param>
    /// <returns></returns>
    public bool HasReceivedReward(CampaignScenarioInstance scenario)
    {
        // A missing scenario or level counts as already rewarded, so callers never grant a reward
        // for it.
        if (scenario == null || scenario.Data.Level == null)
            return true;

        return HasReceivedReward(scenario.Data.Level);
    }

    /// <summary>
    /// Sets this inventory as having received the reward granted from beating a specified level. Uses level ID.
    /// </summary>
    /// <param name="level"></param>
    public void SetReceivedReward(LevelInstance level)
    { 
        if (level == null)
            return;

        SetReceivedReward(level.Data);
    }

    /// <summary>
    /// Sets this inventory as having received the reward granted from beating a specified level. Uses level ID.
    /// </summary>
    /// <param name="level"></param>
    public void SetReceivedReward(LevelData level)
    {
        if (level == null)
            return;

        _receivedRewardsFrom.Add(level.ID);
    }

    /// <summary>
    /// Sets this inventory as having received the reward granted from beating a specified scenario.
    /// </summary>
    /// <param name="scenarioID"></param>
    /// <returns></returns>
    public void SetReceivedReward(CampaignScenarioInstance scenario)
    {
        // Mirrors HasReceivedReward: without a level there is nothing to record.
        if (scenario == null || scenario.Data.Level == null)
            return;

        SetReceivedReward(scenario.Data.Level);
    }

    /// <summary>
    /// Subtracts a specified amount of warpstones and returns whether this wasn't possibe due to the player having too few warpstones.
    /// </summary>
    /// <param name="amount"></param>
    /// <returns></returns>
	public bool UseWarpstones(int amount)
	{
		// Returns true when the amount was taken or nothing needed taking. A false result leaves
		// the balance unchanged.
		if (amount <= 0)
			return true;
		
		if (Warpstones >= amount)
		{
			Warpstones -= amount;
			return true;
		}
		
		return false;
	}

    /// <summary>
    /// Subtracts a specified amount of gold and returns whether this wasn't possibe due to the player having too little gold.
    /// </summary>
    /// <param name="amount"></param>
    /// <returns></returns>
	public bool UseGold(int amount)
	{
		// Same rule as UseWarpstones: 0 or a negative amount succeeds without spending.
		if (amount <= 0)
			return true;
		
		if (Gold >= amount)
		{
			Gold -= amount;
			return true;
		}
		
		return false;
	}

    /// <summary>
    /// Subtracts a specified amount of currency and returns whether this wasn't possibe.
    /// </summary>
    /// <param name="currency"></param>
    /// <param name="amount"></param>
    /// <returns></returns>
    public bool UseCurrency(CurrencyType currency, int amount)
    {
        switch (currency)
        {
            case CurrencyType.Gold:
                return UseGold(amount);

            case CurrencyType.Warpstone:
                return UseWarpstones(amount);
        }

        // Any currency other than gold or warpstones cannot be spent.
        return false;
    }

    /// <summary>
    /// Determines whether this inventory has the currency to afford an option.
    /// </summary>
    /// <param name="currency"></param>
    /// <param name="amount"></param>
    /// <returns></returns>
    public bool CanAfford(PurchaseOption option)
    {
        switch (option.CurrencyType)
        {
            case CurrencyType.Gold:
                return Gold >= option.Amount;

            case CurrencyType.Warpstone:
                return Warpstones >= option.Amount;
        }

        // Any currency other than gold or warpstones is never affordable.
        return false;
    }

    public void SetUnlocked(CreatureData creature)
    {
        if (creature == null)
            return;

        UnlockedAssets.Add(creature.ID);
    }

    public bool HasUnlocked(CreatureData creature)
    {
        // A null creature counts as unlocked.
        return (creature == null) || UnlockedAssets.Contains(creature.ID);
    }

    #endregion

    #region Editor

    /// <summary>
    /// Determines how who many scroll cards are available.
    /// </summary>
    /// <param name="scrollCard"></param>
    /// <param name="includeSelected">Determines whether to include scrolls that have been selected by the wizards.</param>
    /// <returns></returns>
    public int GetAvailableScrollCount(ScrollCard scrollCard, bool includeSelected = false)
    {
        if (scrollCard == null)
            return 0;

        int weild = 0;

        if (!includeSelected)
        {
            foreach (var wizard in Wizards)
            {
                var setup = GamePrefs.GetWizardSetup(wizard, 1);

                if (setup == null)
                    continue;

                weild += setup.GetScrollCount(scrollCard);
            }
        }

        // Scrolls already placed in wizard setups are subtracted unless includeSelected is set.
        // With 3 held and 2 placed, 1 is available; the result never drops below 0.
        int count = ScrollCards.Count(s => s.Action.ID == scrollCard.Action.ID) - weild;

        if (count < 0)
            count = 0;

        return count;
    }

    #endregion

    #region IAP

    /// <summary>
    /// Adds a container item for a specific wizard to the inventory.
    /// This method is hard-coded and needs to be updated graphically if any new wizards are made available via IAP.
    /// </summary>
    public void AddIAPWizardItem(CreatureData wizard)
    {
        if (wizard == null || wizard.Type != CreatureType.Wizard)
            return;

        AddIAPWizardItem(wizard.ID);
    }

    /// <summary>
    /// Adds a container item for a specific wizard to the inventory.
    /// This method is hard-coded and needs to be updated graphically if any new wizards are made available via IAP.
    /// </summary>
    public void AddIAPWizardItem(int wizardID)
    {
        ContainerItemData containerItemData = null;
        ActionData itemData = null;

        // Kara
        if (wizardID == 190)
        {
            containerItemData = GameResources.GetContainerItem(225);
            itemData = GameResources.GetAction(30);
        }
        // Tarien
        else if (wizardID == 133)
        {
            containerItemData = GameResources.GetContainerItem(235);
            itemData = GameResources.GetAction(180);
        }
        // Nahlys
        else if (wizardID == 73)
        {
            containerItemData = GameResources.GetContainerItem(221);
            itemData = GameResources.GetAction(35);
        }
        // Thorn
        else if (wizardID == 18)
        {
            containerItemData = GameResources.GetContainerItem(229);
            itemData = GameResources.GetAction(22);
        }

        // Only the wizard IDs listed above produce an item; any other ID adds nothing. There is no
        // duplicate guard here, so each call adds another container and card, and AddWizard calls
        // this only when the wizard was newly added.
        if (containerItemData == null || itemData == null)
            return;

        ContainerItem iapCont = containerItemData.Create();
        // The container is added before crafting, so it already holds its inventory ID when the
        // magic item is made from it.
        AddContainerItem(iapCont);

        MagicItemCard iapCard = iapCont.Craft(itemData, 6); // Inferno 6
        AddCard(iapCard);
    }

    #endregion
	
    /// <summary>
    /// The ID counter, DailyRewardDay and HasReceivedIAPBonus survive a clear. Gold and Warpstones
    /// go through their setters, so a nonzero balance raises a change event with a negative amount.
    /// </summary>
    public void Clear()
    {
        _campaigns.Clear();
        _wizards.Clear();
        _cards.Clear();
        _containerItems.Clear();
        _receivedRewardsFrom.Clear();
        UnlockedAssets.Clear();
        EncounteredCreatures.Clear();
        Gold = 0;
        Warpstones = 0;
        TutorialStep = 0;
        HasCompletedTutorial = false;
    }

    /// <summary>
    /// Only the constructor calls this, so no handlers are attached yet. The property setters below
    /// raise events nobody receives, and the lists are filled directly, with no duplicate checks,
    /// starting spells, IAP items or Added events.
    /// </summary>
    private void Init(IOPlayerInventory io)
    {
        // A null or invalid save falls back to the default inventory rather than leaving it empty.
        if (io == null || !io.IsValid)
        {
            LoadDefault();
            return;
        }

        _campaigns.Clear();
        foreach (var id in io.CampaignIDs)
        {
            var campaign = GameResources.GetCampaign(id);
            if (campaign != null)
                _campaigns.Add(campaign);
        }

        _wizards.Clear();
        foreach (var id in io.WizardIDs)
        {
            CreatureData wizard = GameResources.GetWizard(id);
            if (wizard != null)
                _wizards.Add(wizard);
        }

        _cards.Clear();
        foreach (var io_card in io.Cards)
        {
            if (io_card == null)
                continue;

            // Each saved card is initialised before it is turned into a runtime card. Cards the
            // factory rejects are dropped silently.
            io_card.Init();
            Card card = Card.Create(io_card);

            if (card != null)
                _cards.Add(card);
        }

        _containerItems.Clear();
        foreach (var item in io.ContainerItems)
        {
            // Container items are rebuilt after the cards, so anything their Init reads from this
            // inventory already sees the loaded cards.
            item.Init(this);
            ContainerItem cont = new ContainerItem(item);
            _containerItems.Add(cont);
        }

        _receivedRewardsFrom.Clear();
        _receivedRewardsFrom.UnionWith(io.ReceivedRewardsFrom);

        UnlockedAssets.Clear();
        UnlockedAssets.UnionWith(io.UnlockedAssets);

        EncounteredCreatures.Clear();
        EncounteredCreatures.UnionWith(io.EncounteredCreatures);

        Gold = io.Gold;
        Warpstones = io.Warpstones;
        // The counter is restored from the save so new IDs continue after the saved ones instead
        // of restarting at 1.
        _nextInventoryID = io.NextInventoryID;
        DailyRewardDay = io.DailyRewardDay;
        TutorialStep = io.TutorialStep;
        HasCompletedTutorial = io.HasCompletedTutorial;
        HasReceivedIAPBonus = io.HasReceivedIAPBonus;
    }

    /// <summary>
    /// Post-increment hands out the current value, then advances. On a fresh inventory the first ID
    /// is 1 and the next is 2, so 0 is never issued.
    /// </summary>
    private int GetInventoryID()
    {
        return _nextInventoryID++;
    }
}
