using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Single scenario of campaign
/// </summary>
public class CampaignScenarioInstance 
{
    /// <summary>
    /// Records that a wizard, identified by data ID, killed a creature. These entries decide
    /// whether a first kill bonus is paid.
    /// </summary>
    public class KillEntry
    {
        public int WizardID;
        public CreatureInstanceRef KilledCreature;
    }

    /// <summary>
    /// Identifies an opened plunder pack by pack ID, level and spawn point.
    /// </summary>
    public class PlunderPackEntry
    {
        public int PlunderPackID;
        public int LevelID;
        public int SpawnID;
    }

    private bool _isUnlocked;
    
    /// <summary>
    /// Create instance of the scenario from specified data
    /// </summary>
    /// <param name="data">Scenario data</param>
    public CampaignScenarioInstance(CampaignScenarioData data)
    {
        // All lists start empty, so lookups never see null before Init.
        WizardKills = new List<KillEntry>();
        CompletedWithWizards = new List<int>();
        CompletedFirstKillBonusWithWizards = new List<int>();
        PlunderPacksOpened = new List<PlunderPackEntry>();

        Data = data;
    }

    /// <summary>
    /// Gets or sets current scenario (in current campaign)
    /// </summary>
    public static CampaignScenarioInstance Current
    {
        get
        {
            // Null when no campaign is current.
            return CampaignInstance.Current != null ? CampaignInstance.Current.CurrentScenario : null;
        }

        // Setting a scenario also makes its campaign current. Null, or a scenario with no
        // Campaign, clears the current campaign and stores nothing else.
        set
        {
            // NOTE: Since the scenario has to be in some campaign it will set its campaign to current also
            CampaignInstance.Current = value != null ? value.Campaign : null;
            
            // assign the scenario to current campaign 
            if (CampaignInstance.Current != null)
            {
                CampaignInstance.Current.CurrentScenario = value;
            }
        }
    }

    /// <summary>
    /// Scenario data
    /// </summary>
    public CampaignScenarioData Data
    {
        get;
        private set;
    }

    /// <summary>
    /// Is the scenario unlocked
    /// </summary>
    public bool IsUnlocked
    {
        get
        {
            return true;
        }
        set
        {
            _isUnlocked = value;
        }
    }

    /// <summary>
    /// Is the scenario completed (at least one playthroug has been successfully completed)
    /// </summary>
    public bool IsCompleted
    {
        get;
        set;
    }

    /// <summary>
    /// Have all the tiles been revealed
    /// </summary>
    public bool IsAllTilesExplored
    {
        get;
        set;
    }

    /// <summary>
    /// Campaign parent
    /// </summary>
    public CampaignInstance Campaign
    {
        get;
        set;
    }

	public int Order
	{
		// Requires Data. CampaignInstance treats this value as a 1-based position in its scenario
		// list.
		get { return Data.Order; }
	}
		
    /// <summary>
    /// Wizard creature played in the scenario
    /// </summary>
    public List<KillEntry> WizardKills
    {
        get;
        private set;
    }

    /// <summary>
    /// Wizards scenario has been completed with
    /// </summary>
    public List<int> CompletedWithWizards
    {
        get;
        private set;
    }

    /// <summary>
    /// Wizards that completed first kill bonus
    /// </summary>
    public List<int> CompletedFirstKillBonusWithWizards
    {
        get;
        private set;
    }

    /// <summary>
    /// Plunder packs that player has for so far in the scenario
    /// </summary>
    public List<PlunderPackEntry> PlunderPacksOpened
    {
        get;
        private set;
    }

