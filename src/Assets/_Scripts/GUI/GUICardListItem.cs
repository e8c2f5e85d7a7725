/*
 * Renders one row of a card's effect list from either a GUISpellEffect or a ContainerItemData
 * passed to OnDataChanged. OnDataChanged stores whichever type matches and calls Refresh. For a
 * container item, Refresh shows one fixed localized sentence. For a spell effect, it asks
 * GetTextAndIcon for a type word, a description, a value and an icon, then shows or hides each
 * widget by whether it got content. GetTextAndIcon branches on the effect's action type and casts
 * the effect to the matching action class, and GetColor supplies NGUI color tags for two of those
 * branches.
 */
using Assets._Scripts.Content.Player;
using UnityEngine;

public class GUISpellEffectListItem : TUIListItem
{
    /// <summary>
    /// Shows the lowercased string that GetTextAndIcon returns; for Teleport and Transformation
    /// this string starts with an NGUI color tag.
    /// </summary>
    public UILabel TypeLabel;
    public UILabel DescriptionLabel;
    public UILabel ValueLabel;
    public UI2DSprite Icon;
    public UITable Table;
    /// <summary>
    /// Icons assigned in the inspector; GetTextAndIcon picks one per attribute, and the hitpoints
    /// icon also serves Other damage, leech and heal rows.
    /// </summary>
    public Sprite HitpointsIcon;
    public Sprite ToughnessIcon;
    public Sprite DexterityIcon;
    public Sprite WillpowerIcon;
    public Sprite SpeedIcon;
    public Sprite SkillIcon;
    public Sprite ShieldIcon;

    /// <summary>
    /// Damage-type icons used by both damage effects and damaging blast effects.
    /// </summary>
    public Sprite MagicDamageSprite;
    public Sprite PhysicalDamageSprite;
    public Sprite RangedDamageSprite;

    /// <summary>
    /// After OnDataChanged at most one of these two is non-null, and a GUISpellEffect takes
    /// precedence.
    /// </summary>
    private GUISpellEffect _spellEffect;
    private ContainerItemData _containerItem;


    protected override void OnDataChanged(object data)
    {
        base.OnDataChanged(data);

        // Clearing first stops a container item from an earlier bind from being shown once the new
        // data is a spell effect. Data of neither type leaves both fields null, so Refresh changes
        // nothing and the widgets keep their previous content.
        _containerItem = null;
        _spellEffect = data as GUISpellEffect;
        if (_spellEffect == null)
        {
            _containerItem = data as ContainerItemData;
        }

        Refresh();
    }

    private void Refresh()
    {
        if (_containerItem != null)
        {
            // Mythic items get the ring sentence and every other rarity gets the tome sentence;
            // only the description label stays visible.
            DescriptionLabel.text = Localize(_containerItem.Rarity == ItemRarity.Mythic ? "CARD_TEXT_EFFECT_RING" : "CARD_TEXT_EFFECT_TOME");
            DescriptionLabel.SetGameObjectActive(true);
            ValueLabel.SetGameObjectActive(false);
            Icon.SetGameObjectActive(false);
            TypeLabel.SetGameObjectActive(false);
            // Widgets were just shown or hidden, so the table is told to lay out its children
            // again.
            Table.repositionNow = true;
            return;
        }

        if (_spellEffect == null)
        {
            return;
        }

        string description;
        string statValue;
        Sprite statIcon;
        // The return value is the type word, and the three out values fill the description, the
        // value and the icon; an empty one hides its widget. For example, an attribute Add of 3 on
        // Speed yields the augment text as the type word, the attribute's name, "+3" and
        // SpeedIcon.
        string sourceColor = GetTextAndIcon(out description, out statValue, out statIcon);

        TypeLabel.text = sourceColor.ToLower();
        DescriptionLabel.text = description.ToLower();
        ValueLabel.text = statValue;
        ValueLabel.SetGameObjectActive(!string.IsNullOrEmpty(statValue));
        DescriptionLabel.SetGameObjectActive(!string.IsNullOrEmpty(description));
        // The type label is always shown, even when the type word is empty.
        TypeLabel.SetGameObjectActive(true);

        Icon.sprite2D = statIcon;
        Icon.SetGameObjectActive(statIcon != null);

        Table.repositionNow = true;
    }

