/*
 * The detail panel for one creature. SetCreature shows or hides the panel by alpha, moves five
 * event subscriptions from the previous creature to the new one, and draws health, shield, name
 * and attributes. Health and shield changes animate their bars through iTween.ValueTo, which calls
 * UpdateHealthBar or UpdateShieldBar by name on each step. Attribute changes punch the matching
 * label's scale and redraw all attribute labels, coloured against the creature's base data.
 */
using UnityEngine;

public class GUICreaturePanel : MonoBehaviour
{
    #region Parameters

	public UIProgressBar HealthBar;
	public UILabel HealthLabel;
    public UIProgressBar ShieldBar;
	public UILabel ShieldBarLabel;
	public UITexture Render;
	public UILabel NameLabel;
	public UILabel ToughnessLabel;
	public UILabel DexterityLabel;
	public UILabel WillpowerLabel;
	public UILabel SpeedLabel;
	public UILabel SkillLabel;

    #endregion

    #region Attributes

    private CreatureInstance _selectedCreature;
    private UIPanel _panel;

    #endregion

    #region Properties

    /// <summary>
    /// Looks up the UIPanel on first use and caches it.
    /// </summary>
    public UIPanel Panel
    {
        get
        {
            if (_panel == null)
                _panel = GetComponent<UIPanel>();

            return _panel;
        }
    }

    #endregion

    #region Public Methods

    public void SetCreature(CreatureInstance creature)
	{
		// A null creature hides the panel by alpha; the GameObject stays active.
		Panel.alpha = creature != null ? 1 : 0;

        if (_selectedCreature != null)
        {
            _selectedCreature.Healed -= SelectedCreatureOnHealed;
            _selectedCreature.Damaged -= SelectedCreatureOnDamaged;
            _selectedCreature.ShieldChanged -= OnShieldChanged;
            _selectedCreature.ModifierChanged -= OnModifierChanged;
            _selectedCreature.AttributeChanged -= OnAttributeChanged;
        }

        // On null, the old creature's handlers are removed, but _selectedCreature still holds that
        // creature.
        if (creature == null)
            return;

        _selectedCreature = creature;
        _selectedCreature.Healed += SelectedCreatureOnHealed;
        _selectedCreature.Damaged += SelectedCreatureOnDamaged;
        _selectedCreature.ShieldChanged += OnShieldChanged;
        _selectedCreature.ModifierChanged += OnModifierChanged;
        _selectedCreature.AttributeChanged += OnAttributeChanged;

        // Draws the initial state, since the events only report later changes.
        OnCreatureHealthChanged(creature);
        OnShieldChanged(creature, creature.Shield);
        NameLabel.text = _selectedCreature.Data.Name;
        RefreshLabels();
    }

	#endregion

    #region Private Methods

    private void RefreshLabels()
    {
        if (_selectedCreature == null)
            return;

        SetAttributeLabelText(CreatureAttribute.Toughness);
        SetAttributeLabelText(CreatureAttribute.Dexterity);
        SetAttributeLabelText(CreatureAttribute.Willpower);
        SetAttributeLabelText(CreatureAttribute.Speed);
        SetAttributeLabelText(CreatureAttribute.Skill);
    }

