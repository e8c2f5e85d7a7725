using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;

/* See documentation: https://developers.google.com/games/services/android/achievements */
public static class Achievements
{
    private const string ACH_TUTORIAL_COMPLETE = @"ACHIEVEMENT_ID_TUTORIAL_COMPLETE";
    private const string ACH_KILL_3_MONSTERS = @"ACHIEVEMENT_ID_KILL_3_MONSTERS";
    private const string ACH_TERRORIZE_3_CREATURES = @"ACHIEVEMENT_ID_TERRORIZE_3_CREATURES";
    private const string ACH_KILL_FULL_HP_GIANT = @"ACHIEVEMENT_ID_KILL_FULL_HP_GIANT";
    private const string ACH_UNLOCK_TIER_5_SPELL = @"ACHIEVEMENT_ID_UNLOCK_TIER_5_SPELL";
    private const string ACH_COMPLETE_ACT1 = @"ACHIEVEMENT_ID_COMPLETE_ACT1";
    private const string ACH_COMPLETE_ACT2 = @"ACHIEVEMENT_ID_COMPLETE_ACT2";
    private const string ACH_DEFEAT_WURRZAG = @"ACHIEVEMENT_ID_DEFEAT_WURRZAG";
    private const string ACH_DEFEAT_TECLIS = @"ACHIEVEMENT_ID_DEFEAT_TECLIS";
    private const string ACH_DEFEAT_BALTHASAR_GELT = @"ACHIEVEMENT_ID_DEFEAT_BALTHASAR_GELT";
    private const string ACH_COMPLETE_CHAPTER_ACT2_SINGLE_WIZARD = @"ACHIEVEMENT_ID_COMPLETE_CHAPTER_ACT2_SINGLE_WIZARD";
    private const string ACH_KILL_DAEMON_CHAOS_SORCERER = @"ACHIEVEMENT_ID_KILL_DAEMON_CHAOS_SORCERER";
    private const string ACH_COMPLETE_ACT1_DARK_ELF = @"ACHIEVEMENT_ID_COMPLETE_ACT1_DARK_ELF";
    private const string ACH_KILL_BONUSES_ACT1 = @"ACHIEVEMENT_ID_KILL_BONUSES_ACT1";
    private const string ACH_KILL_BONUSES_ACT2 = @"ACHIEVEMENT_ID_KILL_BONUSES_ACT2";
    private const string ACH_PLUNDER_PACKS_ACT1 = @"ACHIEVEMENT_ID_PLUNDER_PACKS_ACT1";
    private const string ACH_PLUNDER_PACKS_ACT2 = @"ACHIEVEMENT_ID_PLUNDER_PACKS_ACT2";
    private const string ACH_OWN_ALL_SCROLLS = @"ACHIEVEMENT_ID_OWN_ALL_SCROLLS";
    private const string ACH_OWN_25_WARPSTONES = @"ACHIEVEMENT_ID_OWN_25_WARPSTONES";
    private const string ACH_KILL_WIZARD_BOUND_MONSTER = @"ACHIEVEMENT_ID_KILL_WIZARD_BOUND_MONSTER";
    private const string ACH_BIND_DAEMON = @"ACHIEVEMENT_ID_BIND_DAEMON";
    private const string ACH_WIZARD_KILLED_FALLING_GIANT = @"ACHIEVEMENT_ID_WIZARD_KILLED_FALLING_GIANT";
    private const string ACH_KILLED_OWN_WIZARD = @"ACHIEVEMENT_ID_KILLED_OWN_WIZARD";
    private const string ACH_BIND_2_MONSTERS_SAME_ARENA = @"ACHIEVEMENT_ID_BIND_2_MONSTERS_SAME_ARENA";
    private const string ACH_COMPLETE_ARENA_NO_DAMAGE_SPELL = @"ACHIEVEMENT_ID_COMPLETE_ARENA_NO_DAMAGE_SPELL";
    private const string ACH_DAMAGE_4_CREATURES_CHAIN_LIGHTNING = @"ACHIEVEMENT_ID_DAMAGE_4_CREATURES_CHAIN_LIGHTNING";
    private const string ACH_HEAL_3_WIZARDS = @"ACHIEVEMENT_ID_HEAL_3_WIZARDS";
    private const string ACH_WIZARD_KILLED_OWN_VORTEX = @"ACHIEVEMENT_ID_WIZARD_KILLED_OWN_VORTEX";
    private const string ACH_VORTEX_DAMAGED_5_CREATURES = @"ACHIEVEMENT_ID_VORTEX_DAMAGED_5_CREATURES";
    private const string ACH_BOOST_SPEED_ARCANE_FULCRUM = @"ACHIEVEMENT_ID_BOOST_SPEED_ARCANE_FULCRUM";
    private const string ACH_CHAPTER8_ACT2_NO_ARCANE_FULCRUM = @"ACHIEVEMENT_ID_CHAPTER8_ACT2_NO_ARCANE_FULCRUM";
    private const string ACH_ROLL_1_DIE_2_TIMES = @"ACHIEVEMENT_ID_ROLL_1_DIE_2_TIMES";
    private const string ACH_END_TURN_NO_POWER_USE = @"ACHIEVEMENT_ID_END_TURN_NO_POWER_USE";
    private const string ACH_TELEPORT_OUT_OF_LORDOFCHANGE_RANGE = @"ACHIEVEMENT_ID_TELEPORT_OUT_OF_LORDOFCHANGE_RANGE";
    private const string ACH_KILL_5_HARPIES = @"ACHIEVEMENT_ID_KILL_5_HARPIES";
    private const string ACH_KILL_GIANT_FALL_DAMAGE = @"ACHIEVEMENT_ID_KILL_GIANT_FALL_DAMAGE";
    private const string ACH_EXPLORE_TILES_ACT1 = @"ACHIEVEMENT_ID_EXPLORE_TILES_ACT1";
    private const string ACH_EXPLORE_TILES_ACT2 = @"ACHIEVEMENT_ID_EXPLORE_TILES_ACT2";
    private const string ACH_WATCH_CREDITS = @"ACHIEVEMENT_ID_WATCH_CREDITS";
    private const string ACH_START_GAME_30_DAYS = @"ACHIEVEMENT_ID_START_GAME_30_DAYS";
    private const string ACH_REVIVE_WIZARD_3_TIMES = @"ACHIEVEMENT_ID_REVIVE_WIZARD_3_TIMES";
    private const string ACH_COMPLETE_CHAPTER_AVOID_ARENA = @"ACHIEVEMENT_ID_COMPLETE_CHAPTER_AVOID_ARENA";

