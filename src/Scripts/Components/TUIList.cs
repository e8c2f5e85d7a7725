using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list widget: shows a data list with one TUIListItem for each entry.
/// </summary>
public class TUIList : MonoBehaviour
{
    #region Attributes

    /// <summary>
    /// The list's item objects in display order (children of Table; a prefab given here is replaced by a clone under
    /// Table). The first entries show the data, the rest are kept inactive for later use; when the data needs more,
    /// the first one is cloned (give at least one item or prefab here).
    /// </summary>
    public List<TUIListItem> ItemTemplates = new List<TUIListItem>();

    /// <summary>
    /// Whether inactive items are left out of the layout.
    /// </summary>
    public bool HideInactive = true;

    [SerializeField]
    private Transform _table;

    private int _count;

    #endregion

    #region Properties

    /// <summary>
    /// The object the items are placed under (and that holds the TUIGrid or UITable laying them out).
    /// </summary>
    public Transform Table
    {
        get { return _table != null ? _table : transform; }
    }

    /// <summary>
    /// The items showing the current data, in display order.
    /// </summary>
    public List<TUIListItem> Items
    {
        get
        {
            List<TUIListItem> items = new List<TUIListItem>();
            for (int i = 0; i < _count && i < ItemTemplates.Count; i++)
            {
                if (ItemTemplates[i] != null)
                    items.Add(ItemTemplates[i]);
            }
            return items;
        }
    }

    /// <summary>
    /// True while UpdateList is filling the items.
    /// </summary>
    public bool IsUpdatingItemList { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// Shows the given data: one active item for each entry (its Data set to the entry), the other items inactive.
    /// </summary>
    public void UpdateList(IEnumerable data)
    {
        IsUpdatingItemList = true;
        ItemTemplates.RemoveAll(item => item == null);
        for (int i = 0; i < ItemTemplates.Count; i++)
        {
            if (ItemTemplates[i].transform.parent != Table)
                ItemTemplates[i] = Clone(ItemTemplates[i]);
        }

        // An entry keeps the item that showed it before (callers hold on to an entry's item); a new entry takes the
        // item at its place if that one is free, else an item that never showed one, else a spare item of plain data
        // (rebuilt on each refresh) or of a destroyed object, or a new one: the item of a live scene object (a
        // creature's action) stays its own. Items of entries no longer shown stay inactive after the rest.
        List<object> entries = new List<object>();
        if (data != null)
        {
            foreach (object entry in data)
                entries.Add(entry);
        }
        List<TUIListItem> spare = new List<TUIListItem>(ItemTemplates);
        List<TUIListItem> kept = new List<TUIListItem>();
        foreach (object entry in entries)
        {
            TUIListItem item = spare.Find(i => i.Data != null && Equals(i.Data, entry));
            spare.Remove(item);
            kept.Add(item);
        }
        List<TUIListItem> shown = new List<TUIListItem>();
        for (int n = 0; n < entries.Count; n++)
        {
            TUIListItem place = n < ItemTemplates.Count && spare.Contains(ItemTemplates[n]) && IsFree(ItemTemplates[n]) ? ItemTemplates[n] : null;
            TUIListItem item = kept[n] ?? place ?? spare.Find(i => i.Data == null) ?? spare.Find(IsFree) ?? CreateItem();
            if (item == null)
                break;

            spare.Remove(item);
            shown.Add(item);
            item.gameObject.SetActive(true);
            item.Data = entries[n];
        }

        _count = shown.Count;
        shown.AddRange(spare);
        ItemTemplates = shown;
        for (int i = _count; i < ItemTemplates.Count; i++)
            ItemTemplates[i].gameObject.SetActive(false);
        foreach (TUIListItem listItem in ItemTemplates)
            listItem.transform.SetAsLastSibling();

        IsUpdatingItemList = false;
        UpdateLayout();
    }

    /// <summary>
    /// Lays out the items (with the TUIGrid or UITable of Table) and tells each item.
    /// </summary>
    public virtual void UpdateLayout()
    {
        TUIGrid grid = Table.GetComponent<TUIGrid>();
        if (grid != null)
            grid.Reposition();
        else
        {
            UITable table = Table.GetComponent<UITable>();
            if (table != null)
                table.Reposition();
        }

        foreach (TUIListItem item in Items)
            item.OnLayoutChanged();
    }

    // An item may show another entry unless it shows a live scene object.
    private static bool IsFree(TUIListItem item)
    {
        return !(item.Data is Object) || (Object)item.Data == null;
    }

    private TUIListItem CreateItem()
    {
        if (ItemTemplates.Count == 0)
        {
            Debug.LogError(string.Format("TUIList {0}: no item template to create items from!", name));
            return null;
        }

        TUIListItem item = Clone(ItemTemplates[0]);
        ItemTemplates.Add(item);
        return item;
    }

    private TUIListItem Clone(TUIListItem template)
    {
        GameObject go = Instantiate(template.gameObject) as GameObject;
        go.name = template.gameObject.name;
        go.transform.parent = Table;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        go.SetActive(false);
        return go.GetComponent<TUIListItem>();
    }

    #endregion
}
