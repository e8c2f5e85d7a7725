/*
 * Builds a list of scroll cards. It makes one fresh card for each scroll in the game resources and
 * adds the inventory's special scroll cards whose action is not already in the list. The cards are
 * then sorted by available count, highest first, and optionally led by a null entry that stands
 * for an empty choice. The list is rebuilt in Start and on every re-enable after Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class GUIScrollsView : MonoBehaviour
{
    [SerializeField]
    TUIList _scrollsList;
    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    bool _showEmptyScroll;
    [SerializeField]
    bool _includeSelectedScrolls;

    bool _isStarted;

    public GUIScroll GetScroll(int id)
    {
        // Returns null when no card has that action ID. The null empty entry never matches.
        return _scrollsList.Items.OfType<GUIScroll>().FirstOrDefault(s => s.Card != null && s.Card.ActionData != null && s.Card.ActionData.ID == id);
    }

    void RefreshList()
    {
        List<ActionData> scrolls = GameResources.GetScrolls();
        List<ScrollCard> cards = scrolls.Select(s => Card.Create(s, CardType.Scroll) as ScrollCard).ToList();
        PlayerInventory inv = Game.Inventory;
        List<ScrollCard> specialScrolls = inv.ScrollCards.Where(s => s.IsSpecial).ToList();
        foreach (ScrollCard card in specialScrolls)
        {
            // Duplicates are detected by comparing Action, so a special card whose action is
            // already listed is left out.
            if (cards.All(s => s.Action != card.Action))
                cards.Add(card);
        }

        // The comparer compares s2 with s1, which sorts in descending order. Counts 3 and 7 put
        // the 7 card first.
        cards.Sort((s1, s2) => inv.GetAvailableScrollCount(s2, _includeSelectedScrolls).CompareTo(inv.GetAvailableScrollCount(s1, _includeSelectedScrolls)));

        if (_showEmptyScroll)
            cards.Insert(0, null);

        _scrollsList.UpdateList(cards);

        // Centers on the first item only when there are more than five entries, with the null
        // entry counted.
        if (cards.Count > 5)
        {
            UICenterOnChild centerOnChild = _scrollsList.GetComponentInChildren<UICenterOnChild>();
            if (centerOnChild != null)
            {
                centerOnChild.enabled = true;
                centerOnChild.onFinished = delegate()
                {
                    _scrollView.RestrictWithinBounds(true);
                    centerOnChild.enabled = false;
                };
                centerOnChild.CenterOn(_scrollsList.Items[0].transform);
            }
        }
    }

    public void Start()
    {
        RefreshList();
        _isStarted = true;
    }

    public void OnEnable()
    {
        if (!_isStarted)
            return;
        RefreshList();
    }
}
