/*
 * Fills a list row from the CampaignScenarioInstance it is given. Data of any other type leaves
 * Scenario null and the widgets as they were, and any widget left unassigned is skipped.
 */
using UnityEngine;

/// <summary>
/// A chapter (campaign scenario) of the play view's list; a toggle picks it.
/// </summary>
public class GUIChapterListItem : TUIListItem
{
    public UILabel NameLabel;
    public UILabel ChapterLabel;
    public UITexture PreviewTexture;
    public GameObject CompletedObject;

    public CampaignScenarioInstance Scenario { get; private set; }

    protected override void OnDataChanged(object data)
    {
        base.OnDataChanged(data);

        Scenario = data as CampaignScenarioInstance;
        if (Scenario == null)
            return;

        if (NameLabel != null)
            NameLabel.text = Scenario.Data.Name;
        // The label joins the localized chapter word and the scenario's Order with a space, so
        // Order 3 shows as that word followed by "3".
        if (ChapterLabel != null)
            ChapterLabel.text = string.Format("{0} {1}", Localization.Get("LABEL_CHAPTER"), Scenario.Order);
        if (PreviewTexture != null)
            PreviewTexture.mainTexture = Scenario.Data.PreviewImage;
        if (CompletedObject != null)
            CompletedObject.SetActive(Scenario.IsCompleted);

        // Disabling the toggle on a locked scenario keeps the row from being picked. An unlocked
        // scenario turns the toggle back on when the row is reused.
        UIToggle toggle = GetComponent<UIToggle>();
        if (toggle != null)
            toggle.enabled = Scenario.IsUnlocked;
    }
}
