using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.Linq;
using Object = UnityEngine.Object;

/// <summary>
/// Single creature stats for the gameplay
/// </summary>
public class CreatureStats
{
    /// <summary>
    /// One reward record per killed enemy. FirstKillBonusGold stays 0 unless the killer is a wizard
    /// scoring a first kill in the current scenario.
    /// </summary>
    public class KillEntry
    {
        public CreatureInstanceRef Creature;
        public int KillBonusGold;
        public int FirstKillBonusGold;
    }

    private readonly List<KillEntry> _killsTable;
    private int _levelCompletedBonusGold;
    
    /// <summary>
    /// Creates instance for specific creature
    /// </summary>
    /// <param name="creature">Creature</param>
    public CreatureStats(CreatureInstance creature)
    {
        Creature = new CreatureInstanceRef(creature);
        _killsTable = new List<KillEntry>();
    }

    /// <summary>
    /// Creates instance from IO data
    /// </summary>
    /// <param name="io">IO data</param>
    public CreatureStats(IOCreatureStats io)
    {
        Creature = new CreatureInstanceRef(io.Creature);
        _killsTable = new List<KillEntry>();

        // Kill entries are restored in saved order, and duplicates in the IO data are not filtered
        // here.
        foreach (IOCreatureStats.KillEntry ioEntry in io.Kills)
        {
            KillEntry entry = new KillEntry()
            {
                Creature = new CreatureInstanceRef(ioEntry.Creature),
                KillBonusGold = ioEntry.KillBonusGold,
                FirstKillBonusGold = ioEntry.FirstKillBonusGold
            };

            _killsTable.Add(entry);
        }

        // This goes through the property, whose setter stores the raw value. A killed creature
        // keeps the stored amount but reads back 0.
        LevelCompletedBonusGold = io.LevelCompletedBonusGold;
    }
    
    /// <summary>
    /// Belonging creature
    /// </summary>
    public CreatureInstanceRef Creature
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Enemies that has been killed by the creature
    /// </summary>        
    public ReadOnlyCollection<KillEntry> Kills
    {
        get
        {
            return _killsTable.AsReadOnly();
        }
    }

    /// <summary>
    /// Gets the total kill rewards
    /// </summary>
    public int TotalKillBonusGold
    {
        get
        {
            int total = _killsTable.Sum(e => { return e.KillBonusGold; });
            return total;
        }
    }

    /// <summary>
    /// Gets the total first kill bonus
    /// </summary>
    public int TotalFirstKillBonusGold
    {
        get
        {
			// A killed creature forfeits every first kill bonus it earned. The entries keep their
			// amounts and only the total reads 0.
			if (Creature != null && Creature.IsKilled)
			{
				return 0;
			}
			
			int total = _killsTable.Sum(e => { return e.FirstKillBonusGold; });
            return total;
        }
    }

    /// <summary>
    /// Level completed gold bonus
    /// </summary>
    public int LevelCompletedBonusGold
    {
        get
        {
			if (Creature != null && Creature.IsKilled)
			{
				return 0;
			}

			return _levelCompletedBonusGold;
        }
		set
		{
			_levelCompletedBonusGold = value;
		}
    }

    /// <summary>
    /// Gets the kill entry
    /// </summary>
    /// <param name="creature">Creature to look for in kills</param>
    /// <returns>Kill entry or null</returns>
    public KillEntry GetKillEntry(CreatureInstance creature)
    {
        // Matches by instance ID, so creature must not be null.
        return _killsTable.FirstOrDefault(e => { return e.Creature.InstanceID == creature.InstanceID; });
    }

    /// <summary>
    /// Called when some creature has been killed
    /// </summary>
    /// <param name="killedCreature">Killed creature</param>
    public void OnCreatureKilled(CreatureInstance killedCreature)
    {
        // Null kills, same-player kills and creatures already in the table earn nothing. The null
        // check must come first because GetKillEntry dereferences the creature.
        if (killedCreature == null ||
            killedCreature.PlayerID == Creature.PlayerID ||
            GetKillEntry(killedCreature) != null)
        {
            return;
        }

        KillEntry entry = new KillEntry()
        {
            Creature = new CreatureInstanceRef(killedCreature),
            KillBonusGold = GameVars.GetKillBonus(killedCreature, CurrencyType.Gold)
        };

        CampaignScenarioInstance scenario = CampaignScenarioInstance.Current;
        // This only reads the scenario's history and does not record the kill in the scenario.
        if (Creature.IsWizard && scenario != null && !scenario.HasKilledCreatureWithWizard(Creature, killedCreature))
        {
            entry.FirstKillBonusGold = GameVars.GetFirstKillBonus(killedCreature, CurrencyType.Gold);
        }

        _killsTable.Add(entry);
    }
}
