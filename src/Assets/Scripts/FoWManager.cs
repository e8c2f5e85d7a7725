using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The fog of war of a level: one tile per NavNode, visible now / explored per player.
/// The FoWPlayerUnit viewers of a player's units make the tiles within their view radius visible and explored; tiles a
/// viewer no longer sees become invisible again. Tiles set directly (SetVisible/SetExplored, as arenas do) keep their
/// state until a viewer's sight changes them. While an arena is active, the arena alone decides (no automatic update).
/// Nothing is drawn: the texture side (InitializeColors, RefreshTexture) does nothing.
/// </summary>
public class FoWManager : MonoBehaviour
{
	//--------------------------------------------------------------------------
	#region Members

	public bool FadeVisibility = true;

	public bool ShowExplored = true;

	[Range(0f, 1f)]
	public float HiddenLightStrength = 0.2f;

	private static FoWManager _instance;

	private readonly Dictionary<NavNode, FoWTileInfo> _tiles = new Dictionary<NavNode, FoWTileInfo>();

	// Per player ID: the tiles its viewers saw at the last update, and where the viewers stood then.
	private readonly Dictionary<int, HashSet<FoWTileInfo>> _seenTiles = new Dictionary<int, HashSet<FoWTileInfo>>();
	private readonly Dictionary<FoWPlayerUnit, string> _viewerKeys = new Dictionary<FoWPlayerUnit, string>();

	#endregion // Members



	//--------------------------------------------------------------------------
	#region Properties

	/// <summary>
	/// The player whose sight the game logic uses (the current player).
	/// </summary>
	public PlayerInstance LogicPlayer { get; set; }

	/// <summary>
	/// The player whose sight is shown (the local human).
	/// </summary>
	public PlayerInstance VisualPlayer { get; set; }

	public int VisualPlayerID
	{
		get
		{
			if (VisualPlayer != null)
				return VisualPlayer.ID;

			return LogicPlayer != null ? LogicPlayer.ID : 1;
		}
	}

	#endregion // Properties



	//--------------------------------------------------------------------------
	#region Public

	public static FoWManager FindInstance()
	{
		if (_instance == null)
			_instance = FindObjectOfType<FoWManager>();

		return _instance;
	}

	/// <summary>
	/// Creates the tiles of the level's nodes that have none yet (states already set, e.g. from a save, are kept).
	/// </summary>
	public void Initialize()
	{
		NavNode[] nodes = NavGrid.Instance != null ? NavGrid.Instance.Nodes : FindObjectsOfType<NavNode>();
		foreach (NavNode node in nodes)
		{
			if (!_tiles.ContainsKey(node))
				_tiles.Add(node, new FoWTileInfo(this, node));
		}

		_viewerKeys.Clear();
	}

	/// <summary>
	/// The tile of the node at (or nearest to) the world position.
	/// </summary>
	public FoWTileInfo GetTileFromWorldPosition(Vector3 position)
	{
		if (_tiles.Count == 0)
			Initialize();

		NavGrid grid = NavGrid.Instance;
		NavNode node = grid != null && grid.NodesXCount > 0 && grid.NodesYCount > 0 ? grid.GetNode(position) : null;
		if (node == null)
		{
			float best = float.MaxValue;
			foreach (NavNode n in _tiles.Keys)
			{
				float distance = (n.transform.position - position).XZ().sqrMagnitude;
				if (distance < best)
				{
					best = distance;
					node = n;
				}
			}
		}

		FoWTileInfo tile;
		return node != null && _tiles.TryGetValue(node, out tile) ? tile : null;
	}

	/// <summary>
	/// Makes the object a viewer of its player (see FoWPlayerUnit) and updates the sight at once.
	/// </summary>
	public void AddViewer(GameObject viewer)
	{
		viewer.GetOrAddComponent<FoWPlayerUnit>();
		UpdateVisibility();
	}

	/// <summary>
	/// The players, their units or the display parameters changed: update the sight of every player.
	/// </summary>
	public void OnParameterChanges(bool immediate)
	{
		UpdateVisibility();
	}

	public bool IsVisibleToVisualPlayer(FoWTileInfo tile)
	{
		return tile.IsVisible(VisualPlayerID);
	}

	public void InitializeColors()
	{
	}

	public void RefreshTexture()
	{
	}

	#endregion // Public



	//--------------------------------------------------------------------------
	#region MonoBehaviour

	public void Awake()
	{
		_instance = this;
	}

	public void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	public void LateUpdate()
	{
		if (_tiles.Count == 0 || Arena.IsActive)
			return;

		// Update when a viewer came, went, changed player or stepped onto another tile.
		bool changed = _viewerKeys.Count != FoWPlayerUnit.All.Count;
		foreach (FoWPlayerUnit viewer in FoWPlayerUnit.All)
		{
			string key;
			if (!_viewerKeys.TryGetValue(viewer, out key) || key != GetViewerKey(viewer))
			{
				changed = true;
				break;
			}
		}

		if (changed)
			UpdateVisibility();
	}

	#endregion // MonoBehaviour



	//--------------------------------------------------------------------------
	#region Private

	private string GetViewerKey(FoWPlayerUnit viewer)
	{
		FoWTileInfo tile = GetTileFromWorldPosition(viewer.transform.position);
		return string.Format("{0}/{1}/{2}", GetViewerPlayerID(viewer), tile != null ? tile.Node.Id : -1, viewer.ViewRadiusInTiles);
	}

	private int GetViewerPlayerID(FoWPlayerUnit viewer)
	{
		PlayerInstance player = viewer.Player;
		return player != null ? player.ID : VisualPlayerID;
	}

	private void UpdateVisibility()
	{
		if (_tiles.Count == 0)
			Initialize();

		Dictionary<int, HashSet<FoWTileInfo>> seen = new Dictionary<int, HashSet<FoWTileInfo>>();
		_viewerKeys.Clear();
		foreach (FoWPlayerUnit viewer in FoWPlayerUnit.All)
		{
			_viewerKeys[viewer] = GetViewerKey(viewer);

			FoWTileInfo center = GetTileFromWorldPosition(viewer.transform.position);
			if (center == null)
				continue;

			int playerID = GetViewerPlayerID(viewer);
			HashSet<FoWTileInfo> tiles;
			if (!seen.TryGetValue(playerID, out tiles))
				seen.Add(playerID, tiles = new HashSet<FoWTileInfo>());

			foreach (FoWTileInfo tile in _tiles.Values)
			{
				if (tile.Node.DistanceTo(center.Node) <= viewer.ViewRadiusInTiles)
					tiles.Add(tile);
			}
		}

		// Tiles no longer seen become invisible; tiles seen now become visible (and explored).
		foreach (KeyValuePair<int, HashSet<FoWTileInfo>> before in _seenTiles)
		{
			HashSet<FoWTileInfo> now;
			seen.TryGetValue(before.Key, out now);
			foreach (FoWTileInfo tile in before.Value)
			{
				if (now == null || !now.Contains(tile))
					tile.SetVisible(before.Key, false);
			}
		}

		foreach (KeyValuePair<int, HashSet<FoWTileInfo>> now in seen)
		{
			foreach (FoWTileInfo tile in now.Value)
				tile.SetVisible(now.Key, true);
		}

		_seenTiles.Clear();
		foreach (KeyValuePair<int, HashSet<FoWTileInfo>> now in seen)
			_seenTiles.Add(now.Key, now.Value);
	}

	#endregion // Private
}
