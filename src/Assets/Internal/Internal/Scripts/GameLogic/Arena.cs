/*
 * Turns a rectangle of the level's navigation grid into the single battle area of the game and
 * runs its life from Idle through Activating and Active to Completed. Activate claims the static
 * Active slot, limits fog of war to the rectangle and queues AI spawning and then OnActivated
 * through GameInstance.RunCommand. OnActivated subscribes to unit kills, raises an animated
 * barrier mesh with trigger colliders and moves outside creatures in. Each kill runs
 * CheckIfComplete, which queues CompleteArena; that clears Active, kills the remaining non-wizard
 * creatures, vortexes and effects, and lowers the barrier. Static events announce activation,
 * spawning and completion, and Init and Start restore the same state from saved data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Arena : MonoBehaviour {
	/// <summary>
	/// Seconds the barrier takes to rise in CreateBarriers and to sink in DestroyBarriers.
	/// </summary>
	private const float EFFECT_TIME = 1.5f;
	/// <summary>
	/// World height of the barrier wall; 5% of it (0.125) also lifts the wall's base off the
	/// ground.
	/// </summary>
	private const float BARRIER_HEIGHT = 2.5f;
	/// <summary>
	/// Vertex pairs per rounded barrier corner; with 4, each 90 degree arc is sampled every 30
	/// degrees.
	/// </summary>
	private const int BARRIER_CORNER_SEGMENTS = 4;

	[SerializeField]
	private int _id;

	/// <summary>
	/// Size in tiles around _center; with an even size the extra tile falls on the min side (width
	/// 4, center X 10 gives X 8 to 11).
	/// </summary>
	[SerializeField]
	private int _width = 2;
	[SerializeField]
	private int _height = 2;

	[SerializeField]
	private Point _center;

	[SerializeField]
	private List<NavNode> _nodes;

	[SerializeField]
	private List<NavNode> _triggerNodes;

	/// <summary>
	/// IsWizardNode reads slots 0 to 2 directly, so the array must keep exactly three entries.
	/// </summary>
	[SerializeField]
	private NavNode[] _wizardNodes = new NavNode[3];

	[SerializeField]
	private GameObject _arenaBarrierNodeEffect;
	
	/// <summary>
	/// Hidden-area light strength that InitFoW uses only while it rebuilds the fog texture.
	/// </summary>
	[SerializeField]
	private float _fowHiddenLightStrenght = 0.25f;

	/// <summary>
	/// Cache filled by Spawns while the game is playing.
	/// </summary>
	private SpawnInfo[] _spawns;
	private LevelInstance _level;

	/// <summary>
	/// Nodes claimed by creatures spawned so far in the current SpawnAI run; SpawnAI creates it,
	/// and ReplaceSpawnNode and GetSpawnNode read it.
	/// </summary>
	private List<NavNode> _occupiedNodes;

	/// <summary>
	/// Barrier instance made by CreateBarriers and destroyed by DestroyBarriers.
	/// </summary>
	private GameObject _barrier;

	public int ID {
		get { return this._id; }
	}

	public List<NavNode> Nodes {
		get { return this._nodes; }
	}

	public NavNode[] WizardNodes {
		get { return this._wizardNodes; }
	}

	public List<NavNode> TriggerNodes {
		get { return this._triggerNodes; }
	}

	public int MinX {
		get { return this._center.X - this._width/2; }
	}

	public int MinY {
		get { return this._center.Y - this._height/2; }
	}

	/// <summary>
	/// MinX and MaxX together always span exactly _width tiles: width 5 around X 10 gives 8 to 12,
	/// width 4 gives 8 to 11.
	/// </summary>
	public int MaxX {
		get {
			int x = this._width % 2 == 0 ? this._width/2 - 1 : this._width/2;
			return this._center.X + x;
		}
	}

	public int MaxY {
		get {
			int y = this._height % 2 == 0 ? this._height/2 - 1 : this._height/2;
			return this._center.Y + y; 
		}
	}

	public int Width {
		get { return this._width; }
	}

	public int Height {
		get { return this._height; }
	}

	public Point Center {
		get { return this._center; }
	}

	public bool IsValid {
		get { return this._nodes != null && this._nodes.Count > 0;  }
	}
	
	public static event Action<Arena> ArenaActivating;
	public static event Action<Arena> ArenaActivated;
	public static event Action<Arena> ArenaCompleted;
	public static event Action<Arena, CreatureInstance> ArenaCreatureSpawned;

	/// <summary>
	/// Re-read on every access outside play mode, cached after the first read while playing; an
	/// empty Skirmish list or a null list for any mode falls back to the Campaign spawns.
	/// </summary>
	public SpawnInfo[] Spawns {
		get {
			if(this._spawns == null || !Application.isPlaying) {
				SpawnInfo[] spawns = Level.GetSpawnInfos(GamePrefs.SelectedGameMode);
				if(spawns == null || (spawns.Length == 0 && GamePrefs.SelectedGameMode == GameMode.Skirmish))
					spawns = Level.GetSpawnInfos(GameMode.Campaign);
				this._spawns = spawns.Where(s => s.ArenaID == this.ID).ToArray();
			}

			return this._spawns;
		}
	}

	public LevelInstance Level {
		get {
			// Looks up the parent LevelInstance on first use and keeps it.
			return this._level ?? (this._level = this.GetComponentInParent<LevelInstance>());
		}
	}

	public ArenaState State {
		get;
		private set;
	}

	/// <summary>
	/// Shared by all arenas; Activate refuses while it is set, so it holds at most the one arena it
	/// names.
	/// </summary>
	public static Arena Active {
		get;
		private set;
	}

	public static bool IsActive {
		get { return Active != null; }
	}

	public static bool IsActivating {
		get { return Active != null && Active.State == ArenaState.Activating; }
	}
	
	public GameObject ArenaBarrierNodeEffect {
		get { return this._arenaBarrierNodeEffect; }
	}

	public float FOWHiddenLightStrenght {
		get { return this._fowHiddenLightStrenght; }
	}

	/// <summary>
	/// When set, spawned creatures are placed instantly and SpawnAI skips its waits; it is also
	/// checked during a walk-in, so setting it mid-spawn cuts the walk short.
	/// </summary>
	public bool SkipSpawnWait { get; set; }

	/// <summary>
	/// Works only from Idle with no active arena and a current game. ArenaActivating fires before
	/// the fog changes; the turn counter is reset to 1, and the AI spawn coroutine is queued before
	/// OnActivated.
	/// </summary>
	public bool Activate() {
		if(this.State != ArenaState.Idle || Active != null)
			return false;
		
		GameInstance game = GameInstance.Current;
		if(game == null)
			return false;

		if(ArenaActivating != null)
			ArenaActivating.Invoke(this);
		
		this.InitFoW();
		
		Active = this;
		this.State = ArenaState.Activating;
		game.CurrentTurn = 1;

		AIPlayerInstance player = game.AIPlayer;
		if(player != null)
			game.RunCommand(this.SpawnAI(player), 0f, 0f);

		game.RunCommand(this.OnActivated, 0f, 0f);

		return true;
	}

	/// <summary>
	/// Restores a saved arena. Old nodes are detached before the lists are replaced so none keeps
	/// pointing here, and OnInitalized relinks the new ones and resumes the arena if the saved
	/// state is Active.
	/// </summary>
	public void Init(IOArena arena) {
		this._id = arena.ID;
		this.State = (ArenaState)arena.State;

		foreach(NavNode node in this._nodes)
			node.Arena = null;
		this._nodes = new List<NavNode>(arena.Nodes);
		this._triggerNodes = new List<NavNode>(arena.TriggerNodes);

		this.OnInitalized();
	}

	public bool IsValidSpawnNode(NavNode node) {
		if(!this.IsValid || node == null)
			return false;

		// Wizard nodes are excluded even when they belong to the arena.
		return !this.IsWizardNode(node) && this._nodes.Contains(node);
	}

	public bool IsWizardNode(NavNode node) {
		if(node == null)
			return false;

		// Compares against the three fixed slots; empty slots hold null and never match, since
		// null was rejected above.
		return this._wizardNodes[0] == node || this._wizardNodes[1] == node || this._wizardNodes[2] == node;
	}

	public bool IsInArena(NavNode node) {
		return this.IsInArena(node.IdX, node.IdY);
	}

	/// <summary>
	/// Tests the rectangle bounds only, so a node inside the rectangle that is missing from _nodes
	/// still counts.
	/// </summary>
	public bool IsInArena(int idX, int idY) {
		return idX >= this.MinX && idX <= this.MaxX && idY >= this.MinY && idY <= this.MaxY;
	}

	public bool IsTriggerNode(NavNode node) {
		if(node == null || this._triggerNodes == null)
			return false;

		return this._triggerNodes.Contains(node);
	}

	/// <summary>
	/// Campaign, Skirmish and Tutorial finish when any AI player has no active creatures, online
	/// play when any player has none. Several players may queue CompleteArena, but after the first
	/// run Active is null and the later calls return early.
	/// </summary>
	public void CheckIfComplete() {
		GameInstance game = GameInstance.Current;
		if(Active != this || this.State == ArenaState.Completed || game == null)
			return;

		foreach(PlayerInstance player in game.Players) {
			switch(game.GameMode) {
				case GameMode.Campaign:
				case GameMode.Skirmish:
				case GameMode.Tutorial:
					if(player.IsAI && player.ActiveCreatures.Count == 0)
						game.RunCommand(this.CompleteArena, 0f, 0f);
					break;
				case GameMode.OnlineMultiplayer:
					if(player.ActiveCreatures.Count == 0)
						game.RunCommand(this.CompleteArena, 0f, 0f);
					break;
			}
		}
	}

	/// <summary>
	/// Tests the colliders under the active arena, which include the barrier triggers because the
	/// barrier is parented to it; the first collider hit in child order wins, not the nearest one.
	/// </summary>
	public static bool Raycast(Ray ray, out RaycastHit hit) {
		hit = new RaycastHit();
		if(!IsActive)
			return false;

		Collider[] colliders = Active.GetComponentsInChildren<Collider>();
		foreach(Collider collider in colliders) {
			if(collider.Raycast(ray, out hit, float.PositiveInfinity))
				return true;
		}

		return false;
	}

	private void CompleteArena() {
		GameInstance game = GameInstance.Current;
		// Repeated here because this runs later through RunCommand and may be queued more than
		// once.
		if(Active != this || this.State == ArenaState.Completed || game == null)
			return;

		Active = null;
		this.State = ArenaState.Completed;
		
		FoWManager fog = FoWManager.FindInstance();
		if(fog != null) {
			// When the only open win condition for player 1 is OccupyTile, its target nodes are
			// made visible, since InitFoW hid everything outside the arena.
			List<WinCondition> winConditions = GameInstance.Current.GetWinConditions(1).Where(w => !w.IsCompleted).ToList();
			if(winConditions.Count == 1 && winConditions[0].Type == WinCondition.WinConditionType.OccupyTile) {
				foreach(NavNode node in winConditions[0].OccupyNodes) {
					node.SetVisible(1, true);
				}
			}

			fog.OnParameterChanges(true);
		}

		foreach(PlayerInstance player in game.Players) {
			List<CreatureInstance> creatures = player.ActiveCreatures;
			// Cleared in a separate pass before any kill, so no creature killed below still
			// carries a LastEffectFrom.
			foreach(CreatureInstance creature in creatures) {
				creature.LastEffectFrom = null;
			}

			foreach(CreatureInstance creature in creatures) {
				// Wizards and transformed creatures survive the arena; all other active creatures
				// die.
				if(creature.IsWizard || game.IsTransformedCreature(creature))
					continue;
				creature.Kill();
			}
		}

		foreach(VortexInstance vortex in game.Vortexes) {
			vortex.Kill();
		}

		foreach(ActionEffectInstance effect in game.ActionEffects) {
			effect.Remove();
		}

		// The barrier sinks as a coroutine while OnCompleted unsubscribes from kills and raises
		// ArenaCompleted.
		this.StartCoroutine(this.DestroyBarriers());
		this.OnCompleted();
	}

	/// <summary>
	/// Builds one closed wall strip around the rectangle: it starts at the (MinX, MinY) corner,
	/// runs along the MinX side, then MaxY, MaxX and MinY, with rounded corners. Every position is
	/// a bottom and top vertex pair that starts flat, then the tops are animated up and four
	/// trigger colliders are added.
	/// </summary>
	private IEnumerator CreateBarriers() {
		this._barrier = UnityEngine.Object.Instantiate(this.ArenaBarrierNodeEffect, Vector3.zero, Quaternion.identity) as GameObject;
		if(this._barrier == null) {
			Debug.Log("Invalid prefab");
			yield break;
		}
		this._barrier.transform.parent = this.transform;
		Transform effect = null;
		// Polls each frame until the prefab's "Shield" child exists; the mesh and colliders are
		// attached to it.
		while(effect == null) {
			effect = this._barrier.transform.FindChild("Shield");
			yield return null;
		}

		MeshFilter filter = effect.GetOrAddComponent<MeshFilter>();
		// The corner order sets the walk order of the strip and the side each collider is built
		// for.
		NavNode[] corners = new NavNode[] {
			this.Level.GetNavNode(this.MinX, this.MinY),
			this.Level.GetNavNode(this.MinX, this.MaxY),
			this.Level.GetNavNode(this.MaxX, this.MaxY),
			this.Level.GetNavNode(this.MaxX, this.MinY),
		};

		List<NavNode> edge = this.GetEdgeNodes();
		// Lowest ground height on the edge ring; the collider height is measured from it.
		float minY = float.MaxValue;
		foreach(NavNode node in edge) {
			minY = Mathf.Min(minY, node.transform.position.y);
		}
		
		float yoffset = BARRIER_HEIGHT * 0.05f;
		Vector3[] cornerVertices = new Vector3[] {
			corners[0].transform.position + Vector3.up * yoffset,
			corners[1].transform.position + Vector3.up * yoffset,
			corners[2].transform.position + Vector3.up * yoffset,
			corners[3].transform.position + Vector3.up * yoffset,
		};
		
		Mesh mesh = new Mesh();
		mesh.MarkDynamic();

		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		// Kept parallel to vertices: for each pair, the bottom height then the target top height.
		List<float> heights = new List<float>();

		int width = this.MaxX - this.MinX + 1;
		int height = this.MaxY - this.MinY + 1;

		// The first corner arc sweeps from 270 to 180 degrees with radius 0.5 around the corner
		// tile's centre.
		this.GetCornerVertices(cornerVertices[0], 270f, 0, ref vertices, ref normals, ref uv);
		// Corner pairs take their heights from the corner tile, not from the grid between tiles.
		while(heights.Count < vertices.Count) {
			heights.Add(cornerVertices[0].y);
			heights.Add(cornerVertices[0].y + BARRIER_HEIGHT);
		}

		NavGrid grid = corners[0].Grid;

		// Side vertices sit half a tile outside the MinX column, one pair at each boundary between
		// neighbouring tiles, so a side of height tiles gets height - 1 pairs.
		float xAxis = cornerVertices[0].x - 0.5f;
		float zAxis = cornerVertices[0].z + 0.5f;
		int uvx = 1;
		for(int z = 0; z < height - 1; z++) {
			float y1 = grid.GetNode(this.MinX, this.MinY + z).transform.position.y;
			float y2 = grid.GetNode(this.MinX, this.MinY + z + 1).transform.position.y;

			// The bottom follows the lower of the two tiles and the top the higher one, so the
			// wall never sinks into a slope or comes up short on one.
			heights.Add(Mathf.Min(y1, y2) + yoffset);
			heights.Add(Mathf.Max(y1, y2) + yoffset + BARRIER_HEIGHT);

			// Both vertices of the pair start at the bottom height; only the top one is raised
			// later.
			Vector3 v = new Vector3(xAxis, heights[heights.Count - 2], zAxis + z);
			vertices.Add(v);
			vertices.Add(v);
			normals.Add(Vector3.right);
			normals.Add(Vector3.right);

			uv.Add(new Vector2(uvx, 0f));
			uv.Add(new Vector2(uvx, 1f));

			// u flips between 0 and 1 at each boundary, so the texture mirrors tile by tile; the
			// next corner starts its arc from the current value.
			uvx = uvx == 0 ? 1 : 0;
		}

		this.GetCornerVertices(cornerVertices[1], 180f, uvx, ref vertices, ref normals, ref uv);
		while(heights.Count < vertices.Count) {
			heights.Add(cornerVertices[1].y);
			heights.Add(cornerVertices[1].y + BARRIER_HEIGHT);
		}
		xAxis = cornerVertices[1].x + 0.5f;
		zAxis = cornerVertices[1].z + 0.5f;
		for(int x = 0; x < width - 1; x++) {
			float y1 = grid.GetNode(this.MinX + x, this.MaxY).transform.position.y;
			float y2 = grid.GetNode(this.MinX + x + 1, this.MaxY).transform.position.y;

			heights.Add(Mathf.Min(y1, y2) + yoffset);
			heights.Add(Mathf.Max(y1, y2) + yoffset + BARRIER_HEIGHT);

			Vector3 v = new Vector3(xAxis + x, heights[heights.Count - 2], zAxis);
			vertices.Add(v);
			vertices.Add(v);
			normals.Add(Vector3.back);
			normals.Add(Vector3.back);

			uv.Add(new Vector2(uvx, 0f));
			uv.Add(new Vector2(uvx, 1f));

			uvx = uvx == 0 ? 1 : 0;
		}

		this.GetCornerVertices(cornerVertices[2], 90f, uvx, ref vertices, ref normals, ref uv);
		while(heights.Count < vertices.Count) {
			heights.Add(cornerVertices[2].y);
			heights.Add(cornerVertices[2].y + BARRIER_HEIGHT);
		}
		xAxis = cornerVertices[2].x + 0.5f;
		zAxis = cornerVertices[2].z - 0.5f;
		for(int z = 0; z < height - 1; z++) {
			float y1 = grid.GetNode(this.MaxX, this.MaxY - z).transform.position.y;
			float y2 = grid.GetNode(this.MaxX, this.MaxY - (z + 1)).transform.position.y;

			heights.Add(Mathf.Min(y1, y2) + yoffset);
			heights.Add(Mathf.Max(y1, y2) + yoffset + BARRIER_HEIGHT);

			Vector3 v = new Vector3(xAxis, heights[heights.Count - 2], zAxis - z);
			vertices.Add(v);
			vertices.Add(v);
			normals.Add(Vector3.left);
			normals.Add(Vector3.left);

			uv.Add(new Vector2(uvx, 0f));
			uv.Add(new Vector2(uvx, 1f));

			uvx = uvx == 0 ? 1 : 0;
		}

		this.GetCornerVertices(cornerVertices[3], 360f, uvx, ref vertices, ref normals, ref uv);
		while(heights.Count < vertices.Count) {
			heights.Add(cornerVertices[3].y);
			heights.Add(cornerVertices[3].y + BARRIER_HEIGHT);
		}
		xAxis = cornerVertices[3].x - 0.5f;
		zAxis = cornerVertices[3].z - 0.5f;
		for(int x = 0; x < width - 1; x++) {
			float y1 = grid.GetNode(this.MaxX - x, this.MinY).transform.position.y;
			float y2 = grid.GetNode(this.MaxX - (x + 1), this.MinY).transform.position.y;

			heights.Add(Mathf.Min(y1, y2) + yoffset);
			heights.Add(Mathf.Max(y1, y2) + yoffset + BARRIER_HEIGHT);

			Vector3 v = new Vector3(xAxis - x, heights[heights.Count - 2], zAxis);
			vertices.Add(v);
			vertices.Add(v);
			normals.Add(Vector3.forward);
			normals.Add(Vector3.forward);

			uv.Add(new Vector2(uvx, 0f));
			uv.Add(new Vector2(uvx, 1f));

			uvx = uvx == 0 ? 1 : 0;
		}

		// A closing pair repeats the first pair so the last quad joins the strip back to its
		// start.
		vertices.Add(vertices[0]);
		vertices.Add(vertices[1]);
		heights.Add(heights[0]);
		heights.Add(heights[1]);

		normals.Add(Vector3.forward);
		normals.Add(Vector3.forward);

		float uvEnd = (uvx == 0 ? 0.25f : 0.75f);
		uv.Add(new Vector2(uvEnd, 0f));
		uv.Add(new Vector2(uvEnd, 1f));

		// Each step to the next pair forms a quad of two triangles. With 3 by 3 tiles: 32 corner
		// vertices, 16 side vertices and 2 closing vertices make 50 vertices, 24 quads and 144
		// indices.
		int[] triangles = new int[(vertices.Count - 2) * 3];

		int t = 0;
		for(int i = 0; i < vertices.Count - 2; i += 2) {
			triangles[t++] = i;
			triangles[t++] = i + 1;
			triangles[t++] = i + 3;

			triangles[t++] = i + 3;
			triangles[t++] = i + 2;
			triangles[t++] = i;
		}

		Vector3[] originalVertices = vertices.ToArray();
		mesh.vertices = originalVertices;
		mesh.normals = normals.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = triangles;

		filter.sharedMesh = mesh;

		// Tallest top measured from the lowest edge ground; this sets the collider height.
		float max = float.MinValue;
		for(int i = 0; i < heights.Count; i += 2) {
			max = Mathf.Max(max, heights[i + 1] - (minY));
		}

		// Each top vertex moves from its bottom towards its target as t2 / EFFECT_TIME grows; at
		// 0.75 s it is halfway.
		float t2 = 0f;
		while(t2 < EFFECT_TIME) {
			t2 += Time.deltaTime;

			float value = t2 / EFFECT_TIME;
			for(int i = 0; i < vertices.Count; i += 2) {
				float v = heights[i + 1] - heights[i];

				originalVertices[i + 1].y = heights[i] + (value) * v;
			}

			mesh.vertices = originalVertices;
			yield return null;
		}

		// One trigger box per side, from corners[i] to the next corner, pushed half a tile outward
		// along directions[i].
		Vector3[] directions = new Vector3[] { Vector3.left, Vector3.forward, Vector3.right, Vector3.back };
		for(int i = 0; i < 4; i++) {
			Vector3 left = cornerVertices[i];
			Vector3 right = i < 3 ? cornerVertices[i + 1] : cornerVertices[0];
			Vector3 between = (left + right) * 0.5f + (directions[i] * (0.5f));
			
			Vector3 local = effect.TransformPoint(between);
			// One extra tile of length covers the half tile beyond each corner.
			float width2 = Vector3.Distance(left, right) + 1f;

			float depth = 0.125f;

			BoxCollider collider = effect.gameObject.AddComponent<BoxCollider>();
			collider.center = new Vector3(local.x, 1.25f, local.z);
			// Even sides run along z, so they are thin in x; odd sides run along x and are thin in
			// z.
			collider.size = new Vector3(i % 2 == 0 ? depth : width2, max, i % 2 == 0 ? width2 : depth);
			collider.isTrigger = true;
		}
	}
	
	/// <summary>
	/// Reads the vertices back and lowers each top from its bottom plus BARRIER_HEIGHT to its
	/// bottom, using that fixed height rather than the height it rose to, then destroys the barrier
	/// together with its colliders.
	/// </summary>
	private IEnumerator DestroyBarriers() {
		MeshFilter meshFilter = this._barrier.GetComponentInChildren<MeshFilter>();
		if(meshFilter == null || meshFilter.sharedMesh == null)
			yield break;

		Mesh mesh = meshFilter.sharedMesh;
		Vector3[] vertices = mesh.vertices;

		float time = 0f;
		while(time < EFFECT_TIME) {
			time += Time.deltaTime;

			float t = (1f - (time / EFFECT_TIME));
			for(int i = 0; i < vertices.Length; i += 2) {
				vertices[i + 1].y = vertices[i].y + t * BARRIER_HEIGHT;
			}

			mesh.vertices = vertices;
			yield return null;
		}

		Destroy(this._barrier);
	}

	/// <summary>
	/// Adds four vertex pairs on a quarter arc of radius 0.5 from angle down to angle - 90, with
	/// normals pointing toward the centre. u runs from 0.25 to 0.75 when uvX is 0 (0.25, 0.417,
	/// 0.583, 0.75) and the other way when it is 1.
	/// </summary>
	private void GetCornerVertices(Vector3 center, float angle, int uvX, ref List<Vector3> vertices, ref List<Vector3> normals, ref List<Vector2> uv) {
		float uvStart = uvX == 0 ? 0.25f : 0.75f;
		float uvEnd = uvX == 0 ? 0.75f : 0.25f;
		float uvDiff = uvEnd - uvStart;

		for(int i = 0; i < BARRIER_CORNER_SEGMENTS; i++) {
			float n = ((float)i) / (BARRIER_CORNER_SEGMENTS - 1);

			float a = angle - 90f * n;
			Vector3 v = this.GetCornerVertex(center, a, 0.5f);
			Vector3 normal = (center - v).normalized;
			vertices.Add(v);
			vertices.Add(v);

			normals.Add(normal);
			normals.Add(normal);

			Vector2 u = new Vector2(uvStart + uvDiff * n, 0f);
			uv.Add(u);
			uv.Add(new Vector2(u.x, 1f));
		}
	}

	private Vector3 GetCornerVertex(Vector3 center, float angle, float radius) {
		angle *= Mathf.Deg2Rad;
		// A point on a circle in the XZ plane; 270 degrees gives an offset of (0, 0, -radius).
		return center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
	}

	/// <summary>
	/// Sets the fog parameters for the arena, marks tiles inside the rectangle visible and explored
	/// for players 1 and 2 and tiles outside not visible, and bakes the texture. It then restores
	/// the fade, explored and light settings and rebuilds the colours. Tiles outside keep their
	/// explored state.
	/// </summary>
	private void InitFoW() {
		FoWManager fog = FoWManager.FindInstance();
		if(fog != null) {
			bool fade = fog.FadeVisibility;
			bool explored = fog.ShowExplored;

			fog.FadeVisibility = false;
			fog.ShowExplored = false;

			float org = fog.HiddenLightStrength;
			fog.HiddenLightStrength = this.FOWHiddenLightStrenght;

			int minX = this.MinX;
			int minY = this.MinY;
			int maxX = this.MaxX;
			int maxY = this.MaxY;

			foreach(NavNode node in this.Level.NavNodes) {
				if(node.IdX >= minX && node.IdX <= maxX && node.IdY >= minY && node.IdY <= maxY) {
					node.SetVisible(1, true);
					node.SetVisible(2, true);
					
					node.SetExplored(1, true);
					node.SetExplored(2, true);
				} else {
					node.SetVisible(1, false);
					node.SetVisible(2, false);
				}
			}

			fog.InitializeColors();
			fog.RefreshTexture();

			fog.FadeVisibility = fade;
			fog.ShowExplored = explored;
			fog.HiddenLightStrength = org;
			fog.InitializeColors();
		}
	}

	/// <summary>
	/// Walks a freshly spawned creature from spawnNode to walkNode, or places it instantly. It then
	/// waits for the idle pose, turns the creature to the nearest enemy and plays the spawn
	/// animation and sound.
	/// </summary>
	private IEnumerator OnCreatureSpawned(CreatureInstance creature, NavNode spawnNode, NavNode walkNode, SpawnInfo spawn) {
		if(walkNode != null) {
			if(this.SkipSpawnWait) {
				creature.MoveInstant(walkNode);
			} else {
				NavLinkFlag[] orgFlags = null;
				// An unwalkable spawn node's links get Walkable for the walk only; the original
				// flags are stored per link index and written back afterwards.
				if(!spawnNode.Type.IsSet(NavNodeType.Walkable)) {
					orgFlags = new NavLinkFlag[spawnNode.Links.Length];
					for(int i = 0; i < spawnNode.Links.Length; i++) {
						NavNode.NavLink link = spawnNode.Links[i];
						if(link != null) {
							orgFlags[i] = link.Flag;
							link.Flag |= NavLinkFlag.Walkable;
						}
					}
				}

				this.StartCoroutine(creature.MoveTo(walkNode, false));
				// Gives the move one frame to start before State is polled.
				yield return null;

				while(creature.State == UnitState.Moving) {
					if(this.SkipSpawnWait)
						break;
					yield return null;
				}

				if(orgFlags != null) {
					for(int i = 0; i < spawnNode.Links.Length; i++) {
						NavNode.NavLink link = spawnNode.Links[i];
						if(link != null) {
							link.Flag = orgFlags[i];
						}
					}
				}
			}
		}

		// The skip path stops any walk still running and places the creature at once, without
		// animation or sound.
		if(this.SkipSpawnWait) {
			this.StartCoroutine(this.StopAndMoveCreature(creature, walkNode));
		} else {
			if(walkNode != null) {
				while(creature.Animator.State != CreatureAnimator.AnimationState.Idle)
					yield return null;
				
				creature.RotateToNearestEnemy();
				while(creature.IsRotating)
					yield return null;

				creature.Animator.CrossFade(CreatureAnimator.SpawnStateHash, 0.1f);
				yield return null;
			} else {
				creature.RotateToNearestEnemy();
			}

			if(spawn.TriggerSFX)
				Audio.TriggerEvent(string.Format("sfx_creature_{0}_onSpawned", creature.Data.SFXId), Fabric.EventAction.PlaySound);
		}
	}

	/// <summary>
	/// Waits for the stop to finish before teleporting, so a running move cannot be overwritten
	/// mid-stop.
	/// </summary>
	private IEnumerator StopAndMoveCreature(CreatureInstance creature, NavNode toNode) {
		if(creature.State == UnitState.Moving && toNode != null) {
			creature.StopMoving();
			while(creature.MoveState == CreatureMoveState.Stopping) {
				yield return null;
			}
			
			creature.MoveInstant(toNode);
		}

		creature.RotateToNearestEnemy();
	}

	/// <summary>
	/// Which arena borders a node lies on; a corner node carries two flags, and a one-tile-wide
	/// arena sets both flags of an axis.
	/// </summary>
	[Flags]
	private enum Edge {
		None = 0, 
		XMinus = 1 << 0,
		XPluss = 1 << 1,
		ZMinus = 1 << 2,
		ZPluss = 1 << 3,
	}

	/// <summary>
	/// Runs from Start and from Init. A saved Active state claims the Active slot directly, without
	/// the checks in Activate. Trigger nodes that are not arena nodes are dropped, and i is stepped
	/// back after each removal so the next entry is not skipped.
	/// </summary>
	private void OnInitalized() {
		if(this.State == ArenaState.Active) {
			Active = this;
			GameInstance game = GameInstance.Current;
			if(game != null)
				game.RunCommand(this.OnActivated, 0f, 0f);
		}

		this.name = "Arena " + this.ID;
		foreach(NavNode node in this._nodes) {
			node.Arena = this;
		}

		for(int i = 0; i < this._triggerNodes.Count; i++) {
			NavNode node = this._triggerNodes[i];
			if(!this._nodes.Contains(node)) {
				this._triggerNodes.RemoveAt(i);
				i--;
			}
		}
	}

	private void OnActivated() {
		this.State = ArenaState.Active;
		// The fog is rebuilt again here because OnActivated also runs for arenas restored as
		// Active, which never passed through Activate.
		this.InitFoW();

		GameInstance game = GameInstance.Current;
		if(game != null) {
			game.UnitKilled += this.OnUnitKilled;
			this.StartCoroutine(this.CreateBarriers());
		}

		this.ForceCreaturesIntoArena();
		
		if(ArenaActivated != null)
			ArenaActivated.Invoke(this);
	}

	private void OnCompleted() {
		GameInstance game = GameInstance.Current;
		if(game != null) {
			game.UnitKilled -= this.OnUnitKilled;
		}

		if(ArenaCompleted != null)
			ArenaCompleted.Invoke(this);
	}

	/// <summary>
	/// Ignores kills once this arena is no longer the active, uncompleted one; the subscription is
	/// removed in OnCompleted.
	/// </summary>
	private void OnUnitKilled(GameInstance game, UnitInstance unit) {
		if(Active != this || this.State == ArenaState.Completed || game == null)
			return;

		this.CheckIfComplete();
	}

	/// <summary>
	/// Picks new nodes when the planned spawn or walk-to node is taken. Without an edge walk-to
	/// node it uses a free arena neighbour of spawn, then any free arena node, with walkTo set to
	/// null for both, and logs an error leaving the refs unchanged if none exists. An edge walk-to
	/// node is replaced by a nearby free edge node that has a free outward neighbour.
	/// </summary>
	private void ReplaceSpawnNode(ref NavNode spawn, ref NavNode walkTo) {
		Edge edge = walkTo != null ? this.GetEdge(walkTo) : Edge.None;
		if(walkTo == null || edge == Edge.None) {
			List<NavNode> neighbours = spawn.GetNeighbours(NavLinkFlag.Walkable);
			foreach(NavNode node in neighbours) {
				if(node.Unit == null && node.Type.IsSet(NavNodeType.Walkable) && this.Nodes.Contains(node) && !this._occupiedNodes.Contains(node)) {
					spawn = node;
					walkTo = null;
					return;
				}
			}

			foreach(NavNode node in this.Nodes) {
				if(node.Type.IsSet(NavNodeType.Walkable) && node.Unit == null && !this._occupiedNodes.Contains(node)) {
					spawn = node;
					walkTo = null;
					return;
				}
			}

			Debug.LogError("No free spawn node in arena " + this.ID);
			return;
		}

		// List rotated so walkTo sits at index 0.
		List<NavNode> edgeNodes = this.GetEdgeNodes(walkTo, 0);
		// Tries entries ever further from walkTo in list order, after it and then before it: i = 0
		// checks entries 1 and Count - 1. With 8 entries the last step checks entry 4 twice.
		// walkTo itself is never retried.
		for(int i = 0; i < edgeNodes.Count / 2; i++) {
			NavNode n0 = edgeNodes[edgeNodes.Count - (i + 1)];
			NavNode n1 = edgeNodes[i + 1];

			NavNode spawnNode = this.GetSpawnNode(n1);
			if(spawnNode != null) {
				spawn = spawnNode;
				walkTo = n1;
				return;
			}

			spawnNode = this.GetSpawnNode(n0);
			if(spawnNode != null) {
				spawn = spawnNode;
				walkTo = n0;
				return;
			}
		}

		// Last fallback: a free arena node with no walk-in. If none is found the refs stay
		// unchanged, and no error is logged.
		foreach(NavNode node in this.Nodes) {
			if(node.Type.IsSet(NavNodeType.Walkable) && node.Unit == null && !this._occupiedNodes.Contains(node)) {
				spawn = node;
				walkTo = null;
				return;
			}
		}
	}

	/// <summary>
	/// Arena nodes on the ring distanceToEdge tiles inside the border, rotated so start comes
	/// first; if start is absent the list is returned unrotated.
	/// </summary>
	private List<NavNode> GetEdgeNodes(NavNode start, int distanceToEdge) {
		HashSet<NavNode> edge = new HashSet<NavNode>();

		edge.UnionWith(this._nodes.Where(n => n.IdX == this.MinX + distanceToEdge));
		edge.UnionWith(this._nodes.Where(n => n.IdY == this.MaxY - distanceToEdge));
		edge.UnionWith(this._nodes.Where(n => n.IdX == this.MaxX - distanceToEdge));
		edge.UnionWith(this._nodes.Where(n => n.IdY == this.MinY + distanceToEdge));
		
		List<NavNode> nodes = edge.ToList();
		int id = nodes.IndexOf(start);
		if(id != -1) {
			for(int i = 0; i < id; i++) {
				nodes.Add(nodes[0]);
				nodes.RemoveAt(0);
			}
		}

		return nodes;
	}

	/// <summary>
	/// Outer ring of arena nodes with no ordering, used only for the lowest edge height.
	/// </summary>
	private List<NavNode> GetEdgeNodes() {
		HashSet<NavNode> edge = new HashSet<NavNode>();
		edge.UnionWith(this._nodes.Where(n => n.IdX == this.MinX));
		edge.UnionWith(this._nodes.Where(n => n.IdY == this.MaxY));
		edge.UnionWith(this._nodes.Where(n => n.IdX == this.MaxX));
		edge.UnionWith(this._nodes.Where(n => n.IdY == this.MinY));

		return edge.ToList();
	}

	/// <summary>
	/// For a free, walkable, unclaimed edge node, returns its first unoccupied walkable neighbour
	/// in the directions that point away from the arena across each border it lies on. A node on
	/// the MinX border looks toward XMinus and both of its diagonals. Otherwise the result is null.
	/// </summary>
	private NavNode GetSpawnNode(NavNode node) {
		Edge edge = this.GetEdge(node);
		if(node.Unit != null || !node.Type.IsSet(NavNodeType.Walkable) || (edge == Edge.None) || this._occupiedNodes.Contains(node))
			return null;

		NavLocalDirection dir = (NavLocalDirection)0;
		if((edge & Edge.XMinus) != 0)
			dir |= NavLocalDirection.XMinus | NavLocalDirection.ZPlussXMinus | NavLocalDirection.ZMinusXMinus;
		if((edge & Edge.XPluss) != 0)
			dir |= NavLocalDirection.XPluss | NavLocalDirection.ZPlussXPluss | NavLocalDirection.ZMinusXPluss;
		if((edge & Edge.ZMinus) != 0)
			dir |= NavLocalDirection.ZMinus | NavLocalDirection.ZMinusXPluss | NavLocalDirection.ZMinusXMinus;
		if((edge & Edge.ZPluss) != 0)
			dir |= NavLocalDirection.ZPluss | NavLocalDirection.ZPlussXPluss | NavLocalDirection.ZPlussXMinus;

		List<NavNode> neighbours = node.GetNeighboursInDirection(dir, NavLinkFlag.Walkable);

		return neighbours.FirstOrDefault(n => n.Unit == null);
	}

	/// <summary>
	/// Turns each human player's active wizards toward the nearest enemy; AI wizards are skipped.
	/// </summary>
	private void RotateWizards() {
		GameInstance game = GameInstance.Current;
		if(game == null)
			return;

		foreach(PlayerInstance player in game.Players) {
			if(player.IsAI)
				continue;

			foreach(CreatureInstance wizard in player.ActiveWizards) {
				wizard.RotateToNearestEnemy();
			}
		}
	}

	/// <summary>
	/// Example: the node at (MinX, MaxY) gets XMinus | ZPluss; an inner node gets None.
	/// </summary>
	private Edge GetEdge(NavNode node) {
		Edge edge = Edge.None;

		if(node.IdX == this.MinX)
			edge |= Edge.XMinus;
		if(node.IdY == this.MinY)
			edge |= Edge.ZMinus;
		if(node.IdX == this.MaxX)
			edge |= Edge.XPluss;
		if(node.IdY == this.MaxY)
			edge |= Edge.ZPluss;

		return edge;
	}

	/// <summary>
	/// Every active creature of every player whose node is not an arena node is teleported to the
	/// free walkable arena node nearest in world distance. A creature with no node also ends in the
	/// error below.
	/// </summary>
	private void ForceCreaturesIntoArena() {
		GameInstance game = GameInstance.Current;
		if(game == null)
			return;

		List<CreatureInstance> creatures = game.Creatures.Where(c => c.gameObject.activeSelf).ToList();
		foreach(CreatureInstance creature in creatures) {
			if(!this.Nodes.Contains(creature.Node)) {
				NavNode node = this.GetClosestFreeNode(creature.Node);
				if(node == null) {
					Debug.LogError("No free nodes in Arena " + this.ID);
					continue;
				}
				
				creature.MoveInstant(node);
			}
		}
	}

	private NavNode GetClosestFreeNode(NavNode node) {
		if(node == null)
			return null;

		// Sorts every free walkable arena node by distance and takes the first.
		List<NavNode> nodes = this.Nodes.Where(n => n != null && n.Type.IsSet(NavNodeType.Walkable) && n.Unit == null).OrderBy(n => Vector3.Distance(n.transform.position, node.transform.position)).ToList();
		if(nodes.Count > 0)
			return nodes[0];

		return null;
	}

	public void Start() {
		this.OnInitalized();
	}

	/// <summary>
	/// Init casts the saved IOArena.State to this enum, so the numbers must match the saved values.
	/// </summary>
	public enum ArenaState {
		Idle = 0,
		Active = 1,
		Completed = 2,
		Activating = 3,
	}

	// Spawns the AI player's creatures of this arena (its spawns for the game mode), one after the other, each
	// walking in from its spawn node; ends when all of them stand in the arena.
	private IEnumerator SpawnAI(AIPlayerInstance player) {
		GameController controller = GameController.Current;
		GameInstance game = GameInstance.Current;
		if(controller == null || game == null)
			yield break;

		// A fresh list per run, so claims from an earlier spawn do not block this one.
		this._occupiedNodes = new List<NavNode>();
		int tier = controller.Tier;
		// Wizard IDs of every other player, passed to GetUniqueCreature when each spawn picks its
		// creature.
		int[] enemyWizardIds = game.Players.Where(p => p != player).SelectMany(p => p.Wizards).Select(w => w.Data.ID).ToArray();
		List<Coroutine> spawning = new List<Coroutine>();

		// Spawns run in list order; WaitTime delays the next spawn while earlier walk-ins continue
		// in their own coroutines.
		foreach(SpawnInfo spawn in this.Spawns) {
			if(!spawn.IsValidPlayer(player.ID))
				continue;

			CreatureData data = spawn.GetUniqueCreature(enemyWizardIds);
			NavNode spawnNode = spawn.GetSpawnNode();
			NavNode walkNode = spawn.GetWalkToNode();
			if(data == null || spawnNode == null)
				continue;

			// Replaces the nodes when either one holds a unit or was already claimed in this run.
			if(spawnNode.Unit != null || this._occupiedNodes.Contains(spawnNode) ||
				(walkNode != null && (walkNode.Unit != null || this._occupiedNodes.Contains(walkNode))))
				this.ReplaceSpawnNode(ref spawnNode, ref walkNode);

			CreatureInstance creature = controller.SpawnCreature(data, spawnNode, player);
			if(creature == null)
				continue;

			creature.SpawnID = spawn.ID;
			if(data.Type == CreatureType.Wizard) {
				// The wizard's cards come from the spawn's setup for this creature, then its setup
				// for the tier, then the level's AI setup if that setup names this wizard.
				WizardSetup setup = spawn.CreateWizardSetup(data) ?? spawn.CreateWizardSetup(tier);
				if(setup == null && this.Level.AISetup != null && this.Level.AISetup.Wizard == data)
					setup = this.Level.AISetup.CreateWizardSetup(tier);
				if(setup != null) {
					foreach(SpellCard spell in setup.SpellCards)
						creature.AddAction(spell);
					foreach(ActionCard item in setup.ItemCards)
						creature.AddAction(item);
				}
			} else {
				List<CreatureAbility> abilities = spawn.GetCreatureAbilities(tier);
				if(abilities != null) {
					foreach(CreatureAbility ability in abilities)
						creature.AddAbility(ability);
				}
			}

			// A zero rotation keeps the creature's spawned facing.
			if(spawn.Rotation != Vector3.zero)
				creature.transform.rotation = Quaternion.Euler(spawn.Rotation);

			game.Add(creature);
			// Claims the node where the creature will end up: the walk target if there is one,
			// else the spawn node.
			this._occupiedNodes.Add(walkNode ?? spawnNode);

			if(ArenaCreatureSpawned != null)
				ArenaCreatureSpawned.Invoke(this, creature);

			spawning.Add(this.StartCoroutine(this.OnCreatureSpawned(creature, spawnNode, walkNode, spawn)));
			if(!this.SkipSpawnWait && spawn.WaitTime > 0f)
				yield return new WaitForSeconds(spawn.WaitTime);
		}

		// Yielding each stored coroutine waits until every walk-in has ended before the wizards
		// turn.
		foreach(Coroutine routine in spawning)
			yield return routine;

		this.RotateWizards();
	}
}
