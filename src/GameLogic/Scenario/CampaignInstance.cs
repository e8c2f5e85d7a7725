using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.Linq;
using Object = UnityEngine.Object;

/// <summary>
/// Instance of a campaign during the gameplay
/// </summary>
public class CampaignInstance
{
    private readonly List<CampaignScenarioInstance> _scenarios;
    
    /// <summary>
    /// Only creates instance of the class
    /// </summary>
    private CampaignInstance()
    {
        _scenarios = new List<CampaignScenarioInstance>();
    }

    /// <summary>
    /// Creates instance of specified data
    /// </summary>
    /// <param name="data">Data</param>
    public CampaignInstance(CampaignData data)
        : this()
    {
        Data = data;

        // create scenario instances
        foreach (CampaignScenarioData sd in data.Scenarios)
        {
            // Scenarios are kept in data order. GetNextScenario and GetPreviousScenario rely on
            // each scenario's 1-based Order matching its position in this list.
            CampaignScenarioInstance si = new CampaignScenarioInstance(sd)
            {
                Campaign = this
            };
             
            _scenarios.Add(si);
        }

        // set first scenario as current
        if (_scenarios.Count > 0)
        {
            CurrentScenario = _scenarios[0];
            // Only the first scenario gets an unlock state here. Later ones are unlocked through
            // UnlockNextScenario.
            CurrentScenario.IsUnlocked = Data.StartsUnlocked;
        }
    }

    /// <summary>
    /// Creates instance of specified IO object
    /// </summary>
    /// <param name="io">IO object</param>
    public CampaignInstance(IOCampaignInstance io)
        : this()
    {
        Data = GameResources.GetCampaign(io.Data.ID);
        if (Data != null)
        {
            // Works on a clone of the shared asset, so Init from save data does not alter the
            // asset other instances use.
            Data = (CampaignData)Object.Instantiate(Data);
            Data.Init(io.Data);
        }
        
        if (Data != null)
        {
            // iterate IO scenarios
            for (int i = 0; i < io.Scenarios.Count; i++)
            {
                // Saved scenarios whose DataID is absent from the campaign data are dropped. The
                // list follows the save's order, not the data's.
                IOCampaignScenarioInstance ioScenario = io.Scenarios[i];

                // find corresponding scenario data
                CampaignScenarioData data =
                    Data.Scenarios.FirstOrDefault(s => { return s.ID == ioScenario.DataID; });

                if (data != null)
                {
                    CampaignScenarioInstance instance = new CampaignScenarioInstance(data);
                    instance.Init(ioScenario);
                    instance.Campaign = this;

                    _scenarios.Add(instance);
                }
            }

            CurrentScenario = _scenarios.Find(s => { return s.Data.ID == io.CurrentScenarioID; });
            // A missing or locked saved current scenario falls back to the last unlocked one, or
            // to null when none is unlocked.
            if (CurrentScenario == null || !CurrentScenario.IsUnlocked)
            {
                CurrentScenario = _scenarios.LastOrDefault(s => { return s.IsUnlocked; });   
            }
        }
    }
    
    /// <summary>
    /// Currently played campaign.
    /// </summary>
    public static CampaignInstance Current
    {
        get;
        set;
	}

	/// <summary>
	/// Gets the data instance.
	/// </summary>
	public CampaignData Data
	{
		get;
        private set;
    }

	/// <summary>
	/// Gets the name.
	/// </summary>
	/// <value>The name.</value>
	public string Name
	{
		get { return Data.Name; }
	}

    /// <summary>
    /// Campaign order (relatively to other campaigns)
    /// </summary>
    public int Order
    {
        get
        {
            return Data.Order;
        }
    }

    /// <summary>
    /// Is the campaign unlocked
    /// </summary>
    public bool IsUnlocked
    {
        get
        {
            return true;
        }

        set
        {
            // The campaign's unlock state lives on its first scenario. With no scenarios the value
            // is dropped.
            if (_scenarios.Count > 0)
            {
                _scenarios[0].IsUnlocked = value;
            }
        }
    }
    