    private static PlayerInventory _inventory;
    private static GameController _gameController;
    private static GameInstance _gameInstance;

    private static ActionInstance _lastPerformAction; // Used to keep track of the last performed action. Used to determine whether or not kill N monsters was done in a single action.
    private static VortexInstance _lastDamageVortex; // Keeps track of the last damaging vortex.

    // Keep track of the number of monsters killed with a single action (per turn).
    private static byte _numberOfMonstersKilledWithAction;

    // Keep track of the number of harpies killed with a single action (per turn).
    private static byte _numberOfHarpiesKilledWithAction;

    // Keep track of the number of creatures damaged with a single action (per turn).
    private static byte _numberOfCreaturesDamagedWithAction;

    // Keep track of the number of wizards healed with a single action (per turn).
    private static byte _numberOfWizardsHealedWithAction;

    // Keep track of the number of creatures terrorized with a single action (per turn).
    private static byte _numberOfCreaturesTerrorizedWithAction;

    // Keep track of the number of monsters bound in an arena.
    private static byte _numberOfMonstersBoundInArena;

    // Keep track of the number of creatures damaged with a vortex.
    private static byte _numberOfCreaturesDamagedByVortex;

    // Keep track of the last rolled D6 (to detect 1 twice in a row).
    private static byte _lastD6;

    private static bool _hasUsedDamageSpellArena; // Keeps track of whether or not that the local human player has used a damage spell in the arena.

    // Keeps track of the number of times the local human wizard has been revived in an arena.
    private static Dictionary<int, int> _revivedWizardsArena; // Instance ID => Times revived

    public static bool IsInitialized { get; private set; }

    public static void Init()
    {
        // Prevents static event handlers from being subscribed twice.
        if (IsInitialized)
            return; // Already initialized

        Game.InventoryChanged += OnInventoryChanged;
        Game.CampaignsChanged += OnCampaignsChanged;

        GameController.CurrentChanged += OnGameControllerCurrentChanged;
        GameInstance.CurrentChanged += OnGameInstanceCurrentChanged;

        Arena.ArenaActivated += OnArenaActivated;
        Arena.ArenaCompleted += OnArenaCompleted;

        Dice.D6Rolled += OnD6Rolled;

        GUICredits.Closed += OnCreditsClosed;

        Tutorial.Completed += OnTutorialCompleted;

        // Each of these calls runs before IsInitialized is set, so the CheckAchievements call
        // inside OnInventoryChanged returns without reporting anything. The full sweep first runs
        // on the next inventory or campaign change.
        OnInventoryChanged(Game.Inventory);
        OnGameControllerCurrentChanged(GameController.Current);
        OnGameInstanceCurrentChanged(GameInstance.Current);

        // Set last, so nothing can be reported while the subscriptions above are still being made.
        IsInitialized = true;
    }

    private static void OnCampaignsChanged(List<CampaignInstance> campaigns)
    {
        CheckAchievements();
    }

    private static void OnInventoryChanged(PlayerInventory inventory)
    {
        // The old inventory is unsubscribed before the new one is assigned, so handlers are never
        // attached twice. A null inventory leaves no subscriptions.
        if (_inventory != null)
        {
            _inventory.WarpstonesChanged -= OnInventoryWarpstonesChanged;
            _inventory.CardAdded -= OnInventoryCardAdded;
            _inventory.DailyRewardDayChanged -= OnInventoryDailyRewardDayChanged;
        }
        _inventory = inventory;
        if (_inventory != null)
        {
            _inventory.WarpstonesChanged += OnInventoryWarpstonesChanged;
            _inventory.CardAdded += OnInventoryCardAdded;
            _inventory.DailyRewardDayChanged += OnInventoryDailyRewardDayChanged;
            CheckAchievements();
        }
    }