    private void SetAttributeLabelText(CreatureAttribute attribute)
    {
        UILabel label = null;
        int value = 0;
        int baseValue = 0;

        switch (attribute)
        {
            case CreatureAttribute.Speed:
                label = SpeedLabel;
                value = _selectedCreature.Speed;
                baseValue = _selectedCreature.Data.Speed;
                break;
            case CreatureAttribute.Dexterity:
                label = DexterityLabel;
                value = _selectedCreature.Dexterity;
                baseValue = _selectedCreature.Data.Dexterity;
                break;
            case CreatureAttribute.Toughness:
                label = ToughnessLabel;
                value = _selectedCreature.Toughness;
                baseValue = _selectedCreature.Data.Toughness;
                break;
            case CreatureAttribute.Willpower:
                label = WillpowerLabel;
                value = _selectedCreature.Willpower;
                baseValue = _selectedCreature.Data.Willpower;
                break;
            case CreatureAttribute.Skill:
                {
                    // Skill is shown as repeated symbols: 3 becomes "+++", -2 becomes "--", and 0
                    // leaves the label empty.
                    SkillLabel.text = string.Empty;

                    if (_selectedCreature.Skill == 0)
                        return;

                    string symbol = _selectedCreature.Skill > 0 ? "+" : "-";
                    for (int i = 0; i < Mathf.Abs(_selectedCreature.Skill); i++)
                    {
                        SkillLabel.text += symbol;
                    }
                    return;
                }
        }

        if (label == null)
            return;

        // Example: Toughness 5 with base 3 shows 5 followed by a green "(2)". A value below base
        // shows a red negative difference, and an equal value shows only the number.
        int diff = value - baseValue;
        Color color = diff == 0 ? Color.white : diff > 0 ? Color.green : Color.red;
        label.text = string.Format(@"{0}[{1}]", value, NGUIText.EncodeColor(color));
        if (diff != 0)
        {
            label.text += string.Format(@"({0})", diff);
        }
    }

    private void OnAttributeChanged(CreatureInstance creature, CreatureAttribute attribute, int change)
    {
        // Ignores events from any creature other than the one displayed.
        if (_selectedCreature != creature || _selectedCreature == null)
            return;

        Vector3 punch = Vector3.one;

        switch (attribute)
        {
            case CreatureAttribute.Speed:
                iTween.PunchScale(SpeedLabel.gameObject, punch, 1);
                break;
            case CreatureAttribute.Dexterity:
                iTween.PunchScale(DexterityLabel.gameObject, punch, 1);
                break;
            case CreatureAttribute.Toughness:
                iTween.PunchScale(ToughnessLabel.gameObject, punch, 1);
                break;
            case CreatureAttribute.Willpower:
                iTween.PunchScale(WillpowerLabel.gameObject, punch, 1);
                break;
            case CreatureAttribute.Shield:
                iTween.PunchScale(ShieldBarLabel.gameObject, punch, 1);
                break;
            case CreatureAttribute.Skill:
				iTween.PunchScale(SkillLabel.gameObject, punch, 1);
                break;
        }

        RefreshLabels();
    }

    private void OnModifierChanged(CreatureInstance creature, CreatureModifier modifier)
    {
    }

    private void OnShieldChanged(CreatureInstance creature, int shield)
    {
        float from = ShieldBar.value;
        // A shield of 5 fills the bar; for example, a shield of 2 gives 0.4.
        float to = shield / 5.0f;

        // Animate the shield bar value.
        iTween.ValueTo(gameObject, iTween.Hash("from", from, "to", to, "time", 1.0f, "onupdatetarget", gameObject, "onupdate", "UpdateShieldBar", "easetype", iTween.EaseType.easeOutQuad));
        ShieldBarLabel.text = string.Format("Shield: {0}", creature.Shield);
    }

    private void SelectedCreatureOnDamaged(CreatureInstance creatureInstance, int damage)
    {
        OnCreatureHealthChanged(creatureInstance);
    }

    private void SelectedCreatureOnHealed(CreatureInstance creatureInstance, int heal)
    {
        OnCreatureHealthChanged(creatureInstance);
    }

    public void OnCreatureHealthChanged(CreatureInstance creature)
    {
        float from = HealthBar.value;
        // The cast avoids integer division: for example, 7 of 10 hitpoints gives 0.7, not 0.
        float to = (float) creature.Hitpoints/creature.MaxHitpoints;

        // Animate the health bar value.
        iTween.ValueTo(gameObject, iTween.Hash("from", from, "to", to, "time", 1.0f, "onupdatetarget", gameObject, "onupdate", "UpdateHealthBar", "easetype", iTween.EaseType.easeOutQuad));
        HealthLabel.text = string.Format("Hitpoints: {0}", creature.Hitpoints);
    }

    /// <summary>
    /// Called by name from iTween's onupdate, so it must stay public and take a float.
    /// </summary>
    public void UpdateHealthBar(float health)
    {
        HealthBar.value = health;
    }

    public void UpdateShieldBar(float shield)
    {
        ShieldBar.value = shield;
    }

	#endregion
}
