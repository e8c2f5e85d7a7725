/*
 * Runs the crafting screen in three panels: container selection, scroll choice and a dice result.
 * BTN_Accept builds the list of usable scrolls for a chosen container and opens the scroll panel.
 * Craft then spends the scrolls, replaces the container's magic item, saves and starts
 * DiceRoutine. DiceRoutine shows the roll and calls Reset, which rebuilds the container list and
 * highlights the container just crafted. Fields such as _scrolls, _selectedIndex, _currentCount
 * and _maxScrolls carry state between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The view for crafting magic item cards.
/// </summary>
public class GUICraftingView : MonoBehaviour
{
	/// <summary>
	/// Upper bound on scrolls spent in one craft; _maxScrolls is the smaller of this and the
	/// scrolls the player holds.
	/// </summary>
	private const int MAX_SCROLLS = 4;

	[SerializeField]
	private GameObject _containerSelectionView;

	[SerializeField]
	private GameObject _craftingView;

	[SerializeField]
	private GameObject _diceView;

	[SerializeField]
	private TUIList _itemList;

	[SerializeField]
	private UILabel _message;

	[SerializeField]
	private GUICard _guiScroll;

	[SerializeField]
	private UILabel _numberOfScrollsLabel;

	[SerializeField]
	private GUIDice _dice;

	[SerializeField]
	private UILabel _diceTextLabel;

	[SerializeField]
	private Color _outlineDice12;

	[SerializeField]
	private Color _outlineDice34;

	[SerializeField]
	private Color _outlineDice5;

	[SerializeField]
	private Color _outlineDice6;

	[SerializeField]
	private float _diceTime = 2.5f;

	[SerializeField]
	private GameObject _veryStrongVFX;

	[SerializeField]
	private GameObject _flawlessVFX;

	[SerializeField]
	private float _vfxDelayTime;

	private List<ScrollCard> _scrolls;
	private ContainerItem _container;
	/// <summary>
	/// Set by Craft and used by the next RefreshContainers to inspect that container's card, then
	/// cleared.
	/// </summary>
	private ContainerItem _hihlightContainer;
	private int _selectedIndex;
	private int _currentCount;
	private int _maxScrolls;
	/// <summary>
	/// Set by OnContainerItemAdded; Update applies the deferred Reset.
	/// </summary>
	private bool _resetItemList;

	public void BTN_Accept(GUICard item)
	{
		// Cards that are inspected or not in the deck do not start crafting.
		if (item.IsInspected || !item.IsInDeck)
		{
			return;
		}

		var sorted = Game.Inventory.ScrollCards.Where(s => s.Action != null && s.Action.ID != 189).ToList();
		_scrolls = new List<ScrollCard>();

		foreach (var scroll in sorted)
		{
			// Keeps one representative card per distinct Action, and only actions with at least
			// one available scroll.
			if (_scrolls.All(s => s.Action != scroll.Action) && Game.Inventory.GetAvailableScrollCount(scroll) >= 1)
			{
				_scrolls.Add(scroll);
			}
		}

		if (_scrolls.Count == 0)
		{
			GUIInfoBox.Show(Localization.Get("LABEL_NO_SCROLLS"), Localization.Get("LABEL_NO_SCROLLS_AVAILABLE"));
		}
		else
		{
			// Actions with the most available scrolls come first, so index 0 starts on the most
			// plentiful one.
			_scrolls = _scrolls.OrderByDescending(s => Game.Inventory.GetAvailableScrollCount(s)).ToList();

			_container = item.ContainerItem;
			_guiScroll.Data = _scrolls[0];
			_selectedIndex = 0;

			if (_container.MagicItem != null)
			{
				var item_name = _container.MagicItem.Name;
				// A container that already holds a magic item asks for confirmation first;
				// ShowCraftingView runs only as the dialog's callback.
				GUIInfoBox.Show(string.Format("{0} {1}", Localization.Get("LABEL_CLEAR"), item_name), Localization.Get("LABEL_CLEAR_MAGIC_ITEM"), GUIInfoBox.ButtonType.YesNo, ShowCraftingView);
			}
			else
			{
				ShowCraftingView();
			}
		}
	}

	public void BTN_Cancel()
	{
		Reset();
	}

	public void BTN_ScrollLeft()
	{
		_selectedIndex--;
		if (_selectedIndex < 0)
		{
			// Left and right wrap around: with 3 scrolls, left from index 0 goes to 2 and right
			// from 2 goes to 0.
			_selectedIndex = _scrolls.Count - 1;
		}
		SetScrollCard();
	}

	public void BTN_ScrollRight()
	{
		_selectedIndex++;
		if (_selectedIndex >= _scrolls.Count)
		{
			_selectedIndex = 0;
		}
		SetScrollCard();
	}

	public void BTN_AddScroll()
	{
		// The count stays between 1 and _maxScrolls; with 2 scrolls available, repeated adds stop
		// at 2/2.
		_currentCount = Mathf.Clamp(_currentCount + 1, 1, _maxScrolls);
		UpdateScrollCount();
	}

	public void BTN_RemoveScroll()
	{
		_currentCount = Mathf.Clamp(_currentCount - 1, 1, _maxScrolls);
		UpdateScrollCount();
	}

	public void BTN_Craft()
	{
		Craft();
	}

	public void BTN_Info()
	{
		GUIInfoBox.Show(Localization.Get("ARTEFACTS_INFO_HEADER"), Localization.Get("ARTEFACTS_INFO_BODY_1"), Localization.Get("LABEL_NEXT"), () =>
		{
			GUIInfoBox.Show(Localization.Get("ARTEFACTS_INFO_HEADER"), Localization.Get("ARTEFACTS_INFO_BODY_2"), Localization.Get("LABEL_CLOSE"));
		});
	}

	/// <summary>
	/// Waits _vfxDelayTime, then spawns a VFX under this view at its local origin with unit scale:
	/// one prefab for a 5 and another for a 6. Other values, or an unassigned prefab, spawn
	/// nothing.
	/// </summary>
	public IEnumerator OnDiceAnimationStart(int die)
	{
		yield return new WaitForSeconds(_vfxDelayTime);

		if (die == 5 && _veryStrongVFX != null)
		{
			var go = Instantiate(_veryStrongVFX, transform.position, Quaternion.identity) as GameObject;
			if (go != null)
			{
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}
		}
		else if (die == 6 && _flawlessVFX != null)
		{
			var go = Instantiate(_flawlessVFX, transform.position, Quaternion.identity) as GameObject;
			if (go != null)
			{
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// Returns to container selection. With no containers, the selection panel stays hidden and the
	/// empty message is shown instead.
	/// </summary>
	private void Reset()
	{
		var hasItems = (Game.Inventory.ContainerItems.Count != 0);
		_containerSelectionView.SetActive(hasItems);
		_craftingView.SetActive(false);
		_diceView.SetActive(false);
		_selectedIndex = 0;
		_message.text = hasItems ? Localization.Get("LABEL_CRAFTING_HEADER") : Localization.Get("LABEL_CRAFTING_EMPTY");
		_message.SetGameObjectActive(true);
		if (hasItems)
			RefreshContainers();
	}

	private void ShowCraftingView()
	{
		_craftingView.SetActive(true);
		_containerSelectionView.SetActive(false);
		_diceView.SetActive(false);
		_message.text = Localization.Get("LABEL_CRAFTING_SCROLLS_INFO");
		SetScrollCard();
	}

	private void RefreshContainers()
	{
		var list = new List<ContainerItem>(Game.Inventory.ContainerItems);
		// Empty containers sort before filled ones, and each group is ordered by rarity, highest
		// first.
		list = list.OrderBy(i => i.MagicItem == null ? 0 : 1).ThenByDescending(i => i.Data.Rarity).ToList();

		_itemList.UpdateList(list);

		if (_hihlightContainer != null)
		{
			var guiContainer = _itemList.Items.OfType<GUIContainerCard>().FirstOrDefault(c => c.Item == _hihlightContainer);
			if (guiContainer != null && guiContainer.GUICard != null)
				StartCoroutine(HighlightRoutine(guiContainer.GUICard));
			_hihlightContainer = null;
		}
	}

	private void SetScrollCard()
	{
		_guiScroll.Data = _scrolls[_selectedIndex];
		_guiScroll.Refresh();
		// Each scroll change resets the count to 1 and recomputes the maximum. For example, 6
		// available scrolls gives a maximum of min(6, 4) = 4, so the label reads "1/4".
		_currentCount = 1;
		var scrollCount = Game.Inventory.GetAvailableScrollCount(_scrolls[_selectedIndex]);
		_maxScrolls = Mathf.Min(scrollCount, MAX_SCROLLS);
		UpdateScrollCount();
	}

	private void UpdateScrollCount()
	{
		_numberOfScrollsLabel.text = string.Format("{0}/{1}", _currentCount, _maxScrolls);
	}

	private void Craft()
	{
		_message.SetGameObjectActive(false);

		var wizards = Game.Inventory.Wizards;
		bool removed = false;
		// Clears the old magic item from every wizard setup slot that holds it before the item
		// leaves the inventory.
		foreach (var wizard in wizards)
		{
			var setup = GamePrefs.GetWizardSetup(wizard);

			if (setup == null) 
			   continue;

			for (int i = 0; i < setup.ItemCards.Length; i++)
			{
				if (setup.ItemCards[i] == _container.MagicItem)
				{
					setup.ItemCards[i] = null;
					removed = true;
				}
			}
		}

        // Clear the cards showing any magic items that have been removed from wizards.
        if (removed)
        {
            var guis = FindObjectsOfType<GUICard>().Where(gui => gui.Card == _container.MagicItem);
            foreach (var gui in guis)
            {
                gui.Data = null;
            }
        }
		
		// The old item is removed before Clear, because after Clear the container no longer refers
		// to it.
		Game.Inventory.RemoveCard(_container.MagicItem);
		_container.Clear();

		// Gathers up to _currentCount scroll cards with the chosen Action now, and removes them
		// after the new card is added.
		var scrolls = Game.Inventory.ScrollCards.Where(s => s.Action == _scrolls[_selectedIndex].Action).Take(_currentCount).ToList();

		// Each extra scroll adds 1 to a 1–6 roll, capped at 6. For example, 3 scrolls and a roll
		// of 5 give 3 - 1 + 5 = 7, which clamps to 6; 1 scroll leaves the roll unchanged.
		var d6 = Mathf.Clamp(_currentCount - 1 + UnityEngine.Random.Range(1, 7), 1, 6);
		// The precomputed roll is stored in Dice.NextD6Roll before crafting. DiceRoutine later
		// calls Dice.D6() for the value it displays.
		Dice.NextD6Roll = () => { return d6; };
		var card = _container.Craft(_scrolls[_selectedIndex].Action, d6);

		Game.Inventory.AddCard(card);
		foreach (var scroll in scrolls)
		{
			Game.Inventory.RemoveCard(scroll);
		}

		Game.Save(null);

		// Kept for highlighting after the Reset that ends DiceRoutine; _container is cleared
		// because the craft is finished.
		_hihlightContainer = _container;
		_container = null;

		StartCoroutine(DiceRoutine());
	}

	private IEnumerator DiceRoutine()
	{
		_diceView.SetActive(true);
		_craftingView.SetActive(false);
		_diceTextLabel.alpha = 0.0f;

		// Waits until the dice object is active in the hierarchy, then one more frame, before
		// reading the roll.
		while (!_dice.gameObject.activeInHierarchy)
			yield return null;
		yield return null;

		var d6 = Dice.D6();

		_diceTextLabel.text = Localization.Get(string.Format("LABEL_CRAFT_DICE_{0}", d6));

		var color = Color.white;
		// Outline colours by result: 1–2, 3–4, 5, and 6 or above.
		if (d6 <= 2)
			color = _outlineDice12;
		else if (d6 <= 4)
			color = _outlineDice34;
		else if (d6 == 5)
			color = _outlineDice5;
		else
			color = _outlineDice6;
		_diceTextLabel.effectColor = color;

		var tween = _diceTextLabel.GetComponent<TweenAlpha>();
		if (tween != null)
		{
			tween.ResetToBeginning();
			tween.PlayForward();
		}

		// The result stays on screen for _diceTime seconds before the screen returns to container
		// selection.
		yield return new WaitForSeconds(_diceTime);

		Reset();
	}

	private IEnumerator HighlightRoutine(GUICard card)
	{
		yield return null;
		card.Inspect();
	}

	private void OnContainerItemAdded(PlayerInventory inventory, ContainerItem item)
	{
		// Ignored unless the selection panel is active or this is the inventory's only container,
		// which ends the empty state Reset showed.
		if (!_containerSelectionView.activeInHierarchy && inventory.ContainerItems.Count != 1)
			return;
		_resetItemList = true;
	}

	#region Mono
	public void OnEnable()
	{
		// Subscribes before Reset so containers added while the view is enabled are noticed;
		// OnDisable unsubscribes.
		Game.Inventory.ContainerItemAdded += OnContainerItemAdded;

		Reset();
	}

	public void OnDisable()
	{
		Game.Inventory.ContainerItemAdded -= OnContainerItemAdded;
	}

	public void Update()
	{
		// The pending reset waits until GUIPlunderPopup.IsVisible is true.
		if (_resetItemList && GUIPlunderPopup.IsVisible == true)
		{
			_resetItemList = false;
			Reset();
		}
	}
	#endregion
}