    private static void CheckAchievements()
    {
        // Nothing is checked before Init finishes.
        if (!IsInitialized)
            return;

        // On game launch (local), make sure to check all the general achievements that require inventory changes.
        if (_inventory != null)
        {
            if (_inventory.HasCompletedTutorial)
                UnlockAchievement(Achievement.TutorialComplete);
            List<SpellCard> spellCards = _inventory.SpellCards;
            if (spellCards.Any(card => card.Action.Tier == ActionTier.Tier5))
                UnlockAchievement(Achievement.UnlockTier5Spell);
            List<ActionData> scrolls = GameResources.GetScrolls();
            // All returns true on an empty list, so if GetScrolls returns no scrolls this unlocks
            // at once.
            if (scrolls.All(_inventory.HasScroll))
                UnlockAchievement(Achievement.OwnAllScrolls);
            if (_inventory.Warpstones >= 25)
                UnlockAchievement(Achievement.Own25Warpstones);
        }

        // Check campaign achievements.
        if (Game.Campaigns != null)
        {
            List<CreatureData> wizards = GameResources.GetWizards();
            foreach (CampaignInstance campaign in Game.Campaigns)
            {
                switch (campaign.Data.ID)
                {
                    case 195: // Act 1
                        if (campaign.IsCompleted)
                            UnlockAchievement(Achievement.CompleteAct1);
                        // All returns true on an empty Scenarios list as well.
                        if (campaign.Scenarios.All(s => s.HasCompletedScenario(192)))
                            UnlockAchievement(Achievement.CompleteAct1WithDarkElf);
                        if (wizards.Any(wizard => campaign.HasCompletedAllFirstKillBonus(wizard)))
                            UnlockAchievement(Achievement.AllKillBonusesAct1);
                        if (campaign.HasFoundAllPlunderPacks())
                            UnlockAchievement(Achievement.AllPlunderPacksAct1);
                        if (campaign.IsAllTilesExplored)
                            UnlockAchievement(Achievement.ExploreTilesAct1);
                        break;
                    case 196: // Act 2
                        if (campaign.IsCompleted)
                            UnlockAchievement(Achievement.CompleteAct2);
                        if (wizards.Any(wizard => campaign.HasCompletedAllFirstKillBonus(wizard)))
                            UnlockAchievement(Achievement.AllKillBonusesAct2);
                        if (campaign.HasFoundAllPlunderPacks())
                            UnlockAchievement(Achievement.AllPlunderPacksAct2);
                        if (campaign.IsAllTilesExplored)
                            UnlockAchievement(Achievement.ExploreTilesAct2);
                        break;
                }
            }
        }
    }

    private static void UnlockAchievement(Achievement achievement)
    {
        // A report dropped here is never queued. Unlocks missed while the tutorial is active or
        // the user is signed out are only recovered by re-checks such as CheckAchievements, or by
        // the condition happening again.
        if (!IsInitialized || Tutorial.IsActive)
            return;

        if (!Social.localUser.authenticated)
            return;

        string achievementID;
        switch (achievement)
        {
            case Achievement.TutorialComplete: achievementID = ACH_TUTORIAL_COMPLETE; break;
            case Achievement.Kill3Monsters: achievementID = ACH_KILL_3_MONSTERS; break;
            case Achievement.Terrorize3Creatures: achievementID = ACH_TERRORIZE_3_CREATURES; break;
            case Achievement.KillFullHPGiant: achievementID = ACH_KILL_FULL_HP_GIANT; break;
            case Achievement.UnlockTier5Spell: achievementID = ACH_UNLOCK_TIER_5_SPELL; break;
            case Achievement.CompleteAct1: achievementID = ACH_COMPLETE_ACT1; break;
            case Achievement.CompleteAct2: achievementID = ACH_COMPLETE_ACT2; break;
            case Achievement.DefeatWurrzag: achievementID = ACH_DEFEAT_WURRZAG; break;
            case Achievement.DefeatTeclis: achievementID = ACH_DEFEAT_TECLIS; break;
            case Achievement.DefeatBalthasarGelt: achievementID = ACH_DEFEAT_BALTHASAR_GELT; break;
            case Achievement.CompleteChapterAct2SingleWizard: achievementID = ACH_COMPLETE_CHAPTER_ACT2_SINGLE_WIZARD; break;
            case Achievement.KillDaemonWithChaosSorcerer: achievementID = ACH_KILL_DAEMON_CHAOS_SORCERER; break;
            case Achievement.CompleteAct1WithDarkElf: achievementID = ACH_COMPLETE_ACT1_DARK_ELF; break;
            case Achievement.AllKillBonusesAct1: achievementID = ACH_KILL_BONUSES_ACT1; break;
            case Achievement.AllKillBonusesAct2: achievementID = ACH_KILL_BONUSES_ACT2; break;
            case Achievement.AllPlunderPacksAct1: achievementID = ACH_PLUNDER_PACKS_ACT1; break;
            case Achievement.AllPlunderPacksAct2: achievementID = ACH_PLUNDER_PACKS_ACT2; break;
            case Achievement.OwnAllScrolls: achievementID = ACH_OWN_ALL_SCROLLS; break;
            case Achievement.Own25Warpstones: achievementID = ACH_OWN_25_WARPSTONES; break;
            case Achievement.KillWizardWithBoundMonster: achievementID = ACH_KILL_WIZARD_BOUND_MONSTER; break;
            case Achievement.BindDaemon: achievementID = ACH_BIND_DAEMON; break;
            case Achievement.WizardKilledByFallingGiant: achievementID = ACH_WIZARD_KILLED_FALLING_GIANT; break;
            case Achievement.KilledOwnWizard: achievementID = ACH_KILLED_OWN_WIZARD; break;
            case Achievement.Bind2MonstersSameArena: achievementID = ACH_BIND_2_MONSTERS_SAME_ARENA; break;
            case Achievement.CompleteArenaWithoutDamageSpells: achievementID = ACH_COMPLETE_ARENA_NO_DAMAGE_SPELL; break;
            case Achievement.Damage4CreaturesWithChainLightning: achievementID = ACH_DAMAGE_4_CREATURES_CHAIN_LIGHTNING; break;
            case Achievement.Heal3Wizards: achievementID = ACH_HEAL_3_WIZARDS; break;
            case Achievement.WizardKilledByOwnVortex: achievementID = ACH_WIZARD_KILLED_OWN_VORTEX; break;
            case Achievement.VortexDamaged5Creatures: achievementID = ACH_VORTEX_DAMAGED_5_CREATURES; break;
            case Achievement.BoostSpeedReachArcaneFulcrum: achievementID = ACH_BOOST_SPEED_ARCANE_FULCRUM; break;
            case Achievement.Chapter8Act2NoArcaneFulcrums: achievementID = ACH_CHAPTER8_ACT2_NO_ARCANE_FULCRUM; break;
            case Achievement.Roll1Die2Times: achievementID = ACH_ROLL_1_DIE_2_TIMES; break;
            case Achievement.EndTurnNoPowerUse: achievementID = ACH_END_TURN_NO_POWER_USE; break;
            case Achievement.TeleportOutOfLordOfChangeRange: achievementID = ACH_TELEPORT_OUT_OF_LORDOFCHANGE_RANGE; break;
            case Achievement.Kill5Harpies: achievementID = ACH_KILL_5_HARPIES; break;
            case Achievement.KillGiantWithFallDamage: achievementID = ACH_KILL_GIANT_FALL_DAMAGE; break;
            case Achievement.ExploreTilesAct1: achievementID = ACH_EXPLORE_TILES_ACT1; break;
            case Achievement.ExploreTilesAct2: achievementID = ACH_EXPLORE_TILES_ACT2; break;
            case Achievement.WatchCredits: achievementID = ACH_WATCH_CREDITS; break;
            case Achievement.StartGame30Days: achievementID = ACH_START_GAME_30_DAYS; break;
            case Achievement.ReviveWizard3Times: achievementID = ACH_REVIVE_WIZARD_3_TIMES; break;
            case Achievement.CompleteChapterAvoidArena: achievementID = ACH_COMPLETE_CHAPTER_AVOID_ARENA; break;
            // An Achievement value with no case here is ignored without error, so each new enum
            // member needs its own case.
            default: achievementID = string.Empty; break;
        }

        if (string.IsNullOrEmpty(achievementID))
            return;

        // Progress 100.0 reports a full unlock. The callback may run after this method returns,
        // and the analytics event is sent only when the report succeeds.
        Social.ReportProgress(achievementID, 100.0, success =>
        {
            if (Debug.isDebugBuild)
            {
                if (success)
                    Debug.Log($"Successfully reported progress ({achievement})");
                else
                    Debug.LogWarning($"Failed to report progress ({achievement})");
            }
            
            if (success)
            {
                // Log achievement unlocked to GameAnalytics.
                string eventName = $"Achievement:Unlocked:{achievement}";
                GameAnalytics.NewDesignEvent(eventName);
            }
        });
    }