    /// <summary>
    /// Initialize from IO object
    /// </summary>
    /// <param name="io">IO object</param>
    public void Init(IOCampaignScenarioInstance io)
    {
        // Meant for a freshly built instance. Kill and plunder entries are appended, not replaced,
        // so a second call duplicates them.
        IsUnlocked = io.IsUnlocked;
        IsCompleted = io.IsCompleted;
        IsAllTilesExplored = io.IsAllTilesExplored;

        foreach (IOCampaignScenarioInstance.KillEntry ioEntry in io.WizardKills)
        {
            KillEntry entry = new KillEntry()
            {
                WizardID = ioEntry.WizardID,
                KilledCreature = new CreatureInstanceRef(ioEntry.KilledCreature)
            };

            WizardKills.Add(entry);
        }

        // Copies the saved lists, so later changes do not write back into the IO object.
        CompletedWithWizards = new List<int>(io.CompletedWithWizards);
        CompletedFirstKillBonusWithWizards = new List<int>(io.FirstKillBonusCompletedWithWizards);

        foreach (IOCampaignScenarioInstance.PlunderPackEntry ioPack in io.PlunderPacksOpened)
        {
            PlunderPackEntry pack = new PlunderPackEntry()
            {
                PlunderPackID = ioPack.PlunderPackID,
                LevelID = ioPack.LevelID,
                SpawnID = ioPack.SpawnID
            };

            PlunderPacksOpened.Add(pack);
        }

    }

	/// <summary>
	/// Determines whether specific wizard has killed a specific creature.
	/// </summary>
	/// <param name="wizardID">Wizard ID.</param>
	/// <param name="creature">Creature.</param>
	public bool HasKilledCreatureWithWizard(int wizardID, CreatureInstance creature)
    {
		if (creature == null)
        {
            return false;
        }

        // Kills are tracked per wizard ID. The same creature killed by another wizard is a
        // separate entry.
        List<KillEntry> kills = WizardKills.FindAll(e => { return e.WizardID == wizardID; });

        bool found = kills.Find(
            e =>
            {
                // Creatures are matched by spawn point and data ID rather than instance ID, so a
                // match holds across saves. The same creature type at another spawn is a different
                // kill.
                return e.KilledCreature.SpawnID == creature.SpawnID &&
                       e.KilledCreature.Data.ID == creature.Data.ID;
            }) != null;

        return found;   
    }

    /// <summary>
    /// Determines whether specific wizard has killed a specific creature.
    /// </summary>
    /// <param name="wizardID">Wizard ID.</param>
    /// <param name="creature">Creature.</param>
    public bool HasKilledCreatureWithWizard(int wizardID, CreatureInstanceRef creature)
    {
        if (creature == null)
        {
            return false;
        }

        List<KillEntry> kills = WizardKills.FindAll(e => { return e.WizardID == wizardID; });

        bool found = kills.Find(
            e =>
            {
                return e.KilledCreature.SpawnID == creature.SpawnID &&
                       e.KilledCreature.Data.ID == creature.Data.ID;
            }) != null;

        return found;
    }

    /// <summary>
    /// Determines whether specific wizard has killed a specific creature
    /// </summary>
    /// <param name="wizard">Wizard</param>
    /// <param name="creature">Creature data</param>
    public bool HasKilledCreatureWithWizard(CreatureInstance wizard, CreatureInstance creature)
    {
		// Only wizards have kill history, so non-wizards always read false.
		if (wizard == null || !wizard.IsWizard || creature == null)
        {
            return false;
        }

		return this.HasKilledCreatureWithWizard(wizard.Data.ID, creature);
    }

    /// <summary>
    /// Determines whether specific wizard has killed a specific creature
    /// </summary>
    /// <param name="wizard">Wizard</param>
    /// <param name="creature">Creature data</param>
    public bool HasKilledCreatureWithWizard(CreatureInstanceRef wizard, CreatureInstance creature)
    {
        if (wizard == null || !wizard.IsWizard || creature == null)
        {
            return false;
        }

        return this.HasKilledCreatureWithWizard(wizard.Data.ID, creature);
    }

    /// <summary>
    /// Determines whether specific wizard has killed a specific creature
    /// </summary>
    /// <param name="wizard">Wizard</param>
    /// <param name="creature">Creature data</param>
    public bool HasKilledCreatureWithWizard(CreatureInstance wizard, CreatureInstanceRef creature)
    {
        if (wizard == null || !wizard.IsWizard || creature == null)
        {
            return false;
        }

        return this.HasKilledCreatureWithWizard(wizard.Data.ID, creature);
    }

