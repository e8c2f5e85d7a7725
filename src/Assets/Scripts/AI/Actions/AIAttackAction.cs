/*
 * Scores and carries out one attack-style action used from a chosen node against a chosen
 * creature. IsValid checks the owner is ready, the action available and ready, and both creatures
 * alive. CalculateWeight walks the creatures hit by the action's direct pattern and its splash
 * area, adding damage, leech, kill and hex weights per effect, and marks the move bad on
 * self-damage, a damage-immune target, a harmful splash onto AI units, or no applicable effect at
 * all. Apply starts the action through the GameController and listens on the owner's
 * ActionPerformed to record whether it hit.
 */
using Extensions;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class AIAttackAction : AIAction
{
    /// <summary>
    /// Percentage from 0 to 100 for the main target only; set only by a Damage effect that can hurt
    /// the target, otherwise it stays 0.
    /// </summary>
    public int Killchance { get; private set; }

	private readonly CreatureInstance _target;
    private readonly ActionInstance _action;
    private readonly NavNode _fromNode;

    public AIAttackAction(ActionInstance action, NavNode fromNode, CreatureInstance target) : base(AIActionType.Attack)
	{
		_action = action;
        _fromNode = fromNode;
		_target = target;
		Cost = action.Cost;
	}

    public ActionInstance Action
    {
        get { return _action; }
    }

	public CreatureInstance Target
	{
		get { return _target; }
	}

	public CreatureInstance Attacker
	{
		get { return _action.Owner; }
	}

	public PlayerInstance Player
	{
		get { return Attacker.Player; }
	}

    public override bool IsValid()
    {
        if (_action.Owner.State != UnitState.Ready)
        {
            // Current unit is not yet ready to perform (busy)
            return false;
        }

        if (!_action.IsAvailable)
        {
            // Action is not available
            return false;
        }

        // The from node may be the owner's current node; any other node must be one the owner can
        // stand on.
        if (_fromNode != _action.Owner.Node && !_action.Owner.CanStandOn(_fromNode))
        {
            return false;
        }

        // The null check must come before Hitpoints is read.
        if (_target == null || _target.Hitpoints == 0 || Attacker.Hitpoints == 0)
        {
            return false;
        }

        if (!_action.IsReady)
        {
            return false;
        }

        return true;
    }

	public override bool Apply()
	{
        // When the owner targets itself, the action is aimed at the node it acts from, which may
        // differ from where it stands now.
        NavNode targetNode = _target == _action.Owner ? _fromNode : _target.Node;
		if (!GameController.PerformAction(_action.Owner, _action, _fromNode, targetNode, null))
		{
            return false;
        }

        // The handler is attached only once PerformAction has accepted the action, and it detaches
        // itself when it sees this action reported.
        _action.Owner.ActionPerformed += OnActionPerformed;
        return true;
    }

    public override void CalculateWeight()
    {
        // Moving before the attack while carrying MoveDamage is rejected outright, with no further
        // scoring.
        if (_fromNode != _action.Owner.Node && _action.Owner.HasModifier(CreatureModifier.MoveDamage))
        {
            IsBadMove = true;
            return;
        }

        if (_target.HasModifier(CreatureModifier.ImmunityToDamage))
        {
            IsBadMove = true;
            return;
        }

        // Cost as a share of the player's power, e.g. cost 2 with power 8 gives factor 0.25 of the
        // graph's cost weight.
        SetWeight(AIWeightType.CostWeight, (float)Cost / (float)Graph.Player.Power);

        NavNode targetNode = _action.Owner == _target ? _fromNode : _target.Node;
        
        var nodes = AIUtil.GetTargetNodes(_action, targetNode, _fromNode);
        // For the Adjacent pattern the target's own node is added so the target itself is scored.
        if (_action.Data.Pattern == ActionPattern.Adjacent && _target != _action.Owner)
        {
            nodes.Add(targetNode);
        }

        // A self-targeted action drops both the node it acts from and the owner's current node, so
        // the owner is not scored as its own direct target.
        if (_action.Owner == _target)
        {
            nodes.Remove(targetNode);
            nodes.Remove(_target.Node);
        }

        var hasValidEffectForTarget = false;

        foreach (var node in nodes)
        {
            if(node == null)
            {
                continue;
            }

            var creatureTarget = node.Unit as CreatureInstance;
            if (creatureTarget == null)
            {
                continue;
            }

            // Each direct effect that can apply to this node adds its weight; several effects on
            // one creature add up.
            foreach (var effectAction in _action.Data.Effect.DirectActions)
            {
                if (effectAction.CanApply(_action, node))
                {
                    CalculateWeights(effectAction, creatureTarget);
                    hasValidEffectForTarget = true;
                }
            }

            // Damage landing on the owner forces a bad move, so scoring stops as soon as that
            // happens.
            if (IsForcedBadMove)
            {
                return;
            }
        }
        
        if (_action.SplashRange > 0)
        {
            // The splash pass reuses the variable; from here nodes are those within SplashRange of
            // the target node.
            nodes = AIUtil.GetSplashNodes(targetNode, _action.SplashRange).ToList();
            foreach (var node in nodes)
            {
                // If the owner is moving away, its current node will be empty when the action
                // lands, so it is skipped.
                if (node == _action.Owner.Node && _action.Owner.Node != _fromNode)
                {
                    continue;
                }

                var creatureTarget = node.Unit as CreatureInstance;
                if (creatureTarget == null)
                {
                    // An empty from node still counts, as the owner will be standing there.
                    if (node == _fromNode)
                    {
                        creatureTarget = Action.Owner;
                    }
                    else
                    {
                        continue;
                    }
                }

                if (creatureTarget.State == UnitState.Killed)
                {
                    continue;
                }

                // Any AI-owned creature in the splash, the owner included, makes a Hex, Harm or
                // harmful Vortex a bad move.
                if (creatureTarget.Player.IsAI)
                {
                    if (Action.Data.Type == ActionType.Hex ||
                        Action.Data.Type == ActionType.Harm ||
                        (Action.Data.Type == ActionType.Vortex &&
                        (Action.Data.VortexType == VortexType.Harm || Action.Data.VortexType == VortexType.Hex)))
                    {
                        IsBadMove = true;
                        return;
                    }
                }

                foreach (var effectAction in _action.Data.Effect.SplashActions)
                {
                    if (effectAction.CanApply(_action, node))
                    {
                        CalculateWeights(effectAction, creatureTarget);
                        hasValidEffectForTarget = true;
                    }
                }

                if (IsForcedBadMove)
                {
                    return;
                }
            }
        }
        
        // Reached with no effect applying to any creature, direct or splash, so the action would
        // do nothing.
        if (!hasValidEffectForTarget)
        {
            IsBadMove = true;
            return;
        }

        if (_action == _action.Owner.GrandMagicAction)
        {
            SetWeight(AIWeightType.ArcaneFulcrumWeight, 1f);
        }

        // Actions with the Return modifier are scored as standing still even when used from
        // another node; otherwise move weights come from AIMoveAction.
        if (_fromNode != _action.Owner.Node && !Action.Data.HasModifier(ActionModifier.Return))
        {
            // Moving weights
            AIMoveAction.CalculateWeight(this, _action.Owner, _fromNode);
        }
        else
        {
            // Standing still
            SetWeight(AIWeightType.MoveWeight, 1.1f);
        }
    }

    private void OnActionPerformed(CreatureInstance creature, ActionPerformData actionPerformData)
    {
        // The event fires for every action the creature performs, so other actions are ignored.
        if (actionPerformData.Action != Action)
        {
            return;
        }

        creature.ActionPerformed -= OnActionPerformed;

        IsSuccessful = actionPerformData.IsHit;
        IsPerformed = true;
    }

    /// <summary>
    /// Effect types not listed add no weight, yet the caller still counts them as a valid effect.
    /// </summary>
    private void CalculateWeights(EffectAction effectAction, CreatureInstance target)
    {
        switch (effectAction.Type)
        {
            case EffectActionType.Damage:
            case EffectActionType.Blast:
            case EffectActionType.Leech:
            case EffectActionType.Kill:
                CalculateDamageWeights(effectAction, target);
                break;
            case EffectActionType.Attribute:
                CalculateAttributeHexWeights(effectAction as EffectActionAttribute, target);
                break;
            case EffectActionType.Modifier:
                CalculateModifierHexWeights(effectAction as EffectActionModifier, target);
                break;
        }
    }

    private void CalculateDamageWeights(EffectAction effectAction, CreatureInstance target)
    {
        // Any damage-type effect reaching the owner, including Blast, forces a bad move.
        if (target == _action.Owner)
        {
            IsBadMove = true;
            return;
        }
        
        // Enemy means owned by a different player than the attacker.
        bool targetIsEnemy = target.Player != Player;


        // Blast passes through none of these branches and adds no weight.
        if (effectAction.Type == EffectActionType.Damage)
        {
            var damage = (EffectActionDamage)effectAction;

            // E.g. strength 3, skill 0, shield 1, defence 4 gives damage roll minus 2, so the
            // first face doing 1 damage is 3 and the chance is (7-3)/6, about 0.67.
            var damageChance = GetDamageChance(damage, target);
            // With no roll able to hurt, nothing is added and Killchance is left unchanged.
            if (Mathf.Approximately(damageChance, 0))
            {
                return;
            }

            // Chance that damage reaches the target's current hitpoints; in the example above with
            // 3 hitpoints a 5 is needed, giving 2/6.
            var killChance = GetDamageChance(damage, target, target.Hitpoints);

            if (target.IsWizard)
            {
                // Factor is hit chance times 0.8 plus kill chance, about 0.67 * 0.8 + 0.33 = 0.87
                // in the example.
                AddWeight(targetIsEnemy ? AIWeightType.EnemyWizardDamageWeight : AIWeightType.FriendlyWizardDamageWeight, damageChance * 0.8f + killChance);
            }
            else if(target.IsSpellcaster)
            {
                AddWeight(targetIsEnemy ? AIWeightType.EnemySpellcasterDamageWeight : AIWeightType.FriendlySpellcasterDamageWeight, damageChance * 0.8f + killChance);
            }
            else
            {
                AddWeight(targetIsEnemy ? AIWeightType.EnemyMonsterDamageWeight : AIWeightType.FriendlyMonsterDamageWeight, damageChance * 0.8f + killChance);
            }

            if (target == _target)
            {
                // E.g. a kill chance of 0.333 is stored as 33.
                Killchance = Mathf.RoundToInt(killChance * 100);
            }
        }
        else if(effectAction.Type == EffectActionType.Leech)
        {
            var leech = (EffectActionLeech)effectAction;

            var leechChance = GetLeechChance(leech, target);
            if (Mathf.Approximately(leechChance, 0))
            {
                return;
            }

            var killChance = GetLeechChance(leech, target, target.Hitpoints);

            if (target.IsWizard)
            {
                AddWeight(targetIsEnemy ? AIWeightType.EnemyWizardDamageWeight : AIWeightType.FriendlyWizardDamageWeight, leechChance * 0.8f + killChance);
            }
            else if (target.IsSpellcaster)
            {
                AddWeight(targetIsEnemy ? AIWeightType.EnemySpellcasterDamageWeight : AIWeightType.FriendlySpellcasterDamageWeight, leechChance * 0.8f + killChance);
            }
            else
            {
                AddWeight(targetIsEnemy ? AIWeightType.EnemyMonsterDamageWeight : AIWeightType.FriendlyMonsterDamageWeight, leechChance * 0.8f + killChance);
            }

            // Healing is only scored when the owner is missing hitpoints.
            if(_action.Owner.Hitpoints != _action.Owner.MaxHitpoints)
            {
                var missingHitpoints = _action.Owner.MaxHitpoints - _action.Owner.Hitpoints;
                var leechAmount = GetLeech(leech, target, 6);
                // Best-roll leech against missing hitpoints, clamped to 1, times the chance of
                // leeching at all, e.g. leech 4 with 8 missing and chance 0.5 gives 0.25.
                var augmentChance = Mathf.Clamp01(leechAmount / (float)missingHitpoints) * leechChance;

                if (_action.Owner.IsWizard)
                {
                    AddWeight(AIWeightType.AIWizardAugmentWeight, augmentChance);
                }
                else if(_action.Owner.IsSpellcaster)
                {
                    AddWeight(AIWeightType.AISpellcasterAugmentWeight, augmentChance);
                }
                else
                {
                    AddWeight(AIWeightType.AIMonsterAugmentWeight, augmentChance);
                }
            }
        }
        else if(effectAction.Type == EffectActionType.Kill)
        {
            // Kill adds a fixed factor of 1, with no dice roll involved.
            if (target.IsWizard)
            {
                AddWeight(targetIsEnemy ? AIWeightType.EnemyWizardDamageWeight : AIWeightType.FriendlyWizardDamageWeight, 1f);
            }
            else if (target.IsSpellcaster)
            {
                AddWeight(targetIsEnemy ? AIWeightType.EnemySpellcasterDamageWeight : AIWeightType.FriendlySpellcasterDamageWeight, 1f);
            }
            else
            {
                AddWeight(targetIsEnemy ? AIWeightType.EnemyMonsterDamageWeight : AIWeightType.FriendlyMonsterDamageWeight, 1f);
            }
        }
    }

    private void CalculateAttributeHexWeights(EffectActionAttribute attrib, CreatureInstance target)
    {
        // Attributes not listed fall back to original 1 within 1 to 8.
        int original, min, max;
        GetOriginalValue(attrib, target, out original, out min, out max);

        int targetValue = 0;

        // Add and Remove are clamped to the attribute's range; Set uses the value as given.
        switch (attrib.Mod)
        {
            case EffectActionMod.Add:
                targetValue = Mathf.Min(max, original + attrib.Value);
                break;
            case EffectActionMod.Remove:
                targetValue = Mathf.Max(min, original - attrib.Value);
                break;
            case EffectActionMod.Set:
                targetValue = attrib.Value;
                break;
        }

        int range = max - min;
        // currentPercentage is how high the original sits in its range and impactPercentage how
        // far the new value lies below the maximum, e.g. Speed 6 in 1 to 8 with Remove 2 gives 5/7
        // and 4/7, product about 0.41.
        float currentPercentage = 1 - (max - original) / (float)range;
        float impactPercentage = (max - targetValue) / (float)range;

        // The Player hex weight types are used whoever owns the target.
        if (target.IsWizard)
        {
            AddWeight(AIWeightType.PlayerWizardHexWeight, currentPercentage * impactPercentage);
        }
        else if (target.IsSpellcaster)
        {
            AddWeight(AIWeightType.PlayerSpellcasterHexWeight, currentPercentage * impactPercentage);
        }
        else
        {
            AddWeight(AIWeightType.PlayerMonsterHexWeight, currentPercentage * impactPercentage);
        }
    }

    private void GetOriginalValue(EffectActionAttribute attrib, CreatureInstance target, out int original, out int min, out int max)
    {
        original = 1;
        max = 8;
        min = 1;
        switch (attrib.Attribute)
        {
            case CreatureAttribute.Speed:
                original = target.Speed;
                max = 8;
                min = 1;
                break;
            case CreatureAttribute.Dexterity:
                original = target.Dexterity;
                max = 8;
                min = 1;
                break;
            case CreatureAttribute.Toughness:
                original = target.Toughness;
                max = 8;
                min = 1;
                break;
            case CreatureAttribute.Willpower:
                original = target.Willpower;
                max = 8;
                min = 1;
                break;
            case CreatureAttribute.Shield:
                original = target.Shield;
                max = 5;
                min = 0;
                break;
            case CreatureAttribute.Skill:
                original = target.Skill;
                max = 6;
                min = -6;
                break;
            case CreatureAttribute.Hitpoints:
                original = target.Hitpoints;
                max = 30;
                min = 0;
                break;
        }
    }

    private void CalculateModifierHexWeights(EffectActionModifier modifier, CreatureInstance target)
    {
        // Modifiers not listed leave the factor at 0.
        float modifierWeight = 0;
        switch (modifier.Modifier)
        {
            case CreatureModifier.Flying:
                modifierWeight = target.HasModifier(CreatureModifier.Flying) ? 0.75f : 1;
                break;
            case CreatureModifier.Terror:
                modifierWeight = 1;
                break;
            case CreatureModifier.Regeneration:
                modifierWeight = target.HasModifier(CreatureModifier.Regeneration) ? 1 : -1;
                break;
            case CreatureModifier.ImmunityToDamage:
                modifierWeight = target.HasModifier(CreatureModifier.ImmunityToDamage) ? 1 : -1;
                break;
            case CreatureModifier.TakeAdditionalDamage:
                modifierWeight = 1;
                break;
            case CreatureModifier.ImmunityToHex:
                modifierWeight = target.HasModifier(CreatureModifier.ImmunityToHex) ? 0.8f : -1;
                break;
            case CreatureModifier.Pierce:
                modifierWeight = target.HasModifier(CreatureModifier.Pierce) ? 0.9f : -1;
                break;
            case CreatureModifier.Retaliation:
                modifierWeight = target.HasModifier(CreatureModifier.Retaliation) ? 1 : -1;
                break;
            case CreatureModifier.FallOver:
                modifierWeight = target.HasModifier(CreatureModifier.FallOver) ? 0.5f : -1;
                break;
            case CreatureModifier.Frenzy:
                modifierWeight = target.HasModifier(CreatureModifier.Frenzy) ? 0.6f : -1;
                break;
            case CreatureModifier.CloakOfShadow:
                modifierWeight = target.HasModifier(CreatureModifier.CloakOfShadow) ? 0.8f : -1;
                break;
            case CreatureModifier.MoveDamage:
                modifierWeight = 1f;
                break;
            case CreatureModifier.FlamingWeapon:
                modifierWeight = target.HasModifier(CreatureModifier.FlamingWeapon) ? 0.75f : -1;
                break;
            case CreatureModifier.Return:
                modifierWeight = target.HasModifier(CreatureModifier.Return) ? 0.8f : -1;
                break;
            case CreatureModifier.Banish:
                modifierWeight = target.HasModifier(CreatureModifier.Banish) ? 1 : -1;
                break;
            case CreatureModifier.ElevationSickness:
                modifierWeight = 0.6f;
                break;
            case CreatureModifier.NoFumbleAction:
                modifierWeight = target.HasModifier(CreatureModifier.NoFumbleAction) ? 1 : -1;
                break;
            case CreatureModifier.NoUnstoppableAction:
                modifierWeight = 1;
                break;
            case CreatureModifier.ImmunityToTerror:
                modifierWeight = target.HasModifier(CreatureModifier.ImmunityToTerror) ? 0.85f : -1;
                break;
            case CreatureModifier.ImmunityToPierce:
                modifierWeight = target.HasModifier(CreatureModifier.ImmunityToPierce) ? 0.8f : -1;
                break;
            case CreatureModifier.RandomMovement:
                modifierWeight = 0.7f;
                break;
            case CreatureModifier.SpellcasterDamageMod:
                modifierWeight = target.HasModifier(CreatureModifier.SpellcasterDamageMod) ? 0.8f : -1;
                break;
            case CreatureModifier.GhostSightSpellcasters:
                modifierWeight = target.HasModifier(CreatureModifier.GhostSightSpellcasters) ? 0.75f : 0;
                break;
        }

        // SetWeight replaces rather than adds, so each creature scored overwrites the previous
        // value for its hex weight type.
        if (target.IsWizard)
        {
            SetWeight(AIWeightType.PlayerWizardHexWeight, modifierWeight);
        }
        else if (target.IsSpellcaster)
        {
            SetWeight(AIWeightType.PlayerSpellcasterHexWeight, modifierWeight);
        }
        else
        {
            SetWeight(AIWeightType.PlayerMonsterHexWeight, modifierWeight);
        }
    }

    /// <summary>
    /// Scans die faces from 1 upward for the lowest roll whose damage reaches minDamage and returns
    /// the chance of rolling it or higher; damage rises by one per face, so the first match is
    /// enough. Returns 0 when even a 6 falls short.
    /// </summary>
    private float GetDamageChance(EffectActionDamage effectAction, CreatureInstance target, int minDamage = 1)
    {
        for (int dice = 1; dice < 7; dice++)
        {
            var damage = GetDamage(effectAction, target, dice);
            if (damage >= minDamage)
            {
                return (7 - dice) / 6f;
            }
        }

        return 0;
    }

    private float GetLeechChance(EffectActionLeech effectAction, CreatureInstance target, int minDamage = 1)
    {
        for(int dice = 1; dice < 7; dice++)
        {
            var damage = GetLeech(effectAction, target, dice);
            if(damage >= minDamage)
            {
                return (7 - dice) / 6f;
            }
        }

        return 0;
    }

    private int GetDamage(EffectActionDamage effectAction, CreatureInstance target, int dice)
    {
        // A positive override replaces the action's strength for this effect.
        int strength = effectAction.OverrideDamageValue > 0 ? effectAction.OverrideDamageValue : _action.Strength;
        int damage = dice + strength + _action.Owner.Skill;

        if (!effectAction.IgnoreShield && target.Shield > 0)
        {
            damage -= target.Shield;
        }

        // IgnoreDefense skips the defence reduction only; shield has already been taken off above.
        if (_action.HasModifier(ActionModifier.IgnoreDefense))
        {
            return damage;
        }

        damage -= target.GetDefence(_action);

        return damage;
    }

    private int GetLeech(EffectActionLeech effectAction, CreatureInstance target, int dice)
    {
        // Leech always uses the action's strength; no override applies.
        int strength = _action.Strength;
        int damage = dice + strength + _action.Owner.Skill;

        if (!effectAction.IgnoreShield && target.Shield > 0)
        {
            damage -= target.Shield;
        }

        if (_action.HasModifier(ActionModifier.IgnoreDefense))
        {
            return damage;
        }

        damage -= target.GetDefence(_action);

        return damage;
    }
}
