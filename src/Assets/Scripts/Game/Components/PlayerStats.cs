/*
 * Holds the per-player record of each creature's stats plus drop counters, built either live from
 * a player or from its saved IO form. Creatures are tracked in one list keyed by InstanceID;
 * AddCreature and GetStats both keep it free of duplicates, and GetStats also adds a missing entry
 * on demand. The gold totals are recomputed from that list on every read, so they always reflect
 * its current contents.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerStats
{
	public PlayerStats(PlayerInstance player)
	{
		PlayerID = player.ID;
		IsLocalHuman = player.IsLocalHuman;

		// A live player starts with no creature entries and zero drops; creatures are added later
		// through AddCreature or GetStats.
		CreatureStats = new List<CreatureStats>();
	}

	public PlayerStats(IOPlayerStats io)
	{
		PlayerID = io.PlayerID;
		IsLocalHuman = io.IsLocalHuman;

		CreatureStats = new List<CreatureStats>();
		foreach (IOCreatureStats ioCreatureStats in io.CreatureStats)
		{
			CreatureStats creatureStats = new CreatureStats(ioCreatureStats);
			CreatureStats.Add(creatureStats);
		}

		NrOfDropsFound = io.NrOfDropsFound;
		NrOfDropsCollected = io.NrOfDropsCollected;
	}

	public int PlayerID { get; private set; }
	public bool IsLocalHuman { get; private set; }

	public List<CreatureStats> CreatureStats { get; private set; }

	public List<CreatureStats> WizardStats
	{
		get
		{
			// Builds a new filtered list on each read, so adding to it does not change
			// CreatureStats.
			List<CreatureStats> wizardStats = CreatureStats.FindAll(s => s.Creature.IsWizard);
			return wizardStats;
		}
	}

	// Gold bonus
	public int TotalGoldBonus
	{
		get
		{
			// Equals TotalKillBonusGold + TotalFirstKillBonusGold + LevelCompletedBonusGold,
			// summed in one pass; e.g. one creature with 10, 5 and 20 gives 35.
			int totalGoldBonus = 0;

			foreach (CreatureStats creature in CreatureStats)
			{
				totalGoldBonus += creature.TotalKillBonusGold;
				totalGoldBonus += creature.TotalFirstKillBonusGold;
				totalGoldBonus += creature.LevelCompletedBonusGold;
			}

			return totalGoldBonus;
		}
	}

	public int TotalKillBonusGold
	{
		get
		{
			return CreatureStats.Sum(creatureStats => creatureStats.TotalKillBonusGold);
		}
	}

	public int TotalFirstKillBonusGold
	{
		get
		{
			return CreatureStats.Sum(creatureStats => creatureStats.TotalFirstKillBonusGold);
		}
	}

	public int LevelCompletedBonusGold
	{
		get
		{
			return CreatureStats.Sum(creatureStats => creatureStats.LevelCompletedBonusGold);
		}
	}

	// Drops
	public int NrOfDropsFound { get; set; }
	public int NrOfDropsCollected { get; set; }

	public void AddCreature(CreatureInstance creature)
	{
		// Null creatures and ones whose InstanceID already has an entry are ignored, so calling
		// this twice for the same creature keeps one entry.
		if (creature == null || CreatureStats.Find(c => c.Creature.InstanceID == creature.InstanceID) != null)
			return;

		CreatureStats stats = new CreatureStats(creature);
		CreatureStats.Add(stats);
	}

	public CreatureStats GetStats(CreatureInstance creature)
	{
		// A creature owned by another player gets null rather than an entry in this player's list.
		if (creature == null || creature.Player.ID != PlayerID)
			return null;

		// Lookup is by InstanceID, the same key AddCreature uses, so a found entry is never
		// duplicated below.
		CreatureStats creatureStats = CreatureStats.Find(c => c.Creature.InstanceID == creature.InstanceID);
		if (creatureStats == null)
		{
			// Creature doesn't exist for some reason, add it to the list now
			creatureStats = new CreatureStats(creature);
			CreatureStats.Add(creatureStats);
		}

		return creatureStats;
	}
}