    /// <summary>
    /// Sets the wizard kill entry
    /// </summary>
    /// <param name="wizard">Wizard</param>
    /// <param name="creature">Creature</param>
    public void SetHasKilledCreatureWithWizard(CreatureInstance wizard, CreatureInstanceRef creature)
    {
        if (wizard == null || !wizard.IsWizard || creature == null)
        {
            return;
        }

        // Keeps at most one entry per wizard and creature pair.
        if (this.HasKilledCreatureWithWizard(wizard, creature))
        {
            return;
        }

        KillEntry entry = new KillEntry()
        {
            WizardID = wizard.Data.ID,
            KilledCreature = creature
        };
          
        WizardKills.Add(entry);
    }

    /// <summary>
    /// Has specific wizard here completed this scenario so far
    /// </summary>
    /// <param name="wizardID">Wizard ID</param>
    /// <returns>True if the scenario has been completed with specific wizard</returns>
    public bool HasCompletedScenario(int wizardID)
    {
        return CompletedWithWizards.Contains(wizardID);
    }

    /// <summary>
    /// Has specific wizard here completed this scenario so far
    /// </summary>
    /// <param name="wizard">Wizard</param>
    /// <returns>True if the scenario has been completed with specific wizard</returns>
    public bool HasCompletedScenario(CreatureData wizard)
    {
        // Only wizard data counts here. The int overload does no such check.
        if (wizard == null || wizard.Type != CreatureType.Wizard)
            return false;

        return HasCompletedScenario(wizard.ID);
    }

    /// <summary>
    /// Has specific wizard here completed this scenario so far
    /// </summary>
    /// <param name="wizard">Wizard</param>
    /// <returns>True if the scenario has been completed with specific wizard</returns>
    public bool HasCompletedScenario(CreatureInstance wizard)
    {
        if (wizard == null)
        {
            return false;
        }
        
        return HasCompletedScenario(wizard.Data);
    }

    /// <summary>
    /// Has specific wizard here completed this scenario so far
    /// </summary>
    /// <param name="wizardRef">Wizard</param>
    /// <returns>True if the scenario has been completed with specific wizard</returns>
    public bool HasCompletedScenario(CreatureInstanceRef wizardRef)
    {
        if (wizardRef == null)
            return false;

        return HasCompletedScenario(wizardRef.Data);
    }

	/// <summary>
	/// Completed level with specific wizard.
	/// </summary>
	/// <param name="wizard">Wizard.</param>
	public void SetCompletedScenario(CreatureInstance wizard)
	{
        if (wizard == null)
        {
            return;
        }

		SetCompletedScenario(wizard.Data);
	}

    /// <summary>
    /// Completed level with specific wizard.
    /// </summary>
    /// <param name="wizard">Wizard.</param>
    public void SetCompletedScenario(CreatureData wizard)
    {
        // Non-wizards are ignored, and each wizard ID is stored once.
        if (wizard == null || wizard.Type != CreatureType.Wizard)
        {
            return;
        }

        if (this.HasCompletedScenario(wizard))
        {
            return;
        }

        CompletedWithWizards.Add(wizard.ID);
    }

    /// <summary>
    /// Determines whether this plunder pack has been opened as part of opened plunder packs list
    /// </summary>
    /// <param name="plunderPack">Plunder pack instance</param>
    public bool HasOpenedPlunderPack(LevelObjectInstance plunderPack)
    {
		// NOTE: Plunder packs are no longer required to have been opened in order to complete the campaign!
		return true;
    }

    /// <summary>
    /// Sets the plunder pack as opened
    /// </summary>
    /// <param name="plunderPack">Plunder pack instance</param>
    public void SetHasOpenedPlunderPack(LevelObjectInstance plunderPack)
    {
        // Only plunder pack objects are considered.
        if (plunderPack == null || plunderPack.Data.Type != LevelObjectType.PlunderPack)
        {
            return;
        }

        if (this.HasOpenedPlunderPack(plunderPack))
        {
            return;
        }

        PlunderPackEntry entry = new PlunderPackEntry()
        {
            PlunderPackID = plunderPack.Data.ID,
            LevelID = plunderPack.LevelID,
            SpawnID = plunderPack.SpawnID
        };

        PlunderPacksOpened.Add(entry);
    }