    /// <summary>
    /// Returns an NGUI color tag in square brackets for the action type. Harm and Hex share one
    /// literal tag, and Vortex and Summon encode Unity's black and blue. Any other type returns an
    /// empty string, so no tag is added.
    /// </summary>
    private string GetColor(ActionType actionType)
    {
        string result = string.Empty;

        switch (actionType)
        {
            case ActionType.Harm:
                result = string.Format("[{0}]", "e51717");
                break;

            case ActionType.Augment:
                result = string.Format("[{0}]", "29cc29");
                break;

            case ActionType.Hex:
                result = string.Format("[{0}]", "e51717");
                break;

            case ActionType.Vortex:
                result = string.Format("[{0}]", NGUIText.EncodeColor(Color.black));
                break;

            case ActionType.Summon:
                result = string.Format("[{0}]", NGUIText.EncodeColor(Color.blue));
                break;
        }

        return result;
    }

    /// <summary>
    /// Returns the type word and fills postfix (the description), value and icon. All four start
    /// empty or null, so a branch that sets nothing, or a failed "as" cast, leaves the row with
    /// only an empty type label.
    /// </summary>
    private string GetTextAndIcon(out string postfix, out string value, out Sprite icon)
    {
        string result = string.Empty;
        postfix = string.Empty;
        icon = null;
        value = string.Empty;

        if (_spellEffect == null)
        {
            return result;
        }

        switch (_spellEffect.EffectActionType)
        {
            case EffectActionType.Damage:
                // A Damage effect may carry either EffectActionDamage or EffectActionBlast. Both
                // give the localized damage type as the type word and the damage text as the
                // description.
                var damageAction = _spellEffect.Effect as EffectActionDamage;
                if (damageAction != null)
                {
                    // Zero means no override, so no number is shown; an override of 12 shows "12".
                    if (damageAction.OverrideDamageValue != 0)
                    {
                        value = string.Format("{0}", damageAction.OverrideDamageValue);
                    }
                    postfix = Localize("CARD_TEXT_DAMAGE");
                    // The key is built from the enum's integer value, so a damage type whose value
                    // is 2 looks up DAMAGE_TYPE_2.
                    result = Localize(string.Format("DAMAGE_TYPE_{0}", (int)_spellEffect.DamageType));
                    switch (_spellEffect.DamageType)
                    {
                        case DamageType.Physical:
                            icon = PhysicalDamageSprite;
                            break;
                        case DamageType.Ranged:
                            icon = RangedDamageSprite;
                            break;
                        case DamageType.Magic:
                            icon = MagicDamageSprite;
                            break;
                        case DamageType.Other:
                            icon = HitpointsIcon;
                            break;
                    }
                }
                else
                {
                    var damageBlastAction = _spellEffect.Effect as EffectActionBlast;
                    // A blast whose Damage flag is false leaves every output empty in this branch;
                    // a damaging blast never gets a value.
                    if (damageBlastAction != null && damageBlastAction.Damage)
                    {
                        postfix = Localize("CARD_TEXT_DAMAGE");
                        result = Localize(string.Format("DAMAGE_TYPE_{0}", (int)_spellEffect.DamageType));

                        switch (_spellEffect.DamageType)
                        {
                            case DamageType.Physical:
                                icon = PhysicalDamageSprite;
                                break;
                            case DamageType.Ranged:
                                icon = RangedDamageSprite;
                                break;
                            case DamageType.Magic:
                                icon = MagicDamageSprite;
                                break;
                            case DamageType.Other:
                                icon = HitpointsIcon;
                                break;
                        }
                    }
                }

                break;

            case EffectActionType.Attribute:
                var attributeAction = _spellEffect.Effect as EffectActionAttribute;
                if (attributeAction != null)
                {
                    // The mod sets the type word and the sign: with a Value of 5, Add gives "+5",
                    // Remove "-5" and Set "5". Double and Half show only the word with no number,
                    // and any other mod leaves the type word empty.
                    switch (attributeAction.Mod)
                    {
                        case EffectActionMod.Add:
                            result = Localize("CARD_TEXT_AUGMENT");
                            value = string.Format("+{0}", attributeAction.Value);
                            break;

                        case EffectActionMod.Remove:
                            result = Localize("CARD_TEXT_HEX");
                            value = string.Format("-{0}", attributeAction.Value);
                            break;

                        case EffectActionMod.Set:
                            result = Localize("CARD_TEXT_SET");
                            value = string.Format("{0}", attributeAction.Value);
                            break;

                        case EffectActionMod.Double:
                            result = Localize("CARD_TEXT_EFFECT_MOD_DOUBLE");
                            break;

                        case EffectActionMod.Half:
                            result = Localize("CARD_TEXT_EFFECT_MOD_HALF");
                            break;
                    }

                    // The icon depends only on the attribute; an attribute not listed here leaves
                    // the icon hidden.
                    switch (attributeAction.Attribute)
                    {
                        case CreatureAttribute.Speed:
                            icon = SpeedIcon;
                            break;
                        case CreatureAttribute.Dexterity:
                            icon = DexterityIcon;
                            break;
                        case CreatureAttribute.Toughness:
                            icon = ToughnessIcon;
                            break;
                        case CreatureAttribute.Willpower:
                            icon = WillpowerIcon;
                            break;
                        case CreatureAttribute.Shield:
                            icon = ShieldIcon;
                            break;
                        case CreatureAttribute.Skill:
                            icon = SkillIcon;
                            break;
                        case CreatureAttribute.Hitpoints:
                            icon = HitpointsIcon;
                            break;
                    }

                    // The description is the attribute's name, looked up by the enum's integer
                    // value.
                    postfix = string.Format("{0}", Localize(string.Format("ATTRIBUTE_{0}", (int)attributeAction.Attribute)));
                }

                break;

            case EffectActionType.Modifier:
                var modifierAction = _spellEffect.Effect as EffectActionModifier;
                if (modifierAction != null)
                {
                    // Harm and Hex actions word an added modifier as something the effect causes;
                    // other actions word it as something the effect grants.
                    var hex = _spellEffect.ActionType == ActionType.Hex || _spellEffect.ActionType == ActionType.Harm;
                    // Mods other than Add, Remove and Set leave the type word empty but still fill
                    // the description and the value.
                    switch (modifierAction.Mod)
                    {
                        case EffectActionMod.Add:
                            result = hex ? Localize("CARD_TEXT_CAUSES") : Localize("CARD_TEXT_GRANT");
                            break;

                        case EffectActionMod.Remove:
                            result = Localize("CARD_TEXT_REMOVE");
                            break;

                        case EffectActionMod.Set:
                            result = Localize("CARD_TEXT_SET");
                            break;
                    }

                    // The modifier name is lowercased here and lowercased again by Refresh.
                    postfix = Localize(string.Format("MODIFIER_TYPE_{0}", (int)modifierAction.Modifier)).ToLower();
                    // Toggle modifiers are only on or off, so no amount is shown; other modifiers
                    // show their Value, such as "2".
                    if (!modifierAction.Modifier.IsToggle())
                    {
                        value = string.Format("{0}", modifierAction.Value);
                    }
                }

                break;

            case EffectActionType.Dispel:
                var dispelAction = _spellEffect.Effect as EffectActionDispel;
                if (dispelAction != null)
                {
                    switch (dispelAction.DispelType)
                    {
                        case EffectActionDispelType.Augment:
                            
                            break;

                        case EffectActionDispelType.Hex:
                            break;

                        case EffectActionDispelType.SummonSpell:
                            break;
                    }
                }
                break;

            case EffectActionType.Blast:
                var blastAction = _spellEffect.Effect as EffectActionBlast;
                if (blastAction != null)
                {
                    result = Localize("CARD_TEXT_BLAST1");
                    // The icon is cleared explicitly, and the blast text is split between the type
                    // word and the description.
                    icon = null;
                    postfix = Localize("CARD_TEXT_BLAST2");
                }

                break;

            case EffectActionType.Teleport:
                var teleportAction = _spellEffect.Effect as EffectActionTeleport;
                if (teleportAction != null)
                {
                    // Teleport returns at once with a color-tagged type word, so the description,
                    // value and icon stay empty and only the type label shows.
                    return string.Format("{0}{1}", GetColor(_spellEffect.ActionType), Localize("CARD_TEXT_TELEPORT"));
                }

                break;

            case EffectActionType.Transformation:
                var transformationAction = _spellEffect.Effect as EffectActionTransformation;
                if (transformationAction != null)
                {
                    // Transformation uses the same tagged form but continues to the shared return
                    // at the end.
                    result = string.Format("{0}{1}", GetColor(_spellEffect.ActionType), Localize("CARD_TEXT_TRANSFORMATION"));
                }

                break;

            case EffectActionType.Leech:
                var leechAction = _spellEffect.Effect as EffectActionLeech;
                if (leechAction != null)
                {
                    result = Localize("CARD_TEXT_LEECH1");
                    icon = HitpointsIcon;
                    postfix = Localize("CARD_TEXT_LEECH2");
                }

                break;

            case EffectActionType.ChangePlayer:
                var changePlayerAction = _spellEffect.Effect as EffectActionChangePlayer;
                if (changePlayerAction != null)
                {
                    result = Localize("CARD_TEXT_BIND1");
                    // The bind description depends on whether the targets include the enemy
                    // spellcaster: BIND3 if they do, BIND2 if they do not.
                    if (!_spellEffect.Effect.Targets.IsSet(ActionTargets.EnemySpellcaster))
                    {
                        postfix = Localize("CARD_TEXT_BIND2");
                    }
                    else
                    {
                        postfix = Localize("CARD_TEXT_BIND3");
                    }
                }

                break;

            case EffectActionType.Heal:
                // Heal, Reactivate and NodeType use direct casts, so an Effect of another class
                // throws InvalidCastException instead of producing an empty row. Heal types other
                // than Normal and Max leave the row empty.
                var healAction = (EffectActionHeal)_spellEffect.Effect;
                switch (healAction.HealType)
                {
                    case EffectActionHealType.Normal:
                        result = Localize("CARD_TEXT_HEAL");
                        icon = HitpointsIcon;
                        break;
                    case EffectActionHealType.Max:
                        result = Localize("CARD_TEXT_HEAL_MAX");
                        icon = HitpointsIcon;
                        break;
                }
                break;

            case EffectActionType.Reactivate:
                var reactivateAction = (EffectActionReactivate)_spellEffect.Effect;
                switch (reactivateAction.ReactivateType)
                {
                    case EffectActionReactivateType.Spell:
                        result = Localize("CARD_TEXT_REACTIVATE_SPELL");
                        break;
                }
                break;

            case EffectActionType.NodeType:
                var nodeAction = (EffectActionNodeType)_spellEffect.Effect;
                switch (nodeAction.NodeType)
                {
                    // Obstacle and Blocking nodes share the obstacle text; other node types leave
                    // the row empty.
                    case NavNodeType.Obstacle:
                    case NavNodeType.Blocking:
                        result = Localize("CARD_TEXT_OBSTACLE");
                        break;
                }
                break;

            // Revive and Replenish need no cast, because they show only fixed text.
            case EffectActionType.Revive:
                result = Localize("CARD_TEXT_REVIVE");
                break;

            case EffectActionType.Replenish:
                result = Localize("CARD_TEXT_REPLENISH");
                break;
        }

        return result;
    }

    /// <summary>
    /// Every text lookup in this class goes through this wrapper.
    /// </summary>
    private string Localize(string key)
    {
        return Localization.Get(key);
    }
}
