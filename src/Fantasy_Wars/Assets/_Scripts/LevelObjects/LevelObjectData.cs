using UnityEngine;

public class LevelObjectData : AssetData
{
    /// <summary>
    /// Determines type of level object; e.g. a breakable wall
    /// </summary>
    [SerializeField]
    private LevelObjectType _type;

    /// <summary>
    /// The model or prefab that is spawned with the level object
    /// </summary>
    [Resource(typeof(GameObject))]
    [SerializeField]
    private Resource _modelPrefab;

    /// <summary>
    /// An effect that will be played if the level object is destroyed while a unit is on it
    /// </summary>
    [SerializeField]
    [Resource(typeof(GameObject))]
    private Resource _destroyEffect;

    /// <summary>
    /// If the object will be destroyed if a unit walks on or through it.
    /// </summary>
    [SerializeField]
    private bool _destroyOnUnitEnter = true;

    #region Properties
    public override string Name
    {
        // Localization key built from the ID: ID 7 gives "LEVEL_OBJ_NAME_7".
        get { return Localization.Get(string.Format("LEVEL_OBJ_NAME_{0}", ID));}
    }

    public override string Description
    {
        // Same scheme as Name with the "LEVEL_OBJ_DESC_" prefix.
        get { return Localization.Get(string.Format("LEVEL_OBJ_DESC_{0}", ID));}
    }

    public LevelObjectType Type
    {
        get { return _type; }
    }

    public GameObject ModelPrefab
    {
        // Null when no resource is set or its asset is not a GameObject.
        get { return _modelPrefab != null ? _modelPrefab.Asset as GameObject : null; }
    }

    public bool DestroyOnUnitEnter
    {
        get { return _destroyOnUnitEnter; }
    }

    public GameObject DestroyEffect
    {
        // Null when no resource is set or its asset is not a GameObject.
        get { return _destroyEffect != null ? _destroyEffect.Asset as GameObject : null; }
    }
    /// <summary>
    /// Creates a new level object instance
    /// </summary>
    public LevelObjectInstance CreateInstance(SpawnInfo spawn)
    {
        // The instance starts on an empty GameObject and Init fills it from this data and the
        // spawn.
        LevelObjectInstance inst = new GameObject().AddComponent<LevelObjectInstance>();
        if (!inst.Init(this, spawn))
        {
            // On failed Init the whole GameObject is removed and null returned, so callers must
            // check for null.
            Destroy(inst.gameObject);
            return null;
        }
        return inst;
    }

    #endregion

    public void Init(IOLevelObjectData io)
    {
        
    }
}
