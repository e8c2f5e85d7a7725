using UnityEngine;

/// <summary>
/// An item of a TUIList: shows one entry of the list's data.
/// </summary>
public class TUIListItem : MonoBehaviour
{
    private object _data;

    /// <summary>
    /// The entry this item shows; setting it (even to the same value) refreshes the item through OnDataChanged.
    /// </summary>
    public object Data
    {
        get { return _data; }
        set
        {
            _data = value;
            OnDataChanged(value);
        }
    }

    /// <summary>
    /// Called when the data changes; subclasses show the new data.
    /// </summary>
    protected virtual void OnDataChanged(object data)
    {
    }

    /// <summary>
    /// Called by the list after it has laid out its items.
    /// </summary>
    public virtual void OnLayoutChanged()
    {
    }
}