    /// <summary>
    /// Has specific wizard here completed this scenario first time kill bonus
    /// </summary>
    /// <param name="wizardID">Wizard ID</param>
    /// <returns>True if the scenario has been completed with specific wizard and player received first kill reward</returns>
    public bool HasCompletedFirstKillBonus(int wizardID)
    {
        return CompletedFirstKillBonusWithWizards.Contains(wizardID);
    }

    /// <summary>
    /// Has specific wizard here completed this scenario first time kill reward
    /// </summary>
    /// <param name="wizard">Wizard</param>
    /// <returns>True if the scenario has been completed with specific wizard and player received reward for first time kill</returns>
    public bool HasCompletedFirstKillBonus(CreatureData wizard)
    {
        if (wizard == null || wizard.Type != CreatureType.Wizard)
            return false;

        return HasCompletedFirstKillBonus(wizard.ID);
    }

    /// <summary>
    /// Has specific wizard here completed this scenario first time kill bonus
    /// </summary>
    /// <param name="wizard">Wizard</param>
    /// <returns>True if the scenario has been completed with specific wizard and player received reward for first time kill</returns>
    public bool HasCompletedFirstKillBonus(CreatureInstance wizard)
    {
        if (wizard == null)
            return false;

        return HasCompletedFirstKillBonus(wizard.Data);
    }

    /// <summary>
    /// Has specific wizard here completed this scenario first time kill bonus
    /// </summary>
    /// <param name="wizardRef">Wizard</param>
    /// <returns>True if the scenario has been completed with specific wizard and player received reward for first time kill</returns>
    public bool HasCompletedFirstKillBonus(CreatureInstanceRef wizardRef)
    {
        if (wizardRef == null)
            return false;

        return HasCompletedFirstKillBonus(wizardRef.Data);
    }
    
    /// <summary>
    /// Sets the scenario kill stat completed
    /// </summary>
    /// <param name="wizard">Wizard</param>
    public void SetHasCompletedFirstKillBonus(CreatureInstance wizard)
    {
        if (wizard == null || !wizard.IsWizard)
        {
            return;
        }

        // Each wizard ID is stored once.
        if (this.HasCompletedFirstKillBonus(wizard))
        {            
            return;
        }

        CompletedFirstKillBonusWithWizards.Add(wizard.Data.ID);
    }

    /// <summary>
    /// Gets wizard kill entries specific for specific wizard
    /// </summary>
    /// <param name="wizard">Wizard data</param>
    /// <returns>Kill entries</returns>
    public List<KillEntry> GetKillEntries(CreatureInstance wizard)
    {
        if (wizard == null)
        {
            // A null wizard gives null, while a wizard with no kills gives an empty list.
            // GetNumberOfKillEntries reads both as 0.
            return null;
        }

        return WizardKills.FindAll(ke => { return ke.WizardID == wizard.Data.ID; });
    }

    /// <summary>
    /// Gets the number of kill entries for specific wizard
    /// </summary>
    /// <param name="wizard">Wizard</param>
    /// <returns>Number of kill entries</returns>
    public int GetNumberOfKillEntries(CreatureInstance wizard)
    {
        List<KillEntry> entries = GetKillEntries(wizard);
        return entries != null ? entries.Count : 0;
    }

    /// <summary>
    /// Gets the next scenario instance in the campaign (if playing the campaign)
    /// </summary>
    /// <returns>The next scenario (or null)</returns>
    public CampaignScenarioInstance GetNextScenario()
    {
        if (Campaign != null)
        {
            // Null when the scenario is not part of a campaign. The order rules are those of
            // CampaignInstance.GetNextScenario.
            return Campaign.GetNextScenario(this);    
        }

        return null;
    }

    /// <summary>
    /// Has all the plunder packs opened (found)
    /// </summary>
    /// <returns>True if found</returns>
    public bool HasFoundAllPlunderPacks()
    {
		// NOTE: Plunder packs are no longer required to have been found in order to finish a scenario!
		return true;
    }
}