    /// <summary>
    /// Clears the revive map and the per-turn data. _numberOfMonstersBoundInArena and
    /// _hasUsedDamageSpellArena are not touched here; OnArenaActivated sets them.
    /// </summary>
    private static void ResetTrackedGameData()
    {
        _revivedWizardsArena = null;
        ResetTrackedGameTurnData();
    }

    private static void ResetTrackedGameTurnData()
    {
        _lastPerformAction = null;
        _numberOfMonstersKilledWithAction = 0;
        _numberOfHarpiesKilledWithAction = 0;
        _numberOfCreaturesDamagedWithAction = 0;
        _numberOfWizardsHealedWithAction = 0;
        _numberOfCreaturesTerrorizedWithAction = 0;
        _numberOfCreaturesDamagedByVortex = 0;
        _lastD6 = 0;
    }

    private static void OnGameControllerCurrentChanged(GameController gameController)
    {
        if (_gameController != null)
        {
            _gameController.GameOver -= OnGameOver;
            _gameController.PlunderPackOpened -= OnPlunderPackOpened;
        }
        _gameController = gameController;
        if (_gameController != null)
        {
            _gameController.GameOver += OnGameOver;
            _gameController.PlunderPackOpened += OnPlunderPackOpened;
        }
        // Per-game tracking restarts whenever the controller is replaced, including with null.
        ResetTrackedGameData();
    }

    private static void OnGameOver(GameController controller, GameInstance game, CampaignScenarioInstance scenario)
    {
        // A null scenario means the game was not part of a campaign, so there is nothing to check.
        if (scenario == null)
            return;

        CampaignInstance campaign = scenario.Campaign;
        GameStats stats = game.Stats;
        PlayerStats localHumanPlayerStats = stats.LocalHumanPlayerStats;
        bool isVictoriousLocalHuman = game.Winner != null && game.Winner.IsLocalHuman;
        switch (campaign.Data.ID)
        {
            case 195:
                if (isVictoriousLocalHuman) // Won Chapter 1 Act 1
                {
                    if (campaign.IsCompleted)
                        UnlockAchievement(Achievement.CompleteAct1);
                    if (campaign.Scenarios.All(s => s.HasCompletedScenario(192)))
                        UnlockAchievement(Achievement.CompleteAct1WithDarkElf);
                    // Only wizards in the local human's stats for this game are checked.
                    // CheckAchievements checks every wizard.
                    if (localHumanPlayerStats.WizardStats.Select(ws => ws.Creature.Data).Any(w => campaign.HasCompletedAllFirstKillBonus(w)))
                        UnlockAchievement(Achievement.AllKillBonusesAct1);
                }
                // Tile exploration is checked whether or not the local human won.
                if (campaign.IsAllTilesExplored)
                    UnlockAchievement(Achievement.ExploreTilesAct1);
                break;
            case 196:
                if (isVictoriousLocalHuman) // Won Chapter 1 Act 2
                {
                    if (campaign.IsCompleted)
                        UnlockAchievement(Achievement.CompleteAct2);
                    if (localHumanPlayerStats.WizardStats.Count == 1)
                        UnlockAchievement(Achievement.CompleteChapterAct2SingleWizard);
                    if (localHumanPlayerStats.WizardStats.Select(ws => ws.Creature.Data).Any(w => campaign.HasCompletedAllFirstKillBonus(w)))
                        UnlockAchievement(Achievement.AllKillBonusesAct2);
                }
                if (campaign.IsAllTilesExplored)
                    UnlockAchievement(Achievement.ExploreTilesAct2);
                break;
        }
        if (isVictoriousLocalHuman)
        {
            // Any arena still Idle when the local human wins counts as avoided. Null entries are
            // skipped.
            if (game.Arenas.Any(a => a != null && a.State == Arena.ArenaState.Idle))
                UnlockAchievement(Achievement.CompleteChapterAvoidArena);
        }
    }

