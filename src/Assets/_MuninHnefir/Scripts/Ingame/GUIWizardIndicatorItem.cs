using UnityEngine;

/// <summary>
/// Shows on a card the wizard who owns its action (the wizard's status icon).
/// </summary>
public class GUIWizardIndicatorItem : MonoBehaviour
{
    public UIWidget Widget;
    public UI2DSprite Icon;

    /// <summary>
    /// Height of the indicator in pixels.
    /// </summary>
    public float Height
    {
        get { return Widget != null ? Widget.height : 0f; }
    }

    public void Update()
    {
        GUICard card = GetComponentInParent<GUICard>();
        ActionInstance action = card != null ? card.ActionInstance : null;

        if (Icon != null)
            Icon.sprite2D = action != null && action.Owner != null ? action.Owner.Data.StatusIcon : null;
    }
}
