/*
 * Shows a single message box that Load creates hidden from a Resources prefab and keeps across
 * scene loads. Every Show overload ends in Open. Open stores both callbacks, fills the labels and
 * switches buttons on or off by button type and by whether a creature is given. Every button goes
 * through Close, which clears both callbacks and hides the box before running at most one of them.
 */
using System;
using UnityEngine;

/// <summary>
/// The message box: a title, a message and OK or Yes/No buttons; the pressed button hides it and runs its callback.
/// With a creature it shows the creature's info and a close button.
/// </summary>
public class GUIInfoBox : MonoBehaviour
{
    public enum ButtonType
    {
        Ok,
        YesNo
    }

    private const string RESOURCE_PATH = "Prefabs/GUI/GUI-InfoBox";

    [SerializeField]
    private UILabel _titleLabel;
    [SerializeField]
    private UILabel _messageLabel;
    [SerializeField]
    private UIButton _okButton;
    [SerializeField]
    private UILabel _okLabel;
    [SerializeField]
    private UIButton _yesButton;
    [SerializeField]
    private UILabel _yesLabel;
    [SerializeField]
    private UIButton _noButton;
    [SerializeField]
    private UILabel _noLabel;
    [SerializeField]
    private UIButton _closeXButton;
    [SerializeField]
    private GUICreatureListItem _creatureItem;

    private Action _onYes;
    private Action _onNo;

    public static GUIInfoBox Instance { get; private set; }
    public static bool IsVisible { get { return Instance != null && Instance.gameObject.activeInHierarchy; } }

    public UIButton OkButton { get { return _okButton; } }
    public UIButton CloseXButton { get { return _closeXButton; } }

    #region Show

    public static void Show(string title, string message)
    {
        // This overload passes no callback, so OK only hides the box.
        Show(title, message, ButtonType.Ok, string.Empty, string.Empty, string.Empty, null, null);
    }

    public static void Show(string title, string message, Action onOk)
    {
        Show(title, message, ButtonType.Ok, string.Empty, string.Empty, string.Empty, onOk, null);
    }

    public static void Show(string title, string message, string okText, Action onOk = null)
    {
        Show(title, message, ButtonType.Ok, okText, string.Empty, string.Empty, onOk, null);
    }

    public static void Show(string title, string message, string yesText, string noText, Action onYes, Action onNo = null)
    {
        Show(title, message, ButtonType.YesNo, string.Empty, yesText, noText, onYes, onNo);
    }

    /// <summary>
    /// With ButtonType.Ok, onNo is stored but its button stays hidden, so only onYes can run,
    /// through OK.
    /// </summary>
    public static void Show(string title, string message, ButtonType buttonType, Action onYes, Action onNo = null)
    {
        Show(title, message, buttonType, string.Empty, string.Empty, string.Empty, onYes, onNo);
    }

    /// <summary>
    /// Shows the box. Empty button texts use the localized OK/Yes/No; with ButtonType.Ok the OK button runs onYes.
    /// </summary>
    public static void Show(string title, string message, ButtonType buttonType, string okText, string yesText, string noText, Action onYes, Action onNo)
    {
        // After Load, Instance is null only when the prefab is missing or failed to instantiate,
        // and then nothing is shown.
        Load();
        if (Instance == null)
            return;

        Instance.Open(title, message, buttonType, okText, yesText, noText, onYes, onNo, null);
    }

    /// <summary>
    /// Shows the info of a creature (name, description and attributes) with OK and close buttons.
    /// </summary>
    public static void Show(CreatureInstance creature)
    {
        if (creature == null)
            return;

        Load();
        if (Instance == null)
            return;

        // Passing the creature is what makes Open turn on the close button and the creature item.
        Instance.Open(creature.Data.Name, creature.Data.Description, ButtonType.Ok, string.Empty, string.Empty, string.Empty, null, null, creature);
    }

    /// <summary>
    /// Creates the (hidden) box so that it shows without delay later.
    /// </summary>
    public static void Load()
    {
        if (Instance != null)
            return;

        var prefab = Resources.Load(RESOURCE_PATH, typeof(GUIInfoBox));
        if (prefab == null)
        {
            Debug.LogError("Missing prefab for GUIInfoBox!");
            return;
        }

        Instance = Instantiate(prefab) as GUIInfoBox;
        if (Instance == null)
        {
            Debug.LogError("Failed instantiating GUIInfoBox!");
            return;
        }

        DontDestroyOnLoad(Instance.gameObject);
        // The box starts hidden, so Load can be called early to preload it without showing
        // anything.
        Instance.gameObject.SetActive(false);
    }

    #endregion

    private void Open(string title, string message, ButtonType buttonType, string okText, string yesText, string noText, Action onYes, Action onNo, CreatureInstance creature)
    {
        _onYes = onYes;
        // A new Show replaces the callbacks of a box that is still open, so the earlier ones never
        // run.
        _onNo = onNo;

        SetText(_titleLabel, title);
        SetText(_messageLabel, message);
        // Null or empty texts fall back to the localized OK, Yes and No labels. All three labels
        // are filled whatever the button type, so a Yes/No box still sets its hidden OK label.
        SetText(_okLabel, string.IsNullOrEmpty(okText) ? Localization.Get("LABEL_OK") : okText);
        SetText(_yesLabel, string.IsNullOrEmpty(yesText) ? Localization.Get("LABEL_YES") : yesText);
        SetText(_noLabel, string.IsNullOrEmpty(noText) ? Localization.Get("LABEL_NO") : noText);

        SetActive(_okButton, buttonType == ButtonType.Ok);
        SetActive(_yesButton, buttonType == ButtonType.YesNo);
        SetActive(_noButton, buttonType == ButtonType.YesNo);
        // The X button appears only in the creature view and closes without running any callback.
        SetActive(_closeXButton, creature != null);

        if (_creatureItem != null)
        {
            _creatureItem.gameObject.SetActive(creature != null);
            if (creature != null)
                _creatureItem.Data = creature;
        }

        gameObject.SetActive(true);
    }

    private void Close(Action callback)
    {
        _onYes = null;
        _onNo = null;
        // Clearing the callbacks and hiding the box before running the callback means a callback
        // that reopens the box keeps its new text and callbacks.
        gameObject.SetActive(false);

        if (callback != null)
            callback();
    }

    private static void SetText(UILabel label, string text)
    {
        if (label != null)
            label.text = text;
    }

    private static void SetActive(Component component, bool active)
    {
        if (component != null)
            component.gameObject.SetActive(active);
    }

    #region NGUI Buttons

    public void BTN_Ok()
    {
        // OK runs onYes because the Ok overloads pass their single callback as onYes.
        Close(_onYes);
    }

    public void BTN_Yes()
    {
        Close(_onYes);
    }

    public void BTN_No()
    {
        Close(_onNo);
    }

    public void BTN_Close()
    {
        Close(null);
    }

    #endregion

    public void OnDestroy()
    {
        // Only the registered instance clears the reference, and the next Show or Load then
        // creates a new box.
        if (Instance == this)
            Instance = null;
    }
}