    private static void OnPlunderPackOpened(GameController controller, List<InventoryItem> cards)
    {
        // Uses the current campaign, not the controller argument. Campaigns other than the two
        // handled below are ignored.
        CampaignInstance campaign = CampaignInstance.Current;
        if (campaign != null && campaign.HasFoundAllPlunderPacks())
        {
            switch (campaign.Data.ID)
            {
                case 195:
                    UnlockAchievement(Achievement.AllPlunderPacksAct1);
                    break;
                case 196:
                    UnlockAchievement(Achievement.AllPlunderPacksAct2);
                    break;
            }
        }
    }

    private static void OnGameInstanceCurrentChanged(GameInstance gameInstance)
    {
        if (_gameInstance != null)
        {
            _gameInstance.TurnEnded -= OnTurnEnded;
            _gameInstance.CreatureKilled -= OnCreatureKilled;
            _gameInstance.CreatureDamaged -= OnCreatureDamaged;
            _gameInstance.CreatureHealed -= OnCreatureHealed;
            _gameInstance.CreatureRevived -= OnCreatureRevived;
            _gameInstance.CreatureModifierChanged -= OnCreatureModifierChanged;
            _gameInstance.CreaturePerformingAction -= OnCreaturePerformingAction;
            _gameInstance.CreatureBoundByChanged -= OnCreatureBoundByChanged;
            _gameInstance.CreatureTeleported -= OnCreatureTeleported;
            _gameInstance.WizardEnteredArcaneFulcrum -= OnWizardEnteredArcaneFulcrum;
        }
        _gameInstance = gameInstance;
        if (_gameInstance != null)
        {
            _gameInstance.TurnEnded += OnTurnEnded;
            _gameInstance.CreatureKilled += OnCreatureKilled;
            _gameInstance.CreatureDamaged += OnCreatureDamaged;
            _gameInstance.CreatureHealed += OnCreatureHealed;
            _gameInstance.CreatureRevived += OnCreatureRevived;
            _gameInstance.CreatureModifierChanged += OnCreatureModifierChanged;
            _gameInstance.CreaturePerformingAction += OnCreaturePerformingAction;
            _gameInstance.CreatureBoundByChanged += OnCreatureBoundByChanged;
            _gameInstance.CreatureTeleported += OnCreatureTeleported;
            _gameInstance.WizardEnteredArcaneFulcrum += OnWizardEnteredArcaneFulcrum;
        }
        // Swapping the game instance also restarts tracking, so counts never carry over from the
        // old instance.
        ResetTrackedGameData();
    }

    private static void OnTurnEnded(GameInstance game)
    {
        // Turn ended - checking achievement 'End turn without using Power' (local human in arena), doesn't matter if a creature uses any action or not
        bool isArenaAchievement = Arena.IsActive && game.CurrentPlayer.IsLocalHuman;
        // Power equal to MaxPower is the test for no power spent this turn. It reads the player
        // who is still current when TurnEnded fires.
        if (isArenaAchievement && game.CurrentPlayer.Power == game.CurrentPlayer.MaxPower)
            UnlockAchievement(Achievement.EndTurnNoPowerUse);
        // This reset must come after the check above. Per-turn counters restart at zero for the
        // next player.
        ResetTrackedGameTurnData();
    }

