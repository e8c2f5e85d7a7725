/*
 * Keeps a floating NGUI panel over one battlefield unit in step with that unit, showing hearts,
 * shield meters, attribute values, floating change text, hit-chance dice and a target glow. Start
 * casts Unit into the creature and vortex fields, finds the parent HUD for colors, alphas, sprites
 * and timings, and subscribes to events on the unit, the current GameController and Arena.
 * Handlers redraw parts of the panel and fade its alpha between the HUD's selected and unselected
 * values through coroutines. DetachEventListeners runs from both Destroy and OnDestroy and undoes
 * the subscriptions. Handlers rely on the state Start sets up, so they only work once Start has
 * run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unit has to be assigned before Start runs; without it the object deactivates itself and no
/// listeners are attached.
/// </summary>
public class GUIUnitHUD : MonoBehaviour
{
    public UITable Table;
    public TUIList Hitpoints;
    public TUIList AbilityList;
    public TUIList Shield;
    public UIPanel Panel;
    public UI2DSprite ColorizedTexture;
    public UITexture AbilityTexture;
    public UILabel ToughnessLabel;
    public UILabel DexterityLabel;
    public UILabel WillpowerLabel;
    public UILabel SpeedLabel;
    public UILabel SkillLabel;
    public UILabel ChanceToHitLabel;
    public UITexture ChanceTexture;
    public UILabel DamageRangeLabel;
    public UI2DSprite ToughnessTexture;
    public UI2DSprite DexterityTexture;
    public UI2DSprite WillpowerTexture;
    public UI2DSprite SpeedTexture;
    public UI2DSprite SkillTexture;
    public UIFollowTarget TargetHud;
    public UIFollowTarget CreatureHUD;
    public HUDText HUDText;
    public Sprite PowerIcon;
    public Sprite GoldIcon;
    public Sprite WarpstoneIcon;
    public UI2DSprite TargetSprite;
    public UI2DSprite TargetGlowSprite;
    public Color PhysicalDamageColor;
    public Color MagicDamageColor;
    public Color RangedDamageColor;
    public Color HexColor;
    public Color AugmentColor;

    /// <summary>
    /// Typed views of Unit, filled by casting in Start; either may be null, so most handlers check
    /// them before use.
    /// </summary>
    private CreatureInstance _creature;
    private VortexInstance _vortex;
    /// <summary>
    /// Parent HUD found in Start; every color, alpha, sprite and timing used below comes from it,
    /// so nothing here works before Start.
    /// </summary>
    private HUD _hud;
    /// <summary>
    /// Set when a received command originates on this unit's node; while true, clearing the action
    /// node does not change the fade. Hitpoint and shield updates reset it to false.
    /// </summary>
    private bool _isTargeted;

    public UnitInstance Unit { get; set; }

    /// <summary>
    /// Refreshes the contents first so the panel fades in with current values; an inactive object
    /// cannot start coroutines, so in that case the selected alpha is applied at once.
    /// </summary>
    public void FadeIn()
    {
        Refresh();
        if (isActiveAndEnabled)
        {
            StartCoroutine(FadeInRoutine());
        }
        else
        {
            Panel.alpha = _hud.SelectedAlpha;
        }
    }

    /// <summary>
    /// The delay goes to FadeOutRoutine, which cancels the fade if this creature becomes selected
    /// while it waits.
    /// </summary>
    public void FadeOut(float delay = 0)
    {
        if (isActiveAndEnabled)
        {
            StartCoroutine(FadeOutRoutine(delay));
        }
        else
        {
            Panel.alpha = _hud.UnselectedAlpha;
        }
    }

    /// <summary>
    /// Unlike FadeIn and FadeOut, there is no direct-alpha fallback here; an inactive HUD ignores
    /// the call.
    /// </summary>
    public void FadeInAndOut()
    {
        if (!isActiveAndEnabled)
            return;

        Refresh();
        StartCoroutine(FadeInAndOutRoutine());
    }

    /// <summary>
    /// A zero amount shows no floating text; any other amount goes to HUDText unformatted with the
    /// gold icon.
    /// </summary>
    public void AddGold(int amount)
    {
        if (amount == 0)
            return;

        HUDText.Add(amount, _hud.GoldColor, _hud.HudtextStayTime, GoldIcon);
    }

    public void AddWarpstone(int amount)
    {
        if (amount == 0)
            return;

        // Formatted with a leading plus, so an amount of 3 shows as "+3".
        HUDText.Add(string.Format("+{0}", amount), _hud.WarpstoneColor, _hud.HudtextStayTime, WarpstoneIcon);
    }

    /// <summary>
    /// Reward types other than gold and warpstone produce no text.
    /// </summary>
    public void AddReward(RewardItem reward)
    {
        switch (reward.Type)
        {
            case RewardItemType.Gold:
                AddGold(reward.Amount);
                break;

            case RewardItemType.Warpstone:
                AddWarpstone(reward.Amount);
                break;
        }
    }

    /// <summary>
    /// Listeners are removed before destruction so the unit and the controller stop calling into
    /// this component; the later OnDestroy removal is harmless because removing an absent handler
    /// from a C# event does nothing.
    /// </summary>
    public void Destroy()
    {
        DetachEventListeners();

        Destroy(gameObject);
    }

    #region Event handlers

    /// <summary>
    /// change is signed: positive for healing, negative for damage, zero for a plain redraw. A
    /// non-zero change makes the panel fully opaque so the loss or gain is seen.
    /// </summary>
    void UpdateHitpoints(int change = 0)
    {
        if (change != 0)
        {
            Panel.alpha = 1f;
        }

        if (_creature != null)
        {
            // One slot per maximum hitpoint, with the first Hitpoints slots filled; with
            // MaxHitpoints 5 and Hitpoints 3 the list is true, true, true, false, false.
            bool[] hearts = new bool[_creature.MaxHitpoints];
            for (int i = 0; i < _creature.Hitpoints; i++)
            {
                hearts[i] = true;
            }

            Hitpoints.UpdateList(hearts);
            // The heart count can change, so the table layout is rebuilt.
            Table.Reposition();
        }

        if (change != 0)
        {
            // With change -2 the text reads "-2" in the damage color; with +1 it reads "1" in the
            // heal color.
            Color color = change > 0 ? _hud.HealColor : _hud.DamageColor;
            HUDText.Add(string.Format("{0}", change), color, _hud.HudtextStayTime, _hud.HitpointsSprite);

            if (_creature != GameController.Current.SelectedCreature)
            {
                // An unselected living creature keeps its panel visible for HUDStayTime; a dead
                // one, or a vortex HUD, fades out at once.
                FadeOut(_creature != null && _creature.Hitpoints > 0 ? _hud.HUDStayTime : 0f);
            }
        }

        _isTargeted = false;
    }

    /// <summary>
    /// Same signed-change pattern as UpdateHitpoints, applied to the shield meters.
    /// </summary>
    void UpdateShield(int change = 0)
    {
        if (change != 0)
        {
            Panel.alpha = 1f;
        }

        if (_creature != null)
        {
            Shield.SetGameObjectActive(_creature.Shield > 0);

            // With no shield the meters are hidden and the table is re-laid out; returning here
            // also skips the floating text and fade-out below.
            if (_creature.Shield == 0)
            {
                Table.Reposition();
                return;
            }

            // The meter row has five fixed slots; a shield of 2 fills the first two.
            bool[] shieldMeters = new bool[5];

            for (int i = 0; i < _creature.Shield; i++)
            {
                shieldMeters[i] = true;
            }

            Shield.UpdateList(shieldMeters);
            Table.Reposition();
        }

        if (change != 0)
        {
            HUDText.Add(string.Format("{0}", change), _hud.ShieldColor, _hud.HudtextStayTime, _hud.ShieldSprite);

            if (_creature != GameController.Current.SelectedCreature)
            {
                FadeOut(_hud.HUDStayTime);
            }
        }

        _isTargeted = false;
    }

    void UpdateAttributes()
    {
        // Rewrites all five labels with the default changed attribute, which matches none of them,
        // so no label tweens.
        if (_creature != null)
        {
            SetAttributeLabelText(CreatureAttribute.Toughness, ToughnessTexture);
            SetAttributeLabelText(CreatureAttribute.Dexterity, DexterityTexture);
            SetAttributeLabelText(CreatureAttribute.Willpower, WillpowerTexture);
            SetAttributeLabelText(CreatureAttribute.Speed, SpeedTexture);
            SetAttributeLabelText(CreatureAttribute.Skill, SkillTexture);
        }
    }

    /// <summary>
    /// Rewrites all labels but tweens only the one for the changed attribute, then shows a signed
    /// floating number: change 2 shows "+2", change -1 shows "-1".
    /// </summary>
    void UpdateAttribute(CreatureAttribute attribute, int change)
    {
        if (_creature != null)
        {
            Panel.alpha = 1f;

            SetAttributeLabelText(CreatureAttribute.Toughness, ToughnessTexture, attribute);
            SetAttributeLabelText(CreatureAttribute.Dexterity, DexterityTexture, attribute);
            SetAttributeLabelText(CreatureAttribute.Willpower, WillpowerTexture, attribute);
            SetAttributeLabelText(CreatureAttribute.Speed, SpeedTexture, attribute);
            SetAttributeLabelText(CreatureAttribute.Skill, SkillTexture, attribute);
        }

        // Shield and Hitpoints have no label here but still get a sprite from the HUD; any other
        // attribute leaves the sprite null.
        Sprite attributeSprite = null;
        switch (attribute)
        {
            case CreatureAttribute.Speed:
                attributeSprite = SpeedTexture.sprite2D;
                break;

            case CreatureAttribute.Dexterity:
                attributeSprite = DexterityTexture.sprite2D;
                break;

            case CreatureAttribute.Toughness:
                attributeSprite = ToughnessTexture.sprite2D;
                break;

            case CreatureAttribute.Willpower:
                attributeSprite = WillpowerTexture.sprite2D;
                break;

            case CreatureAttribute.Shield:
                attributeSprite = _hud.ShieldSprite;
                break;

            case CreatureAttribute.Skill:
                attributeSprite = SkillTexture.sprite2D;
                break;

            case CreatureAttribute.Hitpoints:
                attributeSprite = _hud.HitpointsSprite;
                break;
        }

        // One fixed color for gains and another for losses or zero.
        Color color = change > 0 ? NGUIText.ParseColor("29cc29") : NGUIText.ParseColor("e51717");
        HUDText.Add(string.Format("{0}{1}", change > 0 ? "+" : string.Empty, change), color, _hud.HudtextStayTime, attributeSprite);

        if (_creature != GameController.Current.SelectedCreature)
        {
            FadeOut(_hud.HUDStayTime);
        }
    }

    /// <summary>
    /// Picks the label and current value for the attribute; attributes without a label, such as
    /// Shield or Hitpoints, return before touching anything. The Hitpoints default for
    /// changedAttribute therefore never triggers a tween.
    /// </summary>
    void SetAttributeLabelText(CreatureAttribute attribute, UI2DSprite texture, CreatureAttribute changedAttribute = CreatureAttribute.Hitpoints)
    {
        UILabel label = null;
        int value = 0;

        switch (attribute)
        {
            case CreatureAttribute.Speed:
                label = SpeedLabel;
                value = _creature.Speed;
                break;

            case CreatureAttribute.Dexterity:
                label = DexterityLabel;
                value = _creature.Dexterity;
                break;

            case CreatureAttribute.Toughness:
                label = ToughnessLabel;
                value = _creature.Toughness;
                break;

            case CreatureAttribute.Willpower:
                label = WillpowerLabel;
                value = _creature.Willpower;
                break;

            case CreatureAttribute.Skill:
                label = SkillLabel;
                value = _creature.Skill;
                break;
        }

        if (label == null)
            return;

        label.text = string.Format("{0}", value);

        if (attribute == changedAttribute)
        {
            // GetOrAddComponent reuses any tween component already on the texture, so repeated
            // changes do not stack components.
            GUITweenChange tweenChange = texture.GetOrAddComponent<GUITweenChange>();
            tweenChange.Go(texture.gameObject, label.gameObject, false);
        }
        else
        {
            // A texture not being tweened is set back to normal scale.
            texture.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Includes inactive heart widgets, so hidden hearts also get the color. Each heart tweens over
    /// half a second to the terror color while Terror is active and to white otherwise. Reads
    /// _creature without a check, so callers need a creature.
    /// </summary>
    void RefreshHitpointColors()
    {
        UIWidget[] widgets = Hitpoints.GetComponentsInChildren<UIWidget>(true);
        if (widgets != null)
        {
            foreach (UIWidget widget in widgets)
            {
                TweenColor.Begin(widget.gameObject, 0.5f, _creature.HasModifier(CreatureModifier.Terror) ? _hud.TerrorColor : Color.white);
            }
        }
    }

    void UpdateModifier(CreatureModifier modifier)
    {
        if (_creature != null)
        {
            // The localization key is built from the modifier's integer value; the prefix is "+"
            // when the creature now has the modifier and "-" when it was removed.
            string text = Localization.Get(string.Format("CREATURE_MODIFIER_{0}", (int)modifier));
            HUDText.Add(string.Format("{0} {1}", _creature.HasModifier(modifier) ? "+" : "-", text), Color.white, _hud.HudtextStayTime);
        }

        // Terror also recolors the hearts and the panel tint, so this change needs a heart
        // refresh.
        if (modifier == CreatureModifier.Terror)
        {
            RefreshHitpointColors();
        }
    }

    void OnSelectedActionNodeChanged(GameController controller, NavNode node)
    {
        // No action target is pointed at: all target markers are hidden. Unless a command has
        // targeted this unit, the panel stays in only for the selected creature while it is not
        // performing an action.
        if (node == null || node.Unit == null || controller.SelectedAction == null)
        {
            if (TargetSprite != null)
            {
                TargetSprite.enabled = false;
            }

            if (TargetGlowSprite != null)
            {
                TargetGlowSprite.enabled = false;
            }

            if (ChanceTexture != null)
            {
                ChanceTexture.enabled = false;
            }

            if (!_isTargeted)
            {
                if (controller.SelectedCreature != null && controller.SelectedCreature == _creature &&
                    controller.SelectedCreature.State != UnitState.PerformingAction)
                {
                    FadeIn();
                }
                else
                {
                    FadeOut();
                }
            }
        }
        else
        {
            // A vortex takes precedence over a creature as the unit this HUD describes.
            UnitInstance unit = _vortex != null ? _vortex : (UnitInstance)_creature;
            if (unit != null)
            {
                // Only the unit on the hovered node fades in; every other HUD fades out.
                if (unit == node.Unit)
                {
                    FadeIn();
                }
                else
                {
                    FadeOut();
                }

                ActionInstance action = controller.SelectedAction;
                bool isLocalAction = action.Data.Targeting == ActionTargeting.Local;

                // Local-targeting actions take effect on the selected move node, not on the
                // hovered node.
                NavNode targetNode = isLocalAction ? controller.SelectedMoveNode : node;

                int roll;
                int minDamage;
                int maxDamage;

                // GetHitDice returns the dice roll and passes the damage range back through the
                // out parameters; the roll selects the dice texture.
                roll = GUIUtil.GetHitDice(action, unit as CreatureInstance, out minDamage, out maxDamage);

                ChanceTexture.mainTexture = _hud.GetDiceTexture(roll);
                // The dice are shown only for actions whose effect needs a die roll, and only when
                // this unit can be targeted from the move node (non-local actions) or is affected
                // when the action lands on targetNode.
                ChanceTexture.enabled = (action.Data.EffectRequiresDieRoll &&
                                         (((!isLocalAction && action.CanTarget(unit.Node, controller.SelectedMoveNode))) ||
                                          (action.CanEffect(unit.Node, targetNode))));

                DamageRangeLabel.text = string.Format("{0}-{1}", minDamage, maxDamage);

                TargetSprite.enabled = node.Unit == unit;
                TargetGlowSprite.enabled = node.Unit == unit;

                // The hovered unit shows its dice fully opaque, a unit in the splash area of the
                // target shows them at 0.9, and any other affected unit at 0.5.
                ChanceTexture.alpha = node.Unit == unit
                    ? 1f
                    : action.IsSplashNode(unit.Node, targetNode) ? 0.9f : 0.5f;
            }
        }
    }

    void OnSelectedActionChanged(GameController controller, ActionInstance action)
    {
        // A null action leaves the glow color and markers as they were.
        if (action == null)
        {
            return;
        }

        UnitInstance unit = _vortex != null ? _vortex : (UnitInstance)_creature;
        NavNode originNode = unit != null ? unit.Node : null;

        // Local actions are measured from the selected move node instead of the unit's own node.
        if (action.Data.Targeting == ActionTargeting.Local && controller.SelectedMoveNode != null)
        {
            originNode = controller.SelectedMoveNode;
        }

        // The glow takes a color from the action's primary type only when the action can target
        // this unit's origin; otherwise it becomes fully transparent.
        if (originNode != null && action.CanTarget(originNode, controller.SelectedMoveNode))
        {
            switch (action.Data.PrimaryType)
            {
                case ActionPrimaryType.HarmMagic:
                    TargetGlowSprite.color = MagicDamageColor;
                    break;
                case ActionPrimaryType.HarmPhysical:
                    TargetGlowSprite.color = PhysicalDamageColor;
                    break;
                case ActionPrimaryType.HarmRanged:
                    TargetGlowSprite.color = RangedDamageColor;
                    break;
                case ActionPrimaryType.Augment:
                    TargetGlowSprite.color = AugmentColor;
                    break;
                case ActionPrimaryType.Hex:
                    TargetGlowSprite.color = HexColor;
                    break;
                default:
                    TargetGlowSprite.color = Color.white;
                    break;
            }
        }
        else
        {
            TargetGlowSprite.color = Color.clear;
        }

        // Re-runs the node handler so dice, damage range and markers match the new action.
        OnSelectedActionNodeChanged(controller, controller.SelectedActionNode);
    }

    void OnSelectedCreatureChanged(GameController controller, CreatureInstance creature)
    {
        // Only the HUD of the newly selected creature fades in; all others fade out.
        if (_creature == creature)
        {
            FadeIn();
        }
        else
        {
            FadeOut();
        }
    }

    void OnControllerTurnStarted(GameController controller)
    {
        // Colors depend on whose turn it is and whether the creature has moved, so each new turn
        // redraws everything.
        Refresh();

        if (controller.SelectedCreature == _creature)
        {
            FadeIn();
        }
    }

    void OnBecameVisibleFoW(CreatureInstance creature)
    {
        // The local human player's creatures never fade out here; other players' creatures fade
        // out when the local human cannot see them.
        if (creature.Player.IsLocalHuman)
        {
            return;
        }

        if (!creature.IsVisibleLocalHuman)
        {
            FadeOut();
        }
    }

    void OnCreatureCommandReceived(GameController controller, CreatureInstance creature, GameCommand command)
    {
        // Finds the node a move or action command starts from; other command types leave it null.
        NavNode originNode = null;
        switch (command.Type)
        {
            case GameCommandType.Move:
                MoveCommand moveCommand = command as MoveCommand;
                if (moveCommand != null)
                {
                    originNode = moveCommand.Node;
                }
                break;
            case GameCommandType.PerformAction:
                PerformActionCommand actionCommand = command as PerformActionCommand;
                if (actionCommand != null)
                {
                    originNode = actionCommand.PerformData.OriginTarget;
                }
                break;
        }

        // When the command originates on this unit's node, the flag keeps the panel faded in after
        // the action node is cleared.
        if (originNode != null && Unit != null && originNode.Unit == Unit)
        {
            _isTargeted = true;

            FadeIn();
        }
    }

    void OnStateChanged(UnitInstance unit, UnitState state)
    {
        if (unit != Unit || _creature == null)
        {
            return;
        }

        // Only the Waiting state, and only while an arena is active, triggers a redraw.
        switch (state)
        {
            case UnitState.Waiting:
                if (Arena.IsActive)
                {
                    Refresh();
                }
                break;
        }
    }

    void OnArcaneFulcrumEntered(CreatureInstance creature, ArcaneFulcrumInstance arcaneFulcrum)
    {
        // Shows the creature data's bonus power as floating text with the power icon.
        HUDText.Add(_creature.Data.ArcaneFulcrumBonusPower, _hud.PowerColor, _hud.HudtextStayTime, PowerIcon);
    }

    void OnArenaActivated(Arena arena)
    {
        Refresh();
    }

    /// <summary>
    /// For a vortex the list holds the preview image of its action; for a creature it stays empty.
    /// </summary>
    private void RefreshAbilities()
    {
        if (AbilityList == null)
        {
            return;
        }

        List<Texture2D> textures = new List<Texture2D>();

        if (_vortex != null)
        {
            textures.Add(_vortex.Data.Action.PreviewImage);
        }

        AbilityList.UpdateList(textures);
    }

    #endregion

    #region Private

    void RefreshColor()
    {
        if (_creature == null || ColorizedTexture == null)
        {
            return;
        }

        // Order sets precedence: enemy color by default, the move or no-move color on the local
        // human's turn, and the terror color over both. A local creature that has not moved and is
        // terrified shows the terror color.
        Color color = _hud.EnemyColor;

        if (_creature.Player.IsLocalHuman && _creature.Player.IsCurrentTurn)
        {
            color = !_creature.HasMoved ? _hud.CanMoveColor : _hud.CannotMoveColor;
        }

        if (_creature.HasModifier(CreatureModifier.Terror))
        {
            color = _hud.TerrorColor;
        }

        TweenColor.Begin(ColorizedTexture.gameObject, 0.5f, color);
    }

    /// <summary>
    /// Waits for the fade-in to end, holds for HUDStayTime, then fades out only if the creature is
    /// not selected by then.
    /// </summary>
    IEnumerator FadeInAndOutRoutine()
    {
        yield return StartCoroutine(FadeInRoutine());

        yield return new WaitForSeconds(_hud.HUDStayTime);

        if (_creature != GameController.Current.SelectedCreature)
        {
            yield return StartCoroutine(FadeOutRoutine());
        }
    }

    IEnumerator FadeInRoutine()
    {
        StopCoroutine("FadeIn");
        StopCoroutine("FadeOut");

        if (Panel != null)
        {
            TweenAlpha.Begin(Panel.gameObject, _hud.FadeInTime, _hud.SelectedAlpha);
        }

        // The wait lets callers that yield on this routine continue only after the tween ends.
        yield return new WaitForSeconds(_hud.FadeInTime);
    }

    IEnumerator FadeOutRoutine(float delay = 0)
    {
        StopCoroutine("FadeIn");
        StopCoroutine("FadeOut");

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);

            // Selection is checked again after the delay, so a creature selected while waiting
            // keeps its panel.
            if (_creature == GameController.Current.SelectedCreature)
            {
                yield break;
            }
        }

        if (Panel != null)
        {
            TweenAlpha.Begin(Panel.gameObject, _hud.FadeOutTime, _hud.UnselectedAlpha);
        }

        yield return new WaitForSeconds(_hud.FadeOutTime);
    }

    void Refresh()
    {
        // The selected creature's panel becomes opaque at once, with no tween.
        if (_creature == GameController.Current.SelectedCreature)
        {
            Panel.alpha = 1f;
        }

        if (_creature != null)
        {
            UpdateHitpoints();
            UpdateShield();
            UpdateAttributes();
            RefreshHitpointColors();
        }

        if (_vortex != null)
        {
            // A vortex has no attributes; its strength is shown in the skill label instead.
            SkillLabel.text = string.Format("{0}", _vortex.Data.Strength);
        }

        RefreshColor();
    }

    /// <summary>
    /// Mirrors the subscriptions made in Start. The Arena event is static, so leaving this handler
    /// attached would keep the destroyed component referenced and called.
    /// </summary>
    void DetachEventListeners()
    {
        if (_creature != null)
        {
            _creature.Damaged -= OnCreatureDamaged;
            _creature.Healed -= OnCreatureHealed;
            _creature.Revived -= OnCreatureHealed;
            _creature.ShieldChanged -= OnCreatureShieldChanged;
            _creature.AttributeChanged -= OnCreatureAttributeChanged;
            _creature.ModifierChanged -= OnCreatureModifierChanged;
            _creature.Killed -= OnUnitKilled;
            _creature.BecameVisibleFoW -= OnBecameVisibleFoW;
            _creature.StateChanged -= OnStateChanged;
            _creature.ArcaneFulcrumEntered -= OnArcaneFulcrumEntered;
            _creature.ActionPerformed -= OnActionPerformed;
        }

        if (_vortex != null)
        {
            _vortex.Killed -= OnUnitKilled;
        }

        if (GameController.Current != null)
        {
            GameController.Current.TurnStarted -= OnControllerTurnStarted;
            GameController.Current.SelectedCreatureChanged -= OnSelectedCreatureChanged;
            GameController.Current.SelectedActionNodeChanged -= OnSelectedActionNodeChanged;
            GameController.Current.CreatureCommandReceived -= OnCreatureCommandReceived;
            GameController.Current.SelectedActionChanged -= OnSelectedActionChanged;
        }

        Arena.ArenaActivated -= OnArenaActivated;
    }

    void OnCreatureDamaged(CreatureInstance creature, int change)
    {
        // Negated so a damage amount shows as a loss in UpdateHitpoints.
        UpdateHitpoints(change * -1);
    }

    void OnCreatureHealed(CreatureInstance creature, int change)
    {
        UpdateHitpoints(change);
    }

    void OnCreatureShieldChanged(CreatureInstance creature, int change)
    {
        UpdateShield(change);
    }

    void OnCreatureAttributeChanged(CreatureInstance creature, CreatureAttribute attribute, int change)
    {
        UpdateAttribute(attribute, change);
    }

    void OnCreatureModifierChanged(CreatureInstance creature, CreatureModifier modifier)
    {
        UpdateModifier(modifier);
    }

    void OnUnitKilled(UnitInstance unitInstance)
    {
        CreatureInstance creature = unitInstance as CreatureInstance;
        // Only a human player's wizard dying triggers a redraw of this HUD.
        if (creature != null && creature.IsWizard && creature.Player.IsHuman)
        {
            Refresh();
        }
    }

    void OnActionPerformed(CreatureInstance creature, ActionPerformData performData)
    {
        // A fumble shows the failure text, any other non-hit shows the miss text, and a hit shows
        // nothing.
        if (performData.Roll == ActionRoll.Fumble)
        {
            HUDText.Add(Localization.Get("LABEL_FAILURE"), _hud.FailureColor, _hud.HudtextStayTime);
        }
        else if (!performData.IsHit)
        {
            HUDText.Add(Localization.Get("LABEL_MISS"), _hud.FailureColor, _hud.HudtextStayTime);
        }
    }

    #endregion

    #region Monobehaviour methods

    /// <summary>
    /// The order matters: the panel starts hidden, the HUD is found, the unit is cast and
    /// subscribed, the panel is synced with the controller's current selection, and then the
    /// contents are drawn.
    /// </summary>
    public void Start()
    {
        if (Unit == null)
        {
            Debug.LogWarning("No Unit set.", gameObject);
            this.SetGameObjectActive(false);

            return;
        }

        if (Panel == null)
        {
            Panel = GetComponent<UIPanel>();
        }

        // Starts fully transparent; the fade calls decide when the panel shows.
        Panel.alpha = 0f;

        _hud = GetComponentInParent<HUD>();

        // Creature event handlers
        _creature = Unit as CreatureInstance;

        if (_creature != null)
        {
            _creature.Damaged += OnCreatureDamaged;
            _creature.Healed += OnCreatureHealed;
            _creature.Revived += OnCreatureHealed;
            _creature.ShieldChanged += OnCreatureShieldChanged;
            _creature.AttributeChanged += OnCreatureAttributeChanged;
            _creature.ModifierChanged += OnCreatureModifierChanged;
            _creature.Killed += OnUnitKilled;
            _creature.BecameVisibleFoW += OnBecameVisibleFoW;
            _creature.StateChanged += OnStateChanged;
            _creature.ArcaneFulcrumEntered += OnArcaneFulcrumEntered;
            _creature.ActionPerformed += OnActionPerformed;
        }

        // Vortex event handlers
        _vortex = Unit as VortexInstance;
        if (_vortex != null)
        {
            _vortex.Killed += OnUnitKilled;
        }

        // GameController event handlers
        if (GameController.Current != null)
        {
            GameController.Current.TurnStarted += OnControllerTurnStarted;
            GameController.Current.SelectedCreatureChanged += OnSelectedCreatureChanged;
            GameController.Current.SelectedActionNodeChanged += OnSelectedActionNodeChanged;
            GameController.Current.CreatureCommandReceived += OnCreatureCommandReceived;
            GameController.Current.SelectedActionChanged += OnSelectedActionChanged;

            // Selection and action-node changes made before Start fired no events here, so the
            // current state is applied by hand.
            OnSelectedCreatureChanged(GameController.Current, GameController.Current.SelectedCreature);
            OnSelectedActionNodeChanged(GameController.Current, GameController.Current.SelectedActionNode);
        }

        // Other event handlers
        Arena.ArenaActivated += OnArenaActivated;

        Refresh();
        RefreshColor();
        RefreshAbilities();
    }

    /// <summary>
    /// Checked every frame: a creature's panel is enabled only while the local human can see it, a
    /// vortex's always, and a unit of neither type never.
    /// </summary>
    public void Update()
    {
        if (Panel != null)
        {
            if (_creature != null)
            {
                Panel.enabled = _creature.IsVisibleLocalHuman;
            }
            else if (_vortex != null)
            {
                Panel.enabled = true;
            }
            else
            {
                Panel.enabled = false;
            }
        }
    }

    public void OnDestroy()
    {
        // Also covers destruction by any path other than the Destroy method above.
        DetachEventListeners();
    }

    #endregion
}
