/*
 * Compares a kill or death chance with Percent. With IsSelf, the chance is the highest Killchance
 * among the graph's current attack actions whose target is of the chosen kind. Otherwise it is the
 * highest AIUtil.CalculateDeathChance among the graph player's own creatures of that kind. It is 0
 * when there is nothing to measure. AIGraph fills AttackActions before it runs the root behavior
 * each loop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

[System.Serializable]
public class AIKillChanceCondition : AICondition
{
	[XmlAttribute("percent")]
	public int Percent;

	[XmlAttribute("creature")]
	public AICreatureType CreatureType;

	[XmlAttribute("compare")]
	public AICompareType Compare;

	/// <summary>
	/// Defaults to true, so an entry without the self attribute measures this player's attacks.
	/// </summary>
	[XmlAttribute("self")]
	public bool IsSelf = true;


	public AIKillChanceCondition() : base(AIConditionType.KillChance)
	{}

	public override bool IsOpen()
	{
		var chance = GetChance();

		var result = false;
		switch (Compare)
		{
			case AICompareType.Less:
				result = chance < Percent;
				break;

			case AICompareType.LessEqual:
				result = chance <= Percent;
				break;

			case AICompareType.Equal:
				result = chance == Percent;
				break;

			case AICompareType.GreaterEqual:
				result = chance >= Percent;
				break;

			case AICompareType.Greater:
				result = chance > Percent;
				break;
		}

		return result == Value;
	}

	private int GetChance()
	{
		if (IsSelf)
		{
			List<AIAttackAction> actions;

			if (CreatureType == AICreatureType.Wizard)
			{
				actions = Graph.AttackActions.Where(a => a.Target.IsWizard).ToList();
			}                    
			else if (CreatureType == AICreatureType.Monster)            
			{
				actions = Graph.AttackActions.Where(a => a.Target.IsMonster).ToList();
			}                    
			else if (CreatureType == AICreatureType.SpellCaster)
			{
				actions = Graph.AttackActions.Where(a => a.Target.IsSpellcaster).ToList();
			}
			else // any
			{
				// The sort below builds a new list, so the order of the graph's own list is left
				// alone.
				actions = Graph.AttackActions;
			}

			// With no candidate attacks the chance is 0, which still passes Less or LessEqual
			// against any positive Percent.
			if (actions.Count == 0)
				return 0;

			// After the descending sort, the first entry holds the highest kill chance.
			actions = actions.OrderByDescending(a => a.Killchance).ToList();
			return actions[0].Killchance;
		}

		List<CreatureInstance> creatures;
		if (CreatureType == AICreatureType.Wizard)
		{
			creatures = Graph.Player.ActiveWizards;
		}
		else if (CreatureType == AICreatureType.Monster)
		{
			creatures = Graph.Player.ActiveMonsters;
		}
		else if (CreatureType == AICreatureType.SpellCaster)
		{
			creatures = Graph.Player.ActiveCreatures.Where(c => c.IsSpellcaster).ToList();
		}
		else // any
		{
			creatures = Graph.Player.ActiveCreatures;
		}

		// Starting at 0 means an empty list or all-zero chances give 0.
		var result = 0;
		foreach (var creature in creatures)
		{
			var creatureChance = AIUtil.CalculateDeathChance(creature);
			if (creatureChance > result)
				result = creatureChance;
		}

		return result;
	}
}
