/*
 * Team setup screen for player 1's three character slots. It shows a list of owned wizards and a
 * list of wizards to buy, a 3D view of the slots, and a card list with the selected slot's lore
 * spells followed by its items. Clicking an owned wizard assigns it to the selected slot, clears
 * it, or jumps to the slot that already holds it. Clicking an item card opens an overlay, and
 * BTN_SelectScroll then writes the chosen card into that item slot. Start builds the lists,
 * refreshes the selection, subscribes to the Shop purchase events and sets _isStarted, which
 * OnEnable checks before refreshing.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;

public class GUITeamSetupView : MonoBehaviour
{
    [SerializeField]
    TUIList _charactersList;
    [SerializeField]
    TUIList _purchaseList;
    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    UITable _scrollViewTable;
    [SerializeField]
    GUICharacters3DView _3DView;
    [SerializeField]
    GUICardList _cardList;
    [SerializeField]
    Transform[] _cardListPositions;
    [SerializeField]
    GameObject _itemSelectionOverlay;
    [SerializeField]
    GUIWizardsAndSpellsView _wizardsAndSpellsView;

    bool _isStarted;
    /// <summary>
    /// Index of the slot being edited, 0 to 2. SelectedWizardSetup and SelectedWizard read from it.
    /// </summary>
    int _selectedCharacterSlot;
    /// <summary>
    /// -1 means no item slot has been picked. BTN_SelectScroll does nothing while it is -1.
    /// </summary>
    int _selectedItemSlot = -1;

    public WizardSetup SelectedWizardSetup
    {
        get
        {
            return GamePrefs.GetWizardSetup(1, _selectedCharacterSlot);
        }
    }

    public CreatureData SelectedWizard
    {
        get
        {
            return GamePrefs.GetSelectedWizard(1, _selectedCharacterSlot);
        }
    }

    public int SelectedCharacterSlot
    {
        get
        {
            return _selectedCharacterSlot;
        }
    }

    /// <summary>
    /// Searches the owned list first, then the purchase list, and returns null if neither has the
    /// ID.
    /// </summary>
    public GUICharacterListItem GetCharacterItem(int id)
    {
        GUICharacterListItem characterItem = _charactersList.Items.OfType<GUICharacterListItem>().FirstOrDefault(guiChar => guiChar.Creature != null && guiChar.Creature.ID == id);
        if (characterItem != null)
            return characterItem;

        characterItem = _purchaseList.Items.OfType<GUICharacterListItem>().FirstOrDefault(guiChar => guiChar.Creature != null && guiChar.Creature.ID == id);
        return characterItem;
    }

    public void BTN_CharacterItem()
    {
        GUICharacterListItem character = UIButton.current.GetComponent<GUICharacterListItem>();
        if (character == null)
            return;

        CreatureData creatureData = character.Creature;
        if (Game.Inventory.HasWizard(creatureData))
        {
            // GetSelectedSlot returns the slot that already holds this wizard, or -1 if no slot
            // does.
            int error = GamePrefs.GetSelectedSlot(1, creatureData);
            if (error == -1)
            {
                GamePrefs.SetSelectedWizard(1, _selectedCharacterSlot, creatureData);
                RefreshSelectedWizard();
            }
            else if (error == _selectedCharacterSlot)
            {
				// Counts the filled slots. For example, slots holding A, nothing and B give 2, so
				// clearing is allowed. If this is the only wizard left, clearing is refused and
				// its toggle is set back on.
				int selectedWizards = 0;
				for(int i=0;i< 3; i++){
					if(GamePrefs.GetSelectedWizard(1, i) != null) selectedWizards++;
				}

                bool succeed = selectedWizards > 1;
                if (succeed)
                {
                    GamePrefs.SetSelectedWizard(1, _selectedCharacterSlot, (CreatureData)null);
                    RefreshSelectedWizard();
                }
                else
                {
                    UIToggle toggle = character.GetComponent<UIToggle>();
                    toggle.value = true;
                }
            }
            else
            {
                // A wizard that sits in another slot is not moved; that slot becomes the selected
                // one instead.
                SetSelectedSlot(error);
            }
        }
        else
        {
            // Wizards the player does not own go to the wizards-and-spells view.
            _wizardsAndSpellsView.SelectCreature(creatureData);
        }
    }

    public void BTN_Slot0()
    {
        SetSelectedSlot(0);
    }

    public void BTN_Slot1()
    {
        SetSelectedSlot(1);
    }

    public void BTN_Slot2()
    {
        SetSelectedSlot(2);
    }

    /// <summary>
    /// Does nothing while any card is being inspected, or for cards that are not in the deck.
    /// </summary>
    public void BTN_SelectCard()
    {
        if (!isActiveAndEnabled)
            return;

        GUICard card = UIButton.current.GetComponent<GUICard>();
        if (card == null || !card.IsInDeck)
            return;

        if (GUICard.InspectedCard != null)
            return;

        Card cmCard = card.Card;
        // A null card stands for an empty item slot, and it picks the first empty one. Scroll and
        // magic-item cards pick the slot whose card has the same InventoryID. If nothing matches,
        // _selectedItemSlot keeps its earlier value.
        if (cmCard == null || cmCard.Type == CardType.Scroll || cmCard.Type == CardType.MagicItem)
        {
            WizardSetup setup = SelectedWizardSetup;
            if (setup != null)
            {
                for (int i = 0; i < setup.ItemCards.Length; i++)
                {
                    if (cmCard == null && setup.ItemCards[i] == null)
                    {
                        _selectedItemSlot = i;
                        break;
                    }
                    else if (cmCard != null && setup.ItemCards[i] != null && cmCard.InventoryID == setup.ItemCards[i].InventoryID)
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

            if (_selectedItemSlot != -1)
            {
                _itemSelectionOverlay.SetActive(true);
            }
        }
        else
        {
            // Spell cards do not open the overlay. An unowned one opens the purchase option.
            bool hasCard = Game.Inventory.HasCard(cmCard);
            if (!hasCard)
            {
                Shop.OpenPurchaseCardOption(cmCard);
            }
        }
    }

    public void BTN_SelectScroll()
    {
        if (!isActiveAndEnabled || _selectedItemSlot == -1)
            return;

        GUICard card = UIButton.current.GetComponent<GUICard>();
        if (card == null || card.IsInspected || !card.IsInDeck)
            return;

        // An unowned card opens the shop and returns early, so the overlay stays open.
        if (card.Card != null && !Game.Inventory.HasCard(card.Card))
        {
            Shop.OpenPurchaseCardOption(card.Card);
            return;
        }

        WizardSetup setup = GamePrefs.GetWizardSetup(1, _selectedCharacterSlot);
        if (setup != null)
        {
            // A null card clears the slot. The as-cast also stores null for any card that is not
            // an ActionCard.
            setup.ItemCards[_selectedItemSlot] = card.Card as ActionCard;
            setup.Save();
            RefreshSelectedWizard();
        }

        _itemSelectionOverlay.SetActive(false);
    }

    public void BTN_PurchaseCharacter()
    {
        GUICharacterListItem item = UIButton.current.GetComponentInParent<GUICharacterListItem>();
        if (item == null)
            return;

        CreatureData creatureData = item.Creature;
        Shop.OpenCreaturePurchaseOption(creatureData);
    }

    void SetSelectedSlot(int slot)
    {
        _selectedCharacterSlot = slot;
        RefreshSelectedWizard();
    }

    void RefreshSelectedWizard()
    {
        // The 3D view is refreshed before the toggles and card list so that it shows the current
        // slot assignments.
        _3DView.Refresh();

        _3DView.SetSelectedSlot(_selectedCharacterSlot, true);

        foreach (TUIListItem item in _charactersList.Items)
        {
            if (!item.isActiveAndEnabled)
                continue;
            GUICharacterListItem character = item as GUICharacterListItem;
            if (character == null)
                continue;

            // A toggle is on when its wizard sits in any slot. It stays usable only when the
            // wizard is in no slot or in the selected one.
            int slot = GamePrefs.GetSelectedSlot(1, character.Creature);
            UIToggle toggle = character.GetComponent<UIToggle>();
            toggle.value = slot != -1;
            toggle.enabled = slot == -1 || slot == _selectedCharacterSlot;
        }

        // Moves the card list to the configured position for this slot over 0.2 seconds. A missing
        // or short array is skipped.
        if (_cardListPositions.Length > 0 && _selectedCharacterSlot < _cardListPositions.Length && _cardListPositions[_selectedCharacterSlot] != null)
        {
            Vector3 pos = _cardListPositions[_selectedCharacterSlot].localPosition;
            TweenPosition.Begin(_cardList.gameObject, .2f, pos);
        }

        WizardSetup wizardSetup = SelectedWizardSetup;

        // Lore spells come first, then items. A null setup gives an empty list.
        List<Card> cards = GetLoreSpells(wizardSetup);
        cards.AddRange(GetItems(wizardSetup));
        _cardList.SelectedCard = null;
        _cardList.UpdateList(cards);

        if (SelectedWizard != null)
        {
            foreach (TUIListItem listItem in _charactersList.Items)
            {
                GUICharacterListItem item = listItem as GUICharacterListItem;
                if (item != null && item.Creature == SelectedWizard)
                {
                    UICenterOnChild centerOnChild = item.GetComponentInParent<UICenterOnChild>();
                    if (centerOnChild != null)
                    {
                        centerOnChild.enabled = true;
                        centerOnChild.onFinished = delegate()
                        {
                            _scrollView.RestrictWithinBounds(true);
                            centerOnChild.enabled = false;
                        };
                        centerOnChild.CenterOn(item.transform);
                    }
                    break;
                }
            }
        }
    }

    void RefreshCharactersList()
    {
        StartCoroutine(RefreshCharactersListRoutine());
    }

    /// <summary>
    /// Owned wizards are listed first and the purchase list is the full wizard list minus owned
    /// ones. The routine waits for each list, then one extra frame, before laying out both and
    /// repositioning the table.
    /// </summary>
    IEnumerator RefreshCharactersListRoutine()
    {
        ReadOnlyCollection<CreatureData> ownedWizards = Game.Inventory.Wizards;
        
        if (!_isStarted)
            _scrollView.panel.enabled = false;

        _charactersList.UpdateList(ownedWizards);
        while (_charactersList.IsUpdatingItemList)
            yield return null;

        List<CreatureData> purchaseWizards = GameResources.GetWizards();
        purchaseWizards.RemoveAll(w => Game.Inventory.HasWizard(w));

        _purchaseList.UpdateList(purchaseWizards);
        while (_purchaseList.IsUpdatingItemList)
            yield return null;
        yield return null;
        _charactersList.UpdateLayout();
        _purchaseList.UpdateLayout();
        _scrollViewTable.Reposition();
        _scrollView.panel.enabled = true;
    }

    void Refresh()
    {
        RefreshCharactersList();
        RefreshSelectedWizard();
    }

    List<Card> GetLoreSpells(WizardSetup setup)
    {
        if (setup == null)
            return new List<Card>();

        return setup.GetLoreSpells();
    }

    List<Card> GetItems(WizardSetup setup)
    {
        if (setup == null)
            return new List<Card>();

        return setup.GetItems();
    }

    void OnCardPurchased(Card card)
    {
        // Only spell purchases refresh the card list. Other card types are ignored here.
        if (!isActiveAndEnabled || card.Type != CardType.Spell)
            return;

        RefreshSelectedWizard();
    }

    void OnCreaturePurchased(CreatureData creatureData)
    {
        if (!isActiveAndEnabled)
            return;
        // A full refresh moves the bought wizard from the purchase list to the owned list.
        Refresh();
    }

    public IEnumerator Start()
    {
        yield return StartCoroutine(RefreshCharactersListRoutine());
        yield return null;
        RefreshSelectedWizard();
        // Subscribed only after the first build, so purchases made during the build do not
        // refresh.
        Shop.CardPurchased += OnCardPurchased;
        Shop.CreaturePurchased += OnCreaturePurchased;
        _isStarted = true;
    }

    public void OnDestroy()
    {
        Shop.CardPurchased -= OnCardPurchased;
        Shop.CreaturePurchased -= OnCreaturePurchased;
    }

    public void OnEnable()
    {
        // Skipped before Start has run, because Start does the first build.
        if (!_isStarted)
            return;
        Refresh();
    }
}
