using UnityEngine;

/// <summary>
/// An asset that defines meta data about a created level
/// </summary>
public class LevelData : AssetData
{
	/// <summary>
	/// The name of the scene that this level is stored in
	/// </summary>
	[SerializeField]
	private string _sceneName;

    /// <summary>
    /// The path to the sound effect played when the level outro sequence starts
    /// </summary>
    [SerializeField]
    private string _sfxID;

    [SerializeField]
    private Reward _reward;

    /// <summary>
    /// Shown in the inspector but not editable there.
    /// </summary>
    [DisableInInspector]
    [SerializeField]
    private int _numberOfPlunderPacksCampaign;

    [SerializeField]
    [Resource(typeof(Texture2D))]
    private Resource _loadImage;

    [SerializeField]
    private GUIAnimationSequence[] _outroSequences; 

    public override string Name
    {
        // Localization key built from the ID: ID 3 gives "LEVEL_NAME_3".
        get { return Localization.Get(string.Format("LEVEL_NAME_{0}", ID)); }
    }

    public override string Description
    {
        // Same scheme as Name with the "LEVEL_DESC_" prefix.
        get { return Localization.Get(string.Format("LEVEL_DESC_{0}", ID)); }
    }

    /// <summary>
    /// The name of the scene that this level is stored in
    /// </summary>
	public string SceneName
	{
		get { return _sceneName; }
	}

    public Reward Reward
    {
        get { return _reward; }
    }

    /// <summary>
    /// The path to the sound effect played when the level outro sequence starts
    /// </summary>
	public string SFXID
	{
		get { return _sfxID; }
	}

    public int NumberOfPlunderPacksCampaign
    {
        get { return _numberOfPlunderPacksCampaign; }
    }

    /// <summary>
    /// Gets the Load image that is displayed while the level is loading.
    /// </summary>
    public Texture2D LoadImage
    {
        // Null when no resource is set or its asset is not a Texture2D.
        get { return _loadImage == null ? null : _loadImage.Asset as Texture2D; }
    }

    public GUIAnimationSequence[] OutroSequences
    {
        get { return _outroSequences; }
    }
}
