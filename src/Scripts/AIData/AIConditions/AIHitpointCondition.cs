/*
 * Opens when any active creature of the chosen kind has a rounded hitpoint percentage that passes
 * the comparison, or, when Value is false, when none does. IsOpen picks the player's creature list
 * by CreatureType and stops at the first creature CompareCreature accepts.
 */
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class AIHitpointCondition : AICondition
{
	/// <summary>
	/// Any value other than Wizard, Monster or SpellCaster checks all active creatures.
	/// </summary>
	[XmlAttribute("creature")]
	public AICreatureType CreatureType;

	/// <summary>
	/// Whole-number threshold compared against the rounded health percentage.
	/// </summary>
	[XmlAttribute("percent")]
	public int HitpointPercent;

	[XmlAttribute("compare")]
	public AICompareType Compare;


	public AIHitpointCondition() : base(AIConditionType.Hitpoint)
	{
	}

	public override bool IsOpen()
	{
		// Stays false for an empty list, so with no matching creatures the condition opens only
		// when Value is false.
		var result = false;

		switch (CreatureType)
		{
			case AICreatureType.Wizard:
				var wizards = Player.ActiveWizards;
				foreach (var creature in wizards)
				{
					if (!CompareCreature(creature))
						continue;

					result = true;
					break;
				}

				break;

			case AICreatureType.Monster:
				var monsters = Player.ActiveMonsters;
				foreach (var creature in monsters)
				{
					if (!CompareCreature(creature))
						continue;

					result = true;
					break;
				}

				break;

			case AICreatureType.SpellCaster:
				var spellCasters = Player.ActiveCreatures.Where(c => c.IsSpellcaster).ToList();

				foreach (var creature in spellCasters)
				{
					if (!CompareCreature(creature))
						continue;

					result = true;
					break;
				}

				break;

			default:
				foreach (var creature in Player.ActiveCreatures)
				{
					if (!CompareCreature(creature))
						continue;

					result = true;
					break;
				}

				break;
		}

		// Value inverts the test: false makes the condition open exactly when no creature matched.
		return result == Value;
	}

	private int GetHitpointPercent(CreatureInstance creature)
	{
		// For example, 7 of 30 hitpoints gives 23.33, rounded to 23.
		return Mathf.RoundToInt(creature.Hitpoints / (float)creature.MaxHitpoints * 100.0f);
	}

	private bool CompareCreature(CreatureInstance creature)
	{
		var hitpointPercent = GetHitpointPercent(creature);

		switch (Compare)
		{
			case AICompareType.Less:
				return hitpointPercent < HitpointPercent;

			case AICompareType.LessEqual:
				return hitpointPercent <= HitpointPercent;

			case AICompareType.Equal:
				return hitpointPercent == HitpointPercent;

			case AICompareType.GreaterEqual:
				return hitpointPercent >= HitpointPercent;

			case AICompareType.Greater:
				return hitpointPercent > HitpointPercent;
		}

		// An unlisted compare value never matches.
		return false;
	}
}
