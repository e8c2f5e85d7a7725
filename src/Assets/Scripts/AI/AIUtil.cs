/*
 * Builds caches of the nodes each creature can move to and the target nodes each of its actions
 * can reach. It then turns those caches into candidate attack, augment and move actions, and into
 * rough damage and death chances. BuildNodeCache is a coroutine that must finish before the Find
 * methods and chance helpers run, because they read its results through GetCachedMoveNodes and
 * GetCachedActionNodes, which return empty lists for anything not cached. All state is static and
 * shared: three dictionaries, the grand magic flag and the yield timer. FindMovementActions fills
 * the move weight dictionary that BuildNodeCache clears, so each build starts without stored
 * weights.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AIUtil
{
    #region Shortcuts

    /// <summary>
    /// The player the active AI graph controls; null when no graph is active, which makes
    /// BuildNodeCache stop before touching any cache.
    /// </summary>
    public static PlayerInstance Player
    {
        get { return AIGraph.Active != null ? AIGraph.Active.Player : null; }
    }

    public static PlayerInstance Enemy
    {
        // Picks whichever of Player1 and Player2 is not the AI player, so only two sides are ever
        // considered; null when no graph is active.
        get { return AIGraph.Active != null ? (GameController.Current.Player1 != Player ? GameController.Current.Player1 : GameController.Current.Player2) : null; }
    }

    public static List<CreatureInstance> ActiveCreatures
    {
        get
        {
            // Only the AI player's creatures flagged IsActiveAI; ToList builds a new list on each
            // read, so changing it does not change Player.ActiveCreatures.
            return Player.ActiveCreatures.Where(c => c.IsActiveAI).ToList();
        }
    }

    /// <summary>
    /// Set by FindAttackActions when a grand magic action yields at least one attack option, and
    /// reset to false at the start of BuildNodeCache.
    /// </summary>
    private static bool _hasGrandMagicActions = false;
    public static bool HasGrandMagicActions
    {
        get { return _hasGrandMagicActions; }
    }

    public static List<CreatureInstance> InactiveCreatures
    {
        get
        {
            // The complement of ActiveCreatures; BuildNodeCache gives these creatures move nodes
            // only from a move zone in their AI creature data.
            return Player.ActiveCreatures.Where(c => !c.IsActiveAI).ToList();
        }
    }

    public static List<CreatureInstance> EnemyCreatures
    {
        get
        {
            // Unlike ActiveCreatures, enemy creatures are not filtered by IsActiveAI.
            return Enemy.ActiveCreatures;
        }
    }

    public static AIWeight Weights
    {
        // Falls back to a new AIWeight so callers still get an object when no graph is active.
        get { return AIGraph.Active != null ? AIGraph.Active.Weights : new AIWeight(); }
    }
    #endregion

    #region Nodes

    /// <summary>
    /// Calculate nodes.
    /// </summary>
    public static IEnumerator BuildNodeCache()
    {
        // Both sides are required because the target loop below checks every creature on either
        // side.
        if (Player == null || Enemy == null)
            yield break;

        // Every cache is cleared before rebuilding so entries from a previous build cannot mix in;
        // _creatureMoveWeights is only refilled later by FindMovementActions.
        _moveNodes.Clear();
        _actionNodes.Clear();
        _creatureMoveWeights.Clear();
        _hasGrandMagicActions = false;
        // Holds the AI's active creatures followed by all enemy creatures; the same list serves as
        // both the acting creatures and the possible targets.
        List<CreatureInstance> creatures = new List<CreatureInstance>();
        creatures.AddRange(ActiveCreatures);
        creatures.AddRange(EnemyCreatures);

        // Starts a time slice; whenever CheckYieldTime reports 16 ms spent, the coroutine yields
        // one frame and restarts the slice, so a large board is processed over several frames.
        ResetYieldTime();
        foreach (CreatureInstance creature in creatures)
        {
            // Killed, zero-hitpoint or unplaced creatures get no cache entry, so the cache getters
            // return empty lists for them.
            if (creature.State == UnitState.Killed || creature.Hitpoints == 0 || creature.Node == null)
                continue;

            if (CheckYieldTime())
            {
                yield return null;
                ResetYieldTime();
            }

            List<NavNode> moveNodes = creature.MoveNodes;

            // Move nodes are cached before the action check, so a creature that cannot act still
            // has movement options.
            _moveNodes.Add(creature, moveNodes);

            // A creature failing CanPerformAction(null) keeps its move nodes but gets no action
            // entries; each action is checked again individually below.
            if (!creature.CanPerformAction(null))
                continue;

            // Gathers regular actions, the default action, the grand magic action only while
            // available, and non-null magic items.
            List<ActionInstance> actions = new List<ActionInstance>(creature.Actions);
            if (creature.DefaultAction != null)
                actions.Add(creature.DefaultAction);

            if (creature.GrandMagicAction != null && creature.GrandMagicAction.IsAvailable)
                actions.Add(creature.GrandMagicAction);

            if (creature.MagicItems != null)
            {
                foreach (ActionInstance action in creature.MagicItems)
                {
                    if (action != null)
                        actions.Add(action);
                }
            }

            foreach (ActionInstance action in actions)
            {
                if (action == null || !action.IsAvailable || !creature.CanPerformAction(action))
                    continue;

                // An AI creature that has already moved this turn drops actions whose data does
                // not allow use after moving.
                if (creature.Player.IsAI && creature.HasMoved && !action.Data.AICanPerformAfterMove)
                    continue;

                // A set, so a node is stored once however many times it is reached; each target
                // creature contributes its own node.
                HashSet<NavNode> actionNodes = new HashSet<NavNode>();
                foreach (CreatureInstance target in creatures)
                {
                    if (target.Node != null && CanTarget(action, target))
                    {
                        int distance = creature.Node.DistanceTo(target.Node);
                        // Reach is estimated as move range plus action range from the current
                        // node, e.g. MoveRange 3 and CurrentRange 2 keep targets up to 5 away; the
                        // exact firing node is chosen later by GetActionFromNodes.
                        if (distance <= creature.MoveRange + action.CurrentRange)
                            actionNodes.Add(target.Node);
                    }
                    if (CheckYieldTime())
                    {
                        yield return null;
                        ResetYieldTime();
                    }
                }

                if (CheckYieldTime())
                {
                    yield return null;
                    ResetYieldTime();
                }

                // Stored even when empty, so a lookup for this action returns its own empty list.
                _actionNodes.Add(action, actionNodes.ToList());
            }
        }

        NavGrid grid = GameController.Current.Level.NavGrid;
        // Second pass: AI creatures that are not active get move nodes only from the node ids of
        // their move zone; ids with no matching grid node are skipped.
        creatures = InactiveCreatures;
        foreach (CreatureInstance creature in creatures)
        {
            AICreatureData data = AIGraph.Active.GetCreatureData(creature.SpawnID);
            if (data == null || !data.HasMoveZone)
                continue;

            List<NavNode> nodes = new List<NavNode>();
            foreach (var id in data.NavNodeIds)
            {
                NavNode node = grid.GetNode(id);
                if (node != null)
                    nodes.Add(node);
            }

            _moveNodes.Add(creature, nodes);
        }
    }

    /// <summary>
    /// Returns the cached list of nodes in move range that the creature can move to.
    /// </summary>
    public static List<NavNode> GetCachedMoveNodes(CreatureInstance creature)
    {
        // Returns the cached list itself, so anything the caller adds stays in the cache until the
        // next BuildNodeCache.
        if (_moveNodes == null || !_moveNodes.ContainsKey(creature))
            return new List<NavNode>();
        return _moveNodes[creature];
    }

    /// <summary>
    /// Returns the cached list of nodes in move and action range for the given action from current position.
    /// </summary>
    public static List<NavNode> GetCachedActionNodes(ActionInstance action)
    {
        // An action missing from the cache, e.g. one whose owner was dead or could not act during
        // the build, reaches no nodes.
        if (_actionNodes == null || !_actionNodes.ContainsKey(action))
            return new List<NavNode>();
        return _actionNodes[action];
    }

    /// <summary>
    /// Returns the default weight for the given creature.
    /// </summary>
    public static int GetDefaultMoveWeight(CreatureInstance creature)
    {
        // -1000 marks a creature whose stay-in-place weight has not yet been recorded by
        // FindMovementActions.
        if (_creatureMoveWeights == null || !_creatureMoveWeights.ContainsKey(creature))
            return -1000;
        return _creatureMoveWeights[creature];
    }
    #endregion

    #region Creatures

    /// <summary>
    /// Returns the list of creatures belonging to the given player.
    /// </summary>
    public static List<CreatureInstance> GetPlayerCreatures(PlayerInstance player)
    {
        // Any player other than the AI player is treated as the enemy, and only IsActiveAI
        // creatures count on the AI side.
        return player == Player ? ActiveCreatures : EnemyCreatures;
    }

    /// <summary>
    /// Returns if the given action can target the creature.
    /// </summary>
    public static bool CanTarget(ActionInstance action, CreatureInstance creature)
    {
        // Builds the flags that describe the creature relative to the action, then intersects them
        // with the action's allowed targets; allied versus enemy is judged from the AI player's
        // side, not from the action owner's.
        ActionTargets targets = 0;
        // The owner only ever counts as Self, never also as an allied wizard, spellcaster or
        // monster.
        if (creature == action.Owner)
            targets |= ActionTargets.Self;

        else if (creature.Player == Player)
        {
            // A creature can carry several flags at once, e.g. a wizard that is also a
            // spellcaster.
            targets |= creature.IsWizard ? ActionTargets.AlliedWizard : 0;
            targets |= creature.IsSpellcaster ? ActionTargets.AlliedSpellcaster : 0;
            targets |= creature.IsMonster ? ActionTargets.AlliedMonster : 0;
        }
        else
        {
            targets |= creature.IsWizard ? ActionTargets.EnemyWizard : 0;
            targets |= creature.IsSpellcaster ? ActionTargets.EnemySpellcaster : 0;
            targets |= creature.IsMonster ? ActionTargets.EnemyMonster : 0;
        }
        // One shared flag is enough, e.g. an action allowing EnemyMonster can hit an enemy that is
        // both monster and spellcaster.
        return (action.Data.Targets & targets) != 0;
    }

    public static bool IsAttackAction(ActionInstance action)
    {
        // Vortex actions count as attacks only when their vortex type is Harm or Hex.
        if (action.Data.Type == ActionType.Harm || action.Data.Type == ActionType.Hex)
            return true;
        if (action.Data.Type == ActionType.Vortex)
            return action.Data.VortexType == VortexType.Harm || action.Data.VortexType == VortexType.Hex;
        return false;
    }

    /// <summary>
    /// Calculates the chance that the given action deals at least the given damage to the creature.
    /// </summary>
    public static float GetActionDamageChance(ActionInstance action, CreatureInstance creature, int damage = 1)
    {
        if (!CanTarget(action, creature))
            return 0f;

        // Despite its name, chance first holds the summed flat damage of the direct damage
        // effects, computed with a dice roll of 0.
        int chance = 0;
        List<EffectAction> effects;
        if (action.Data.Effect != null)
        {
            effects = GetDirectEffectActions(action.Data.Effect, EffectActionType.Damage);
            if (effects.Count > 0)
            {
                foreach (EffectActionDamage effect in effects)
                {
                    chance += GetDamage(action, effect, creature, 0);
                }

                // Return max weight if we think we can kill with this
                if (chance >= damage)
                    return 5f / 6f;

                // Check if a high dice roll would kill 
                int remaining = damage - chance;
                // When the flat damage already reaches the target the result is 5/6; otherwise one
                // d6 must cover the rest, e.g. damage 5 and flat 1 leave 4, giving (7-4)/6 = 0.5.
                // More than 6 short falls through.
                if (remaining <= 6)
                    return (7 - remaining) / 6f;
            }
        }

        // Reached when there are no direct damage effects or the main effect falls more than 6
        // short; if flat damage plus a roll of 6 plus irresistible damage reaches the target, the
        // result is 1/6.
        if (action.Data.IrresistableEffect != null)
        {
            effects = GetDirectEffectActions(action.Data.IrresistableEffect, EffectActionType.Damage);
            if (effects.Count > 0)
            {
                int irrChance = 0;
                foreach (EffectActionDamage effect in effects)
                {
                    irrChance += GetDamage(action, effect, creature, 0);
                }

                if (chance + 6 + irrChance >= damage)
                {
                    return 1f / 6f;
                }
            }
        }

        return 0f;
    }

    /// <summary>
    /// Returns a flat list of the direct actions on the given data of the given type.
    /// </summary>
    public static List<EffectAction> GetDirectEffectActions(ActionEffectData data, EffectActionType type)
    {
        // Only the top-level direct actions are scanned; a null DirectActions gives an empty list.
        List<EffectAction> actions = new List<EffectAction>();
        if (data.DirectActions != null)
        {
            foreach (EffectAction effectAction in data.DirectActions)
            {
                if (effectAction.Type == type)
                    actions.Add(effectAction);
            }
        }
        return actions;
    }

    /// <summary>
    /// Returns the averaged chance that the given creature takes the given damage on the node from the ready harm actions of all enemies.
    /// </summary>
    public static float GetNodeDamageChance(CreatureInstance creature, NavNode node, int damage)
    {
        // Attackers are taken from the opposite side of the creature, whichever side it is on.
        PlayerInstance enemy = creature.Player == Player ? Enemy : Player;
        List<CreatureInstance> enemyCreatures = GetPlayerCreatures(enemy);

        List<ActionInstance> actions = new List<ActionInstance>();
        foreach (CreatureInstance enemyCreature in enemyCreatures)
        {
            List<ActionInstance> eActions = new List<ActionInstance>(enemyCreature.Actions);
            if (enemyCreature.DefaultAction != null)
                eActions.Add(enemyCreature.DefaultAction);
            foreach (ActionInstance action in eActions)
            {
                if (action == null)
                    continue;

                // Only Harm actions that are ready now and whose cached target nodes include this
                // node count; nodes are cached only where a targetable creature stood during
                // BuildNodeCache.
                if (action.IsReady && action.Data.Type == ActionType.Harm && GetCachedActionNodes(action).Contains(node))
                    actions.Add(action);
            }
        }

        if (actions.Count == 0)
            return 0f;

        float chance = 0f;
        // The needed damage is split across the attackers and rounded up, e.g. 5 damage over 2
        // actions asks 3 of each.
        int dice = Mathf.CeilToInt((float)damage / (float)actions.Count);
        foreach (ActionInstance action in actions)
        {
            chance += GetActionDamageChance(action, creature, dice);
        }

        // The summed chances are divided by count times 6, e.g. two actions at 0.5 each give 1.0 /
        // 12, about 0.083.
        return chance / (actions.Count * 6);
    }

    /// <summary>
    /// Calculates the damage value for the given action on the given target using the optionally given dice value.
    /// </summary>
    public static int GetDamage(ActionInstance action, EffectActionDamage effect, CreatureInstance target, int dice)
    {
        // Effects flagged OverrideTargets contribute no damage to the estimate.
        if (effect.OverrideTargets)
            return 0;

        // A non-zero override replaces the action's strength.
        int damageValue = effect.OverrideDamageValue != 0 ? effect.OverrideDamageValue : action.Strength;
        int damage = dice + action.Owner.Skill + damageValue;

        if (action.HasModifier(ActionModifier.IgnoreDefense))
            return damage;

        // Defence is subtracted unless the action ignores it, e.g. dice 0, Skill 2, Strength 3 and
        // defence 1 give 4; the result can be zero or negative.
        damage -= target.GetDefence(action);
        return damage;
    }
    #endregion

    #region Targeting

    /// <summary>
    /// Returns a list of nodes around the target node in range of the action splash effects.
    /// </summary>
    public static List<NavNode> GetSplashNodes(NavNode targetNode, int splashRange)
    {
        // A range of 0 or less means no splash; otherwise neighbours are gathered over attackable
        // links.
        if (splashRange > 0)
            return targetNode.GetNeighboursInRange(splashRange, NavLinkFlag.Attackable, NavNodeType.None);
        return new List<NavNode>();
    }

    /// <summary>
    /// Returns all possible target nodes of the given action on the given target node.
    /// </summary>
    public static List<NavNode> GetTargetNodes(ActionInstance action, NavNode impactNode, NavNode fromNode)
    {
        // The pattern decides which nodes one impact affects; fromNode matters only for Cone.
        switch (action.Data.Pattern)
        {
            case ActionPattern.Single:
                return new List<NavNode>() { impactNode };
            case ActionPattern.Adjacent:
                // Adjacent collects neighbours within PatternRange over walkable links.
                return impactNode.GetNeighboursInRange(action.Data.PatternRange, NavLinkFlag.Walkable, NavNodeType.None);
            case ActionPattern.Linear:
            case ActionPattern.Diagonal:
            case ActionPattern.LinearAndDiagonal:
                // The direction flags are combined, so LinearAndDiagonal covers all eight
                // directions.
                NavLocalDirection direction = 0;
                if (action.Data.Pattern == ActionPattern.Linear || action.Data.Pattern == ActionPattern.LinearAndDiagonal)
                    direction = NavLocalDirection.ZPluss | NavLocalDirection.ZMinus | NavLocalDirection.XPluss | NavLocalDirection.XMinus;
                if (action.Data.Pattern == ActionPattern.Diagonal || action.Data.Pattern == ActionPattern.LinearAndDiagonal)
                    direction |= NavLocalDirection.ZPlussXPluss | NavLocalDirection.ZPlussXMinus | NavLocalDirection.ZMinusXPluss | NavLocalDirection.ZMinusXMinus;
                return impactNode.GetNeighboursInDirection(direction, action.Data.PatternRange, NavLinkFlag.Walkable, NavNodeType.None);
            case ActionPattern.Cone:
                // With the impact on the attacker's own node the cone has no direction, so it hits
                // nothing.
                if (impactNode == fromNode)
                    return new List<NavNode>();
                // The direction is flattened to the ground plane so height differences do not
                // change the angle test.
                Vector3 dir = impactNode.transform.position - fromNode.transform.position;
                dir.y = 0;
                dir.Normalize();
                float coneAngle = action.Data.ConeAngle * 0.51f; // Dubble margin of error, otherwise target on going through center line could get excluded by a very small margin      

                List<NavNode> nodes = new List<NavNode>();
                List<CreatureInstance> creatures = GameInstance.Current.Creatures;
                // Membership is tested against creature positions, not grid nodes, so only
                // occupied nodes are returned, plus the impact node inserted first.
                foreach (CreatureInstance creature in creatures)
                {
                    if (creature.Node == impactNode)
                        continue;

                    // Distance is in world units from the impact node to the creature and is
                    // compared directly with PatternRange.
                    float distance = Vector3.Distance(impactNode.transform.position, creature.transform.position);
                    if (distance > action.Data.PatternRange)
                        continue;

                    Vector3 cdir = creature.Node.transform.position - impactNode.transform.position;
                    cdir.y = 0;
                    cdir.Normalize();
                    if (Vector3.Angle(dir, cdir) <= coneAngle)
                        nodes.Add(creature.Node);
                }
                nodes.Insert(0, impactNode);
                return nodes;
            case ActionPattern.Arena:
                // Returns the arena's own node list; an impact node without an arena falls through
                // to an empty list.
                if (impactNode.Arena != null)
                    return impactNode.Arena.Nodes;
                break;
        }
        return new List<NavNode>();
    }

    /// <summary>
    /// Returns the highest total weight of actions in the graph
    /// </summary>
    public static int GetHighestWeight(AIActionType type)
    {
        // Reads the first entry of the graph's list for the type, and for moves the first one that
        // is not the current node; any other type, or an empty list, gives int.MinValue.
        AIAction action = null;
        switch (type)
        {
            case AIActionType.Attack:
                action = AIGraph.Active.AttackActions.FirstOrDefault();
                break;
            case AIActionType.Augment:
                action = AIGraph.Active.AugmentActions.FirstOrDefault();
                break;
            case AIActionType.Move:
                action = AIGraph.Active.MoveActions.FirstOrDefault(a => !a.IsCurrentNode);
                break;
        }
        return action != null ? action.TotalWeight : int.MinValue;
    }

    /// <summary>
    /// Returns all possible from nodes for the given action and target, includes the creatures current position and all nodes in range of the action the creature can move to.
    /// </summary>
    public static List<NavNode> GetActionFromNodes(ActionInstance action, NavNode target)
    {
        List<NavNode> actionNodes = new List<NavNode>();
        // For Local or Direct targeting the current node is always a candidate, without the range
        // and validity checks below.
        if (action.Data.Targeting.IsSet(ActionTargeting.Local) || action.Data.Targeting.IsSet(ActionTargeting.Direct))
            actionNodes.Add(action.Owner.Node);

        List<NavNode> nodesInRange = target.GetNeighboursInRange(action.CurrentRange, NavNodeType.None);
        // Drops nodes the owner cannot occupy, except the one it already stands on.
        nodesInRange.RemoveAll(n => !action.Owner.CanStandOn(n) && n != action.Owner.Node);

        List<NavNode> moveNodes = GetCachedMoveNodes(action.Owner);
        foreach (NavNode node in nodesInRange)
        {
            // A node qualifies only if the owner already stands there or the move cache says it
            // can reach it, and the action accepts the target from there.
            if (node == action.Owner.Node || moveNodes.Contains(node))
            {
                if (action.IsValidTarget(target, node))
                    actionNodes.Add(node);
            }
        }

        return actionNodes;
    }

    /// <summary>
    /// Returns the max attack range for a given creature using all its actions.
    /// This is a bruteforce approach, but good enough since there is only a few enemies in a normal level / encounter
    /// </summary>
    public static int GetMaxAttackRange(CreatureInstance creature)
    {
        // Starts at 1, so a creature with no attack actions still reports a reach of 1.
        int range = 1;

        List<ActionInstance> actions = new List<ActionInstance>(creature.Actions);
        if (creature.DefaultAction != null)
            actions.Add(creature.DefaultAction);
        if (creature.MagicItems != null)
            actions.AddRange(creature.MagicItems);
        if (creature.GrandMagicAction != null)
            actions.Add(creature.GrandMagicAction);
        foreach (ActionInstance action in actions)
        {
            if (action == null || !IsAttackAction(action))
                continue;
            // Uses the base Range, not the CurrentRange that the node cache uses.
            range = Mathf.Max(range, action.Range);
        }
        return range;
    }
    #endregion

    #region Actions

    /// <summary>
    /// Finds all the possible attack actions that the given creature can perform.
    /// </summary>
    public static List<AIAttackAction> FindAttackActions(CreatureInstance creature)
    {
        if (!creature.CanPerformAction(null) || creature.Hitpoints == 0)
            return new List<AIAttackAction>();

        List<AIAttackAction> actions = new List<AIAttackAction>();
        List<ActionInstance> creatureActions = new List<ActionInstance>(creature.Actions);
        if (creature.DefaultAction != null)
            creatureActions.Add(creature.DefaultAction);
        if (creature.GrandMagicAction != null)
            creatureActions.Add(creature.GrandMagicAction);
        if (creature.MagicItems != null)
        {
            foreach (ActionInstance action in creature.MagicItems)
            {
                if (action != null)
                    creatureActions.Add(action);
            }
        }

        foreach (ActionInstance action in creatureActions)
        {
            // The AI's own actions must be ready now, while enemy actions ready within one turn
            // also count, so they are included as threats.
            int maxTurns = creature.Player == Player ? 0 : 1;
            // Actions costing more than the owning player's current power are skipped.
            if (action == null || action.ReadyInTurns > maxTurns || !IsAttackAction(action) || action.Cost > creature.Player.Power)
                continue;

            // Local actions yield one option per reachable node with the creature itself as
            // target; the current node is appended to the cached move list itself.
            if (action.Data.Targeting == ActionTargeting.Local)
            {
                List<NavNode> moveNodes = GetCachedMoveNodes(creature);
                if (!moveNodes.Contains(creature.Node))
                    moveNodes.Add(creature.Node);

                foreach (NavNode node in moveNodes)
                    actions.Add(new AIAttackAction(action, node, creature));
            }
            else
            {
                List<NavNode> targetNodes = GetCachedActionNodes(action);
                if (targetNodes.Count == 0)
                    continue;

                foreach (NavNode node in targetNodes)
                {
                    // The target is read from whatever unit stands on the cached node now and is
                    // checked again against the action.
                    CreatureInstance target = node.Unit as CreatureInstance;
                    if (target == null || !CanTarget(action, target))
                        continue;

                    // Find moveNode for the target
                    List<NavNode> fromNodes = GetActionFromNodes(action, node).ToList();
                    foreach (NavNode fromNode in fromNodes)
                    {
                        // Each candidate firing node must lie within CurrentRange of the target.
                        if (fromNode.DistanceTo(target.Node) > action.CurrentRange)
                            continue;
                        
                        // Moving before acting is allowed only for actions whose data permits it.
                        if (fromNode != creature.Node && !action.Data.AICanPerformAfterMove)
                            continue;

                        actions.Add(new AIAttackAction(action, fromNode, target));

                        if (action == creature.GrandMagicAction)
                            _hasGrandMagicActions = true;
                    }
                }
            }
        }
        return actions;
    }

    /// <summary>
    /// Finds all possible augment actions that the given creature can perform.
    /// </summary>
    public static List<AIAugmentAction> FindAugmentActions(CreatureInstance creature)
    {
        if (!creature.CanPerformAction(null) || creature.Hitpoints == 0)
            return new List<AIAugmentAction>();

        List<AIAugmentAction> actions = new List<AIAugmentAction>();
        // Augment targets come from the creature's own side, and the action needs AlliedMonster,
        // Self or EnemyWizard among its target flags.
        IList<CreatureInstance> targetCreatures = creature.Player == Player ? Player.ActiveCreatures : Enemy.ActiveCreatures;
        List<ActionInstance> creatureActions = new List<ActionInstance>(creature.Actions);
        if (creature.DefaultAction != null)
            creatureActions.Add(creature.DefaultAction);

        foreach (ActionInstance action in creatureActions)
        {
            // Same readiness rule as attacks: ready now for the AI, within one turn for the enemy.
            int maxTurns = creature.Player == Player ? 0 : 1;
            if (action == null || action.ReadyInTurns > maxTurns || action.Data.Type != ActionType.Augment || (!action.Data.Targets.IsSet(ActionTargets.AlliedMonster) && !action.Data.Targets.IsSet(ActionTargets.Self) && !action.Data.Targets.IsSet(ActionTargets.EnemyWizard)))
                continue;

            if (action.Data.Targeting == ActionTargeting.Local)
            {
                // Local augments yield one option per cached move node; this method does not add
                // the current node itself.
                List<NavNode> moveNodes = GetCachedMoveNodes(creature);
                foreach (NavNode node in moveNodes)
                {
                    actions.Add(new AIAugmentAction(creature, action, node));
                }
            }
            else
            {
                List<NavNode> targetNodes = GetCachedActionNodes(action);
                if (targetNodes.Count == 0)
                    continue;

                foreach (CreatureInstance target in targetCreatures)
                {
                    // Uses the action's own CanTarget rather than AIUtil.CanTarget, on top of the
                    // cached node check.
                    if (!targetNodes.Contains(target.Node) || !action.CanTarget(target))
                        continue;

                    // Find moveNode for the target
                    List<NavNode> fromNodes = GetActionFromNodes(action, target.Node);
                    foreach (NavNode fromNode in fromNodes)
                        actions.Add(new AIAugmentAction(target, action, fromNode));
                }
            }
        }
        return actions;
    }

    /// <summary>
    /// Calculates all possible movement actions based on the move nodes of hte creature.
    /// </summary>
    public static List<AIMoveAction> FindMovementActions(CreatureInstance creature)
    {
        List<AIMoveAction> actions = new List<AIMoveAction>();
        if (creature.Hitpoints == 0)
            return actions;
        List<NavNode> moveNodes = GetCachedMoveNodes(creature);
        foreach (NavNode node in moveNodes)
        {
            // Null entries in the move cache are skipped.
            if (node == null)
                continue;
            AIMoveAction moveAction = new AIMoveAction(creature, node);
            actions.Add(moveAction);
        }
        // The weight of staying on the current node is computed and recorded for
        // GetDefaultMoveWeight but not returned as an option; Dictionary.Add throws on a repeat,
        // so call this once per creature per build.
        AIMoveAction cNodeAction = new AIMoveAction(creature, creature.Node);
        cNodeAction.CalculateWeight();
        _creatureMoveWeights.Add(creature, cNodeAction.TotalWeight);
        return actions;
    }
    #endregion

    #region Status

    /// <summary>
    /// Finds closest enemy of the given creature and the distance to that enemy.
    /// </summary>
    public static void FindClosestEnemy(CreatureInstance creture, NavNode fromNode, out CreatureInstance closest, out int distance)
    {
        // Only the creature's player is used to choose the side to search.
        FindClosestEnemy(creture.Player, fromNode, out closest, out distance);
    }

    /// <summary>
    /// Finds closest enemy of the given node and the distance to that enemy.
    /// </summary>
    public static void FindClosestEnemy(PlayerInstance player, NavNode node, out CreatureInstance closest, out int distance)
    {
        PlayerInstance enemy = player == Player ? Enemy : Player;
        List<CreatureInstance> enemyCreatures = GetPlayerCreatures(enemy);
        // With no living enemies the results stay null and int.MaxValue.
        distance = int.MaxValue;
        closest = null;

        foreach (CreatureInstance creature in enemyCreatures)
        {
            // Only the Killed state is skipped; zero hitpoints alone do not exclude a creature.
            if (creature.State == UnitState.Killed)
                continue;
            int d = node.DistanceTo(creature.Node);
            if (d < distance)
            {
                distance = d;
                closest = creature;
            }
        }
    }

    /// <summary>
    /// Calculates the chance in percent that the given creature would die if all enemy actions that can reach it split its hitpoints and shield between them.
    /// </summary>
    public static int CalculateDeathChance(CreatureInstance creature)
    {
        PlayerInstance enemy = creature.Player == Player ? Enemy : Player;
        List<CreatureInstance> enemyCreatures = GetPlayerCreatures(enemy);

        List<ActionInstance> actions = new List<ActionInstance>();
        foreach (CreatureInstance enemyCreature in enemyCreatures)
        {
            List<ActionInstance> eActions = new List<ActionInstance>(enemyCreature.Actions);
            if (enemyCreature.DefaultAction != null)
                eActions.Add(enemyCreature.DefaultAction);
            foreach (ActionInstance action in eActions)
            {
                // Counts enemy actions ready within one turn that may target enemy monsters or
                // wizards and whose cached target nodes include the creature's node.
                if (action == null || action.ReadyInTurns > 1 || (!action.Data.Targets.IsSet(ActionTargets.EnemyMonster) && !action.Data.Targets.IsSet(ActionTargets.EnemyWizard)))
                    continue;

                List<NavNode> targetNodes = GetCachedActionNodes(action);
                if (!targetNodes.Contains(creature.Node))
                    continue;

                actions.Add(action);
            }
        }

        if (actions.Count == 0)
            return 0;

        // Hitpoints plus shield are split with integer division, e.g. 7 hitpoints and 0 shield
        // over 2 actions give 3 per action.
        int damage = (creature.Hitpoints + creature.Shield) / actions.Count;
        float chance = 0f;
        foreach (ActionInstance action in actions)
        {
            float actionChance = GetActionDamageChance(action, creature, damage);
            // Averages the per-action chances before converting to a rounded percent, e.g. chances
            // 0.5 and 5/6 average about 0.667 and give 67.
            chance += actionChance / actions.Count;
        }

        return Mathf.RoundToInt(chance * 100f);
    }
    #endregion

    #region Private

    /// <summary>
    /// Real-time start of the current BuildNodeCache slice, set by ResetYieldTime.
    /// </summary>
    private static float _yieldTime;
    private static readonly Dictionary<CreatureInstance, List<NavNode>> _moveNodes = new Dictionary<CreatureInstance, List<NavNode>>();
    private static readonly Dictionary<ActionInstance, List<NavNode>> _actionNodes = new Dictionary<ActionInstance, List<NavNode>>();
    private static readonly Dictionary<CreatureInstance, int> _creatureMoveWeights = new Dictionary<CreatureInstance, int>();

    private static void ResetYieldTime()
    {
        _yieldTime = Time.realtimeSinceStartup;
    }

    private static bool CheckYieldTime()
    {
        // True once 16 ms of real time have passed; realtimeSinceStartup is not affected by
        // Time.timeScale.
        return (Time.realtimeSinceStartup - _yieldTime) >= 0.016f;
    }
    #endregion
}
