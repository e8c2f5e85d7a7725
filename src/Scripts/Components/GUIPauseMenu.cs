/*
 * Modal pause screen that freezes game time and shows campaign, chapter, arena and drop progress.
 * Instance loads the prefab on first use, and Show and Hide only toggle activation, so OnEnable
 * and OnDisable do the work. OnEnable hides the panels of a visible finger animation and notifier,
 * remembering which it hid, fills the labels and sets timeScale to 0. OnDisable re-enables only
 * those remembered panels and sets timeScale back to 1. The BTN_ methods handle resume, grid
 * toggle, exit after confirmation, and save then quit.
 */
using UnityEngine;

public class GUIPauseMenu : GUIModal
{
    private const string RESOURCE_PATH = "Prefabs/GUI/GUI-PauseMenu";
    [SerializeField]
    private UIButton _exitToMenuButton;
    [SerializeField]
    private UIButton _saveAndQuitButton;
    [SerializeField]
    private UILabel _campaignNameLabel;
    [SerializeField]
    private UILabel _scenarioNameLabel;
    [SerializeField]
    private UILabel _arenasCompletedLabel;
    [SerializeField]
    private UILabel _dropsCollectedLabel;

    private static GUIPauseMenu _instance;
    /// <summary>
    /// Remembered so OnDisable re-enables only the overlays this menu hid, not ones hidden for
    /// other reasons.
    /// </summary>
    private bool _isFingerAnimationVisible;
	private bool _isNotifierVisible;

    #region GUIModal Overrides
    public override void OnEnable()
    {
		base.OnEnable();

        // Leaving to the menu is blocked while the tutorial runs.
        _exitToMenuButton.isEnabled = !Tutorial.IsActive;
        _isFingerAnimationVisible = GUIFingerAnimation.IsVisible;
        if (_isFingerAnimationVisible)
        {
            // Disables only the UIPanel, so the overlay's object stays active and its IsVisible
            // stays true.
            GUIFingerAnimation.Instance.GetComponent<UIPanel>().enabled = false;
        }

		_isNotifierVisible = GUINotifier.IsVisible;
		if (_isNotifierVisible)
		{
			GUINotifier.Instance.GetComponent<UIPanel>().enabled = false;
		}

        RefreshLabels();
        // Scaled time stops, which also holds WaitForSeconds timers such as the notifier's
        // auto-hide until OnDisable.
        Time.timeScale = 0;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // The overlay may have been destroyed while paused, hence the null check.
        if (_isFingerAnimationVisible && GUIFingerAnimation.Instance != null)
        {
            GUIFingerAnimation.Instance.GetComponent<UIPanel>().enabled = true;
        }

		if (_isNotifierVisible && GUINotifier.Instance != null)
		{
			GUINotifier.Instance.GetComponent<UIPanel>().enabled = true;
		}

        // Sets normal speed, 1, whatever the time scale was before pausing.
        Time.timeScale = 1;
    }
    #endregion

    /// <summary>
    /// Logs an error and returns null if the prefab is missing or fails to instantiate.
    /// </summary>
    public static GUIPauseMenu Instance
    {
        get
        {
            if (_instance == null)
            {
                var prefab = Resources.Load(RESOURCE_PATH, typeof(GUIPauseMenu));
                if (prefab == null)
                {
                    Debug.LogError("Missing prefab for GUIPauseMenu!");
                    return null;
                }

                _instance = Instantiate(prefab) as GUIPauseMenu;
                if (_instance == null)
                {
                    Debug.LogError("Failed instantiating GUIPauseMenu!");
                    return null;
                }
            }

            return _instance;
        }
    }

    public UIButton ExitToMenuButton { get { return _exitToMenuButton; } }
    public UIButton SaveAndQuitButton { get { return _saveAndQuitButton; } }

    /// <summary>
    /// Unlike Instance, this never creates the menu.
    /// </summary>
    public static bool IsVisible { get { return _instance != null && _instance.gameObject.activeInHierarchy; } }