    /// <summary>
    /// Is the campaign completed (all scenarios has been played)
    /// </summary>
    public bool IsCompleted
    {
        get
        {
            // All returns true for an empty list, so a campaign without scenarios counts as
            // completed. The same holds for IsAllTilesExplored and HasCompletedAllFirstKillBonus.
            return _scenarios.All(s => { return s.IsCompleted; });
        }
    }

    /// <summary>
    /// Has all the tiles of campaign been explored
    /// </summary>
    public bool IsAllTilesExplored
    {
        get
        {
            return _scenarios.All(s => { return s.IsAllTilesExplored; });
        }
    }

    /// <summary>
    /// Scenarios
    /// </summary>
    public ReadOnlyCollection<CampaignScenarioInstance> Scenarios
    {
        get
        {
            return _scenarios.AsReadOnly();
        }
    }

    /// <summary>
    /// Current scenario
    /// </summary>
    public CampaignScenarioInstance CurrentScenario
    {
        get;
        set;
    }

    /// <summary>
    /// Get scenario with specific id
    /// </summary>
    /// <param name="id">Scenario id</param>
    /// <returns>Scenario or null</returns>
    public CampaignScenarioInstance GetScenario(int id)
    {
        return _scenarios.Find(s => { return s != null && s.Data.ID == id; });
    }

    /// <summary>
    /// Get next scenario 
    /// </summary>
    /// <param name="current">Current scenario. If null current scenario is used</param>
    /// <returns>Next scenario or null</returns>
    public CampaignScenarioInstance GetNextScenario(CampaignScenarioInstance current = null)
    {
        current = current ?? CurrentScenario;

	    // Orders below 1 are treated as invalid.
	    if (current == null || current.Order < 1)
        {
            return null;
        }

	    // Past the last scenario, the chain continues into the first scenario of the campaign this
	    // one unlocks. Example: with 3 scenarios, Order 3 leads there, while Order 2 returns
	    // Scenarios[2].
	    if (current.Order >= _scenarios.Count)
	    {
		    CampaignInstance unlockedCampaign = Game.GetCampaign(Data.UnlocksCampaignID);
		    if (unlockedCampaign != null)
		    {
			    return unlockedCampaign.Scenarios.FirstOrDefault();
		    }
		    return null;
        }

        // order is 1-base
        int index = current.Order - 1;      // 0-based order
        return Scenarios[index + 1];        // return next scenario
    }

    /// <summary>
    /// Get previous scenario 
    /// </summary>
    /// <param name="current">Current scenario. If null current scenario is used</param>
    /// <returns>Previous scenario or null</returns>
    public CampaignScenarioInstance GetPreviousScenario(CampaignScenarioInstance current = null)
    {
        current = current ?? CurrentScenario;
        
	    if (current == null)
        {
            return null;
        }

        int index = current.Order - 1;      // 0-based order

        // Order 1 has no predecessor. Example: Order 3 gives index 2 and returns Scenarios[1].
        if (index == -1 || index <= 0)
        {
            return null;    // invalid order
        }

        return Scenarios[index - 1];        // return previous scenario
    }

    /// <summary>
    /// Unlocks next scenario if available.
    /// </summary>
    public void UnlockNextScenario()
    {
        // When the current scenario is the last one, this can unlock the first scenario of the
        // next campaign.
        CampaignScenarioInstance next = GetNextScenario();
        if (next != null)
        {
            next.IsUnlocked = true;
        }
    }

    /// <summary>
    /// Has player completed all scenario with specific wizard and received achievement reward
    /// </summary>
    /// <param name="wizardID">Wizard ID</param>
    /// <returns>True if achievement has been rewarded</returns>
    public bool HasCompletedAllFirstKillBonus(int wizardID)
    {
        return _scenarios.All(s => { return s.HasCompletedFirstKillBonus(wizardID); });
    }

    /// <summary>
    /// Has player completed all scenario with specific wizard and received achievement reward
    /// </summary>
    /// <param name="wizard">Wizard data</param>
    /// <returns>True if achievement has been rewarded</returns>
    public bool HasCompletedAllFirstKillBonus(CreatureData wizard)
    {
        return wizard != null && this.HasCompletedAllFirstKillBonus(wizard.ID);
    }

    public bool HasFoundAllPlunderPacks()
    {
		// NOTE: Plunder packs are no longer required to have been found in order to finish campaign!
		return true;
    }
};
