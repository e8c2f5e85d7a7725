using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows the items of an opened plunder pack. In a battle it also shows the scroll slots of the local wizard: the
/// player picks a slot, then a scroll of the pack to put in it; Accept gives the wizard the scrolls put in.
/// </summary>
public class GUIPlunderPopup : MonoBehaviour
{
	private const string RESOURCE_PATH = "Prefabs/GUI/GUI-PlunderPopup";

	[SerializeField]
	private UILabel _titleLabel;
	[SerializeField]
	private GUICardList _cardList;
	[SerializeField]
	private GameObject _scrollsPanel;
	[SerializeField]
	private GUICardList _scrollList;
	[SerializeField]
	private UIButton _acceptButton;
	[SerializeField]
	private UIButton _acceptButtonIngame;

	private CreatureInstance _wizard;
	private ScrollCard[] _slotScrolls = new ScrollCard[0];
	private int _selectedScrollSlot = -1;

	public static GUIPlunderPopup Instance { get; private set; }
	public static bool IsVisible { get { return Instance != null && Instance.gameObject.activeInHierarchy; } }
	public static bool IsScrollsVisible { get { return IsVisible && Instance._scrollsPanel != null && Instance._scrollsPanel.activeInHierarchy; } }
	public static UIButton AcceptButtonIngame { get { return Instance != null ? Instance._acceptButtonIngame : null; } }

	/// <summary>
	/// The cards showing the pack's items.
	/// </summary>
	public static GUICard[] Cards
	{
		get { return Instance != null ? Instance._cardList.GetCards().ToArray() : new GUICard[0]; }
	}

	/// <summary>
	/// The cards showing the wizard's scroll slots.
	/// </summary>
	public static GUICard[] Scrolls
	{
		get { return Instance != null && Instance._scrollList != null ? Instance._scrollList.GetCards().ToArray() : new GUICard[0]; }
	}

	/// <summary>
	/// The scroll slot picked to receive a scroll of the pack, -1 when none.
	/// </summary>
	public static int SelectedScrollSlot
	{
		get { return Instance != null ? Instance._selectedScrollSlot : -1; }
	}

	public static void Show(PlunderPack pack, string title = null)
	{
		if (pack == null)
			return;

		if (Instance == null)
		{
			var prefab = Resources.Load(RESOURCE_PATH, typeof(GUIPlunderPopup));
			if (prefab == null)
			{
				Debug.LogError("Missing prefab for GUIPlunderPopup!");
				return;
			}

			Instance = Instantiate(prefab) as GUIPlunderPopup;
			if (Instance == null)
			{
				Debug.LogError("Failed instantiating GUIPlunderPopup!");
				return;
			}
			DontDestroyOnLoad(Instance.gameObject);
		}

		Instance.Open(pack, title);
	}

	private void Open(PlunderPack pack, string title)
	{
		gameObject.SetActive(true);

		if (_titleLabel != null)
			_titleLabel.text = string.IsNullOrEmpty(title) ? Localization.Get("LABEL_PLUNDER_PACK") : title;

		_cardList.SelectedCard = null;
		_cardList.UpdateList(pack.Items);
		foreach (GUICard card in _cardList.GetCards())
			MakeAvailable(card);

		_wizard = GetWizard();
		_selectedScrollSlot = -1;
		bool showScrolls = _wizard != null && _scrollList != null && pack.Items.OfType<ScrollCard>().Any();

		if (showScrolls)
		{
			_slotScrolls = new ScrollCard[_wizard.Data.ItemSlotCount];
			List<ActionInstance> scrolls = _wizard.Actions.Where(a => a.IsScroll).ToList();
			for (int i = 0; i < _slotScrolls.Length && i < scrolls.Count; i++)
				_slotScrolls[i] = scrolls[i].Card as ScrollCard;

			_scrollList.SelectedCard = null;
			_scrollList.UpdateList(_slotScrolls);
			foreach (GUICard card in _scrollList.GetCards())
				MakeAvailable(card);
		}

		if (_scrollsPanel != null)
			_scrollsPanel.SetActive(showScrolls);
		if (_acceptButton != null)
			_acceptButton.gameObject.SetActive(!Game.IsIngame);
		if (_acceptButtonIngame != null)
			_acceptButtonIngame.gameObject.SetActive(Game.IsIngame);
	}

	// The popup's cards can be picked whatever their state in the battle.
	private static void MakeAvailable(GUICard card)
	{
		card.OverrideAvailability = true;
		card.Refresh();
	}

	private static CreatureInstance GetWizard()
	{
		GameController controller = GameController.Current;
		if (controller == null || controller.LocalHumanPlayer == null)
			return null;

		CreatureInstance selected = controller.SelectedCreature;
		if (selected != null && selected.IsWizard && selected.Player == controller.LocalHumanPlayer)
			return selected;

		return controller.LocalHumanPlayer.ActiveWizards.FirstOrDefault();
	}

	private void OnScrollSlotSelected(GUICardList list, GUICard card)
	{
		_selectedScrollSlot = card != null ? list.GetCards().IndexOf(card) : -1;
	}

	private void OnCardSelected(GUICardList list, GUICard card)
	{
		if (card == null)
			return;

		ScrollCard scroll = card.Card as ScrollCard;
		if (scroll != null && _selectedScrollSlot >= 0 && _selectedScrollSlot < _slotScrolls.Length && !_slotScrolls.Contains(scroll))
		{
			int slot = _selectedScrollSlot;
			_slotScrolls[slot] = scroll;
			_scrollList.GetCards()[slot].Data = scroll;
		}
	}

	#region NGUI Buttons

	/// <summary>
	/// Closes the popup; in a battle the wizard gets the scrolls put in its slots (in place of the ones there).
	/// </summary>
	public void BTN_Accept()
	{
		if (_wizard != null && IsScrollsVisible)
		{
			List<ActionInstance> scrolls = _wizard.Actions.Where(a => a.IsScroll).ToList();
			for (int i = 0; i < _slotScrolls.Length; i++)
			{
				ActionInstance old = i < scrolls.Count ? scrolls[i] : null;
				if (_slotScrolls[i] == null || (old != null && old.Card == _slotScrolls[i]))
					continue;

				if (old != null)
					_wizard.RemoveAction(old);
				_wizard.AddAction(_slotScrolls[i]);
			}
		}

		_wizard = null;
		gameObject.SetActive(false);
		// The next Show instantiates it anew, with the buttons a tutorial may have disabled enabled again.
		Destroy(gameObject);
	}

	#endregion

	public void Awake()
	{
		_cardList.SelectedCardChanged += OnCardSelected;
		if (_scrollList != null)
			_scrollList.SelectedCardChanged += OnScrollSlotSelected;
	}

	public void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
