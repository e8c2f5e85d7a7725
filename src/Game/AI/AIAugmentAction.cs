/*
 * Scores and carries out one healing or augmenting action that a creature casts from a chosen node
 * onto a target. CalculateWeight first calls CheckBadMove. If no friendly creature in range would
 * gain anything, it marks the action as a bad move and stops. Otherwise it adds a cost weight, a
 * weight for each effect action on each friendly creature in the target and splash areas, and a
 * move weight when the caster must first walk to the casting node. IsValid checks that the caster
 * can act now. Apply starts the action and waits for the caster's ActionPerformed event to record
 * whether it hit and that it finished.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIAugmentAction : AIAction
{
    private readonly ActionInstance _action;
    private readonly CreatureInstance _target;
    /// <summary>
    /// Node the caster acts from. It may differ from the caster's current node, in which case
    /// CalculateWeight also adds move weights.
    /// </summary>
    private readonly NavNode _fromNode;

    public AIAugmentAction(CreatureInstance target, ActionInstance action, NavNode fromNode)
        : base(AIActionType.Augment)
    {
        _target = target;
        _fromNode = fromNode;
        _action = action;
        // Cost is read once here; CanPerformAction and the cost weight both use this stored value.
        Cost = _action.Cost;
    }

    public CreatureInstance Healer { get { return _action.Owner; } }
    public ActionInstance Action { get { return _action; } }
    public PlayerInstance Player { get { return Healer.Player; } }

    public override bool IsValid()
    {
        return CanPerformAction();
    }

    public override void CalculateWeight()
    {
        // A self-targeted action is aimed at _fromNode, where the caster will stand, rather than
        // at the caster's current node. Apply and CanPerformAction use the same rule so that
        // scoring and execution agree.
        var targetNode = _target == Healer ? _fromNode : _target.Node;
        // When every effect is pointless, no weights are set at all, including cost and movement.
        if (CheckBadMove(targetNode))
        {
            IsBadMove = true;
            return;
        }

        // Cost weight is the share of the player's power that the action spends. For example, a
        // cost of 3 with 12 power gives 0.25.
        SetWeight(AIWeightType.CostWeight, (float)Cost / Graph.Player.Power);
        var nodes = AIUtil.GetTargetNodes(_action, targetNode, _fromNode).ToList();
        foreach (var node in nodes)
        {
            // filter out enemy creatures, no need to heal them
            var target = node.Unit as CreatureInstance;
            // Only creatures of the caster's own player are scored. An empty or enemy node still
            // counts as the caster when it is _fromNode, because the caster will be standing
            // there.
            if (target == null || target.Player != Player)
            {
                if (node == _fromNode)
                    target = Healer;
                else
                    continue;
            }

            // Each direct effect action adds its weight for this creature, so several affected
            // allies or several effect actions add up. Effect types other than Heal, Attribute and
            // Modifier add nothing.
            foreach (var action in _action.Data.Effect.DirectActions)
            {
                switch (action.Type)
                {
                    case EffectActionType.Heal:
                        CalculateHealingWeight(action as EffectActionHeal, target);
                        break;
                    case EffectActionType.Attribute:
                        CalculateAttributeWeight(action as EffectActionAttribute, target);
                        break;
                    case EffectActionType.Modifier:
                        CalculateModifierWeight(action as EffectActionModifier, target);
                        break;
                }
            }
        }

        // Splash is scored with the splash actions over nodes around the target node. A creature
        // inside both areas is scored by both loops.
        if (_action.SplashRange > 0)
        {
            nodes = AIUtil.GetSplashNodes(targetNode, _action.SplashRange).ToList();
            foreach (var node in nodes)
            {
                // filter out enemy creatures, no need to heal them
                var target = node.Unit as CreatureInstance;
                if (target == null || target.Player != Player)
                {
                    if (node == _fromNode)
                        target = Healer;
                    else
                        continue;
                }

                foreach (var action in _action.Data.Effect.SplashActions)
                {
                    switch (action.Type)
                    {
                        case EffectActionType.Heal:
                            CalculateHealingWeight(action as EffectActionHeal, target);
                            break;
                        case EffectActionType.Attribute:
                            CalculateAttributeWeight(action as EffectActionAttribute, target);
                            break;
                        case EffectActionType.Modifier:
                            CalculateModifierWeight(action as EffectActionModifier, target);
                            break;
                    }
                }
            }
        }

        // Movement weights are added only when the caster has to move to _fromNode first.
        if (_fromNode != Healer.Node)
            AIMoveAction.CalculateWeight(this, Healer, _fromNode);
    }

    public override bool Apply()
    {
        var targetNode = _target == Healer ? _fromNode : _target.Node;
        // If the action cannot be started, Apply returns false and no event handler is attached.
        if (!GameController.PerformAction(Healer, _action, _fromNode, targetNode, null))
            return false;

        // IsPerformed and IsSuccessful stay unset until the caster raises ActionPerformed for this
        // action.
        Healer.ActionPerformed += OnActionPerformed;
        return true;
    }

    private void OnActionPerformed(CreatureInstance creatureInstance, ActionPerformData actionPerformData)
    {
        // The same creature may raise the event for other actions; only this action's event
        // completes this object.
        if (actionPerformData.Action != Action)
            return;

        // The handler detaches itself, so later actions by the same creature do not reach this
        // object.
        creatureInstance.ActionPerformed -= OnActionPerformed;
        IsSuccessful = actionPerformData.IsHit;
        IsPerformed = true;
    }

    private bool CanPerformAction()
    {
        // A caster that is not idle or has no hitpoints left cannot act.
        if (Healer.State != UnitState.Idle || Healer.Hitpoints == 0)
            return false;

        if (Healer.Player.Power < Cost)
            return false;

        if (!_action.CanPerform(_target == Healer ? _fromNode : _target.Node, _fromNode))
            return false;

        return true;
    }

    /// <summary>
    /// Determines the weight if the target needs to be healed.
    /// The weight gets bigger, the less hitpoints the target has.
    /// </summary>
    private void CalculateHealingWeight(EffectActionHeal heal, CreatureInstance target)
    {
        var weight = 1f;

        if (target.Hitpoints != 30)
        {
            // Projects the target's hitpoints after the heal, clamped to 0..30. For example, 10
            // hitpoints and strength 4 give 20, so the weight is -(1 - 20/30), about -0.33. A heal
            // that reaches 30 gives a weight of 0. A target at exactly 30 keeps the weight of 1.
            var hitpoints = Mathf.Clamp(target.Hitpoints + _action.Strength + 6, 0, 30);
            weight = -(1f - hitpoints / 30f);
        }

        // this is negative to overrule the weight of augmenting the healed target (or other spells that where used)
        if (target.IsWizard)
            AddWeight(AIWeightType.AIWizardDamageWeight, weight);
        else if (target.IsSpellcaster)
            AddWeight(AIWeightType.AISpellcasterDamageWeight, weight);
        else
            AddWeight(AIWeightType.AIMonsterDamageWeight, weight);
    }

    /// <summary>
    /// Calculates the weight if an attribute should be augmented.
    /// </summary>
    /// <param name="attrib"></param>
    /// <param name="target"></param>
    private void CalculateAttributeWeight(EffectActionAttribute attrib, CreatureInstance target)
    {
        // Speed, Dexterity, Toughness and Willpower use the default range 1..8. An attribute not
        // listed keeps a current value of 0.
        var currVal = 0;
        var minVal = 1;
        var maxVal = 8;

        switch (attrib.Attribute)
        {
            case CreatureAttribute.Speed:
                currVal = target.Speed;
                break;
            case CreatureAttribute.Dexterity:
                currVal = target.Dexterity;
                break;
            case CreatureAttribute.Toughness:
                currVal = target.Toughness;
                break;
            case CreatureAttribute.Willpower:
                currVal = target.Willpower;
                break;
            case CreatureAttribute.Shield:
                currVal = target.Shield;
                minVal = 0;
                maxVal = 5;
                break;
            case CreatureAttribute.Skill:
                currVal = target.Skill;
                minVal = -6;
                maxVal = 6;
                break;
            case CreatureAttribute.Hitpoints:
                currVal = target.Hitpoints;
                minVal = 0;
                maxVal = 30;
                break;
        }

        var newVal = 0;
        // Add is capped at maxVal and Remove is floored at minVal. Set takes the value unclamped,
        // and any other mod leaves newVal at 0.
        switch (attrib.Mod)
        {
            case EffectActionMod.Add:
                newVal = Mathf.Min(maxVal, currVal + attrib.Value);
                break;
            case EffectActionMod.Remove:
                newVal = Mathf.Max(minVal, currVal - attrib.Value);
                break;
            case EffectActionMod.Set:
                newVal = attrib.Value;
                break;
        }

        // check if the value changed and adjust weight accordingly
        var range = maxVal - minVal;
        // prob is the room left above the current value, and diff is how close the new value gets
        // to the maximum. For example, Speed 5 with Add 2 gives a range of 7, prob 3/7, newVal 7
        // and diff 6/7, so the weight is about 0.37. A target already at the maximum adds 0.
        var prob = (float)(maxVal - currVal) / range;
        var diff = 1f - (float)(maxVal - newVal) / range;

        if (target.IsWizard)
            AddWeight(AIWeightType.AIWizardAugmentWeight, prob * diff);
        else if (target.IsSpellcaster)
            AddWeight(AIWeightType.AISpellcasterAugmentWeight, prob * diff);
        else
            AddWeight(AIWeightType.AIMonsterAugmentWeight, prob * diff);
    }

    private void CalculateModifierWeight(EffectActionModifier modifier, CreatureInstance target)
    {
        // The weight depends only on which modifier it is and whether the target already has it;
        // modifier.Mod is not consulted. Modifiers not listed add 0.
        var weight = 0f;

        switch (modifier.Modifier)
        {
            case CreatureModifier.Flying:
                // Flying scores positive either way: 1 when the target already flies, 0.75
                // otherwise.
                weight = target.HasModifier(CreatureModifier.Flying) ? 1f : 0.75f;
                break;
            case CreatureModifier.Terror:        // evil bad
                // For modifiers marked bad, a target that already has one scores 1 and a target
                // without it scores -1. For the other modifiers, already having it scores -1 and
                // lacking it scores a positive value.
                weight = target.HasModifier(CreatureModifier.Terror) ? 1 : -1;
                break;
            case CreatureModifier.Regeneration:
                weight = target.HasModifier(CreatureModifier.Regeneration) ? -1 : 1;
                break;
            case CreatureModifier.ImmunityToDamage:
                weight = target.HasModifier(CreatureModifier.ImmunityToDamage) ? -1 : 1;
                break;
            case CreatureModifier.TakeAdditionalDamage:
                weight = target.HasModifier(CreatureModifier.TakeAdditionalDamage) ? 1 : -1;    // evil bad
                break;
            case CreatureModifier.ImmunityToHex:
                weight = target.HasModifier(CreatureModifier.ImmunityToHex) ? -1f : 0.8f;
                break;
            case CreatureModifier.Pierce:
                weight = target.HasModifier(CreatureModifier.Pierce) ? -1f : 0.75f;
                break;
            case CreatureModifier.Retaliation:
                weight = target.HasModifier(CreatureModifier.Retaliation) ? -1f : 0.7f;
                break;
            case CreatureModifier.FallOver:
                weight = target.HasModifier(CreatureModifier.FallOver) ? -1f : 0.6f;
                break;
            case CreatureModifier.Frenzy:
                weight = target.HasModifier(CreatureModifier.Frenzy) ? -1f : 0.85f;
                break;
            case CreatureModifier.CloakOfShadow:
                weight = target.HasModifier(CreatureModifier.CloakOfShadow) ? -1f : 0.75f;
                break;
            case CreatureModifier.MoveDamage:
                weight = target.HasModifier(CreatureModifier.MoveDamage) ? 1 : -1;    // evil bad
                break;
            case CreatureModifier.FlamingWeapon:
                weight = target.HasModifier(CreatureModifier.FlamingWeapon) ? -1f : 0.9f;
                break;
            case CreatureModifier.Return:
                weight = target.HasModifier(CreatureModifier.Return) ? -1f : 0.6f;
                break;
            case CreatureModifier.Banish:
                weight = target.HasModifier(CreatureModifier.Banish) ? -1f : 0.9f;
                break;
            case CreatureModifier.ElevationSickness:
                weight = target.HasModifier(CreatureModifier.ElevationSickness) ? 1 : -1;    // evil bad
                break;
            case CreatureModifier.NoFumbleAction:       // just a guess
                weight = target.HasModifier(CreatureModifier.NoFumbleAction) ? -1 : 1;
                break;
            case CreatureModifier.NoUnstoppableAction:  // just a guess
                weight = target.HasModifier(CreatureModifier.NoUnstoppableAction) ? 1 : -1;
                break;
            case CreatureModifier.ImmunityToTerror:     // just a guess
                weight = target.HasModifier(CreatureModifier.ImmunityToTerror) ? -1f : 0.85f;
                break;
            case CreatureModifier.ImmunityToPierce:
                weight = target.HasModifier(CreatureModifier.ImmunityToPierce) ? -1f : 0.75f;
                break;
            case CreatureModifier.RandomMovement:
                weight = target.HasModifier(CreatureModifier.RandomMovement) ? 1 : -1;    // evil bad
                break;
            case CreatureModifier.SpellcasterDamageMod:     // just a guess
                weight = target.HasModifier(CreatureModifier.SpellcasterDamageMod) ? -1f : 0.85f;
                break;
            case CreatureModifier.GhostSightSpellcasters:
                weight = target.HasModifier(CreatureModifier.GhostSightSpellcasters) ? -1f : 0.8f;
                break;
        }

        // augments should have a positive weight on wizards and spellcasters (except for a few cases above)
        // positive weight helps to determine what monsters should do
        if (target.IsWizard)
            AddWeight(AIWeightType.AIWizardAugmentWeight, weight);
        else if (target.IsSpellcaster)
            AddWeight(AIWeightType.AISpellcasterAugmentWeight, weight);
        else
            AddWeight(AIWeightType.AIMonsterAugmentWeight, weight);
    }

    /// <summary>
    /// Returns true only when IsBadEffectAction finds every effect action pointless for every
    /// friendly creature in the target and splash areas. The first useful effect returns false.
    /// With no friendly creature in range, it returns true.
    /// </summary>
    private bool CheckBadMove(NavNode targetNode)
    {
        var nodes = AIUtil.GetTargetNodes(_action, targetNode, _fromNode).ToList();
        foreach (var node in nodes)
        {
            // filter out enemy creatures, no need to heal them
            var target = node.Unit as CreatureInstance;
            // Uses the same filtering as CalculateWeight, so both judge the same set of creatures.
            if (target == null || target.Player != Player)
            {
                if (node == _fromNode)
                    target = Healer;
                else
                    continue;
            }

            foreach (var action in _action.Data.Effect.DirectActions)
            {
                if (!IsBadEffectAction(action, target))
                    return false;
            }
        }

        if (_action.SplashRange > 0)
        {
            nodes = AIUtil.GetSplashNodes(targetNode, _action.SplashRange).ToList();
            foreach (var node in nodes)
            {
                // filter out enemy creatures, no need to heal them
                var target = node.Unit as CreatureInstance;
                if (target == null || target.Player != Player)
                {
                    if (node == _fromNode)
                        target = Healer;
                    else
                        continue;
                }

                foreach (var action in _action.Data.Effect.SplashActions)
                {
                    if (!IsBadEffectAction(action, target))
                        return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false when the effect would help this allied target and true when it would not.
    /// Effect types that are not handled count as pointless.
    /// </summary>
    private bool IsBadEffectAction(EffectAction action, CreatureInstance target)
    {
        switch (action.Type)
        {
            case EffectActionType.Heal:
                // damn, healed target will be waiting to get attacked without using any action
                // so if target is healed, give up on being good
                if (target.Hitpoints < target.MaxHitpoints)
                    return false;
                break;
            case EffectActionType.Attribute:
                var attrib = (EffectActionAttribute)action;
                // Lowering an attribute on one's own creature always counts as pointless.
                if (attrib.Mod == EffectActionMod.Remove)
                    return true;

                switch (attrib.Attribute)
                {
                    case CreatureAttribute.Speed:
                        // For Add, the threshold is the attribute's cap, so any creature below 8
                        // benefits. For Set, the threshold is the value being set: Set Speed 6
                        // helps a creature with Speed 4 but not one with Speed 6. Hitpoints and
                        // any unlisted attribute fall through as pointless.
                        var speed = attrib.Mod == EffectActionMod.Add ? 8 : attrib.Value;
                        if (target.Speed < speed)
                            return false;
                        break;
                    case CreatureAttribute.Dexterity:
                        var dex = attrib.Mod == EffectActionMod.Add ? 8 : attrib.Value;
                        if (target.Dexterity < dex)
                            return false;
                        break;
                    case CreatureAttribute.Toughness:
                        var tough = attrib.Mod == EffectActionMod.Add ? 8 : attrib.Value;
                        if (target.Toughness < tough)
                            return false;
                        break;
                    case CreatureAttribute.Willpower:
                        var wil = attrib.Mod == EffectActionMod.Add ? 8 : attrib.Value;
                        if (target.Willpower < wil)
                            return false;
                        break;
                    case CreatureAttribute.Shield:
                        var sh = attrib.Mod == EffectActionMod.Add ? 5 : attrib.Value;
                        if (target.Shield < sh)
                            return false;
                        break;
                    case CreatureAttribute.Skill:
                        var skill = attrib.Mod == EffectActionMod.Add ? 6 : attrib.Value;
                        if (target.Skill < skill)
                            return false;
                        break;
                }
                break;
            case EffectActionType.Modifier:
                var modifier = (EffectActionModifier)action;
                // Adding or setting a modifier helps only a creature that lacks it, and removing
                // one helps only a creature that has it.
                if (modifier.Mod != EffectActionMod.Remove && !target.HasModifier(modifier.Modifier))
                    return false;
                if (modifier.Mod == EffectActionMod.Remove && target.HasModifier(modifier.Modifier))
                    return false;
                break;
        }
        return true;
    }
}
