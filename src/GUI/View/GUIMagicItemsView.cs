/*
 * Lists the player's magic item cards, optionally filtered by the lore of the static
 * SelectedCreature. It can also hide items already placed in any wizard setup and put an empty
 * entry first. The list is rebuilt on Start and on each later enable.
 */
using UnityEngine;

/// <summary>
/// The view for showing collected magic items.
/// </summary>
public class GUIMagicItemsView : MonoBehaviour
{
    [SerializeField]
    private TUIList _magicItemsList;

    [SerializeField]
    private UIScrollView _scrollView;

    [SerializeField]
    private bool _showEmptyItem;

    [SerializeField]
    private bool _hideSelectedItems;

    [SerializeField]
    private bool _ignoreSelectedWizard;

    private bool _isStarted;

    /// <summary>
    /// Static, so every instance of this view shares the same creature filter.
    /// </summary>
    public static CreatureData SelectedCreature { get; set; }

    private void RefreshList()
    {
        var list = Game.Inventory.MagicItemCards;

        if (!_ignoreSelectedWizard && SelectedCreature != null)
        {
            var creatureLore = SelectedCreature.GrandMagicAction.Lore;

            // Removing by index steps i back so the element that slides into the removed slot is
            // still checked.
            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                if (!item.IsValidLore(creatureLore))
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
        }

        if (_hideSelectedItems)
        {
            var wizards = Game.Inventory.Wizards;
            foreach (var wizard in wizards)
            {
                var setup = GamePrefs.GetWizardSetup(wizard);

                if (setup == null)
                    continue;

                // Removes any card found in a slot of this wizard's setup.
                list.RemoveAll(c => setup.SlotIndexOf(c) != -1);
            }
        }

        if (_showEmptyItem)
            list.Insert(0, null);

        _magicItemsList.UpdateList(list);

        // Only lists longer than 5 entries are scrolled back to the first item. After centering,
        // the view is kept within bounds and centering is switched off again.
        if (list.Count > 5)
        {
            var centerOnChild = _magicItemsList.GetComponentInChildren<UICenterOnChild>();
            if (centerOnChild != null)
            {
                centerOnChild.enabled = true;
                centerOnChild.onFinished = () =>
                {
                    _scrollView.RestrictWithinBounds(true);
                    centerOnChild.enabled = false;
                };
                centerOnChild.CenterOn(_magicItemsList.Items[0].transform);
            }
        }
    }

    #region Mono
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
    #endregion
}
