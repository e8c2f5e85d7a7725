/*
 * Drives the wizard selection screen: a list of owned wizards, a list of wizards for purchase, a
 * detail panel with stats, a buy button and the selected wizard's cards, a 3D preview, and
 * item-slot editing. Start picks the first owned wizard if none is set, fills the panel, waits for
 * both lists to rebuild, then centers on the selection, shows the 3D slot and subscribes to
 * purchase events. _isStarted holds back OnEnable refreshes and 3D updates until then. Clicking an
 * item card records a slot and shows an overlay, and picking a scroll then writes that card into
 * the slot.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameAnalyticsSDK;

public class GUIWizardsAndSpellsView : MonoBehaviour 
{
	[SerializeField] private TUIList _charactersList;
	[SerializeField] private TUIList _purchaseList;
	[SerializeField] private UIScrollView _scrollView;
	[SerializeField] private UITable _scrollViewTable;
	[SerializeField] private UILabel _nameLabel;
	[SerializeField] private UIButton _buyButton;
	[SerializeField] private UILabel _buyLabel;
	[SerializeField] private UILabel _lockedDescriptionLabel;
	[SerializeField] private UILabel _shortDescriptionLabel;
	[SerializeField] private UILabel _hitpointsValueLabel;
	[SerializeField] private UILabel _dexterityValueLabel;
	[SerializeField] private UILabel _toughnessValueLabel;
	[SerializeField] private UILabel _willpowerValueLabel;
	[SerializeField] private UILabel _speedValueLabel;
	[SerializeField] private GUICardList _cardList;
	[SerializeField] private GUICard _cataclysmCard;
	[SerializeField] private GUICharacter3DSlot _3DSlot;
	[SerializeField] private GameObject _itemSelectionOverlay;

	/// <summary>
	/// Set only at the very end of Start, after the lists, centering and 3D slot are ready.
	/// </summary>
	private bool _isStarted;
	private CreatureData _selectedCreature;
	/// <summary>
	/// A value of -1 means no item slot is chosen, and BTN_SelectScroll ignores clicks while it is
	/// -1.
	/// </summary>
	private int _selectedItemSlot = -1;
	
	public WizardSetup SelectedWizardSetup
	{
		get { return GamePrefs.GetWizardSetup(_selectedCreature); }
	}
	
	/// <summary>
	/// Also refreshes the whole screen.
	/// </summary>
	public void SelectCreature(CreatureData creature)
	{	
		// Search for item in the character list.
		GUICharacterListItem character = null;
		// The owned list is searched first and the purchase list only if nothing is found there;
		// the first match has its toggle switched on.
		foreach(TUIListItem item in _charactersList.Items)
		{
			GUICharacterListItem guiItem = item as GUICharacterListItem;
			if(guiItem != null && guiItem.Creature == creature)
			{
				UIToggle toggle = guiItem.GetComponent<UIToggle>();
				toggle.value = true;
				character = guiItem;
				break;
			}
		}
		
		// Search in the purchase list.
		if (character == null)
		{
			foreach (TUIListItem item in _purchaseList.Items)
			{
				GUICharacterListItem guiItem = item as GUICharacterListItem;
				if (guiItem != null && guiItem.Creature == creature)
				{
					UIToggle toggle = guiItem.GetComponent<UIToggle>();
					toggle.value = true;
					character = guiItem;
					break;
				}
			}
		}
		
		// Center on item.
		if(character != null)
		{
			// Centering needs a UICenterOnChild above the item; it is enabled only for this move
			// and turned off again when the move finishes.
			UICenterOnChild centerOnChild = character.GetComponentInParent<UICenterOnChild>();
			if(centerOnChild != null)
			{
				centerOnChild.enabled = true;
				centerOnChild.onFinished = ()=>
				{
					// Need to clear these out after each centering to be able to drag the scroll bar with mouse going back and force.
					_scrollView.RestrictWithinBounds(true);
					centerOnChild.enabled = false;
				};
				centerOnChild.CenterOn(character.transform);
			}
		}
	}
	
	public GUICard GetCard(int id)
	{
		// Returns null when no card has that action ID.
		return _cardList.Items.OfType<GUICard>().FirstOrDefault(guiCard => guiCard.ActionData != null && guiCard.ActionData.ID == id);
	}

	public List<GUICard> GetScrolls()
	{
		// Returns every card whose ActionCard is null.
		return _cardList.Items.OfType<GUICard>().Where(guiCard => guiCard.ActionCard == null).ToList();
	}
	
	public GUICharacterListItem GetCharacterListItem(int wizardId)
	{
		// This searches the purchase list before the owned list, which is the reverse of the order
		// used in SelectCreature.
		GUICharacterListItem listItem = _purchaseList.Items.OfType<GUICharacterListItem>().FirstOrDefault(guiItem => guiItem.Creature != null && guiItem.Creature.ID == wizardId);
		if(listItem == null)
		{
			listItem = _charactersList.Items.OfType<GUICharacterListItem>().FirstOrDefault(guiItem => guiItem.Creature != null && guiItem.Creature.ID == wizardId);
		}
		return listItem;
	}
	
	public void TGL_CharacterItemChanged()
	{
		// The handler also runs when a toggle switches off; only the toggle that turns on changes
		// the selection.
		if(UIToggle.current.value)
		{
			GUICharacterListItem characterListItem = UIToggle.current.GetComponent<GUICharacterListItem>();
			SetSelectedCreature(characterListItem.Creature);
		}
	}
	
	public void BTN_SelectCard()
	{
		// Clicks are ignored for wizards the player does not own, for cards not in the deck, and
		// while any card is being inspected.
		if(!isActiveAndEnabled || !Game.Inventory.HasWizard(_selectedCreature))
		{
			return;
		}
		GUICard guiCard = UIButton.current.GetComponent<GUICard>();
		if(guiCard == null || !guiCard.IsInDeck)
		{
			return;
		}
		if(GUICard.InspectedCard != null)
		{
			return;
		}
		Card card = guiCard.Card;
		// Empty, scroll and magic-item cards stand for item slots, matched by reference: with
		// ItemCards [A, null], an empty card picks slot 1.
		if(card == null || card.Type == CardType.Scroll || card.Type == CardType.MagicItem)
		{
			WizardSetup setup = SelectedWizardSetup;
			if(setup != null)
			{
				for(int i=0; i<setup.ItemCards.Length; i++)
				{
					if(card == setup.ItemCards[i])
					{
						_selectedItemSlot = i;
						break;
					}
				}
			}
			else
			{
				_selectedItemSlot = -1;
			}
			if(_selectedItemSlot != -1)
			{
				_itemSelectionOverlay.SetActive(true);
			}
		}
		else
		{
			// Any other card type opens the purchase option if it is not owned, and does nothing
			// if it is.
			bool owned = Game.Inventory.HasCard(card);
			if (!owned)
			{
				Shop.OpenPurchaseCardOption(card);
				return;
			}
		}
	}

	public void BTN_SelectScroll()
	{
		if(!isActiveAndEnabled || _selectedItemSlot == -1 || !Game.Inventory.HasWizard(_selectedCreature))
		{
			return;
		}
		GUICard guiCard = UIButton.current.GetComponent<GUICard>();
		if(guiCard == null || guiCard.IsInspected || !guiCard.IsInDeck)
		{
			return;
		}

		if (guiCard.Card != null && !Game.Inventory.HasCard(guiCard.Card))
		{
			Shop.OpenPurchaseCardOption(guiCard.Card);
			return;
		}
		
		// Set scroll.
		WizardSetup setup = SelectedWizardSetup;
		if(setup != null)
		{
			// The `as` cast stores null for an empty card or for any card that is not an
			// ActionCard, which empties the slot.
			setup.ItemCards[_selectedItemSlot] = guiCard.Card as ActionCard;
			setup.Save();
			RefreshSelectedWizard();
		}
		_itemSelectionOverlay.SetActive(false);
	}

	public void BTN_BuyWizard()
	{
		if(_selectedCreature == null)
		{
			return;
		}
		Shop.OpenCreaturePurchaseOption(_selectedCreature);
	}

	public void BTN_ReadMore()
	{
		if(_selectedCreature == null)
		{
			return;
		}
		GUIInfoBox.Show(_selectedCreature.Name, _selectedCreature.Description);
	}
	
	private void SetSelectedCreature(CreatureData creature)
	{
        // GUIMagicItemsView is updated before the early return, even when the creature is null or
        // has not changed.
        GUIMagicItemsView.SelectedCreature = creature;

	    if (_selectedCreature == creature || creature == null)
	    {
	        return;
	    }

	    _selectedCreature = creature;
        RefreshSelectedWizard();

		if(!Game.Inventory.HasWizard(creature))
		{
			// For wizard ID 7 this sends the design event
			// "UI:WizardsAndSpells:NotOwnedWizardSelected:WIZARD_7".
			string creatureId = string.Format("WIZARD_{0}", creature.ID);
			string designEvent = string.Format("UI:WizardsAndSpells:NotOwnedWizardSelected:{0}", creatureId);
			
			GameAnalytics.NewDesignEvent(designEvent);
		}
	}
	
	private void RefreshSelectedWizard()
	{
		if(_selectedCreature == null)
		{
			return;
		}
		
		_nameLabel.text = _selectedCreature.Name;
		
		bool owned = Game.Inventory.HasWizard(_selectedCreature);
		StoreProduct product = Store.GetProduct(_selectedCreature);
		
		if(product != null && !product.IsInitialized)
		{
			// StoreKit can be slow to load pricing properly the first time after store has been initialized.
			product.RequestProductData();
		}
		
		// The button shows only for wizards that are unlocked but not owned. It is clickable when
		// there is no store product (labelled as a claim) or once pricing has loaded.
		_buyButton.SetGameObjectActive(!owned && Game.Inventory.HasUnlocked(_selectedCreature));
		_buyButton.isEnabled = product == null || product.IsInitialized;
		_buyLabel.text = product != null ? (product.IsInitialized ? product.FormattedPricing : Localization.Get("LABEL_BUY")) : Localization.Get("LABEL_CLAIM");
		
		_lockedDescriptionLabel.enabled = !owned && !Game.Inventory.HasUnlocked(_selectedCreature);
		_lockedDescriptionLabel.text = _selectedCreature.IsLocked ? _selectedCreature.LockedDescription : string.Empty;
		_shortDescriptionLabel.text = _selectedCreature.ShortDescription;
		_hitpointsValueLabel.text = string.Format("{0}", _selectedCreature.StartHitpoints);
		_dexterityValueLabel.text = string.Format("{0}", _selectedCreature.Dexterity);
		_toughnessValueLabel.text = string.Format("{0}", _selectedCreature.Toughness);
		_willpowerValueLabel.text = string.Format("{0}", _selectedCreature.Willpower);
		_speedValueLabel.text = string.Format("{0}", _selectedCreature.Speed);

		// Cards.
		WizardSetup setup = GamePrefs.GetWizardSetup(_selectedCreature);
		
		// Spells come first and items are appended after them, so the items fill the last
		// items.Count positions of the card list.
		List<Card> spells = setup.GetLoreSpells();
		List<Card> items = setup.GetItems();
		spells.AddRange(items);
		
		_cardList.UpdateList(spells);
		
		// Some cards could have been removed from deck from a previous character.
		int itemCount = items.Count;
		int count = _cardList.Items.Count;
		if(itemCount > 0 && count > 0)
		{
			// Walks backward over the trailing item cards: with count 6 and itemCount 2 it visits
			// i = 5 and i = 4, greying them out when the wizard is not owned.
			for(int i=count-1; i>count-itemCount-1; i--)
			{
				GUICard card = _cardList.Items[i] as GUICard;
				if(card != null)
				{
					card.gameObject.SetDesaturated(!owned);
				}
			}
		}
		
		_cataclysmCard.Data = setup.GetCataclysmCard();
		
		// Before Start has finished, Start itself shows the 3D slot.
		if (_isStarted)
		{
			Refresh3DSlot();
		}
	}
	
	private void Refresh3DSlot()
	{
		_3DSlot.transform.root.SetGameObjectActive(true);
		_3DSlot.SetSelected(true, false, true);
		_3DSlot.Show(_selectedCreature);
	}
	
	private void Refresh()
	{
		// This only starts a coroutine and returns at once, so SelectCreature below runs before
		// the lists have rebuilt.
		RefreshCharactersList();
		SelectCreature(_selectedCreature);
		RefreshSelectedWizard();
	}

	private void RefreshCharactersList()
	{
		StartCoroutine(RefreshCharactersListRoutine());
	}
	
	private IEnumerator RefreshCharactersListRoutine()
	{
		// Ensures the panel will get recalculated bounds after all content has been rendered.
		System.Collections.ObjectModel.ReadOnlyCollection<CreatureData> ownedWizards = Game.Inventory.Wizards;
		if(!_isStarted)
		{
			// After startup the panel stays enabled while the lists rebuild.
			_scrollView.panel.enabled = false;
		}
		_charactersList.UpdateList(ownedWizards);
		
		while(_charactersList.IsUpdatingItemList)
		{
			yield return null;
		}
		
		// Update scroll list.
		List<CreatureData> purchaseWizards = GameResources.GetWizards();
		// The purchase list is every wizard minus the ones already owned.
		purchaseWizards.RemoveAll(w => Game.Inventory.HasWizard(w));
		_purchaseList.UpdateList(purchaseWizards);
		
		while(_purchaseList.IsUpdatingItemList)
		{
			yield return null;
		}
		
		// One more frame passes before the layouts and table are repositioned.
		yield return null;
		_charactersList.UpdateLayout();
		_purchaseList.UpdateLayout();
		_scrollViewTable.Reposition();
		_scrollView.panel.enabled = true;
	}

	private void OnCardPurchased(Card card)
	{
		// Only spell purchases refresh the panel, and only while the view is active.
		if (!isActiveAndEnabled || card.Type != CardType.Spell)
		{
			return;
		}

		RefreshSelectedWizard();
	}

	private void OnCreaturePurchased(CreatureData creatureData)
	{
		if (!isActiveAndEnabled)
		{
			return;
		}

		Refresh();
	}

	// Monobehaviour.
	public IEnumerator Start()
	{
		if(_selectedCreature == null)
		{
			// This needs at least one owned wizard; First() throws on an empty collection.
			_selectedCreature = Game.Inventory.Wizards.First();
		}
		RefreshSelectedWizard();
		
		// Waits for both lists to finish, then gives the layout a frame before centering and
		// another before showing the 3D slot.
		yield return StartCoroutine(RefreshCharactersListRoutine());
		
		yield return null;
		SelectCreature(_selectedCreature);
		yield return null;
		
		Refresh3DSlot();
		
		// Subscribing only at the end means purchases made during startup trigger no refresh;
		// OnDestroy removes both handlers.
		Shop.CardPurchased += OnCardPurchased;
		Shop.CreaturePurchased += OnCreaturePurchased;
		_isStarted = true;
	}
	
	public void OnEnable()
	{
		// Unity calls OnEnable before Start, so the first enable is skipped and Start does the
		// initial fill.
		if (!_isStarted)
		{
			return;
		}

		Refresh();
	}

	public void OnDestroy()
	{
		Shop.CardPurchased -= OnCardPurchased;
		Shop.CreaturePurchased -= OnCreaturePurchased;
	}
}
