/*
 * List item showing a campaign scenario's name, description, preview image and part number. Its
 * button is enabled only for unlocked scenarios.
 */
using UnityEngine;

public class GUIScenarioListItem : TUIListItem
{
    public UILabel NameLabel;
    public UILabel DescriptionLabel;
    public UILabel PartLabel;
    public UITexture LevelTexture;

    // Public properties
    public CampaignScenarioInstance ScenarioInstance { get; private set; }

    // Instance methods
    protected override void OnDataChanged(object data)
    {
        base.OnDataChanged(data);

        ScenarioInstance = data as CampaignScenarioInstance;
        Refresh();
    }

    private void Refresh()
    {
        // The button is disabled when the data is not a scenario instance; the labels then keep
        // their old text.
        GetComponent<UIButton>().isEnabled = ScenarioInstance != null && ScenarioInstance.IsUnlocked;
        if (ScenarioInstance == null)
        {
            return;
        }

        NameLabel.text = ScenarioInstance.Data.Name;
        // The part number comes from the item's position among its siblings counting from one, so
        // the third child reads "Part 3".
        PartLabel.text = string.Format("Part {0}", transform.parent.GetChildIndex(transform) + 1);
        DescriptionLabel.text = ScenarioInstance.Data.Description;

        LevelTexture.mainTexture = ScenarioInstance.Data.Level.PreviewImage;
    }
}