    private static void OnCreatureKilled(GameInstance game, CreatureInstance creature)
    {
        ActionInstance lastEffectFromAction = creature.LastEffectFromAction;
        CreatureInstance lastEffectFromCreature = creature.LastEffectFromCreature;
        // Only the local human's actions are recorded in _lastPerformAction, so only their kills
        // count here. A kill matches as long as the creature's last effect is that action, until
        // the next action or the end of the turn.
        if (_lastPerformAction != null && lastEffectFromAction == _lastPerformAction)
        {
            // Action results in the death of creatures - checking achievement 'Kill 3 monsters' (campaign or local human)
            if (creature.IsMonster)
            {
                _numberOfMonstersKilledWithAction++;
                // The check is == rather than >=, so each action reports once, exactly when it
                // reaches the threshold, and not on later kills.
                if (_numberOfMonstersKilledWithAction == 3)
                    UnlockAchievement(Achievement.Kill3Monsters);
            }

            // Action results in the death of creatures - checking achievement 'Kill 5 Harpies' (campaign or local human)
            if (creature.Data.ID == 68) // Harpy
            {
                _numberOfHarpiesKilledWithAction++;
                if (_numberOfHarpiesKilledWithAction == 5)
                    UnlockAchievement(Achievement.Kill5Harpies);
            }
        }

        if (creature.IsLocalHumanControlled)
        {
            // Wizard was killed by falling damage - checking achievement 'Wizard is killed by Falling Giant' (campaign or local human in arena).
            if (lastEffectFromAction != null && creature.IsWizard && lastEffectFromAction.Data.ID == 5)
                UnlockAchievement(Achievement.WizardKilledByFallingGiant);

            // A local human-controlled creature is killed by another local human-controlled creature - checking achievement 'Killed your own wizard'.
            if (lastEffectFromCreature != null && lastEffectFromCreature != creature && lastEffectFromCreature.IsLocalHumanControlled)
                UnlockAchievement(Achievement.KilledOwnWizard);

            // Local human wizard was killed by own vortex - checking achievement 'Kill a wizard in your own Vortex' (campaign or local human in arena).
            if (lastEffectFromCreature == creature && creature.IsWizard && creature.LastEffectFrom is VortexInstance)
                UnlockAchievement(Achievement.WizardKilledByOwnVortex);
        }
        else
        {
            // Killed Wurrzag - checking campaign achievement 'Defeat Wurrzag'
            if (creature.Data.ID == 73)
                UnlockAchievement(Achievement.DefeatWurrzag);

            // Killed Teclis - checking campaign achievement 'Defeat Teclis'
            if (creature.Data.ID == 133)
                UnlockAchievement(Achievement.DefeatTeclis);

            // Killed Balthasar Gelt - checking campaign achievement 'Defeat Balthasar Gelt'
            if (creature.Data.ID == 190)
                UnlockAchievement(Achievement.DefeatBalthasarGelt);

            // Killed creature with Chaos Sorcerer - checking achievement 'Kill a daemon wizard or lore-master with the vortex spell's chaos sorcerer' (campaign or local human in arena).
            if (lastEffectFromCreature != null && creature.IsSpellcaster && lastEffectFromCreature.Data.ID == 71)
                UnlockAchievement(Achievement.KillDaemonWithChaosSorcerer);

            // A wizard not controlled by the local human is killed by a local human-controlled monster - checking achievement 'Kill a wizard with a bound monster' (campaign or local human in arena).
            if (lastEffectFromCreature != null && creature.IsWizard && lastEffectFromCreature.IsLocalHumanControlled && lastEffectFromCreature.IsMonster)
            {
                UnlockAchievement(Achievement.KillWizardWithBoundMonster);
            }

            // Giant killed with falling damage - checking achievement 'Kill a Giant with fall damage' (campaign or local human in arena).
            if (lastEffectFromAction != null && creature.Data.ID == 67 && lastEffectFromAction.Data.ID == 5)
                UnlockAchievement(Achievement.KillGiantWithFallDamage);
        }
    }

    /// <summary>
    /// Tracks three damage checks. The first is the per-action damage count. The second is a Giant
    /// killed by a single hit at least as large as its StartHitpoints: with StartHitpoints 10, one
    /// hit of 10 unlocks, but hits of 6 then 4 do not. The third is the per-vortex damage count.
    /// </summary>
    private static void OnCreatureDamaged(GameInstance game, CreatureInstance creature, int damage)
    {
        ActionInstance lastEffectFromAction = creature.LastEffectFromAction;
        if (_lastPerformAction != null && lastEffectFromAction == _lastPerformAction)
        {
            // Damaged with action - checking achievement 'Damage 4 creatures with Chain Lightning' (campaign or local human)
            _numberOfCreaturesDamagedWithAction++;
            if (_numberOfCreaturesDamagedWithAction == 4 && lastEffectFromAction.Data.ID == 32)
                UnlockAchievement(Achievement.Damage4CreaturesWithChainLightning);
        }

        // A Giant not controlled by the local human player is killed by damage of at least its starting hit points - checking achievement 'Kill a Giant with full HP'.
        if (creature.Hitpoints <= 0 && !creature.IsLocalHumanControlled && creature.Data.ID == 67 && damage >= creature.Data.StartHitpoints)
            UnlockAchievement(Achievement.KillFullHPGiant);

        // Creature damaged by a vortex - checking achievement 'Damage 5 creatures with a single vortex'
        if (creature.LastEffectFrom is VortexInstance)
        {
            // If damaged by a new vortex, reset _numberOfCreaturesDamagedByVortex.
            if (_lastDamageVortex == creature.LastEffectFrom)
                _numberOfCreaturesDamagedByVortex++;
            else
                _numberOfCreaturesDamagedByVortex = 1;
            // Every damage event counts, so one creature hit twice by the same vortex adds 2. The
            // counter restarts at 1 when the vortex changes, and at 0 when the turn ends.
            if (_numberOfCreaturesDamagedByVortex == 5)
                UnlockAchievement(Achievement.VortexDamaged5Creatures);
            // The cast holds because the is-check above guarantees a VortexInstance.
            _lastDamageVortex = (VortexInstance)creature.LastEffectFrom;
        }
    }

    private static void OnCreatureHealed(GameInstance game, CreatureInstance creature, int amount)
    {
        ActionInstance lastEffectFromAction = creature.LastEffectFromAction;
        // When lastEffectFromAction is not null, this also rules out a null _lastPerformAction.
        if (lastEffectFromAction != null && lastEffectFromAction == _lastPerformAction)
        {
            // Healed with action - checking achievement 'Heal 3 wizards with one action'
            if (creature.IsWizard)
            {
                _numberOfWizardsHealedWithAction++;
                if (_numberOfWizardsHealedWithAction == 3)
                    UnlockAchievement(Achievement.Heal3Wizards);
            }
        }
    }

    private static void OnCreatureRevived(GameInstance game, CreatureInstance creature, int hp)
    {
        if (creature.IsLocalHumanControlled && creature.IsWizard && Arena.IsActive)
        {
            if (_revivedWizardsArena == null)
                _revivedWizardsArena = new Dictionary<int, int>();
            
            // Wizard revived - checking achievement 'Revive a wizard 3 times in battle'.
            if (_revivedWizardsArena.ContainsKey(creature.InstanceID))
                _revivedWizardsArena[creature.InstanceID]++;
            else
                _revivedWizardsArena.Add(creature.InstanceID, 1);
            // The count is per wizard InstanceID. Because the map is cleared on arena activation
            // and completion, three revives must fall within one arena. A fourth revive does not
            // report again.
            if (_revivedWizardsArena[creature.InstanceID] == 3)
                UnlockAchievement(Achievement.ReviveWizard3Times);
        }
    }

