/*
 * A list row for a creature. OnDataChanged accepts either a live CreatureInstance or a
 * CreatureData and hides the row for anything else. Refresh fills in the name, optional
 * description, preview image and six stat labels. It uses the instance's current values when one
 * is present, otherwise the data's starting values.
 */
using UnityEngine;

public class GUICreatureListItem : TUIListItem
{
    #region Attributes

    public UILabel NameLabel;
	public UILabel DescriptionLabel;
    public UILabel HitpointsLabel;
    public UILabel SkillLabel;
    public UILabel DexterityLabel;
    public UILabel ToughnessLabel;
    public UILabel WillpowerLabel;
    public UILabel SpeedLabel;
    public UITexture PreviewImageTexture;

    #endregion

    #region Properties

    /// <summary>
    /// When Creature is set, this is that instance's Data.
    /// </summary>
    public CreatureData CreatureData { get; private set; }
    public CreatureInstance Creature { get; private set; }

    #endregion

    #region Event Handlers

    protected override void OnDataChanged(object data)
    {
        // A live instance is tried first; otherwise the data itself is taken as a CreatureData.
        Creature = data as CreatureInstance;
        if (Creature != null)
            CreatureData = Creature.Data;
        else
            CreatureData = data as CreatureData;

        if (CreatureData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        Refresh();
        gameObject.SetActive(true);
    }

    #endregion

    #region Public Methods

	public void Refresh()
	{
		if (CreatureData == null)
		{
			return;
		}

		NameLabel.text = CreatureData.Name;
		// Only the description label is optional; every other label and the texture must be
		// assigned.
		if (DescriptionLabel != null)
			DescriptionLabel.text = CreatureData.ShortDescription;
		PreviewImageTexture.mainTexture = CreatureData.PreviewImage;

		if (Creature != null)
		{
			HitpointsLabel.text = string.Format(@"{0}", Creature.Hitpoints);
			SkillLabel.text = string.Format(@"{0}", Creature.Skill);
			DexterityLabel.text = string.Format(@"{0}", Creature.Dexterity);
			ToughnessLabel.text = string.Format(@"{0}", Creature.Toughness);
			WillpowerLabel.text = string.Format(@"{0}", Creature.Willpower);
			SpeedLabel.text = string.Format(@"{0}", Creature.Speed);
		}
		else
		{
			// With no instance, hitpoints come from StartHitpoints rather than current hitpoints.
			HitpointsLabel.text = string.Format(@"{0}", CreatureData.StartHitpoints);
			SkillLabel.text = string.Format(@"{0}", CreatureData.Skill);
			DexterityLabel.text = string.Format(@"{0}", CreatureData.Dexterity);
			ToughnessLabel.text = string.Format(@"{0}", CreatureData.Toughness);
			WillpowerLabel.text = string.Format(@"{0}", CreatureData.Willpower);
			SpeedLabel.text = string.Format(@"{0}", CreatureData.Speed);
		}
	}

	#endregion
}
