/*
 * Shows a localized persistent notifier while NGUI reports a tooltip hover, and hides it when the
 * hover ends or the component is disabled. If another notifier is already showing, it waits for
 * that one to close first.
 */
using System.Collections;
using UnityEngine;

public class GUITooltipHandler : MonoBehaviour
{
    public string LocalizeKey;

    private bool _isVisible;

    public void OnDisable()
    {
        Hide();
    }

    public void OnTooltip(bool show)
    {
        // During a tutorial, tooltips are ignored unless the tutorial allows them.
        if (Tutorial.IsActive && !Tutorial.AlowToolTip)
        {
            return;
        }
        
        if (show)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void Show()
    {
        _isVisible = true;
        StartCoroutine(ShowRoutine());
    }

    private void Hide()
    {
        // Only a handler that showed the notifier hides it, and StopAllCoroutines also cancels a
        // show that is still waiting.
        if (!_isVisible)
        {
            return;
        }

        StopAllCoroutines();
        GUINotifier.Hide();
        _isVisible = false;
    }

    private IEnumerator ShowRoutine()
    {
        if (GUINotifier.IsVisible)
        {
            GUINotifier.Hide();
            while (GUINotifier.IsVisible)
            {
                yield return null;
            }
        }
        GUINotifier.ShowPersistent(Localization.Get(LocalizeKey), true);
    }
}
