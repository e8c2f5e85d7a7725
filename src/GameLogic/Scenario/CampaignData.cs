using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Campaign database definition
/// </summary>
public class CampaignData : AssetData
{
    [SerializeField]
    private int _order;
    
    [SerializeField]
    private List<CampaignScenarioData> _scenarios;
    
    [SerializeField]
    private bool _startsUnlocked;
    
    /// <summary>
    /// The campaign ID that this campaign unlocks
    /// </summary>
    [SerializeField]
    private int _unlocksCampaignID;

	/// <summary>
	/// Campaign name (localized).
	/// </summary>
	public override string Name
	{
		// Key example: campaign ID 3 reads "CAMPAIGN_NAME_3".
		get { return Localization.Get(string.Format("CAMPAIGN_NAME_{0}", ID)); }
	}

    /// <summary>
    /// Campaign description (localized).
    /// </summary>
    public override string Description
    {
        get { return Localization.Get(string.Format("CAMPAIGN_DESC_{0}", ID)); }
    }

    /// <summary>
    /// Campaign order (relatively to other campaigns).
    /// </summary>
    public int Order
    {
        get
        {
            return _order;
        }
	}

    /// <summary>
    /// Campaign scenarios list.
    /// </summary>
    public ReadOnlyCollection<CampaignScenarioData> Scenarios
    {
        get
        {
            // The read-only wrapper reflects later changes to the serialized list.
            return _scenarios.AsReadOnly();
        }
    }

    /// <summary>
    /// Does this campaign start unlocked from the beginning
    /// </summary>
    public bool StartsUnlocked
    {
        get
        {
            return true;
        }
    }

	/// <summary>
	/// Gets the campaign ID that is unlocked by this campaign
	/// </summary>
	public int UnlocksCampaignID
	{
		get
		{
			return _unlocksCampaignID;
		}
	}

	/// <summary>
	/// Gets the campaign that is unlocked by this campaign
	/// </summary>
	public CampaignData UnlocksCampaign
	{
		get
		{
			// Looked up on every access rather than cached.
			return GameResources.GetCampaign(_unlocksCampaignID);
		}
	}

	/// <summary>
	/// Gets the item ID.
	/// </summary>
	public string ItemID
	{
		get
		{
			// Example: campaign ID 3 gives "CAMPAIGN_3".
			return string.Format("CAMPAIGN_{0}", ID);
		}
	}

	/// <summary>
	/// Initialize from IO object.
	/// </summary>
	/// <param name="io">IO object.</param>        
	public void Init(IOCampaignData io)
	{
		
	}

    /// <summary>
    /// Gets the scenario.
    /// </summary>
    /// <returns>The scenario.</returns>
    /// <param name="id">Identifier.</param>        
    public CampaignScenarioData GetScenario(int id)
    {
        // Returns null when no scenario has the ID.
        return _scenarios.Find(s => { return s.ID == id; });
    }
}
