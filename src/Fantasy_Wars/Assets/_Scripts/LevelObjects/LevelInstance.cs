/*
 * Represents a loaded level in the scene. It holds the level's data, navigation and lighting
 * settings, and lookups of spawn points and win conditions for each game mode. The spawn,
 * win-condition, trigger and arena components are found under named child transforms. While the
 * game is playing, each lookup is cached after its first search; in edit mode most of them search
 * again on every read, so changes made in the editor show up at once. Awake publishes the instance
 * through the static Current, and OnDestroy clears it; Start removes the terrain collider and
 * applies the ambient light.
 */
using System.Linq;
using UnityEngine;


public class LevelInstance : MonoBehaviour
{
    [SerializeField]
    private LevelData _data;

    public GameObject Terrain;

    // NAV VARIABLES
    public float WalkHeightDiff = .6f;
    public float MaxWalkHeight = 10f;
	public float FlyHeightDiff = 3.0f;
	public float MaxFlyHeight = 10f;
	public float AttackHeightDiff = 1.2f;
	public float LightProbeMinHeight = 0.5f;
	public float LightProbeMaxHeight = 5f;
	public int LightProbesResolution = 10;
	public float LightProbesBorderBuffer = 2;
	public NavLocalDirection Player1Direction = NavLocalDirection.XPluss;
	public NavLocalDirection Player2Direction = NavLocalDirection.XMinus;

	public Color AmbientLight = Color.white;
	[SerializeField]
	private WindsOfMagic _startWindDirection;

    [SerializeField]
    private AISetup _aiSetup;

    // Private members
    private NavGrid _navGrid;

    /// <summary>
    /// Cached component lookups; null means the search has not run yet.
    /// </summary>
    private SpawnInfoGroup[] _spawnGroups;
    private SpawnInfo[] _spawnInfos;

    private WinConditionGroup[] _winConditionGroups;
    private WinCondition[] _winConditions;

    private SpawnTrigger[] _spawnTriggers;

    private Arena[] _arenas;

    private Transform _spawnsParent;
    private Transform _winConditionsParent;
    private Transform _spawnTriggersParent;
    private Transform _arenasParent;

    /// <summary>
    /// Assigned in Awake, so it is null until a LevelInstance has awoken; if several exist, the
    /// last one to awake is held here.
    /// </summary>
    public static LevelInstance Current
    {
        get;
        private set;
    }

    public LevelData Data
    {
        get { return _data; }
    }

    public AISetup AISetup
    {
        get { return _aiSetup; }
    }

	public WindsOfMagic StartWindDirection
	{
		get { return _startWindDirection; }
	}

    public SpawnInfoGroup[] SpawnGroups
    {
        get
        {
            // The cache is skipped outside play mode, so edits in the editor are picked up on the
            // next read.
            if(_spawnGroups == null || !Application.isPlaying)
                _spawnGroups = SpawnsParent.GetComponentsInChildren<SpawnInfoGroup>();
            return _spawnGroups;
        }
    }

    public SpawnInfo[] SpawnInfos
    {
        get
        {
            if(_spawnInfos == null || !Application.isPlaying)
                _spawnInfos = SpawnsParent.GetComponentsInChildren<SpawnInfo>();
            return _spawnInfos;
        }
    }

    public NavGrid NavGrid
    {
        get
        {
            if(_navGrid == null || !Application.isPlaying)
                _navGrid = GetComponentInChildren<NavGrid>();
            return _navGrid;
        }
    }

    public NavNode[] NavNodes
    {
        // Falls back to an empty array when there is no NavGrid child, so callers can iterate
        // without a null check.
        get { return NavGrid != null ? NavGrid.Nodes : new NavNode[0]; }
    }

    public Vector2 TileSize
    {
        // Uses a 1 by 1 tile size when there is no NavGrid.
        get { return NavGrid != null ? NavGrid.TileSize : new Vector2(1, 1); }
    }


    public WinConditionGroup[] WinConditionGroups
    {
        get
        {
            if(_winConditionGroups == null || !Application.isPlaying)
                _winConditionGroups = WinConditionsParent.GetComponentsInChildren<WinConditionGroup>();
            return _winConditionGroups;
        }
    }


    public WinCondition[] WinConditions
    {
        get
        {
            // Gives an empty array rather than null when there is no "Win Conditions" or "Win"
            // child.
            if(_winConditions == null || !Application.isPlaying)
            {
                if(WinConditionsParent != null)
                    _winConditions = WinConditionsParent.GetComponentsInChildren<WinCondition>();
                else
                    _winConditions = new WinCondition[0];
            }
            return _winConditions;
        }
    }

    public SpawnTrigger[] SpawnTriggers
    {
        get
        {
            if(_spawnTriggers == null || !Application.isPlaying)
            {
                if(SpawnTriggersParent != null)
                    _spawnTriggers = SpawnTriggersParent.GetComponentsInChildren<SpawnTrigger>();
                else
                    _spawnTriggers = new SpawnTrigger[0];
            }
            return _spawnTriggers;
        }
    }

    public Arena[] Arenas
    {
        get
        {
            if (_arenas == null || !Application.isPlaying)
            {
                if (ArenasParent != null)
                    _arenas = ArenasParent.GetComponentsInChildren<Arena>();
                else
                    _arenas = new Arena[0];
            }
            return _arenas;
        }
        // While playing, an assigned array is returned until it is set back to null; in edit mode
        // it is replaced by a fresh search on the next read.
        set { _arenas = value; }
    }
    public Transform SpawnsParent
    {
        get
        {
            if (_spawnsParent == null || !Application.isPlaying)
            {
                _spawnsParent = transform.FindChild("Spawns");
                // A child still called "Spawn" is renamed to "Spawns", so later searches find it
                // under the current name.
                if (_spawnsParent == null) // old name
                {
                    _spawnsParent = transform.FindChild("Spawn");
                    if (_spawnsParent != null)
                        _spawnsParent.name = "Spawns";
                }
            }
            return _spawnsParent;
        }
    }

