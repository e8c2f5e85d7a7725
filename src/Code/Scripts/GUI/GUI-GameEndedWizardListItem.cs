/*
 * Shows one creature's row in the end-of-game wizard list: portrait, name, kill count and three
 * gold bonuses. Completion and first-kill markers come from the current campaign scenario.
 */
using UnityEngine;

public class GUIGameEndedWizardListItem : TUIListItem
{
    [SerializeField]
    private UI2DSprite _image;
    [SerializeField]
    private UI2DSprite _completedSprite;
    [SerializeField]
    private UI2DSprite _killBonusSprite;
    [SerializeField]
    private UILabel _nameLabel;
    [SerializeField]
    private UILabel _killsLabel;
    [SerializeField]
    private UILabel _killBonusLabel;
    [SerializeField]
    private UILabel _firstKillBonusLabel;
    [SerializeField]
    private UILabel _completedBonusLabel;
    [SerializeField]
    private GameObject _killedLabels;

    public GUIGameEndedWizardListItem()
    {
    }

    #region Methods
    protected override void OnDataChanged(object data)
    {
        // Data that is not a CreatureStats, including null, leaves the row as it was.
        CreatureStats stats = data as CreatureStats;

        if (stats == null)
        {
            return;
        }

        CreatureInstanceRef creature = stats.Creature;
        _image.sprite2D = creature.Data.StatusIcon;

        CampaignScenarioInstance campaignScenario = CampaignScenarioInstance.Current;
        // Outside a campaign scenario, both markers stay hidden.
        _completedSprite.enabled = campaignScenario != null && campaignScenario.HasCompletedScenario(creature);
        _killBonusSprite.enabled = campaignScenario != null && campaignScenario.HasCompletedFirstKillBonus(creature);
        _nameLabel.text = creature.Data.Name;
        _killsLabel.text = string.Format("{0}", stats.Kills.Count);
        _killBonusLabel.text = string.Format("{0}", stats.TotalKillBonusGold);
        _firstKillBonusLabel.text = string.Format("{0}", stats.TotalFirstKillBonusGold);
        _completedBonusLabel.text = string.Format("{0}", stats.LevelCompletedBonusGold);
        // The killed labels are visible only when this creature was killed.
        _killedLabels.SetActive(creature.IsKilled);
    }
    #endregion
}
