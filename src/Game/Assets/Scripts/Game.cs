/*
 * Holds the app's global state and drives its start-up, save and load flow, and it moves the
 * player between the menu and matches. Init runs a coroutine that waits for expansion files and
 * sign-in, then starts each subsystem in turn. Load reads the cloud save, rebuilds the inventory
 * and campaign list, and then opens the tutorial, resumes a saved match or shows the menu. Save
 * writes the same data back through the same cloud file. OnLoadStart and OnLoadFinished bracket
 * every load and keep IsLoading and the activity indicator paired. Inventory events keep Campaigns
 * holding one instance per owned campaign.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static entry point, so every member shares the single inventory, campaign list and loading state
/// below.
/// </summary>
public static class Game
{
    #region Constants

    /// <summary>
    /// Name of the single cloud document holding inventory, campaigns and any running match; the
    /// cloud-update handler also compares incoming file names to it.
    /// </summary>
    public const string SAVE_FILE = "game.save";

    #endregion

    #region Fields

    /// <summary>
    /// Stays null until the first successful load, and the cloud event handlers use that null to
    /// ignore changes that arrive before any save has been read.
    /// </summary>
    private static PlayerInventory _inventory;

    /// <summary>
    /// Owns one CampaignInstance per campaign in the inventory, matched by CampaignData.ID and kept
    /// in step by the inventory event handlers.
    /// </summary>
    private static List<CampaignInstance> _campaigns = new List<CampaignInstance>();

    #endregion

    #region Events

    /// <summary>
    /// Raised by the Inventory setter after handlers are moved to the new inventory; the argument
    /// may be null.
    /// </summary>
    public static event Action<PlayerInventory> InventoryChanged;

    /// <summary>
    /// Raised when the list is replaced and after any add or removal made by load pruning or the
    /// inventory handlers.
    /// </summary>
    public static event Action<List<CampaignInstance>> CampaignsChanged;

    #endregion

    #region Properties

    /// <summary>
    /// Set true only as the last step of InitRoutine, so it stays false while the routine is still
    /// waiting on downloads or sign-in.
    /// </summary>
    public static bool IsInitialized { get; private set; }

    /// <summary>
    /// True between OnLoadStart and OnLoadFinished; OnLoadFinished checks it so that a second call
    /// does nothing.
    /// </summary>
    public static bool IsLoading { get; private set; }

    public static PlayerInventory Inventory
    {
        // Before any load this returns a new, empty inventory that is not stored, so each read
        // yields a separate object and the field remains null.
        get { return _inventory ?? new PlayerInventory(); }
        private set
        {
            // Reference check, so assigning the same inventory again neither subscribes handlers
            // twice nor raises the event.
            if (_inventory == value)
                return;

            if (_inventory != null)
            {
                // Handlers come off the old inventory before the swap, so a replaced inventory can
                // no longer add or remove campaign instances.
                _inventory.CampaignAdded -= OnInventoryCampaignAdded;
                _inventory.CampaignRemoved -= OnInventoryCampaignRemoved;
            }

            _inventory = value;

            if (_inventory != null)
            {
                _inventory.CampaignAdded += OnInventoryCampaignAdded;
                _inventory.CampaignRemoved += OnInventoryCampaignRemoved;
            }

            if (InventoryChanged != null)
                InventoryChanged(_inventory);
        }
    }

    public static List<CampaignInstance> Campaigns
    {
        // Falls back to a fresh empty list if the field was set to null; items added to that
        // fallback are not kept.
        get { return _campaigns ?? new List<CampaignInstance>(); }
        set
        {
            // Reference comparison only: passing the same list after changing its contents does
            // not raise CampaignsChanged.
            if (_campaigns == value)
                return;

            _campaigns = value;

            if (CampaignsChanged != null)
                CampaignsChanged(Campaigns);
        }
    }

    public static bool IsIngame
    {
        get { return GameInstance.Current != null; }
    }

    public static GameData CurrentLoadingGameData { get; private set; }

    public static bool UseHighEndGraphics
    {
        get
        {
            // Only the Urban platform always qualifies. On Android only devices whose model string
            // starts with the given prefix qualify, and every other platform gets false.
            switch (Platforms.platform)
            {
                case Platform.Urban:
                    return true;

                case Platform.Android:
                    return SystemInfo.deviceModel.StartsWith("NVIDIA SHIELD");

                default:
                    return false;
            }
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// With immediate set, the routine runs inside this call until its first non-null yield (the
    /// OBB poll or the sign-in wait), and the same enumerator is then handed to TaskManager. If the
    /// routine ends first, as when already initialized, nothing is scheduled.
    /// </summary>
    public static void Init(bool immediate = false)
    {
        if (immediate)
        {
            var e = InitRoutine();
            while (e.MoveNext())
            {
                if (e.Current != null)
                {
                    TaskManager.StartTask(e);
                    break;
                }
            }
        }
        else
            TaskManager.StartTask(InitRoutine());
    }

    /// <summary>
    /// With immediate set, the enumerator is drained in place and yielded values are ignored, so
    /// every wait loop in LoadRoutine resumes at once instead of a frame later.
    /// </summary>
    public static void Load(bool startGame = true, bool immediate = false)
    {
        if (immediate)
        {
            var e = LoadRoutine(startGame);
            while (e.MoveNext())
            {
            }
        }
        else
            TaskManager.StartTask(LoadRoutine(startGame));
    }

    public static void Save(Action<CloudDocumentError> callback = null)
    {
        // No match is stored while the tutorial is active, so a tutorial match is never resumed
        // from the save.
        var gameInstance = Tutorial.IsActive ? null : GameInstance.Current;
        var savegame = new Savegame(Inventory, _campaigns, gameInstance);

        Save(savegame, callback);
    }

    /// <summary>
    /// Builds a new match from the current selection. An active campaign scenario sets the mode;
    /// otherwise the mode and level come from GamePrefs. The human is player 1 and any supported
    /// mode adds an AI player 2.
    /// </summary>
    public static void Start()
    {
        // A current campaign with no chosen scenario cannot be started, so the call stops before
        // any GameData is built.
        if (CampaignInstance.Current != null && CampaignInstance.Current.CurrentScenario == null)
        {
            Debug.LogError("No scenario selected for campaign - aborting StartGame()");
            return;
        }

        var gameData = new GameData();

        if (CampaignScenarioInstance.Current != null)
        {
            gameData.GameMode = GameMode.Campaign;
            gameData.CampaignScenario = CampaignScenarioInstance.Current.Data;
        }
        else
        {
            gameData.GameMode = GamePrefs.SelectedGameMode;
            gameData.Level = GamePrefs.SelectedLevel;
        }

        // Player 1 gets three wizard setups, read from GamePrefs for player 1 at slots 0, 1 and 2.
        var wizardSetups = new[]
        {
            GamePrefs.GetWizardSetup(1, 0),
            GamePrefs.GetWizardSetup(1, 1),
            GamePrefs.GetWizardSetup(1, 2),
        };
        var createdPlayer = new PlayerData(1, wizardSetups);
        gameData.Add(createdPlayer);

        switch (gameData.GameMode)
        {
            case GameMode.Campaign:
            case GameMode.Skirmish:
            case GameMode.Tutorial:
                var enemyPlayer = new PlayerData(2) { IsAI = true };
                gameData.Add(enemyPlayer);
                break;

            // Modes outside these three are logged and dropped without starting a load, so
            // IsLoading is never set for them.
            default:
                Debug.LogError("Unable to load game mode: " + gameData.GameMode);
                return;
        }

        TaskManager.StartTask(Start(gameData));
    }

    public static void OpenMainMenu()
    {
        TaskManager.StartTask(OpenMainMenuRoutine());
    }

    public static CampaignInstance GetCampaign(int campaignID)
    {
        // ID 0 returns null without searching. Otherwise the first campaign with a matching
        // Data.ID is returned, or null if none matches.
        if (campaignID == 0)
            return null;

        return Campaigns.FirstOrDefault(c => c.Data.ID == campaignID);
    }

    public static CampaignInstance GetCampaign(CampaignData campaignData)
    {
        if (campaignData == null)
            return null;

        return GetCampaign(campaignData.ID);
    }

    public static bool HasEncountered(CreatureInstance creature)
    {
        // A null creature counts as not encountered. The check uses the creature's data ID, so all
        // instances of one creature share the flag.
        return creature != null && Inventory.EncounteredCreatures.Contains(creature.Data.ID);
    }

    public static void SetHasEncountered(CreatureInstance creature, bool encountered = true)
    {
        if (creature == null)
            return;

        Inventory.EncounteredCreatures.Add(creature.Data.ID);
    }

    public static void Exit()
    {
        var title = Localization.Get("LABEL_EXIT_DESKTOP_HEADER");
        var message = Localization.Get("LABEL_EXIT_DESKTOP_MESSAGE");

        // Quits only if the player confirms with Yes in the dialog.
        GUIInfoBox.Show(title, message, GUIInfoBox.ButtonType.YesNo, Application.Quit);
    }

    /// <summary>
    /// Order matters: expansion files first, then Play Games setup and sign-in, then the cloud
    /// event hooks, then subsystems. Each subsystem init is followed by a yield, so each one runs
    /// on its own frame.
    /// </summary>
    private static IEnumerator InitRoutine()
    {
        // Repeat calls after a finished init end at once.
        if (IsInitialized)
            yield break;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        var expPath = GooglePlayDownloader.GetExpansionFilePath();
        // If no expansion path is reported, the error is logged and start-up goes on without the
        // OBB check.
        if (string.IsNullOrEmpty(expPath))
            Debug.LogError("Game::Init() - External storage is not available!");
        else
        {
            var mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            Debug.Log("mainPath: " + mainPath);

            if (string.IsNullOrEmpty(mainPath))
            {
                // When the main OBB is missing, a fetch starts and its path is polled every half
                // second; the routine waits here until the path appears.
                GooglePlayDownloader.FetchOBB();
                while (string.IsNullOrEmpty(mainPath))
                {
                    yield return new WaitForSeconds(0.5f);
                    mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
                }
            }
        }

        // Saved games are turned on because the cloud save file goes through the Play Games client
        // built here.
        var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
            .Build();

        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.Activate();

        var isDone = false;
        // The callback marks completion whether or not sign-in succeeds; the user details are
        // logged only in debug builds.
        Social.localUser.Authenticate(success =>
        {
            if (Debug.isDebugBuild)
            {
                if (success)
                {
                    Debug.Log("Authentication successful");
                    var s = "Username: " + Social.localUser.userName +
                            "\nUser ID: " + Social.localUser.id +
                            "\nIsUnderage: " + Social.localUser.underage;
                    Debug.Log(s);
                }
                else
                    Debug.Log("Authentication failed");
            }

            isDone = true;
        });

        // Waits one frame at a time until the sign-in callback has fired.
        while (!isDone)
            yield return new WaitForEndOfFrame();

        // The cloud handlers are attached before Cloud.Init runs, and each of them returns early
        // until the first load has set _inventory.
        Cloud.EnabledChanged += OnCloudEnabledChanged;
        Cloud.AvailableChanged += OnCloudAvailableChanged;
        Cloud.FileUpdated += OnCloudFileUpdated;

        Achievements.Init();
        yield return null;

        Cloud.Init();
        yield return null;

        GameVars.Init();
        yield return null;

        Shop.Init();
        yield return null;

        Store.Init();
        yield return null;

        Audio.Init();
        yield return null;

        DropItem.Init();

        GameResources.UnloadUnusedAssets();

        IsInitialized = true;
    }

    /// <summary>
    /// Reads the cloud save and applies it to the inventory and campaign list. It then either runs
    /// the tutorial or checks rewards and resumes or opens the menu. Every error path calls
    /// OnLoadFinished before HandleLoadError, because that handler may call Load again, which opens
    /// a new load bracket.
    /// </summary>
    private static IEnumerator LoadRoutine(bool startGame = true)
    {
        OnLoadStart();

        var operation = Cloud.FileLoad<IOSavegame>(SAVE_FILE);
        while (!operation.Finished)
            yield return null;

        Savegame savegame;

        if (operation.Success)
        {
            var ioSaveGame = (IOSavegame)operation.Result;

            if (ioSaveGame != null)
            {
                // A save written by a newer build than the one running is treated as a version
                // error instead of being read.
                if (ioSaveGame.GameVersionID > BuildInfo.VersionID)
                {
                    operation.Error = CloudDocumentError.InvalidVersionIdentifier;
                    OnLoadFinished();
                    HandleLoadError(operation);
                    yield break;
                }

                savegame = new Savegame(ioSaveGame);
            }
            else
                savegame = CreateNewSaveGame();
        }
        else if (operation.Error == CloudDocumentError.DocumentNotFound)
            savegame = CreateNewSaveGame();
        else
        {
            OnLoadFinished();
            HandleLoadError(operation);
            yield break;
        }

        // The Inventory setter moves the campaign handlers to the loaded inventory and raises
        // InventoryChanged before the campaign list is replaced.
        Inventory = savegame.Inventory;
        Campaigns = savegame.Campaigns;

        // Removes null entries and instances for campaigns the inventory no longer owns, and
        // raises the event only if something was removed.
        if (Campaigns.RemoveAll(c => c == null || !Inventory.HasCampaign(c.Data)) > 0)
        {
            if (CampaignsChanged != null)
                CampaignsChanged(Campaigns);
        }

        // The reverse pass adds an instance for each owned campaign that has none, through the
        // same handler that the CampaignAdded event uses.
        foreach (var campaignData in Inventory.Campaigns)
        {
            if (GetCampaign(campaignData) == null)
                OnInventoryCampaignAdded(Inventory, campaignData);
        }

        // The last campaign whose current scenario exists and is unlocked becomes current, or null
        // if none qualifies.
        CampaignInstance.Current = Campaigns.LastOrDefault(c => c.CurrentScenario != null && c.CurrentScenario.IsUnlocked);

        // The load bracket ends before any match or menu starts, because Start opens a bracket of
        // its own.
        OnLoadFinished();

        if (startGame)
        {
            if (!Inventory.HasCompletedTutorial)
            {
                // Purchase checks are skipped on this branch; OnTutorialCompleted runs them once
                // the tutorial has finished.
                Tutorial.Completed += OnTutorialCompleted;
                Tutorial.Init();
            }
            else
            {
                var e = CheckRewards();
                while (e.MoveNext())
                    yield return e.Current;

                // A match stored in the save is resumed; without one the main menu opens.
                if (savegame.IOGameInstance != null)
                {
                    e = Start(savegame.IOGameInstance);
                    while (e.MoveNext())
                        yield return e.Current;
                }
                else
                {
                    e = OpenMainMenuRoutine();
                    while (e.MoveNext())
                        yield return e.Current;
                }

                Store.GetPurchasedItems(ProcessPurchasedItems, null);
            }
        }
    }

    /// <summary>
    /// Builds a first save and moves older files into it. A standalone inventory file, per-campaign
    /// files and a match file named in PlayerPrefs are each read and then deleted. Campaigns with
    /// no file get a fresh instance. The result is saved to the cloud at once.
    /// </summary>
    private static Savegame CreateNewSaveGame()
    {
        var savegame = new Savegame();

        // Upgrade path: load Inventory from player.inventory file and delete it
        if (IOFile.Exists("player.inventory"))
        {
            var ioInventory = IOFile.Read<IOPlayerInventory>("player.inventory");
            if (ioInventory != null)
                savegame.Inventory = new PlayerInventory(ioInventory);

            IOFile.Delete("player.inventory");
        }

        // If there is no readable legacy inventory, a new inventory with default content is used.
        if (savegame.Inventory == null)
        {
            savegame.Inventory = new PlayerInventory();
            savegame.Inventory.LoadDefault();
        }

        foreach (var campaignData in savegame.Inventory.Campaigns)
        {
            CampaignInstance campaignInstance = null;

            // Upgrade path: load CampaignInstance from c{id}.save file and delete it
            var campaignFile = string.Format("c{0}.save", campaignData.ID);
            if (IOFile.Exists(campaignFile))
            {
                var ioGame = IOFile.Read<IOGame>(campaignFile);
                if (ioGame != null && ioGame.CampaignInstance != null)
                    campaignInstance = new CampaignInstance(ioGame.CampaignInstance);

                IOFile.Delete(campaignFile);
            }

            if (campaignInstance == null)
                campaignInstance = new CampaignInstance(campaignData);

            savegame.Campaigns.Add(campaignInstance);
        }

        // Upgrade path: load IOGameInstance from LastSaveGame save file and delete it
        if (PlayerPrefs.HasKey("LastSaveGame"))
        {
            var lastSaveGame = PlayerPrefs.GetString("LastSaveGame", string.Empty);
            if (!string.IsNullOrEmpty(lastSaveGame))
            {
                // The stored name may omit the extension, so ".save" is added before checking for
                // the file.
                if (!lastSaveGame.EndsWith(".save"))
                    lastSaveGame += ".save";

                if (IOFile.Exists(lastSaveGame))
                {
                    var ioGame = IOFile.Read<IOGame>(lastSaveGame);
                    if (ioGame != null)
                        savegame.IOGameInstance = ioGame.GameInstance;

                    IOFile.Delete(lastSaveGame);
                }
            }

            // The key is removed even when the file was missing or unreadable, so this step runs
            // at most once.
            PlayerPrefs.DeleteKey("LastSaveGame");
            PlayerPrefs.Save();
        }

        // Upgrade path: take over the local save file for the cloud and delete it
        if (Cloud.IsAvailable && Cloud.IsEnabled)
        {
            if (IOFile.Exists(SAVE_FILE))
            {
                var ioSavegame = IOFile.Read<IOSavegame>(SAVE_FILE);
                if (ioSavegame != null)
                    savegame = new Savegame(ioSavegame);

                IOFile.Delete(SAVE_FILE);
            }
        }

        // The save starts as a background task; the savegame is returned without waiting for the
        // write.
        Save(savegame);

        return savegame;
    }

    private static void Save(Savegame savegame, Action<CloudDocumentError> callback = null)
    {
        TaskManager.StartTask(SaveRoutine(savegame, callback));
    }

    /// <summary>
    /// Converts to the IO form, waits a frame at a time for the cloud write, logs any failure, and
    /// then passes the operation's Error value to the callback, including on success.
    /// </summary>
    private static IEnumerator SaveRoutine(Savegame savegame, Action<CloudDocumentError> callback)
    {
        var ioSaveGame = new IOSavegame(savegame);

        var operation = Cloud.FileSave(SAVE_FILE, ioSaveGame);
        while (!operation.Finished)
            yield return null;

        if (!operation.Success)
            Debug.LogError("Error saving game: " + operation.Error);

        if (callback != null)
            callback(operation.Error);
    }

    /// <summary>
    /// Loads the level scene, the additive Game scene and the right GUI scene. With init set, it
    /// also starts the controller from GameData and prepares assets. With init unset, it only loads
    /// the scenes, and the caller starts the controller from saved data.
    /// </summary>
    private static IEnumerator Start(GameData gameData, bool init = true)
    {
        if (init)
            OnLoadStart(gameData);

        GamePrefs.SelectedGameMode = gameData.GameMode;

        var level = gameData.Level;
        // A GameData whose level can't be resolved ends the load, logging the level ID.
        if (level == null)
        {
            Debug.LogError("IO Error: Level not found - " + gameData.LevelID);
            OnLoadFinished();
            yield break;
        }

        // Campaign mode selects the saved scenario of the matching campaign; a missing campaign
        // aborts. Other modes clear the current scenario.
        if (GamePrefs.SelectedGameMode == GameMode.Campaign)
        {
            var campaign = GetCampaign(gameData.CampaignID);
            if (campaign != null)
            {
                var scenario = campaign.GetScenario(gameData.CampaignScenarioID);
                CampaignScenarioInstance.Current = scenario;
            }
            else
            {
                Debug.LogError("IO Error: Campaign not found - " + gameData.CampaignID);
                OnLoadFinished();
                yield break;
            }
        }
        else
            CampaignScenarioInstance.Current = null;

        // The level scene is reloaded through the loading screen when a different scene is active
        // or a match is already running, so a new match never shares the old match's scene.
        if (Application.loadedLevelName != level.SceneName || GameInstance.Current != null)
        {
            Application.LoadLevel("GUI-LoadingScreen");
            yield return null;

            yield return Application.LoadLevelAsync(level.SceneName);
            yield return null;
        }

        yield return Application.LoadLevelAdditiveAsync("Game");
        // The additive scene creates the controller over time, so this waits a frame at a time
        // until it exists.
        while (GameController.Current == null)
            yield return null;

        // Phones get their own in-game GUI scene.
        if (Platforms.IsPhone)
            yield return Application.LoadLevelAdditiveAsync("GUI-Game-iPhone");
        else
            yield return Application.LoadLevelAdditiveAsync("GUI-Game");

        if (init)
        {
            if (!GameController.Current.Init(gameData))
            {
                Debug.LogError("Game::StartGame - Failed to initialize GameController");
                IsLoading = false;

                OpenMainMenu();
                GUIInfoBox.Show(Localization.Get("ERROR_MSG_LOAD_GAME_HEADER"), Localization.Get("ERROR_MSG_LOAD_GAME_BODY"));
                yield break;
            }

            // GameController.Init produces the GameInstance; later steps need it, so the routine
            // waits for it to appear.
            while (GameInstance.Current == null)
                yield return null;

            var e = LoadAssets();
            while (e.MoveNext())
                yield return e.Current;

            // A frame passes before shader warm-up, and two more pass after the load bracket
            // closes before unused assets are unloaded.
            yield return null;
            Shader.WarmupAllShaders();

            OnLoadFinished();
            yield return null;
            yield return null;

            GameResources.UnloadUnusedAssets();

            // The match starts here only when no GUILoaderRoot exists.
            if (GUILoaderRoot.Current == null)
                GameController.Current.StartGame(false);
        }
    }

    /// <summary>
    /// Resumes a saved match. The scenes load through the shared routine with init unset, and the
    /// controller is then started from the stored instance instead of a new setup.
    /// </summary>
    private static IEnumerator Start(IOGameInstance io)
    {
        var gameData = new GameData(io.Data);
        OnLoadStart(gameData);

        var e = Start(gameData, false);
        while (e.MoveNext())
            yield return e.Current;

        // No controller after the scene load means the shared routine stopped early, so only the
        // loading state is closed.
        if (GameController.Current == null)
            OnLoadFinished();
        else
        {
            if (!GameController.Current.Init(io))
            {
                Debug.LogError("Game::StartGame - Failed to initialize GameController");
                OnLoadFinished();

                OpenMainMenu();
                GUIInfoBox.Show(Localization.Get("ERROR_MSG_LOAD_GAME_HEADER"), Localization.Get("ERROR_MSG_LOAD_GAME_BODY"));
                yield break;
            }

            while (GameInstance.Current == null)
                yield return null;

            e = LoadAssets();
            while (e.MoveNext())
                yield return e.Current;

            yield return null;
            Shader.WarmupAllShaders();

            OnLoadFinished();
            yield return null;
            yield return null;

            GameResources.UnloadUnusedAssets();

            if (GUILoaderRoot.Current == null)
                GameController.Current.StartGame(false);
        }
    }

    /// <summary>
    /// Stores the pending GameData so that other code can read CurrentLoadingGameData while a match
    /// loads; a plain save load passes null.
    /// </summary>
    private static void OnLoadStart(GameData gameData = null)
    {
        Handheld.StartActivityIndicator();
        CurrentLoadingGameData = gameData;
        IsLoading = true;
    }

    private static void OnLoadFinished()
    {
        // Error paths may call this more than once; the guard stops the indicator only once per
        // load.
        if (!IsLoading)
            return;

        IsLoading = false;
        CurrentLoadingGameData = null;
        Handheld.StopActivityIndicator();
    }

    /// <summary>
    /// Removes any loader root, passes through a blank scene into the front end, and then unloads
    /// and warms shaders. It clears loot and saves only when a match was running.
    /// </summary>
    private static IEnumerator OpenMainMenuRoutine()
    {
        Handheld.StartActivityIndicator();

        if (GUILoaderRoot.Current != null)
            UnityEngine.Object.Destroy(GUILoaderRoot.Current.gameObject);

        // Read before any scene is replaced, so the save decision reflects whether a match was
        // running when the menu was asked for.
        var isIngame = IsIngame;

        Application.LoadLevel("GUI-Blank");
        yield return null;

        yield return Application.LoadLevelAsync("GUI-Frontend");
        yield return null;

        GameResources.UnloadUnusedAssets();

        Shader.Find("Self-Illum/Bumped Specular");
        Shader.WarmupAllShaders();

        // Loot is removed every time the menu opens, before the optional save.
        Inventory.RemoveLoot();

        if (isIngame)
            Save();

        Handheld.StopActivityIndicator();
    }

    /// <summary>
    /// Chooses recovery by error type. A missing document builds a new save and reloads. An
    /// unavailable cloud switches cloud off and reloads. Other errors blank the screen and ask the
    /// player to retry, use local data, create a new save or quit. Each retry or choice calls Load
    /// again.
    /// </summary>
    private static void HandleLoadError(CloudDocumentOperation operation)
    {
        Debug.LogWarning("Failed loading savegame: " + operation.Error);

        switch (operation.Error)
        {
            case CloudDocumentError.DocumentNotFound:
                CreateNewSaveGame();
                Load();
                break;

            case CloudDocumentError.CloudUnavailable:
                Cloud.IsEnabled = false;
                Load();
                break;

            case CloudDocumentError.InvalidVersionIdentifier:
                // With cloud enabled, a newer save leads to a dialog that names the saved and
                // running versions and offers local data or quit. Without cloud, a new save is
                // built at once and loaded.
                if (Cloud.IsEnabled)
                {
                    Application.LoadLevel("GUI-Blank");
                    var ioSaveGame = operation.Result as IOSavegame;

                    var title = string.Format(Localization.Get("CLOUD_CONFLICT_HEADER"), GetCloudName());
                    var message = string.Format(Localization.Get("CLOUD_CONFLICT_MESSAGE"), GetCloudName(),
                        ioSaveGame != null ? ioSaveGame.GameVersion : string.Empty, BuildInfo.Version);

                    GUIInfoBox.Show(title, message, GUIInfoBox.ButtonType.YesNo, string.Empty,
                        Localization.Get("LABEL_USE_LOCAL"), Localization.Get("LABEL_QUIT"),
                        () => { Cloud.IsEnabled = false; Load(); }, Application.Quit);
                }
                else
                {
                    CreateNewSaveGame();
                    Load();
                }
                break;

            case CloudDocumentError.DownloadTimeout:
                Application.LoadLevel("GUI-Blank");
                {
                    var title2 = string.Format(Localization.Get("CLOUD_DOWNLOAD_TIMEOUT_HEADER"), GetCloudName());
                    var message2 = string.Format(Localization.Get("CLOUD_DOWNLOAD_TIMEOUT_MESSAGE"), GetCloudName());

                    GUIInfoBox.Show(title2, message2, GUIInfoBox.ButtonType.YesNo, string.Empty,
                        Localization.Get("LABEL_RETRY"), Localization.Get("LABEL_USE_LOCAL"),
                        () => Load(), () => { Cloud.IsEnabled = false; Load(); });
                }
                break;

            case CloudDocumentError.SyncError:
                Application.LoadLevel("GUI-Blank");
                {
                    var title3 = string.Format(Localization.Get("CLOUD_SYNC_ERROR_HEADER"), GetCloudName());
                    var message3 = string.Format(Localization.Get("CLOUD_SYNC_ERROR_MESSAGE"), GetCloudName());

                    GUIInfoBox.Show(title3, message3, GUIInfoBox.ButtonType.YesNo, string.Empty,
                        Localization.Get("LABEL_RETRY"), Localization.Get("LABEL_USE_LOCAL"),
                        () => Load(), () => { Cloud.IsEnabled = false; Load(); });
                }
                break;

            case CloudDocumentError.None:
            case CloudDocumentError.PluginError:
            case CloudDocumentError.InvalidArguments:
            case CloudDocumentError.OverwriteError:
            case CloudDocumentError.NativeError:
            case CloudDocumentError.InvalidVersionsHash:
            case CloudDocumentError.InvalidPlatform:
                Application.LoadLevel("GUI-Blank");

                // With cloud enabled the player chooses retry or local saves; otherwise the choice
                // is retry or create a new save.
                if (Cloud.IsEnabled)
                {
                    {
                        var title4 = string.Format(Localization.Get("CLOUD_LOAD_ERROR_HEADER"), GetCloudName());
                        var message4 = string.Format(Localization.Get("CLOUD_LOAD_ERROR_MESSAGE"), GetCloudName(), operation.Error);

                        GUIInfoBox.Show(title4, message4, GUIInfoBox.ButtonType.YesNo, string.Empty,
                            Localization.Get("LABEL_RETRY"), Localization.Get("LABEL_USE_LOCAL"),
                            () => Load(), () => { Cloud.IsEnabled = false; Load(); });
                    }
                }
                else
                {
                    GUIInfoBox.Show(Localization.Get("LOAD_ERROR_HEADER"), string.Format(Localization.Get("LOAD_ERROR_MESSAGE"), operation.Error),
                        GUIInfoBox.ButtonType.YesNo, string.Empty, Localization.Get("LABEL_RETRY"), Localization.Get("LABEL_CREATE_NEW"),
                        () => Load(), () => { CreateNewSaveGame(); Load(); });
                }
                break;

            default:
                // Any error value not listed above throws.
                throw new ArgumentOutOfRangeException("operation");
        }
    }

    private static void OnInventoryCampaignAdded(PlayerInventory inventory, CampaignData campaignData)
    {
        // Adds at most one instance per campaign ID, whether the call comes from an inventory
        // event or from the load sync.
        if (GetCampaign(campaignData) != null)
            return;

        var campaign = new CampaignInstance(campaignData);
        Campaigns.Add(campaign);

        if (CampaignsChanged != null)
            CampaignsChanged(Campaigns);
    }

    private static void OnInventoryCampaignRemoved(PlayerInventory inventory, CampaignData campaignData)
    {
        // Removes every instance with this campaign's ID and any null entries; the event fires
        // only when something was removed.
        if (Campaigns.RemoveAll(c => c == null || c.Data.ID == campaignData.ID) > 0)
        {
            if (CampaignsChanged != null)
                CampaignsChanged(Campaigns);
        }
    }

    /// <summary>
    /// A change in cloud availability or in the enabled switch reloads the save, but only after a
    /// first load has set the inventory.
    /// </summary>
    private static void OnCloudEnabledChanged(bool enabled)
    {
        if (_inventory == null)
            return;

        Load();
    }

    private static void OnCloudAvailableChanged(bool available)
    {
        if (_inventory == null)
            return;

        Load();
    }

    private static void OnCloudFileUpdated(string filename)
    {
        // Only updates to the game's own save file prompt a reload, and only after the first load.
        if (_inventory == null || filename != SAVE_FILE)
            return;

        var title = string.Format(Localization.Get("CLOUD_UPDATE_HEADER"), GetCloudName());
        var message = string.Format(Localization.Get("CLOUD_UPDATE_MESSAGE"), GetCloudName());

        GUIInfoBox.Show(title, message, GUIInfoBox.ButtonType.YesNo,
            () => Load(), null);
    }

    /// <summary>
    /// Runs the one-time bonus, then the daily reward, then a one-time grant of four fixed wizard
    /// cards if the inventory has them, saving once the grant flag is set.
    /// </summary>
    private static IEnumerator CheckRewards()
    {
        var e = CheckBonusReward();
        while (e.MoveNext())
            yield return e.Current;

        e = CheckDailyReward();
        while (e.MoveNext())
            yield return e.Current;

        if (!Inventory.HasReceivedIAPBonus)
        {
            var card = Inventory.GetWizard(190);
            if (card != null)
                Inventory.AddIAPWizardItem(card);

            card = Inventory.GetWizard(133);
            if (card != null)
                Inventory.AddIAPWizardItem(card);

            card = Inventory.GetWizard(73);
            if (card != null)
                Inventory.AddIAPWizardItem(card);

            card = Inventory.GetWizard(18);
            if (card != null)
                Inventory.AddIAPWizardItem(card);

            Inventory.HasReceivedIAPBonus = true;

            Save();
        }
    }

    /// <summary>
    /// Tracks login streaks in PlayerPrefs as a day number and the last date as "day-month-year".
    /// The saved date is read as midnight and compared with the current UTC time, so the same day
    /// gives 0 days, the next day 1 and later days more. For example, a stored day of 3 becomes 4
    /// the next day, and the popup shows reward 4 if 4 is above the inventory's day. A gap of two
    /// days or more resets to 0.
    /// </summary>
    private static IEnumerator CheckDailyReward()
    {
        if (Tutorial.IsActive)
            yield break;

        var nowDate = DateTime.UtcNow;

        const string dateKey = "dailyDate";
        const string daysKey = "days";

        var rewardDay = PlayerPrefs.GetInt(daysKey, 0);

        if (PlayerPrefs.HasKey(dateKey))
        {
            var value = PlayerPrefs.GetString(dateKey);
            var values = value.Split('-');
            int day;
            int month;
            int year;
            // An unreadable stored date leaves the PlayerPrefs day count unchanged.
            if (values.Length == 3 && int.TryParse(values[0], out day) &&  int.TryParse(values[1], out month) && int.TryParse(values[2], out year))
            {
                var savedDate = new DateTime(year, month, day);
                var span = nowDate - savedDate;
                if (span.Days == 1)
                    rewardDay++;
                else if (span.Days > 1)
                    rewardDay = 0;
            }
        }
        else
            rewardDay = 0;

        if (rewardDay > Inventory.DailyRewardDay)
        {
            Application.LoadLevel("GUI-Blank");
            // The popup index is held within 1 to 7, so a streak of 9 shows reward 7 and a streak
            // of 0 would show reward 1.
            GUIDailyRewardPopup.Show(Mathf.Clamp(rewardDay, 1, 7));
            yield return null;
            while (GUIDailyRewardPopup.IsVisible)
                yield return null;
        }

        // The inventory is saved only when the day changed, which also covers a reset to 0.
        if (rewardDay != Inventory.DailyRewardDay)
        {
            Inventory.DailyRewardDay = rewardDay;
            Save();
        }

        // The stored date is rewritten on every run, so it always marks the most recent check.
        var dateString = string.Format("{0}-{1}-{2}", nowDate.Day, nowDate.Month, nowDate.Year);
        PlayerPrefs.SetString(dateKey, dateString);
        PlayerPrefs.SetInt(daysKey, rewardDay);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A one-time gift keyed by its number in PlayerPrefs. The flag is set first, so the check runs
    /// once per device. The pack of three 5000-gold cards goes only to players who already have a
    /// daily date stored, and a first launch gets no pack.
    /// </summary>
    private static IEnumerator CheckBonusReward()
    {
        const int bonusReward = 104;

        if (PlayerPrefs.GetInt("bonusReward" + bonusReward, 0) == 0)
        {
            PlayerPrefs.SetInt("bonusReward" + bonusReward, 1);
            PlayerPrefs.Save();

            const string dateKey = "dailyDate";

            if (PlayerPrefs.HasKey(dateKey))
            {
                // Any open daily popup is hidden before the gift popup shows.
                GUIDailyRewardPopup.Hide();

                var goldCard = new ConsumableCard(ConsumableType.Gold, 5000);

                Application.LoadLevel("GUI-Blank");

                var plunderPack = new PlunderPack();
                // The same card object is added three times to make up the pack.
                plunderPack.Items.Add(goldCard);
                plunderPack.Items.Add(goldCard);
                plunderPack.Items.Add(goldCard);
                Inventory.AddPack(plunderPack);

                Save();

                GUIPlunderPopup.Show(plunderPack, Localization.Get("LABEL_REWARD"));
                yield return null;
                while (GUIPlunderPopup.IsVisible)
                    yield return null;
            }
        }
    }

    /// <summary>
    /// Loads creature assets for each spawn in arenas that are not completed, forwarding each
    /// creature's yields, and then loads the info-box assets.
    /// </summary>
    private static IEnumerator LoadAssets()
    {
        // Without a current level, neither creature assets nor the info box are loaded.
        if (LevelInstance.Current == null)
            yield break;

        foreach (var arena in LevelInstance.Current.Arenas)
        {
            if (arena.State == Arena.ArenaState.Completed)
                continue;

            var spawns = arena.Spawns;
            foreach (var spawn in spawns)
            {
                if (spawn.Creature != null)
                {
                    var e = spawn.Creature.LoadAssets();
                    while (e.MoveNext())
                        yield return e.Current;
                }
            }
        }

        GUIInfoBox.Load();
    }

    private static string GetCloudName()
    {
        if (Platforms.IsiOS)
            return Localization.Get("CLOUD_NAME_IOS");

        return Localization.Get("CLOUD_NAME_ANDROID");
    }

    /// <summary>
    /// Syncs owned content with store purchases. A wizard or campaign linked to a store product
    /// that is missing from the purchase list is removed, and items with no product are kept. The
    /// inventory is saved if anything was removed, and each card or campaign product then runs its
    /// purchase-success step.
    /// </summary>
    private static void ProcessPurchasedItems(List<StoreProduct> products)
    {
        var cardRemoved = new List<CreatureData>();
        foreach (var wizard in Inventory.Wizards)
        {
            var product = Store.GetProduct(wizard);
            if (product == null)
                continue;

            if (products.Find(p => p.ID == product.ID) == null)
                cardRemoved.Add(wizard);
        }

        // Removals are gathered first and applied after the loop, so Inventory.Wizards isn't
        // changed while it is being enumerated.
        foreach (var wizard in cardRemoved)
            Inventory.RemoveWizard(wizard);

        var campaignRemoved = new List<CampaignData>();
        foreach (var campaignData in Inventory.Campaigns)
        {
            var product = Store.GetProduct(campaignData);
            if (product == null)
                continue;

            if (products.Find(p => p.ID == product.ID) == null)
                campaignRemoved.Add(campaignData);
        }

        foreach (var campaignData in campaignRemoved)
            Inventory.RemoveCampaign(campaignData);

        if (cardRemoved.Any() || campaignRemoved.Any())
            Save();

        // Only card and campaign products get the success step here; other product types are left
        // alone.
        var validItems = products.Where(p => p.Type == StoreProduct.CategoryType.Card || p.Type == StoreProduct.CategoryType.Campaign);
        foreach (var product in validItems)
            product.OnPurchaseSuccessfull();
    }

    private static void OnTutorialCompleted(Tutorial tutorial)
    {
        // Unsubscribes first so that this runs once per tutorial that LoadRoutine started.
        Tutorial.Completed -= OnTutorialCompleted;
        Store.GetPurchasedItems(ProcessPurchasedItems, null);
    }

    #endregion
}
