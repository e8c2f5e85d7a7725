/*
 * Lays out the visible GUICard children as a fanned hand and manages which card is held up for
 * inspection. UpdateLayout spreads the cards left to right, rotating each by Angle and moving it
 * up then down along an arc, and sets draw depth. Setting SelectedCard returns the previous card,
 * may rotate the list order so the chosen card lands in the middle slot, stores its slot in
 * _selectedIndex, and re-runs the layout so that slot springs to the inspect position. The setter
 * also hands the card's action to GameController and raises SelectedCardChanged. Start subscribes
 * to creature commands, OnDestroy unsubscribes, and a PerformAction command clears the selection
 * once the action completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUICardList : TUIList
{
    #region Enum

    /// <summary>
    /// MoveToCenter rotates the card order so the selected card ends in the middle slot.
    /// CenterSelected and NudgeSelected keep the order; NudgeSelected lifts the card from its own
    /// deck slot instead of moving it to InspectOffset.
    /// </summary>
    public enum SelectedCardBehaviour
    {
        MoveToCenter,
        CenterSelected,
        NudgeSelected
    }

    public enum ZSortMode
    {
        First,  // The card on the index 0 position in the list will be closest to the screen.
        /// <summary>
        /// The card at the last index gets the highest depth, so it is drawn closest to the screen.
        /// </summary>
        Last
    }

	#endregion

    #region Attributes

    /// <summary>
    /// Raised after every accepted change, including a change to null; rejected assignments do not
    /// raise it.
    /// </summary>
    public event Action<GUICardList, GUICard> SelectedCardChanged;

	/// <summary>
	/// Horizontal step between neighbouring cards; UpdateLayout doubles it when there are exactly
	/// two cards.
	/// </summary>
	public int Width;

	/// <summary>
	/// Vertical step per card along the arc; UpdateLayout sets it to zero when there are exactly
	/// two cards.
	/// </summary>
	public int Height;
    /// <summary>
    /// Degrees of tilt between neighbouring cards, and also the threshold for the rotation-wrap
    /// correction in UpdateLayout.
    /// </summary>
    public float Angle = 35;
	/// <summary>
	/// If set, Start replaces InspectOffset with this transform's position in the list's local
	/// space.
	/// </summary>
	public Transform InspectTransform;
	public Vector3 InspectOffset = Vector3.up;
	public TUIGrid.Arrangement Arrangement = TUIGrid.Arrangement.VerticalReverse;
	public ZSortMode SortMode;
	public SelectedCardBehaviour CardBehaviour;
    public bool SelectionEnabled = true;

    private GUICard _selectedCard;
    /// <summary>
    /// Slot in GetCards order that UpdateLayout sends to the inspect position; -1 means no card is
    /// sent there.
    /// </summary>
    private int _selectedIndex = -1;

    #endregion

    #region Properties

    public GUICard SelectedCard
    {
        get { return _selectedCard; }

        set
        {
            // Selection is disabled, or the card is already selected, so the setter returns
            // silently without raising the event.
            if (!SelectionEnabled || _selectedCard == value)
                return;

            // During a game, a card that is not available cannot become selected.
            if (GameInstance.Current != null && value != null && !value.IsAvailable)
                return;

            if (_selectedCard != null)
            {
                // This is cleared before the old card returns, so a layout pass without a new
                // selection pulls no card to the inspect position.
                _selectedIndex = -1;
                _selectedCard.Return(false, true);
            }

            _selectedCard = value;
            if (_selectedCard != null)
            {
                int index = Items.IndexOf(_selectedCard);

                switch (CardBehaviour)
                {
                    case SelectedCardBehaviour.MoveToCenter:
                        List<GUICard> cards = GetCards();
                        // Example with 5 cards: center = floor(2.5) = 2. Selecting index 4 gives
                        // delta -2, so cards 0,1,2,3,4 move to slots 3,4,0,1,2.
                        int center = Mathf.FloorToInt(cards.Count / 2f);
                        int delta = center - index;

                        Dictionary<int, GUICard> positions = new Dictionary<int, GUICard>();
                        for (int i = 0; i < cards.Count; i++)
                        {
                            GUICard card = cards[i];
                            int newIndex = i + delta;
                            // The index wraps around at either end, so the shift is a rotation and
                            // each slot 0..Count-1 receives exactly one card.
                            if (newIndex < 0)
                                newIndex = (cards.Count - Mathf.Abs(newIndex));
                            else if (newIndex >= cards.Count)
                                newIndex = newIndex - cards.Count;

                            positions.Add(newIndex, card);
                        }

                        for (int i = 0; i < cards.Count; i++)
                        {
                            var card = positions[i];
							// Writes the rotated order into ItemTemplates, slot by slot.
							ItemTemplates[i] = card;
                        }

                        _selectedIndex = center;
                        break;
                    case SelectedCardBehaviour.CenterSelected:
                    case SelectedCardBehaviour.NudgeSelected:
                        _selectedIndex = index;
                        break;
                }

                // Re-lays out the cards so the selected slot moves to inspect and every other card
                // springs back to its deck slot.
                UpdateLayout();

                if (GameController.Current != null)
                    GameController.Current.SelectedAction = _selectedCard.ActionInstance;
            }
            else
            {
                if (GameController.Current != null)
                    GameController.Current.SelectedAction = null;
            }

            if (SelectedCardChanged != null)
                SelectedCardChanged(this, _selectedCard);
        }
    }

	#endregion

	#region Methods

    [ContextMenu("Update Layout")]
    public override void UpdateLayout()
	{
        // Only active GUICard children are placed; the loops below index this list, not Items.
        List<GUICard> cards = GetCards();

		Vector3 localPosition = transform.localPosition;
		float spacingX = Width;
		float spacingY = Height;

		float angle = -Angle;
		// Example with Angle 35 and 4 cards: angle is -35 and the start value is 70, so the tilts
		// are 70, 35, 0, -35.
		float tmpAngle = angle * (cards.Count / 2.0f) * -1;

		// Centers the row. Example with Width 100 and 4 cards: the start is -200 + 50 = -150,
		// giving x = -150, -50, 50, 150.
		float tmpX = -spacingX * cards.Count / 2.0f + spacingX / 2.0f;

		// Horizontal starts the row at x = 0 and extends it to the right; every other arrangement
		// keeps the centered start.
		switch (Arrangement)
		{
			case TUIGrid.Arrangement.Horizontal:
				tmpX = 0.0f;
				break;
			case TUIGrid.Arrangement.HorizontalReverse:
				break;
			case TUIGrid.Arrangement.Vertical:
				break;
			case TUIGrid.Arrangement.VerticalReverse:
				tmpX = -spacingX * cards.Count / 2.0f + spacingX / 2.0f;
				break;
			case TUIGrid.Arrangement.CellSnap:
				break;
		}

		float tmpY = 0.0f;

        // One card or none is placed upright at the origin, with no step added afterwards.
        if (cards.Count <= 1)
        {
	        float t = 0.0f;
            tmpAngle = t;
	        tmpY = t;
	        tmpX = t;
            angle = 0.0f;
        }
	    else if (cards.Count == 2)
	    {
	        spacingX *= 2;
            spacingY = 0.0f;
	    }

	    for (int i = 0; i < cards.Count; i++)
        {
	        GUICard card = cards[i];

	        float deltaRot = card.transform.eulerAngles.z;
	        // Example: the target is -35 and eulerAngles reports 325. The gap exceeds Angle, so
	        // the card is set to -35 before tweening.
	        if (Mathf.Abs(tmpAngle - deltaRot) > Angle)
	        {
                // This fixes rotation spin through 0 when going beyond the 360 degree limit.
				card.transform.eulerAngles = new Vector3(0, 0, deltaRot - 360.0f);
	        }

	        UIPanel panel = card.GetComponent<UIPanel>();
            if (panel != null)
            {
		        // ZSortMode First with 4 cards gives depths 5,4,3,2; ZSortMode Last gives depths
		        // 1,2,3,4.
		        switch (SortMode)
		        {
			        case ZSortMode.First:
				        panel.depth = (cards.Count + 1 - i);
				        break;
                    case ZSortMode.Last:
                        panel.depth = (i + 1);
                        break;
		        }
            }
            else
            {
                switch (SortMode)
                {
                    case ZSortMode.First:
						// Without its own UIPanel, the card's widget depths are adjusted: First
						// uses 100*Count - i, and Last uses 100*i.
						NGUITools.AdjustDepth(card.gameObject, 100 * cards.Count - i);
                        break;
                    case ZSortMode.Last:
						NGUITools.AdjustDepth(card.gameObject, 100 * i);
                        break;
                }
            }

            Vector3 newRotation = new Vector3(0, 0, tmpAngle);
            Vector3 newPosition = new Vector3(tmpX, tmpY, localPosition.z);

	        // In play mode cards are tweened into place. From the editor context menu they are
	        // snapped directly.
	        if (Application.isPlaying)
	        {
                // Stores the deck pose so the card has a slot to go back to after inspection.
                card.DeckPosition = newPosition;
                card.DeckRotation = newRotation;

                if (_selectedIndex == i)
                {
                    card.RefreshTransform(true);
                    card.Rotation = newRotation;

                    Vector3 inspectPosition = InspectOffset;
                    Vector3 inspectRotation = Vector3.zero;

				    // MoveToCenter and CenterSelected move the card upright to InspectOffset.
				    // NudgeSelected lifts it by InspectOffset from its deck slot and keeps its fan
				    // tilt.
				    switch (CardBehaviour)
				    {
				        case SelectedCardBehaviour.MoveToCenter:
				        case SelectedCardBehaviour.CenterSelected:
				            inspectPosition = InspectOffset;
				            break;
				        case SelectedCardBehaviour.NudgeSelected:
				            inspectPosition = card.DeckPosition + InspectOffset;
				            inspectRotation = card.Rotation;
				            break;
				    }

                    SpringPosition.Begin(card.gameObject, inspectPosition, 5.0f);
                    iTween.RotateTo(card.gameObject, inspectRotation, 0.5f);
                }
                else
                {
                    SpringPosition pos = SpringPosition.Begin(card.gameObject, newPosition, 5.0f);
                    pos.updateScrollView = true;
                    pos.ignoreTimeScale = true;
                    iTween.RotateTo(card.gameObject, newRotation, 0.5f);
                }
		    }
	        else
	        {
		        card.transform.localPosition = newPosition;
		        card.transform.eulerAngles = newRotation;
	        }

	        tmpAngle += angle;
			tmpX += spacingX;

            // Builds an arc. Example with 5 cards: y = 0, H, 2H, H, 0, because the first Count/2
            // steps add Height and the rest subtract it.
            tmpY += i < cards.Count / 2 ? spacingY : -spacingY;
		}
	}

    /// <summary>
    /// Returns the GUICard components of Items, in order. When HideInactive is set, it skips
    /// destroyed or inactive transforms, and it skips items without a GUICard.
    /// </summary>
    public List<GUICard> GetCards()
	{
        List<GUICard> cards = new List<GUICard>();
        for (int i = 0; i < Items.Count; ++i)
        {
            Transform t = Items.ElementAt(i).transform;
            if (HideInactive && (!t || !NGUITools.GetActive(t.gameObject)))
                continue;

            GUICard card = t.GetComponent<GUICard>();
            if (card != null)
            {
                cards.Add(card);
            }
        }

        return cards;
	}

    #endregion

    #region Event Handlers

    public void BTN_OnCardClicked()
    {
    }

    /// <summary>
    /// Reacts only to a human player's commands, and only while a card is selected.
    /// </summary>
    private void OnCreatureCommandReceived(GameController controller, CreatureInstance creature, GameCommand command)
    {
        if (controller.CurrentPlayer.IsAI)
            return;

        if (SelectedCard == null)
            return;

        switch (command.Type)
        {
            case GameCommandType.PerformAction:
                GUICard performingCard = GameController.Current.GUI.CardPerforming;

                // Placement of performing card FROM its card type TO this card type.
                Vector3 pos = transform.InverseTransformPoint(performingCard.transform.position);
                // Springs the selected card toward the performing card's position, converted into
                // this list's local space.
                SpringPosition.Begin(SelectedCard.gameObject, pos, 5.0f);
                performingCard.SetGameObjectActive(false);

                PerformActionCommand performActionCommand = (PerformActionCommand)command;
                // When the action finishes, clearing the selection returns the card, sets
                // GameController's SelectedAction to null and raises SelectedCardChanged.
                performActionCommand.Action.PerformComplete += (instance, data) =>
                {
                    SelectedCard = null;
                };
                break;
        }
    }

    #endregion

    #region Unity Methods

    /// <summary>
    /// The offset is computed once here, so moving InspectTransform later has no effect.
    /// </summary>
    public void Start()
    {
        // Get offset of inspect card so that it matches the children alignment.
        if (InspectTransform != null)
            InspectOffset = transform.InverseTransformPoint(InspectTransform.position);

        if (GameController.Current != null)
            GameController.Current.CreatureCommandReceived += OnCreatureCommandReceived;
    }

    public void OnDestroy()
    {
        if (GameController.Current != null)
            GameController.Current.CreatureCommandReceived -= OnCreatureCommandReceived;
    }

	#endregion
}
