using UnityEngine;

/// <summary>
/// Displays models of the player's selected characters.
/// </summary>
public class GUICharacters3DView : MonoBehaviour
{
    [SerializeField]
    private GUICharacter3DSlot[] _slots;

    /// <summary>
    /// Shows or hides the slot.
    /// </summary>
    public void ShowSlot(int slot, bool show)
    {
        if (_slots == null || _slots.Length == 0)
            return;

        // Indexes outside the slot array are ignored.
        if (slot >= 0 && slot < _slots.Length)
            _slots[slot].SetGameObjectActive(show);
    }

    /// <summary>
    /// Marks one character as selected.
    /// </summary>
    public void SetSelectedSlot(int slot, bool showHighlight = true)
    {
        // Every slot is updated so the previous selection is cleared; an index matching no slot
        // deselects all.
        for (int i = 0; i < _slots.Length; i++)
        {
            var s = _slots[i];
            s.SetSelected(slot == i, showHighlight);
        }
    }

    /// <summary>
    /// Refreshes displayed characters.
    /// </summary>
    public void Refresh()
    {
        foreach (var s in _slots)
        {
            s.Refresh();
        }
    }

    public void Start()
    {
        Refresh();
    }
}