    private static void OnCreatureModifierChanged(GameInstance game, CreatureInstance creature, CreatureModifier modifier)
    {
        switch (modifier)
        {
            case CreatureModifier.Flying: break;
            case CreatureModifier.Terror:
                // Modifier added and added by last performed action - checking achivement 'Terrorize 3 enemy creature with one action' (campaign or local human)
                if (_lastPerformAction != null && creature.LastEffectFromAction == _lastPerformAction && creature.HasModifier(modifier))
                {
                    // HasModifier above ensures the Terror modifier was added rather than removed,
                    // so removals do not count.
                    _numberOfCreaturesTerrorizedWithAction++;
                    if (_numberOfCreaturesTerrorizedWithAction == 3)
                    {
                        UnlockAchievement(Achievement.Terrorize3Creatures);
                    }
                }
                break;
            case CreatureModifier.Regeneration: break;
            case CreatureModifier.ImmunityToDamage: break;
            case CreatureModifier.TakeAdditionalDamage: break;
            case CreatureModifier.ImmunityToHex: break;
            case CreatureModifier.Pierce: break;
            case CreatureModifier.Retaliation: break;
            case CreatureModifier.FallOver: break;
            case CreatureModifier.Frenzy: break;
            case CreatureModifier.CloakOfShadow: break;
            case CreatureModifier.MoveDamage: break;
            case CreatureModifier.FlamingWeapon: break;
            case CreatureModifier.Return: break;
            case CreatureModifier.Banish: break;
            case CreatureModifier.ElevationSickness: break;
            case CreatureModifier.NoFumbleAction: break;
            case CreatureModifier.NoUnstoppableAction: break;
            case CreatureModifier.ImmunityToTerror: break;
            case CreatureModifier.ImmunityToPierce: break;
            case CreatureModifier.RandomMovement: break;
            case CreatureModifier.SpellcasterDamageMod: break;
            case CreatureModifier.GhostSightSpellcasters: break;
        }
    }

    private static void OnCreaturePerformingAction(GameInstance game, CreatureInstance creature, ActionPerformData performData)
    {
        // Actions by creatures not under local-human control never replace _lastPerformAction.
        if (!creature.IsLocalHumanControlled)
            return;

        // Every new local-human action restarts the per-action counters below. The vortex counter
        // and _lastD6 are kept until the turn ends.
        _lastPerformAction = performData.Action;

        // Reset the number of killed monsters
        _numberOfMonstersKilledWithAction = 0;

        // Reset the number of killed harpies
        _numberOfHarpiesKilledWithAction = 0;

        // Reset the number of damaged creatures
        _numberOfCreaturesDamagedWithAction = 0;

        // Reset the number of healed wizards
        _numberOfWizardsHealedWithAction = 0;

        // Reset the number of creatures terrorized with a single action
        _numberOfCreaturesTerrorizedWithAction = 0;

        // Only non-monster creatures can mark a damage spell as used. The flag is sticky, and it
        // is recomputed only in OnArenaActivated.
        if (!creature.IsMonster)
            _hasUsedDamageSpellArena |= _lastPerformAction.Data.Type == ActionType.Harm;
    }

    private static void OnCreatureBoundByChanged(GameInstance game, CreatureInstance creature, CreatureInstance boundBy)
    {
        // Unbinding (null) and binds by other players are ignored.
        if (boundBy == null || !boundBy.IsLocalHumanControlled)
            return;

        // Creature was bound - checking achievement 'Bind a Daemon' for spellcasters.
        if (creature.IsSpellcaster)
        {
            // Any spellcaster bound by the local human counts, whether or not an arena is active.
            UnlockAchievement(Achievement.BindDaemon);
        }
        // Creature was bound - checking achievement 'Bind 2 monsters at the same time in an arena'
        else if (creature.IsMonster && Arena.IsActive)
        {
            _numberOfMonstersBoundInArena++;
            if (_numberOfMonstersBoundInArena == 2)
                UnlockAchievement(Achievement.Bind2MonstersSameArena);
        }
    }

    private static void OnCreatureTeleported(GameInstance game, CreatureInstance creature, NavNode fromNode)
    {
        if (!creature.IsLocalHumanControlled)
            return;

        // Teleporting a creature, we need to check Lord of Change's move+attack range
        // - checking achievemnt 'Teleport outside of Lord of Change's move+attack range'
        List<CreatureInstance> lordOfChanges = game.Creatures.FindAll(c => c != null && c.Data.ID == 69);
        foreach (CreatureInstance lordOfChange in lordOfChanges)
        {
            if (lordOfChange.IsLocalHumanControlled)
                continue; // Skip local human player's Lord of Change
            // Reach is MoveRange plus the longest action range. The extra 0 keeps Max from
            // throwing when Actions is empty. Example: MoveRange 3 with action ranges 1 and 4
            // gives 7.
            int lordOfChangeMaxRange = lordOfChange.Actions.Select(action => lordOfChange.MoveRange + action.Range).Concat(new[] { 0 }).Max();
            int lordOfChangeMaxRangeDefaultAction = lordOfChange.DefaultAction != null ? lordOfChange.MoveRange + lordOfChange.DefaultAction.Range : 0;
            if (lordOfChangeMaxRangeDefaultAction > lordOfChangeMaxRange)
                lordOfChangeMaxRange = lordOfChangeMaxRangeDefaultAction;

            // Teleported to a node outside this range
            int distanceFromLordOfChangeAfterTeleport = creature.Node.DistanceTo(lordOfChange.Node);
            // Ending outside the reach of any one non-local Lord of Change is enough, even if
            // another one still covers the node. Example: reach 7 and distance 8 unlocks.
            if (distanceFromLordOfChangeAfterTeleport > lordOfChangeMaxRange)
                UnlockAchievement(Achievement.TeleportOutOfLordOfChangeRange);
        }
    }

