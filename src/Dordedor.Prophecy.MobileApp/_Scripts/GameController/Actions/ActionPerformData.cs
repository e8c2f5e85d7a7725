using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Contains data for an action being performed.
/// </summary>
public class ActionPerformData
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public ActionPerformData()
    {
        // Starts empty, never null, so TargetCreatures and TargetNode can be read before
        // SetTarget.
        TargetNodes = new List<NavNode>();
    }

    /// <summary>
    /// Gets the action performed.
    /// </summary>
    public ActionInstance Action { get; set; }

    /// <summary>
    /// Gets the creature performing the action.
    /// </summary>
    public CreatureInstance Creature
    {
        get { return Action != null ? Action.Owner : null; }
    }

    /// <summary>
    /// Gets the special effect data.
    /// </summary>
    public ActionEffectData Effect { get; set; }

    /// <summary>
    /// Gets the d6 roll for the action.
    /// </summary>
    public int D6
    {
        get;
        private set;
    }


    /// <summary>
    /// Gets the roll result.
    /// </summary>
    public ActionRoll Roll
    {
        get
        {
            // 1 is a fumble and 6 is unstoppable. 0 (before SetDice) and every other value count
            // as normal.
            switch (D6)
            {
                case 1: return ActionRoll.Fumble;
                case 6: return ActionRoll.Unstoppable;
                default: return ActionRoll.Normal;
            }
        }
    }

    /// <summary>
    /// Check if action was successful (hit).
    /// </summary>
    public bool IsHit
    {
        // Order matters: summons are checked before fumbles, so they hit even on a 1. Vortexes are
        // checked after, so a fumbled vortex fails.
        get
        {
            //Summons always occur
            if (Action.Data.Type == ActionType.Summon)
            {
                return true;
            }

            //Fumbles always fail
            if (Roll == ActionRoll.Fumble)
            {
                return false;
            }

            //Vortexes always cast
            if (Action.Data.Type == ActionType.Vortex)
            {
                return true;
            }

            //Action may target arcane fulcrums
            if(Action.Data.Targets.IsSet(ActionTargets.ArcaneFulcrum))
            {
                //Check if any target tile contains an arcane fulcrum
                if(TargetNodes.Any(n => n.ArcaneFulcrum != null))
                {
                    // Any arcane fulcrum among the target nodes makes the action hit without any
                    // defence check.
                    return true;
                }
            }

            var ignoreDefence = Action.HasModifier(ActionModifier.IgnoreDefense);
            // Effect comes from SetDice and must be set here. It can force ignore-defence on or
            // off, replacing the action modifier.
            if (Action.Data.EffectRequiresDieRoll && D6 >= 0 && Effect.OverrideIgnoreDefense)
            {
                ignoreDefence = Effect.IgnoreDefense;
            }

            //Can always affect self
            if (TargetCreatures.Count == 1 && TargetCreatures[0] == Action.Owner)
            {
                // A single-target self action skips the defence and willpower checks.
                ignoreDefence = true;
            }

            switch (Action.Data.Type)
            {
                case ActionType.Harm:
                    {
                        if (ignoreDefence)
                        {
                            return true;
                        }

                        // Hits if at least one target's defence is strictly below strength.
                        // Strength 7 against defence 7 misses.
                        return TargetCreatures.Any(c => c.GetDefence(Action) < Strength);
                    }

                case ActionType.Augment:
                    {
                        // -1 means no minimum. Otherwise a lower roll fails: with MinDice 4, a
                        // roll of 3 misses.
                        if(Action.Data.MinDice != -1 &&
                            D6 < Action.Data.MinDice)
                        {
                            return false;
                        }
                    }

                    return true;

                case ActionType.Hex:
                    {
                        switch (Action.Data.TargetType)
                        {
                            case ActionTargetType.Unit:
                                {
                                    if (ignoreDefence)
                                    {
                                        return true;
                                    }

                                    // Compared strictly: willpower 7 against strength 7 resists.
                                    return TargetCreatures.Any(c => c.Willpower < Strength);
                                }

                            case ActionTargetType.Node:
                                {
                                    // Node hexes hit whenever there is any target node.
                                    return TargetNodes.Any();
                                }

                            default:
                                {
                                    return false;
                                }
                        }
                    }

                case ActionType.Vortex: return true;
                case ActionType.Summon: return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Gets or sets the start node for this action.
    /// </summary>
    public NavNode StartNode
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the current pathing node for the action. Missiles travels the path to target over time.
    /// </summary>
    public NavNode FromNode
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the node where an action originates from for terminating targets (fireball, energy bolt)
    /// </summary>
    public NavNode OriginTarget
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the node where a hex path terminates.
    /// </summary>
    public NavNode TerminationTarget
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets target nodes.
    /// </summary>
    public List<NavNode> TargetNodes
    {
        get;
        set;
    }

    /// <summary>
    /// Gets target creatures for the action.
    /// </summary>
    public List<CreatureInstance> TargetCreatures
    {
        // Builds a new list on every read, keeping only nodes whose unit is a creature.
        get { return TargetNodes.Where(n => n.Unit is CreatureInstance).Select(n => (CreatureInstance)n.Unit).ToList(); }
    }

    /// <summary>
    /// Gets the (first) target node for the action.
    /// </summary>
    public NavNode TargetNode
    {
        get { return TargetNodes.FirstOrDefault(); }
    }

    /// <summary>
    /// Gets the (first) target creature for the action.
    /// </summary>
    public CreatureInstance TargetCreature
    {
        get { return TargetNode != null ? TargetNode.Creature : null; }
    }

    /// <summary>
    /// Gets the origin creature (of the hex path, for termination spells)
    /// </summary>
    public CreatureInstance OriginCreature
    {
        get { return OriginTarget != null ? OriginTarget.Creature : null; }
    }

    /// <summary>
    /// Gets or sets the strength of the action.
    /// </summary>
    public int Strength
    {
        get;
        set;
    }

    /// <summary>
    /// Check if this is an AI player
    /// </summary>
    public bool IsAI
    {
        // Assumes Action.Player is non-null whenever Action is set.
        get { return Action != null && Action.Player.IsAI; }
    }

    /// <summary>
    /// Sets the d6 die.
    /// </summary>
    /// <param name="d6">Die result.</param>
    public void SetDice(int d6)
    {
        if (Action == null)
        {
            Debug.LogError("ActionInstance not set");
            return;
        }

        D6 = d6;
        // Die plus action strength plus creature skill: a roll of 4, action 3 and skill 2 give 9.
        // Needs a non-null Action.Owner.
        Strength = D6 + Action.Strength + Creature.Skill;

        // Roll is derived from the D6 just set. Unstoppable combines the normal and irresistible
        // effects through ActionEffectData's + operator.
        switch (Roll)
        {
            case ActionRoll.Normal:
                Effect = Action.Data.Effect;
                break;
            case ActionRoll.Fumble:
                Effect = Action.Data.FumbleEffect;
                break;
            case ActionRoll.Unstoppable:
                Effect = Action.Data.Effect + Action.Data.IrresistableEffect;
                break;
        }
    }

    /// <summary>
    /// Sets the target.
    /// </summary>
    /// <param name="target">Target unit.</param>
    public void SetTarget(NavNode target)
    {
        if (Action == null)
        {
            Debug.LogError("ActionInstance not set");
            return;
        }

        // Replaces the whole target list. It reads Effect for overrides, so SetDice should run
        // first.
        TargetNodes.Clear();
        if (Effect != null && Effect.OverrideActionTarget)
        {
            switch (Effect.ActionTarget)
            {
                case EffectTargetOverride.Owner:
                    TargetNodes.Add(Action.Owner.Node);
                    break;
                case EffectTargetOverride.RandomAlliedMonster:
                    {
                        var monsters = Action.Player.ActiveMonsters;
                        if (monsters.Count > 0)
                        {
                            // Range with int arguments excludes the maximum, so every index from 0
                            // to Count - 1 can be picked.
                            var monster = monsters[UnityEngine.Random.Range(0, monsters.Count)];
                            TargetNodes.Add(monster.Node);
                        }
                        else
                        {
                            Debug.LogWarning("No Random Allied Monster found to target");
                            // With no allied monsters, the given target is used instead.
                            TargetNodes.Add(target);
                        }
                        break;
                    }
                case EffectTargetOverride.AllEnemyMonsters:
                    {
                        var enemy = Action.Player.EnemyPlayer;
                        var monsters = enemy.ActiveMonsters;
                        foreach (var monster in monsters)
                        {
                            TargetNodes.Add(monster.Node);
                        }

                        // Multi-target overrides clear any termination target.
                        TerminationTarget = null;
                        break;
                    }
                case EffectTargetOverride.RandomEmptyTile:
                    {
                        NavNode node = null;

                        // Empty tiles have no unit and the Normal type flag. The grid is reached
                        // through target, so target must be non-null.
                        var emptyTiles = target.Grid.Nodes.Where(n => n.Unit == null && NavNodeType.Normal.IsSet(n.Type)).ToList();
                        if (emptyTiles.Any())
                        {
                            node = emptyTiles[UnityEngine.Random.Range(0, emptyTiles.Count)];
                        }

                        if (node != null)
                        {
                            if (Action.Data.HasTerminationTarget)
                            {
                                TerminationTarget = node;
                                // The given target goes first, so TargetNode stays the origin and
                                // the random tile follows it.
                                TargetNodes.Add(target);
                                TargetNodes.Add(node);
                            }
                            else
                            {
                                TargetNodes.Add(node);
                            }
                        }
                        else
                        {
                            Debug.LogWarning("No empty tile found for override target");
                            TargetNodes.Add(target);
                        }
                        break;
                    }

                case EffectTargetOverride.AllAlliedCreatures:
                    {
                        var allies = Action.Player.ActiveCreatures;
                        foreach(var ally in allies)
                        {
                            if(ally.Node != null)
                            {
                                TargetNodes.Add(ally.Node);
                            }
                        }

                        TerminationTarget = null;
                        break;
                    }

                case EffectTargetOverride.SelfAndTarget:
                    {
                        TargetNodes.Add(target);
                        TargetNodes.Add(Action.Owner.Node);
                        break;
                    }
                default:
                    Debug.LogError("Unsupported target override: " + Effect.ActionTarget);
                    TargetNodes.Add(target);
                    break;
            }
        }
        else
        {
            if(Action.Data.HasTerminationTarget)
            {
                // This path reads a TerminationTarget set before the call; SetTarget does not
                // assign it here.
                var thistarget = TerminationTarget;
                if (Action.Data.Pattern == ActionPattern.Single)
                {
                    TargetNodes.Add(target);
                    TargetNodes.Add(thistarget);
                }
                else
                {
                    // The given target is appended after the grid path to the termination target,
                    // so it ends up at the end of the list.
                    var path = target.Grid.GetPath(target, thistarget, null);
                    path.Add(target);
                    TargetNodes.AddRange(path);
                }
            }
            else
            {
                // With no override and no termination target, only the given node is targeted.
                TargetNodes.Add(target);
            }
        }
    }
}
