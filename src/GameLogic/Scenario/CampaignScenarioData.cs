using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Scenario data definition
/// </summary>
public class CampaignScenarioData : ScriptableObject
{
    /// <summary>
    /// Database ID, shown but not editable in the inspector.
    /// </summary>
    [SerializeField]
    [DisableInInspector]
    private int _id;

    [Resource(typeof(Texture2D))]
    [SerializeField]
    private Resource _previewImage;

    [SerializeField]
    private int _levelID;

    [SerializeField]
    private int _order;

    [SerializeField]
    private int _campaignID;

    [SerializeField]
    private DropItemRate _dropRate;

    /// <summary>
    /// In percentage how many chests should be spawned for only gold.
    /// </summary>
    [Range(0, 100)]
    [SerializeField]
    private float _goldPackPercent = 4f;

    /// <summary>
    /// In percentage how many chests should have extra plunder.
    /// </summary>
    [Range(0, 100)]
    [SerializeField]
    private float _plunderPackPercent = 25f;

    /// <summary>
    /// Scenario ID (database identifier)
    /// </summary>
    public int ID
    {
        get { return _id; }
    }

    /// <summary>
    /// Scenario item ID (used for scores)
    /// </summary>
    public string ItemID
    {
        get
        {
            // Example: campaign 2, scenario 5 gives "c2_s5".
            return string.Format("c{0}_s{1}", CampaignID, ID);
        }
    }

    /// <summary>
    /// Scenario name (localized)
    /// </summary>
    public string Name     
    {
        get
        {
            // Empty string when the level ID does not resolve to a level.
            return Level != null ? Level.Name : string.Empty;
        }
    }

    /// <summary>
    /// Scenario description (localized)
    /// </summary>
    public string Description
    {
        get
        {
            return Level != null ? Level.Description : string.Empty;
        }
    }

    /// <summary>
    /// Scenario preview image
    /// </summary>
    public Texture2D PreviewImage
    {
        get
        {
            return _previewImage != null ? _previewImage.Asset as Texture2D : null;
        }
    }

    /// <summary>
    /// Scenario level
    /// </summary>
    public LevelData Level       
    {
        // Looked up on every access, as are Name, Description, LevelID and Reward.
        get { return GameResources.GetLevel(_levelID); }
    }

    /// <summary>
    /// Scenario level ID
    /// </summary>
    public int LevelID
    {
        get
        {
            // Reports the resolved level's ID, so an unresolved level reads 0 rather than the
            // stored ID.
            return Level != null ? Level.ID : 0;
        }
    }

    /// <summary>
    /// Scenario order (relatively to other scenario, 1-based)
    /// </summary>
    public int Order
    {
        get
        {
            return _order;
        }
    }

    /// <summary>
    /// Campaign ID
    /// </summary>
    public int CampaignID
    {
        get
        {
            return _campaignID;
        }
    }

	/// <summary>
	/// Campaign data instance.
	/// </summary>
	public CampaignData Campaign
    {
        get
        {
            return GameResources.GetCampaign(CampaignID);
        }
    }

	/// <summary>
	/// Reward for passing the scenario
	/// </summary>
	public Reward Reward
	{
		get
		{
			return Level != null ? Level.Reward : null;
		}
	}

	public DropItemRate DropRate
	{
		get { return _dropRate; }
	}

    /// <summary>
    /// A percentage in the range 0 to 100, not a fraction. The default 4 means 4 percent of chests.
    /// </summary>
    public float GoldPackPercent
    {
        get { return _goldPackPercent; }
    }

    /// <summary>
    /// Same scale as GoldPackPercent, so the default 25 means a quarter of chests.
    /// </summary>
    public float PlunderPackPercent
    {
        get { return _plunderPackPercent; }
    }

    public void OnEnable()
    {
        // Keeps the asset out of the hierarchy view each time it is enabled.
        this.hideFlags = HideFlags.HideInHierarchy;
    }
    
}
