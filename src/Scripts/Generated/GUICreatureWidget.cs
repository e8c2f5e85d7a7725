/*
 * A widget that shows a creature's name and image and selects it when clicked. SetCreature follows
 * TransformedForm one step, and Update checks every frame, so a transformation that happens after
 * assignment is picked up and redrawn.
 */
using UnityEngine;

public class GUICreatureWidget : TUIListItem
{
    #region Parameters

    public UILabel NameLabel;
    public UILabel NameLabel2;
    public UITexture ImageTexture;
    public UIButton PreviousButton;
    public UIButton NextButton;

    #endregion

    #region Properties

    public CreatureInstance Creature { get; private set; }

    #endregion

    #region Unity Methods

    /// <summary>
    /// Switches to the transformed form as soon as one appears, then redraws.
    /// </summary>
    public void Update()
    {
        if (Creature != null && Creature.TransformedForm != null)
        {
            SetCreature(Creature.TransformedForm);
            RefreshUI();
        }
    }

    public void OnDestroy()
    {
        SetCreature(null);
    }

    #endregion

    #region Methods

    public void UpdateCreature(CreatureInstance creature)
    {
        SetCreature(creature);
        RefreshUI();
    }

    #endregion

    #region Event Handlers

    protected override void OnDataChanged(object data)
    {
        base.OnDataChanged(data);

        SetCreature(data as CreatureInstance);
        RefreshUI();
    }

    #endregion

    #region Private Methods

    private void SetCreature(CreatureInstance creature)
    {
        // Skips the assignment when the creature is the same, but callers still run RefreshUI.
        if (Creature == creature)
            return;

        Creature = creature;

        // Follows TransformedForm one level only; any further levels are picked up by later Update
        // calls.
        if (Creature != null && Creature.TransformedForm != null)
            Creature = Creature.TransformedForm;
    }

    private void RefreshUI()
    {
        // With no creature, the labels keep their previous text.
        if (Creature != null)
        {
            if (NameLabel != null)
                NameLabel.text = Creature.Data.Name;

            if (NameLabel2 != null)
                NameLabel2.text = Creature.Data.Name;
            ImageTexture.mainTexture = Creature.Data.PreviewImage;
        }
    }

	#endregion

    #region Button Handlers
    
    public void BTN_Select()
    {
		// Clicks are ignored while GameController has UI input disabled.
		if (!GameController.Current.UIInputEnabled)
			return;

        if (Creature != null)
            GameController.Current.SelectedCreature = Creature;
    }

	#endregion

    #region Event Handlers

    /// <summary>
    /// Opens the info box for the current creature when the tooltip shows; a hide request does
    /// nothing here.
    /// </summary>
    public void OnTooltip(bool show)
    {
        if (show)
        {
            GUIInfoBox.Show(Creature);
        }
    }

	#endregion
}
