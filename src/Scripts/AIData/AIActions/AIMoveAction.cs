/*
 * Scores one possible move of one creature to one nav node for the AI, and carries out the move if
 * it is chosen. IsValid rejects the move if the target is the creature's current node, if the
 * creature has zero hitpoints, or if the target is missing from the creature's cached move nodes.
 * CalculateWeight first marks moves beside enemies, or by creatures with the move-damage modifier,
 * as bad. It then runs the static scorer, which adds fulcrum, node-damage and enemy-distance
 * weights. A move whose total is at or below the default move weight is marked bad. Apply passes
 * the move to GameController and sets the success and performed flags.
 */
using System.Linq;
using UnityEngine;

public class AIMoveAction : AIAction
{
	private readonly CreatureInstance _creature;
	private readonly NavNode _targetNode;

	public AIMoveAction(CreatureInstance creature, NavNode target) : base(AIActionType.Move)
	{
		_creature = creature;
		_targetNode = target;
		Cost = 0;
	}

	public CreatureInstance Creature { get { return _creature; } }
	public NavNode TargetNode { get { return _targetNode; } }
	/// <summary>
	/// True when the target equals the creature's current node, which makes the move a no-op.
	/// </summary>
	public bool IsCurrentNode { get { return _creature.Node == _targetNode; } }


	public override bool IsValid()
	{
		if (IsCurrentNode || Creature.Hitpoints == 0)
			return false;

		// AIUtil.BuildNodeCache fills this cache in each loop of AIGraph.ApplyRoutine before move
		// actions are gathered, so validity follows the current board.
		var path = AIUtil.GetCachedMoveNodes(_creature);
		return path.Contains(_targetNode);
	}

	public override void CalculateWeight()
	{
		// ignore position for monsters with move zone
		if (!Creature.IsActiveAI)
		{
			// A creature that is not active AI and has a move zone gets a flat weight of 1 on
			// three weight types. It then skips every later test, including the enemy-adjacency
			// and move-damage checks.
			var creatureData = AIGraph.Active.GetCreatureData(Creature.SpawnID);
			if (creatureData != null && creatureData.HasMoveZone)
			{
				AddWeight(AIWeightType.MoveWeight, 1);
				AddWeight(AIWeightType.ArcaneFulcrumWeight, 1);
				AddWeight(AIWeightType.PlayerWizardDamageWeight, 1);
				return;
			}
		}

		// ignore nodes enemy units and neighbours
		var neighbours = _targetNode.GetNeighbours(NavLinkFlag.None).Where(n => n.Unit != null && n.Unit.Player != _creature.Player).ToList();
		// Because && binds tighter than ||, this reads (enemy neighbour and not a wizard stepping
		// onto a fulcrum) or has MoveDamage. A move next to enemies is bad except for a wizard
		// taking a fulcrum node, and a creature with MoveDamage gets every move marked bad.
		if (neighbours.Count > 0 && (!Creature.IsWizard || !TargetNode.Type.IsSet(NavNodeType.ArcaneFulcrum)) || _creature.HasModifier(CreatureModifier.MoveDamage))
		{
			IsBadMove = true;
			return;
		}

		CalculateWeight(this, _creature, _targetNode);
		// A move must score strictly above the creature's default move weight, or it is dropped by
		// AIGraph.RemoveBadActions.
		if (TotalWeight <= AIUtil.GetDefaultMoveWeight(Creature))
			IsBadMove = true;
	}
	
	public override bool Apply()
	{
		// If GameController.Move refuses the move, both flags stay false and the action reports
		// failure.
		if (!GameController.Move(_creature, _targetNode))
			return false;

		IsSuccessful = true;
		// AIGraph.ApplyRoutine polls IsPerformed to know when it may continue.
		IsPerformed  = true;
		return true;
	}

	//
	// Statics
	
