/*
 * Fills the end-of-game screen from the current GameInstance and campaign scenario, and handles
 * its three buttons. Start runs as a coroutine and sets the victory or defeat header, the
 * campaign, chapter and scenario names, the arena and drop counts, the per-wizard list and the
 * gold total. It then repositions the buttons and, after a short delay, may show a
 * creature-unlocked popup. Continue moves on to the next scenario if it is unlocked before
 * exiting, Retry starts a new game, and Return removes this screen and resumes play.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIGameEndedRoot : MonoBehaviour
{
    public UILabel VictoryOrDefeatLabel;
    public UILabel CampaignNameLabel;
    public UILabel ScenarioNameLabel;
    public UILabel ArenasCompletedLabel;
    public UILabel DropsCollectedLabel;
    public TUIList WizardsList;
    public UILabel TotalGoldLabel;
    public UILabel TotalGoldDefeatedLabel;
    public TUIGrid ButtonGrid;
    public GameObject ReturnButton;
	public GameObject RetryButton;
	public GameObject ContinueButton;

    public void BTN_Continue()
    {
        if (CampaignScenarioInstance.Current != null)
        {
            // The current scenario is replaced only when a next one exists and is unlocked;
            // otherwise ExitGame runs with the same scenario still current.
            CampaignScenarioInstance nextScenario = CampaignScenarioInstance.Current.GetNextScenario();
            if (nextScenario != null && nextScenario.IsUnlocked)
            {
                CampaignScenarioInstance.Current = nextScenario;
            }
        }

        GameController.Current.ExitGame();
    }

	public void BTN_OnRetryClicked()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("UI:GameEndScreen:RetryClicked");
		Game.Start();
	}
    
    public void BTN_ReturnToGame()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("UI:GameEndScreen:ReturnToGameClicked");
		// Destroy is deferred to the end of the frame, so ReturnToGame below still runs on this
		// object.
		Destroy(gameObject);
        GameController.Current.ReturnToGame();
    }

    public IEnumerator Start()
    {
		// In that case nothing is filled in, and the labels keep the values set on the prefab.
		if (GameInstance.Current == null || Tutorial.IsActive)
		{
			yield break;
		}

        PlayerInstance winner = GameInstance.Current.Winner;
        // A game with no winner counts as a defeat.
        bool victory = winner != null && winner.IsLocalHuman;

        if (victory)
        {
            VictoryOrDefeatLabel.text = Localization.Get("LABEL_VICTORY_HEADER");
        }
        else
        {
            VictoryOrDefeatLabel.text = Localization.Get("LABEL_DEFEATED_HEADER");
        }

        CampaignScenarioInstance currentScenario = CampaignScenarioInstance.Current;

        // During development, this might be null
        if (currentScenario != null)
        {
            // For example, Order 3 gives "<chapter label> 3", and the campaign label reads
            // "<campaign name> - <chapter label> 3".
            string chapter = string.Format("{0} {1}", Localization.Get("LABEL_CHAPTER"), currentScenario.Order);
            CampaignNameLabel.text = string.Format("{0} - {1}", currentScenario.Campaign.Data.Name, chapter);
            ScenarioNameLabel.text = currentScenario.Data.Name;
        }

        List<Arena> arenas = new List<Arena>(GameInstance.Current.Arenas);
        // For example, 2 of 5 arenas completed shows "<arenas label> 2/5".
        int completedArenas = arenas.FindAll(a => a.State == Arena.ArenaState.Completed).Count;
        ArenasCompletedLabel.text = string.Format("{0} {1}/{2}", Localization.Get("LABEL_ARENAS"), completedArenas, arenas.Count);

        GameStats stats = GameInstance.Current.Stats;
        PlayerStats playerStats = stats.LocalHumanPlayerStats;

        int nrDropsCollected = playerStats.NrOfDropsCollected;
        int nrOfDropsFound = playerStats.NrOfDropsFound;
        DropsCollectedLabel.text = string.Format("{0} {1}/{2}", Localization.Get("LABEL_DROPS_COLLECTED"), nrDropsCollected, nrOfDropsFound);

        WizardsList.UpdateList(playerStats.WizardStats);

        // On a defeat the total shows 0 whatever TotalGoldBonus holds, and the defeated note is
        // shown instead.
        if (victory)
        {
            TotalGoldLabel.text = string.Format("{0}", playerStats.TotalGoldBonus);
            TotalGoldDefeatedLabel.enabled = false;
        }
        else
        {
            TotalGoldLabel.text = "0";
            TotalGoldDefeatedLabel.enabled = true;
        }

        ButtonGrid.Reposition();

        // Show creature unlocked popup...
        if (currentScenario != null && Game.Inventory.HasReceivedReward(currentScenario))
        {
            Reward scenarioReward = currentScenario.Data.Reward;

            if (scenarioReward != null)
            {
                // Only the first creature item of the reward is considered.
                RewardItem creatureReward = scenarioReward.Items.FirstOrDefault(r => r.Type == RewardItemType.Creature);

                if (creatureReward != null)
                {
                    CreatureData creature = creatureReward.Asset as CreatureData;

                    // The popup appears only for a creature that is still marked locked and not
                    // yet owned, after the scenario's reward was received.
                    if (creature != null && creature.IsLocked && !Game.Inventory.HasWizard(creature))
                    {
                        yield return new WaitForSeconds(1.2f); // Delay for effect
                        GUICreatureUnlockedPopup.Show(creature);
                    }
                }
            }
        }
    }
}