    public Transform WinConditionsParent
    {
        get
        {
            // Unlike SpawnsParent, this is also cached in edit mode and searched again only when
            // it is null, which includes a destroyed Unity object.
            if (_winConditionsParent == null)
            {
                _winConditionsParent = transform.FindChild("Win Conditions");
                if (_winConditionsParent == null) // old name
                {
                    _winConditionsParent = transform.FindChild("Win");
                    if (_winConditionsParent != null)
                        _winConditionsParent.name = "Win Conditions";
                }
            }
            return _winConditionsParent;
        }
    }

    public Transform SpawnTriggersParent
    {
        get
        {
            if(_spawnTriggersParent == null)
                _spawnTriggersParent = transform.FindChild("Spawn Triggers");
            return _spawnTriggersParent;
        }
    }

    public Transform ArenasParent
    {
        get
        {
            if (_arenasParent == null)
                _arenasParent = transform.FindChild("Arenas");
            return _arenasParent;
        }
    }


	public NavLocalDirection GetPlayerDirection(int playerID)
	{
		// Any ID other than 1 gets Player2Direction; for example, IDs 0 and 3 both map to it.
		return playerID == 1 ? Player1Direction : Player2Direction;
	}

    /// <summary>
    /// Gets the Navigation Node associated with the given tile id's.
    /// NavNode may not be walkable
    /// </summary>
    /// <param name="idX">Tile idX</param>
    /// <param name="idY">Tile idY</param>
    /// <returns>NavNode or null if no node at location</returns>
    public NavNode GetNavNode(int idX, int idY)
    {
        if (NavGrid == null || NavGrid.Nodes == null)
            return null;

        // A linear scan that returns the first node matching both tile indices, or null if none
        // matches.
        return NavGrid.Nodes.FirstOrDefault(n => n.IdX == idX && n.IdY == idY);
    }

    /// <summary>
    /// Gets the NavNode assigned to the given Node ID. This ID is always available on the NavNode even
    /// after the NavNode is mutated by node behavior.
    /// </summary>
    public NavNode GetNavNode(int id)
    {
        // int.MaxValue stands for "no node" and returns null without searching.
        if (id == int.MaxValue)
            return null;

        return NavGrid.Nodes.FirstOrDefault(n => n.Id == id);
    }

    public SpawnInfoGroup GetSpawnGroup(GameMode gameMode)
    {
        // If several groups share a game mode, only the first one found in the hierarchy is used.
        return SpawnGroups.FirstOrDefault(g => g.GameMode == gameMode);
    }

    public SpawnInfo[] GetSpawnInfos(GameMode gameMode)
    {
        var grp = GetSpawnGroup(gameMode);
        if (grp != null)
            return grp.SpawnInfos;
        // An empty array when the mode has no group, so the filters below also return empty
        // arrays.
        return new SpawnInfo[0];
    }

	public SpawnInfo GetSpawnInfo(int spawnID)
	{
		// ID 0 stands for "no spawn"; other IDs are looked up across every SpawnInfo under the
		// spawns parent, not just one game mode's group.
		if (spawnID == 0)
			return null;

		var spawns = SpawnInfos;
		return spawns.FirstOrDefault(si => si.ID == spawnID);
	}

    public SpawnInfo[] GetPlayerSpawns(GameMode gameMode, int playerID)
    {
        var spawns = GetSpawnInfos(gameMode);
        // Keeps only the spawns whose IsValidPlayer accepts this player ID.
        return spawns.Where(si => si.IsValidPlayer(playerID)).ToArray();
    }

	public SpawnInfo[] GetArcaneFulcrumSpawns(GameMode gameMode)
	{
		var spawns = GetSpawnInfos(gameMode);
		return spawns.Where(si => si.Type == SpawnInfo.SpawnInfoType.ArcaneFulcrum).ToArray();
	}

    public SpawnInfo[] GetLevelObjectSpawns(GameMode gameMode)
    {
        var spawns = GetSpawnInfos(gameMode);
        return spawns.Where(si => si.Type == SpawnInfo.SpawnInfoType.LevelObject).ToArray();
    }

    public WinConditionGroup GetWinConditionGroup(GameMode gameMode)
    {
        // As with spawn groups, the first group whose GameMode matches is used.
        return WinConditionGroups.FirstOrDefault(g => g.GameMode == gameMode);
    }

    public WinCondition[] GetWinConditions(GameMode gameMode)
    {
        WinConditionGroup grp = GetWinConditionGroup(gameMode);
        if (grp != null)
            return grp.WinConditions;
        return new WinCondition[0];
    }

	#region Mono Methods
    public void Awake()
    {
        // Unity runs every Awake in a scene before any Start, so other objects can read Current
        // from their own Start.
        Current = this;
    }

	public void Start()
	{
		// The terrain's collider is destroyed when play begins; Unity's Destroy takes effect at
		// the end of the frame.
		if (Terrain != null && Terrain.collider != null)
			Destroy(Terrain.collider);
		
		RenderSettings.ambientLight = AmbientLight;
	}

    public void OnDestroy()
    {
        // The check stops an older instance being destroyed from clearing a newer Current.
        if (Current == this)
            Current = null;
    }
	#endregion
}