    public static void Show()
    {
        if (!IsVisible)
        {
            // Activating the object runs OnEnable, which does the pausing.
            GUIPauseMenu.Instance.SetGameObjectActive(true);
        }
    }

    public static void Hide()
    {
        if (IsVisible)
        {
            GUIPauseMenu.Instance.SetGameObjectActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the labels so their localized prefixes follow a language change.
    /// </summary>
    public void OnLocalize()
    {
        RefreshLabels();
    }

    private void RefreshLabels()
    {
        // During the tutorial the four progress labels are hidden and left unfilled.
        if (Tutorial.IsActive)
        {
            _campaignNameLabel.enabled = false;
            _scenarioNameLabel.enabled = false;
            _arenasCompletedLabel.enabled = false;
            _dropsCollectedLabel.enabled = false;
            return;
        }
        _campaignNameLabel.enabled = true;
        _scenarioNameLabel.enabled = true;
        _arenasCompletedLabel.enabled = true;
        _dropsCollectedLabel.enabled = true;

        var instance = CampaignScenarioInstance.Current;
        if (instance != null)
        {
            // With LABEL_CHAPTER as "Chapter" and Order 3, the campaign label reads "<campaign
            // name> - Chapter 3".
            var localizedChapter = string.Format("{0} {1}", Localization.Get("LABEL_CHAPTER"), instance.Order);
            _campaignNameLabel.text = string.Format("{0} - {1}", instance.Campaign.Data.Name, localizedChapter);
            _scenarioNameLabel.text = instance.Data.Name;
        }

        if (GameInstance.Current != null)
        {
            // Copies the arenas into a list to count completed ones; 2 of 5 completed shows
            // "<arenas label> 2/5".
            var totalArenas = new System.Collections.Generic.List<Arena>(GameInstance.Current.Arenas);
            var completedArenas = totalArenas.FindAll(a => a.State == Arena.ArenaState.Completed).Count;

            _arenasCompletedLabel.text = string.Format("{0} {1}/{2}",
                Localization.Get("LABEL_ARENAS"),
                completedArenas,
                totalArenas.Count);

            var gameStats = GameInstance.Current.Stats;
            var localPlayerStats = gameStats.LocalHumanPlayerStats;
            // Shown as drops collected over drops found by the local human player.
            var dropsCollected = localPlayerStats.NrOfDropsCollected;
            var dropsFound = localPlayerStats.NrOfDropsFound;

            _dropsCollectedLabel.text = string.Format("{0} {1}/{2}",
                Localization.Get("LABEL_DROPS_COLLECTED"),
                dropsCollected,
                dropsFound);
        }
    }

    #region NGUI Buttons
    public void BTN_ReturnToGame()
    {
        Hide();
    }

    public void BTN_ToggleGrid()
    {
        GamePrefs.ShowGrid = !GamePrefs.ShowGrid;
        // Refreshes the action nodes so the grid setting shows at once.
        GameController.Current.RefreshActionNodes();
    }

    public void BTN_ExitToMenu()
    {
        // GameController.Current.ExitGame is passed as the callback of a yes/no warning dialog.
        GUIInfoBox.Show
        (
           Localization.Get("LABEL_WARNING"),
           Localization.Get("LABEL_OVERWRITE"),
           GUIInfoBox.ButtonType.YesNo,
           () =>
           {
               GameController.Current.ExitGame();
           }
        );
    }

    public void BTN_SaveAndQuit()
    {
        // The activity indicator and the disabled UI camera block further input while the save
        // runs.
        Handheld.StartActivityIndicator();
        var uiCamera = UICamera.current;
        uiCamera.enabled = false;
        Game.Save(error =>
        {
            // On success the app quits. On any error the indicator and camera are restored and the
            // error value is shown in the localized message.
            if (error == CloudDocumentError.None)
            {
                Application.Quit();
            }
            else
            {
                Handheld.StopActivityIndicator();
                uiCamera.enabled = true;
                GUIInfoBox.Show(Localization.Get("SAVE_ERROR_HEADER"), string.Format(Localization.Get("SAVE_ERROR_MESSAGE"), error));
            }
        });
    }
    #endregion
}
