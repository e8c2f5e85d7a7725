using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the modal dialogs: keeps track of the modals shown, the last one shown on top.
/// </summary>
public class GUIModal : MonoBehaviour
{
    private static readonly List<GUIModal> _visible = new List<GUIModal>();

    /// <summary>
    /// The modal shown last, or null when none is shown.
    /// </summary>
    public static GUIModal Top
    {
        get { return _visible.Count > 0 ? _visible[_visible.Count - 1] : null; }
    }

    public virtual void OnEnable()
    {
        _visible.Remove(this);
        _visible.Add(this);
    }

    public virtual void OnDisable()
    {
        _visible.Remove(this);
    }
}