    private static void OnWizardEnteredArcaneFulcrum(GameInstance game, ArcaneFulcrumInstance arcaneFulcrum, CreatureInstance wizard)
    {
        if(!wizard.IsLocalHumanControlled)
            return;

        // Wizard entered an arcane fulcrum - checking achievement 'Boost Speed to reach an Arcane Fulcrum'.
        if (wizard.SpeedMod > 0)
            UnlockAchievement(Achievement.BoostSpeedReachArcaneFulcrum);
    }

    private static void OnArenaActivated(Arena arena)
    {
        // Reset achievement checking progress
        if (_gameInstance == null)
            return;
        ResetTrackedGameData();
        // LocalHumanPlayer is assumed to be non-null whenever an arena activates in a game.
        PlayerInstance humanPlayer = _gameInstance.LocalHumanPlayer;
        // The bind count starts at the monsters the local human already has active. Example: one
        // active monster plus one bind during the arena reaches 2. The count never goes down on
        // unbind.
        _numberOfMonstersBoundInArena = (byte)humanPlayer.ActiveMonsters.Count; // Checking 'Bind 2 monsters at the same time in an arena' (campaign or local human)
        // Only an arena that starts on turn 1 with the local human at full power can count as free
        // of damage spells. Any other start marks it as used from the outset. Later,
        // OnCreaturePerformingAction can only turn the flag on.
        _hasUsedDamageSpellArena = _gameInstance.CurrentTurn != 1 || humanPlayer.Power != humanPlayer.MaxPower; // Checking 'Complete an arena without using a damage spell' (campaign or local human)
    }

    private static void OnArenaCompleted(Arena arena)
    {
        if (!_hasUsedDamageSpellArena)
            UnlockAchievement(Achievement.CompleteArenaWithoutDamageSpells); // Checking 'Complete an arena without using a damage spell' (campaign or local human)

        // Chapter 8 of Act 2 with all arenas completed and max power still at 10 (no power added from an Arcane Fulcrum)
        CampaignScenarioInstance currentScenario = CampaignScenarioInstance.Current;
        // A null arena entry makes All return false. MaxPower of exactly 10 is what the code takes
        // to mean no power was added from an Arcane Fulcrum.
        if (currentScenario != null && _gameInstance != null && currentScenario.Order == 8 && currentScenario.Data.CampaignID == 196 && _gameInstance.Arenas.All(a => a != null && a.State == Arena.ArenaState.Completed) && _gameInstance.LocalHumanPlayer.MaxPower == 10)
            UnlockAchievement(Achievement.Chapter8Act2NoArcaneFulcrums);
        
        // The reset runs after the checks above because they read the flag it clears.
        ResetTrackedGameData();
    }

    private static void OnD6Rolled(int d6)
    {
        // Rolls on other players' turns return here without updating _lastD6. Because _lastD6 is
        // reset at every turn end, both 1s must fall in the same local-human turn.
        if (_gameInstance == null || !_gameInstance.CurrentPlayer.IsLocalHuman)
            return; // Not local human's turn

        // A 1 rolled twice in a row - checking achievement 'Roll 1 on the die 2 times in a row' (campaign or local human in arena).
        if (d6 == 1 && d6 == _lastD6)
            UnlockAchievement(Achievement.Roll1Die2Times);
        _lastD6 = (byte)d6;
    }

    private static void OnTutorialCompleted(Tutorial tutorial)
    {
        UnlockAchievement(Achievement.TutorialComplete);
        // Unsubscribes after the first completion, so later tutorial completions report nothing.
        Tutorial.Completed -= OnTutorialCompleted;
    }

    private static void OnInventoryCardAdded(PlayerInventory inventory, Card card)
    {
        switch (card.Type)
        {
            case CardType.Spell:
                SpellCard spellCard = (SpellCard) card;
                if (spellCard.Action.Tier == ActionTier.Tier5)
                    UnlockAchievement(Achievement.UnlockTier5Spell);
                break;
            case CardType.Scroll:
                List<ActionData> scrolls = GameResources.GetScrolls();
                if (scrolls.All(inventory.HasScroll))
                    UnlockAchievement(Achievement.OwnAllScrolls);
                break;
        }
    }
    
    private static void OnInventoryWarpstonesChanged(PlayerInventory inventory, int change)
    {
        // Only gains trigger the check. Spending warpstones never reports, even while the total
        // stays at or above 25.
        if (change > 0 && inventory.Warpstones >= 25)
            UnlockAchievement(Achievement.Own25Warpstones);
    }

    private static void OnInventoryDailyRewardDayChanged(PlayerInventory playerInventory, int day)
    {
        // Any reward day of 30 or more counts, so skipping past day 30 still unlocks.
        if (day >= 30)
            UnlockAchievement(Achievement.StartGame30Days);
    }

    private static void OnCreditsClosed(GUICredits credits)
    {
        // The credits count as watched only when the current slide has reached the slide count.
        if (credits.CurrentSlide >= credits.NumberOfSlides)
        {
            UnlockAchievement(Achievement.WatchCredits);
        }
    }
}
