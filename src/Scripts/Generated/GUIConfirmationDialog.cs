/*
 * Shows and hides a confirmation dialog with two button groups. Show picks the plain group or the
 * action group depending on whether an action is passed, and Hide turns everything off.
 */
using UnityEngine;

public class GUIConfirmationDialog : MonoBehaviour {

    #region Attributes

    [SerializeField]
    private GameObject _buttons;
    
    [SerializeField]
    private GameObject _actionButtons;

    #endregion

    #region Public Methods

    public void Show(ActionInstance action = null)
    {
        // The plain buttons show when no action is given, or when there is no action group to show
        // instead.
        _buttons.SetActive(action == null || _actionButtons == null);
        if (_actionButtons != null)
            _actionButtons.SetActive(action != null);

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        _buttons.SetActive(false);

        if (_actionButtons != null)
            _actionButtons.SetActive(false);
    }

	#endregion
}