	public static void CalculateWeight(AIAction action, CreatureInstance creature, NavNode targetNode)
	{
		// do not move wizards next to arcane fulcrums unless taking a fulcrum node
		var isWizard = creature.IsWizard;
		if (isWizard && targetNode.ArcaneFulcrum == null)
		{
			// The check covers the whole cached move set, not the target's surroundings. If any
			// reachable node holds a fulcrum, every non-fulcrum target for this wizard is bad.
			var fulcrumNodes = AIUtil.GetCachedMoveNodes(creature).Any(n => n.ArcaneFulcrum != null);
			if (fulcrumNodes)
			{
				action.IsBadMove = true;
				return;
			}
		}

		var neighbours = targetNode.GetNeighbours(NavLinkFlag.None).Where(n => n.Unit != null);
		foreach (var neighbour in neighbours)
		{
			// ignore enemies, avoid crowding next to friendlies
			var enemy = neighbour.Unit as CreatureInstance;
			// The mover itself counts as a neighbour when the target is next to its current node,
			// so it is excluded explicitly.
			if (enemy == null || enemy == creature || enemy.Player != creature.Player)
				continue;

			action.IsBadMove = true;
			return;
		}
		
		// fulcrum calc, do not calc for empty node
		if (isWizard && targetNode != creature.Node)
		{
			var fulcrums = GameInstance.Current.ArcaneFulcrums;
			if (fulcrums.Count > 0)
			{
				var fulcrumWeight = 0.0f;
				foreach (var fulcrum in fulcrums)
				{
					// A fulcrum on the target gives 1.25, above the clamp ceiling. Otherwise the
					// weight falls off linearly: MoveRange 3 and distance 3 give 1 - 3/6 = 0.5,
					// and distance 6 or more gives 0. The best value over all fulcrums is kept.
					var weight = targetNode == fulcrum.Node ? 1.25f : Mathf.Clamp(1 - (targetNode.DistanceTo(fulcrum.Node) / (creature.MoveRange * 2f)), 0, 1);
					if (weight > fulcrumWeight)
						fulcrumWeight = weight;
				}

				action.SetWeight(AIWeightType.ArcaneFulcrumWeight, fulcrumWeight);	
			}
		}

		// chance of being damaged on the target node
		var hitChance = AIUtil.GetNodeDamageChance(creature, targetNode, 1);
		if (hitChance > 0)
		{
			var nodeWeightType = AIWeightType.AIMonsterDamageWeight;
			// The wizard check comes first, so a wizard that is also a spellcaster uses the wizard
			// damage weight.
			if (isWizard)
				nodeWeightType = AIWeightType.AIWizardDamageWeight;
			else if (creature.IsSpellcaster)
				nodeWeightType = AIWeightType.AISpellcasterDamageWeight;
			
			action.AddWeight(nodeWeightType, hitChance);
		}

		//
		// move weight by distance to enemies
		//
		
		CreatureInstance closestEnemy;
		int distanceToEnemy;

		// Distance is measured from the target node, not from where the creature stands now.
		AIUtil.FindClosestEnemy(creature, targetNode, out closestEnemy, out distanceToEnemy);
		if (closestEnemy == null)
			return;

		// With no graph data for this spawn, the creature behaves as aggressive.
		var mode         = AICreatureMode.Aggressive;
		var creatureData = AIGraph.Active.GetCreatureData(creature.SpawnID);
		if (creatureData != null)
			mode = creatureData.Mode;

		var maxRange = GetMaxRange(creature);

		// don't include myself
		distanceToEnemy -= 1;

		if (mode == AICreatureMode.Passive)
		{
			// type passive -> distance = increases weight when moving away
			var weight = distanceToEnemy <= maxRange ? Mathf.Clamp01(distanceToEnemy / (float)maxRange) : 0.0f;
			action.SetWeight(AIWeightType.MoveWeight, weight);
		}
		
		// type aggressive = increases weight when moving closer
		if (mode == AICreatureMode.Aggressive)
		{
			// Here maxRange is replaced by the creature's current distance to that enemy. Being 5
			// away now with distance 2 from the target gives 1 - 2/5 = 0.6, while a target farther
			// than now scores negative.
			maxRange = creature.Node.DistanceTo(closestEnemy.Node);
			var weight = Mathf.Clamp(1 - (distanceToEnemy / (float)maxRange), -1, 1);
			action.SetWeight(AIWeightType.MoveWeight, weight);
		}

		if (mode == AICreatureMode.Neutral)
		{
			var enemies  = AIUtil.EnemyCreatures;
			if (enemies.Count == 0)
				return;

			// Share of all enemies within reach of the target: 2 of 4 gives 0.5.
			var inRange = enemies.Count(enemy => targetNode.DistanceTo(enemy.Node) <= maxRange);
			if (inRange > 0)
			{
				action.SetWeight(AIWeightType.MoveWeight, inRange / (float)enemies.Count);
				return;
			}

			int closestDistance;
			AIUtil.FindClosestEnemy(creature, creature.Node, out closestEnemy, out closestDistance);
			if (closestEnemy == null)
				return;

			// closestEnemy is now taken from the current node. The +1 undoes the earlier
			// decrement: current distance 6 and target distance 3 give (6 - 4) / 6, about 0.33.
			var weight = Mathf.Clamp((closestDistance - (distanceToEnemy + 1f)) / closestDistance, -1, 1);
			action.SetWeight(AIWeightType.MoveWeight, weight);
		}
	}

	/// <summary>
	/// Reach is at least MoveRange. Line-of-sight actions raise it to their Speed, and direct
	/// actions to MoveRange + 1. For example, MoveRange 3 with an LOS action of speed 5 gives 5.
	/// </summary>
	public static int GetMaxRange(CreatureInstance creature)
	{
		var maxRange = creature.MoveRange;
		// Copying the list lets DefaultAction be added without changing creature.Actions.
		var actions  = new System.Collections.Generic.List<ActionInstance>(creature.Actions);
		if (creature.DefaultAction != null)
			actions.Add(creature.DefaultAction);

		foreach (var action in actions)
		{
			if (action.Data.Targeting.IsSet(ActionTargeting.LOS) && action.Data.Speed > maxRange)
				maxRange = action.Data.Speed;

			if (action.Data.Targeting.IsSet(ActionTargeting.Direct) && creature.MoveRange + 1 > maxRange)
				maxRange = creature.MoveRange + 1;
		}

		return maxRange;
	}
}
