/*
 * Represents one cell of a navigation grid: its X/Y index, elevation, a type mask and eight
 * directional links to adjacent cells, and answers neighbour queries over those links or over grid
 * coordinates. Links store the neighbour's id so they survive serialization, and resolve back to
 * the node through NavGrid.Instance on first access. The node also keeps the units standing on it,
 * path-search values (parent, G, H, F), a marker mesh for highlighting, and fog-of-war state that
 * it reads from a tile looked up by its world position. Changing Type marks the node dirty on its
 * grid. The enter and leave coroutines forward unit movement to arenas, drops, level objects,
 * fulcrums and elevators.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#region Type definitions

public partial class NavNode : MonoBehaviour
{
	#region Types

	/// <summary>
	/// One directional edge to an adjacent node. Flag is tested against link masks such as
	/// Walkable. The node reference is cached in a non-serialized field, while the serialized id
	/// keeps the edge across saves; -1 means there is no neighbour.
	/// </summary>
	[Serializable]
	public class NavLink
	{
		public NavLinkFlag Flag;
	
		private NavNode _node;
		[SerializeField] private int _nodeId = -1;
		public NavNode Node
		{
			get
			{
				// After deserialization _node is null but _nodeId survives, so the first read
				// fetches the node by id from the grid singleton. An id of -1 returns null without
				// a lookup.
				if (this._node == null && this._nodeId != -1)
				{
					this._node = NavGrid.Instance.GetNode(this._nodeId);
				}
				
				return this._node;
			}
			// Keeps the id in step with the reference. Assigning null resets the id to -1, so the
			// getter will not resolve a stale node later.
			set
			{
				this._node = value;
				if (value == null)
				{
					this._nodeId = -1;
					return;
				}
				
				this._nodeId = value.Id;
			}
		}
	}
	
	#endregion
}

#endregion

#region Properties

// Variables
partial class NavNode
{
	#region IOData Resolution

	/// <summary>
	/// Grid coordinates, set outside the inspector; Id, DistanceTo and the direction helpers are
	/// all derived from them.
	/// </summary>
	[DisableInInspector, SerializeField] private int _idX;
	
	[SerializeField, DisableInInspector] private int _idY;
	
	[SerializeField, DisableInInspector] private int _elevation;
	
	[SerializeField] private NavNodeType _type;
	
	/// <summary>
	/// Expected to hold exactly eight links in the order GetLink indexes them. Any other length
	/// makes IsLinked false, and every neighbour query then returns an empty list.
	/// </summary>
	[SerializeField] private NavLink[] _links;
	
	#endregion
	
	private NavGrid _grid;
	
	private GameObject _renderer;
	
	/// <summary>
	/// Filled on the first successful lookup. It stays null while no FoWManager exists, so the
	/// lookup is retried on later reads.
	/// </summary>
	private FoWTileInfo _fowTileInfo;
}

// Properties
partial class NavNode
{
	public int Id
	{
		// Row-major id: IdX * NodesYCount + IdY. For example, with 10 nodes per column, node (3,4)
		// gets id 34. Returns 0 when the node has no parent grid.
		get { return this.Grid != null ? ((this.IdX * this.Grid.NodesYCount) + this.IdY) : 0; }
	}
	
	public int IdX
	{
		get { return this._idX; }
	}
	
	public int IdY
	{
		get { return this._idY; }
	}
	
	public int Elevation
	{
		get { return this._elevation; }
	}
	
	public NavNodeType Type
	{
		get { return this._type; }
		set
		{
			// Only a real change marks the node dirty, so assigning the same type triggers no grid
			// update.
			if (this._type != value)
			{
				this._type = value;
				this.MarkAsDirty();
			}
		}
	}
	
	public NavLink[] Links
	{
		get { return this._links; }
	}
	
	public NavGrid Grid
	{
		// Outside play mode the parent grid is searched on every access, so reparenting in the
		// editor is picked up. In play mode it is cached after the first non-null result.
		get { return this._grid == null || !Application.isPlaying ? this._grid = this.GetComponentInParent<NavGrid>() : this._grid; }
	}
	
	public LevelInstance Level
	{
		get { return this.Grid.Level; }
	}
	
	public bool IsLinked
	{
		get { return this.Links != null && this.Links.Length == 8; }
	}
	
	public List<UnitInstance> Units { get; private set; }
	
	public UnitInstance Unit
	{
		get
		{
			// Units is created in Awake. The first entry is treated as the node's occupant by
			// Unit, Creature and Object.
			if (this.Units.Count > 0)
				return this.Units[0];
			
			return null;
		}
	}
	
	public CreatureInstance Creature
	{
		get { return this.Unit as CreatureInstance; }
	}
	
	public ObjectInstance Object
	{
		// Falls back to a child ArcaneFulcrumInstance when no unit occupies the node.
		get { return this.Unit != null ? (ObjectInstance)this.Unit : this.ArcaneFulcrum; }
	}
	
	public NavNode PathParent { get; private set; }
	
	public int PathF { get; private set; }
	
	public int PathG { get; private set; }
	
	public int PathH { get; private set; }
	
	public Transform EffectTarget
	{
		get { return this.transform; }
	}
	
	/// <summary>
	/// Elevator, ArcaneFulcrum and LevelObject each run a child component search on every read;
	/// nothing is cached.
	/// </summary>
	public Elevator Elevator
	{
		get { return this.GetComponentInChildren<Elevator>(); }
	}
	
	public ArcaneFulcrumInstance ArcaneFulcrum
	{
		get { return this.GetComponentInChildren<ArcaneFulcrumInstance>(); }
	}
	
	public LevelObjectInstance LevelObject
	{
		get { return this.GetComponentInChildren<LevelObjectInstance>(); }
	}
	
	public FoWTileInfo FoWTileInfo
	{
		get
		{
			if (this._fowTileInfo == null)
			{
				FoWManager fow = FoWManager.FindInstance();
				if (fow != null)
				{
					this._fowTileInfo = fow.GetTileFromWorldPosition(this.transform.position);
				}
			}
			
			return this._fowTileInfo;
		}
	}
	
	public bool IsVisibleLogic
	{
		// Without a fog-of-war tile the node counts as not visible, and FoWState reports
		// Invisible.
		get { return this.FoWTileInfo != null ? this.FoWTileInfo.IsVisibleLogic : false; }
	}
	
	public NavFoWState FoWState
	{
		get
		{
			FoWTileInfo info = this.FoWTileInfo;
			return info != null ? info.NavFoWState : NavFoWState.Invisible;
		}
		private set
		{
			FoWTileInfo info = this.FoWTileInfo;
			if (info != null)
			{
				info.NavFoWState = value;
			}
		}
	}
	
	public bool IsArenaTrigger
	{
		// A node triggers its arena only while that arena is still Idle and lists this node as a
		// trigger.
		get { return this.Arena != null && this.Arena.State == Arena.ArenaState.Idle && this.Arena.IsTriggerNode(this); }
	}
	
	public Arena Arena { get; set; }
	
	public DropItemInstance DropItem { get; set; }
}

#endregion

#region Base Methods

partial class NavNode
{
	public void Awake()
	{
		this.Units = new List<UnitInstance>();
	}
	
	public void Start()
	{
		// Collapses a composite type mask to a single flag: if the Blocking bit is set the type
		// becomes exactly Blocking, otherwise if Obstacle is set it becomes exactly Obstacle.
		// Blocking wins when both are set. The assignment goes through the setter, so a change
		// marks the node dirty.
		if (this.Type.IsSet(NavNodeType.Blocking))
		{
			this.Type = NavNodeType.Blocking;
		}
		else if (this.Type.IsSet(NavNodeType.Obstacle))
		{
			this.Type = NavNodeType.Obstacle;
		}
	}
}

#endregion

#region Node Operations

partial class NavNode
{
	/// <summary>
	/// The fog-of-war state is applied for every data version, but the type only from version 2 on,
	/// so older data keeps the serialized type.
	/// </summary>
	public void Init(IONavNode ioNode)
	{
		this.FoWState = (NavFoWState)ioNode.FoWState;
		
		if (ioNode.Version >= 2)
		{
			this.Type = ioNode.Type;
		}
	}
	
	/// <summary>
	/// Only the id and the fog-of-war state are compared against the saved data.
	/// </summary>
	public bool Validate(IONavNode ioNode)
	{
		if (this.Id != ioNode.Id) return false;
		if ((int)this.FoWState != ioNode.FoWState) return false;
		
		return true;
	}
	
	public int DistanceTo(NavNode other)
	{
		// Chebyshev distance, where a diagonal step counts as one: (0,0) to (3,1) is 3.
		return Mathf.Max(Mathf.Abs(this.IdX - other.IdX), Mathf.Abs(this.IdY - other.IdY));
	}
	
	/// <summary>
	/// A square query in grid coordinates that ignores links. It scans every grid node within range
	/// on both axes, so range 1 yields up to 8 nodes and range 2 up to 24. A non-None validNodeType
	/// also requires validNodeType.IsSet(n.Type). The node must still be linked, or the result is
	/// empty.
	/// </summary>
	public List<NavNode> GetNeighboursInRange(int range, NavNodeType validNodeType = NavNodeType.None)
	{
		if (!this.IsLinked || range <= 0)
			return new List<NavNode>();
		
		int xMin = this.IdX - range;
		int xMax = this.IdX + range;
		int yMin = this.IdY - range;
		int yMax = this.IdY + range;
		
		List<NavNode> neighbours;
		
		if (validNodeType != NavNodeType.None)
		{
			neighbours = this.Grid.Nodes
				.Where(n => n.IdX >= xMin && n.IdX <= xMax && n.IdY >= yMin && n.IdY <= yMax && validNodeType.IsSet(n.Type))
				.ToList();
		}
		else
		{
			neighbours = this.Grid.Nodes
				.Where(n => n.IdX >= xMin && n.IdX <= xMax && n.IdY >= yMin && n.IdY <= yMax)
				.ToList();
		}
		
		// The square includes the centre node, so it is removed here.
		neighbours.Remove(this);
		return neighbours;
	}
	
	/// <summary>
	/// A flood along links. It gathers the neighbours that pass the filters, recurses from each
	/// with range - 1, and merges the results. Nodes reachable by several routes are expanded more
	/// than once; Contains keeps the list free of duplicates. At range 1 this equals GetNeighbours.
	/// </summary>
	public List<NavNode> GetNeighboursInRange(int range, NavLinkFlag validLink, NavNodeType validNodeType = NavNodeType.None)
	{
		if (!this.IsLinked || range <= 0)
			return new List<NavNode>();
		
		List<NavNode> neighbours = this.GetNeighbours(validLink, validNodeType);
		List<NavNode> internalNeighbours = new List<NavNode>(neighbours);
		
		foreach (NavNode neighbour in neighbours)
		{
			List<NavNode> neighbourRange = neighbour.GetNeighboursInRange(range - 1, validLink, validNodeType);
			foreach (NavNode other in neighbourRange)
			{
				if (other != this && !internalNeighbours.Contains(other))
				{
					internalNeighbours.Add(other);
				}
			}
		}
		
		internalNeighbours.Remove(this);
		return internalNeighbours;
	}
	
	/// <summary>
	/// The async variants hand the query to the grid, which delivers the list through callback; the
	/// returned reference comes from NavGridUpdater.
	/// </summary>
	public NavGridUpdater.UpdaterReference GetNeighboursInRangeAsync(int range, NavLinkFlag validLink, NavNodeType validNode, Action<List<NavNode>> callback)
	{
		return this.Grid.GetNeighboursInRangeAsync(this, range, validLink, validNode, callback);
	}
	
	public NavGridUpdater.UpdaterReference GetNeighboursInRangeAsync(int range, NavNodeType validNode, Action<List<NavNode>> callback)
	{
		return this.Grid.GetNeighboursInRangeAsync(this, range, validNode, callback);
	}
	
	/// <summary>
	/// The same flood as above, except that each link is accepted or rejected by validator.
	/// </summary>
	public List<NavNode> GetNeighboursInRange(int range, Func<NavLink, bool> validator)
	{
		if (!this.IsLinked || range <= 0)
			return new List<NavNode>();
		
		List<NavNode> neighbours = this.GetNeighbours(validator);
		List<NavNode> internalNeighbours = new List<NavNode>(neighbours);
		
		foreach (NavNode neighbour in neighbours)
		{
			List<NavNode> neighbourRange = neighbour.GetNeighboursInRange(range - 1, validator);
			foreach (NavNode other in neighbourRange)
			{
				if (other != this && !internalNeighbours.Contains(other))
				{
					internalNeighbours.Add(other);
				}
			}
		}

		return internalNeighbours;
	}
	
	/// <summary>
	/// A zero link mask or NavNodeType.None means no filter. Links without a node are skipped, and
	/// a link passes the link mask when its flag shares at least one bit with validLinks.
	/// </summary>
	public List<NavNode> GetNeighbours(NavLinkFlag validLinks = 0, NavNodeType validNodeType = NavNodeType.None)
	{
		if (!this.IsLinked)
			return new List<NavNode>();
		
		List<NavNode> neighbours = new List<NavNode>();
		
		foreach (var link in this.Links)
		{
			if(link.Node == null)
				continue;
			
			if (validLinks > 0 && (validLinks & link.Flag) == 0)
				continue;
			
			if (validNodeType > 0 && !validNodeType.IsSet(link.Node.Type))
				continue;
			
			neighbours.Add(link.Node);
		}
		
		return neighbours;
	}
	
	/// <summary>
	/// The validator sees every link, including empty ones, and alone decides what is added.
	/// </summary>
	public List<NavNode> GetNeighbours(Func<NavLink, bool> validator)
	{
		if (!this.IsLinked)
			return new List<NavNode>();
		
		List<NavNode> neighbours = new List<NavNode>();
		
		foreach (var link in this.Links)
		{
			if (!validator(link))
				continue;
			
			neighbours.Add(link.Node);
		}
		
		return neighbours;
	}
	
	/// <summary>
	/// Casts a straight ray for each direction bit in the mask. Each accepted neighbour is added,
	/// then the walk continues from it in the same direction with range reduced by the step
	/// distance, which is 1. A ray stops at the first missing or rejected node. For example, mask
	/// ZPluss with range 3 gives up to three nodes straight ahead; if the second node fails a
	/// filter, only the first is returned.
	/// </summary>
	public List<NavNode> GetNeighboursInDirection(NavLocalDirection directionMask, int range, NavLinkFlag validLinks = 0, NavNodeType validNodeType = NavNodeType.None, Func<NavNode, bool> validator = null)
	{
		if (!this.IsLinked || directionMask == NavLocalDirection.None || range <= 0)
			return new List<NavNode>();
		
		List<NavNode> neighbours = new List<NavNode>();
		
		// Bits 0 to 7 of the mask are the eight directions, and each set bit is walked on its own.
		for (int i = 0; i < 8; i++)
		{
			NavLocalDirection direction = (NavLocalDirection)(1 << i);
			if (directionMask.IsSet(direction))
			{
				NavLink link = this.GetLink(direction);
				if (link.Node == null)
					continue;
				
				if (validLinks > 0 && (validLinks & link.Flag) == 0)
					continue;
				
				if (validNodeType > 0 && !validNodeType.IsSet(link.Node.Type))
					continue;
				
				if (validator != null && !validator(link.Node))
					continue;
				
				int distance = this.DistanceTo(link.Node);
				if (distance <= range)
				{
					neighbours.Add(link.Node);
					
					if (range - distance > 0)
					{
						// The recursion passes the single direction rather than the whole mask, so
						// each ray stays straight.
						neighbours.AddRange(link.Node.GetNeighboursInDirection(direction, range - distance, validLinks, validNodeType, validator));
					}
				}
			}
		}
		
		return neighbours;
	}
	
	/// <summary>
	/// int.MaxValue means unlimited range, so the ray runs until the grid edge or the first
	/// rejected node.
	/// </summary>
	public List<NavNode> GetNeighboursInDirection(NavLocalDirection directionMask, NavLinkFlag validLinks)
	{
		return this.GetNeighboursInDirection(directionMask, int.MaxValue, validLinks, NavNodeType.None);
	}
	
	public List<NavNode> GetNeighboursInDirection(NavLocalDirection directionMask, NavLinkFlag validLinks, Func<NavNode, bool> validator)
	{
		return this.GetNeighboursInDirection(directionMask, int.MaxValue, validLinks, NavNodeType.None, validator);
	}
	
	public List<NavNode> GetNeighboursInDirection(NavLocalDirection directionMask, int range, NavNodeType validNodeType)
	{
		return this.GetNeighboursInDirection(directionMask, range, 0, validNodeType);
	}
	
	public List<NavNode> GetNeighboursInDirection(NavLocalDirection directionMask)
	{
		return this.GetNeighboursInDirection(directionMask, int.MaxValue, 0, NavNodeType.None);
	}
	
	/// <summary>
	/// The same ray walk, but a link validator decides acceptance; links without a node are still
	/// skipped before it is called.
	/// </summary>
	public List<NavNode> GetNeighboursInDirection(NavLocalDirection directionMask, int range, Func<NavLink, bool> validator)
	{
		if (!this.IsLinked || range <= 0)
			return new List<NavNode>();
		
		List<NavNode> neighbours = new List<NavNode>();
		
		for (int i = 0; i < 8; i++)
		{
			NavLocalDirection direction = (NavLocalDirection)(1 << i);
			if (directionMask.IsSet(direction))
			{
				NavLink link = this.GetLink(direction);
				if (link.Node == null)
					continue;
				
				if (validator(link))
				{
					neighbours.Add(link.Node);
					
					int distance = this.DistanceTo(link.Node);
					if (range - distance > 0)
					{
						neighbours.AddRange(link.Node.GetNeighboursInDirection(direction, range - distance, validator));
					}
				}
			}
		}
		
		return neighbours;
	}
	
	public List<NavNode> GetNeighboursInDirection(NavLocalDirection directionMask, Func<NavLink, bool> validator)
	{
		return this.GetNeighboursInDirection(directionMask, int.MaxValue, validator);
	}
	
	/// <summary>
	/// A single step: returns null when there is no linked node, the link flag fails the mask, or
	/// the node type fails the filter.
	/// </summary>
	public NavNode GetNeighbourInDirection(NavLocalDirection direction, NavLinkFlag validLinks = 0, NavNodeType validNodeType = NavNodeType.None)
	{
		NavLink link = this.GetLink(direction);
		if (link.Node == null)
			return null;
		
		if (validLinks > 0 && (validLinks & link.Flag) == 0)
			return null;
		
		if (validNodeType > 0 && !validNodeType.IsSet(link.Node.Type))
			return null;
		
		return link.Node;
	}

	public NavNode GetNeighbourInDirection(NavLocalDirection direction, NavNodeType validNodeType)
	{
		return this.GetNeighbourInDirection(direction, 0, validNodeType);
	}

	/// <summary>
	/// Gives an exact direction only for straight or perfectly diagonal offsets. For example, (2,2)
	/// gives ZPlussXPluss while (2,1) gives None.
	/// </summary>
	public NavLocalDirection GetDirectionTo(NavNode other)
	{
		int x = other.IdX - this.IdX;
		int y = other.IdY - this.IdY;
		
		NavLocalDirection direction = NavNode.GetLocalDirection(x, y);
		return direction;
	}
	
	/// <summary>
	/// Clamps each axis to -1..1 first, so any offset maps to one of the eight directions: (5,2)
	/// becomes (1,1), which is ZPlussXPluss. The same node still gives None.
	/// </summary>
	public NavLocalDirection GetApproximateDirectionTo(NavNode other)
	{
		int x = Mathf.Clamp(other.IdX - this.IdX, -1, 1);
		int y = Mathf.Clamp(other.IdY - this.IdY, -1, 1);
		
		NavLocalDirection direction = NavNode.GetLocalDirection(x, y);
		return direction;
	}
	
	/// <summary>
	/// Visits all eight directions clockwise from startDirection, which defaults to ZPluss when
	/// None, so the occupied neighbours come back in clockwise order from that direction.
	/// </summary>
	public List<NavNode> GetNeighboursWithUnits(NavLocalDirection startDirection)
	{
		startDirection = startDirection == NavLocalDirection.None ? NavLocalDirection.ZPluss : startDirection;
		
		List<NavNode> neighbours = new List<NavNode>();
		NavLocalDirection direction = startDirection;
		
		for (int i = 0; i < 8; i++)
		{
			NavLink link = this.GetLink(direction);
			if (link != null && link.Node != null && link.Node.Unit != null)
			{
				neighbours.Add(link.Node);
			}
			
			direction = direction.NextClockwise();
		}
		
		return neighbours;
	}
}

#endregion

#region Helper Methods

partial class NavNode
{
	/// <summary>
	/// F is stored as G + H so the search can order by it; g 4 and h 6 give F 10.
	/// </summary>
	public void SetPathParent(NavNode parent, int g, int h)
	{
		this.PathParent = parent;
		this.PathG = g;
		this.PathH = h;
		this.PathF = g + h;
	}
	
	/// <summary>
	/// The "Renderer" child is created once and reused. Only its mesh is swapped on each call, and
	/// the renderer stays disabled until ShowMarker enables it.
	/// </summary>
	public void CreateMarker(Mesh mesh)
	{
		if (this._renderer == null)
		{
			this._renderer = new GameObject("Renderer");
			this._renderer.layer = LayerMask.NameToLayer("Outline");
			this._renderer.transform.parent = this.transform;
			this._renderer.transform.localPosition = Vector3.zero;
		}
		
		this._renderer.GetOrAddComponent<MeshFilter>().sharedMesh = mesh;
		
		var renderer = this._renderer.GetOrAddComponent<MeshRenderer>();
		renderer.enabled = false;
	}
	
	public void HideMarker()
	{
		this.ShowMarker(null);
	}

	/// <summary>
	/// Does nothing until CreateMarker has run. A null material hides the marker; otherwise the
	/// material is assigned and the renderer enabled. The layer is reset on every call: Outline
	/// while an arena is active, Default otherwise.
	/// </summary>
	public void ShowMarker(Material material)
	{
		if (this._renderer == null || this._renderer.renderer == null)
		{
			return;
		}
		
		if (material == null)
		{
			this._renderer.renderer.enabled = false;
		}
		else
		{
			this._renderer.renderer.sharedMaterial = material;
			this._renderer.renderer.enabled = true;
		}
		
		if (Arena.IsActive) this._renderer.layer = LayerMask.NameToLayer("Outline");
		else this._renderer.layer = LayerMask.NameToLayer("Default");
	}
	
	public List<ActionEffectInstance> GetAppliedEffects()
	{
		ActionEffectInstance[] effects = this.GetComponentsInChildren<ActionEffectInstance>();
		return new List<ActionEffectInstance>(effects);
	}

	/// <summary>
	/// A linear scan for the link whose resolved node equals node. Returns null when there are no
	/// links or none match.
	/// </summary>
	public NavLink GetLinkWith(NavNode node)
	{
		if (this._links == null)
		{
			return null;
		}
		
		foreach (var link in this._links)
		{
			if (link != null && link.Node == node)
			{
				return link;
			}
		}
		
		return null;
	}
	
	public void SetVisible(int playerID, bool visible)
	{
		FoWTileInfo info = this.FoWTileInfo;
		if (info != null)
		{
			info.SetVisible(playerID, visible);
		}
	}

	public void SetExplored(int playerID, bool explored)
	{
		FoWTileInfo info = this.FoWTileInfo;
		if (info != null)
		{
			info.SetExplored(playerID, explored);
		}
	}
	
	/// <summary>
	/// Index order is 0 Z+, 1 Z-, 2 X+, 3 X-, then the four diagonals in slots 4 to 7. An unlinked
	/// node, or a value that is not a single direction, gets a fresh empty link instead of null, so
	/// callers can read link.Node directly.
	/// </summary>
	public NavLink GetLink(NavLocalDirection direction)
	{
		if (this.IsLinked)
		{
			switch (direction)
			{
				case NavLocalDirection.ZPluss:
					return this.Links[0];
					
				case NavLocalDirection.ZMinus:
					return this.Links[1];
					
				case NavLocalDirection.XPluss:
					return this.Links[2];
					
				case NavLocalDirection.XMinus:
					return this.Links[3];
					
				case NavLocalDirection.ZPlussXPluss:
					return this.Links[4];
					
				case NavLocalDirection.ZPlussXMinus:
					return this.Links[5];
					
				case NavLocalDirection.ZMinusXPluss:
					return this.Links[6];
	
				case NavLocalDirection.ZMinusXMinus:
					return this.Links[7];
			}
		}
		
		return new NavLink() { Node = null };
	}
	
	/// <summary>
	/// Arena activation is queued through RunCommand rather than called inline, while drop, level
	/// object and fulcrum handlers run at once. The elevator's MoveUp enumerator is stepped by hand
	/// and each yield is forwarded, so whoever runs this coroutine waits for the elevator.
	/// </summary>
	public IEnumerator OnUnitEntered(UnitInstance unit)
	{
		if (this.IsArenaTrigger && !Arena.IsActive)
		{
			GameInstance.Current.RunCommand(() =>
			{
				this.Arena.Activate();
			}, 0f, 0f);
		}

		if (this.DropItem != null)
		{
			this.DropItem.OnUnitEntered(unit);
		}
		
		if (this.LevelObject != null)
		{
			this.LevelObject.OnUnitEnter(unit);
		}
		
		if (this.ArcaneFulcrum != null)
		{
			this.ArcaneFulcrum.OnUnitEnter(unit);
		}
		
		if (this.Elevator != null)
		{
			var wait = this.Elevator.MoveUp(Elevator.MoveMode.Normal);
			while (wait.MoveNext())
			{
				yield return wait.Current;
			}
		}
	}

	/// <summary>
	/// On leaving, the elevator moves down first, and the fulcrum is told only after that movement
	/// has finished.
	/// </summary>
	public IEnumerator OnUnitLeaving(UnitInstance unit)
	{
		if (this.Elevator != null)
		{
			var wait = this.Elevator.MoveDown(Elevator.MoveMode.Normal);
			while (wait.MoveNext())
			{
				yield return wait.Current;
			}
		}
		
		if (this.ArcaneFulcrum != null)
		{
			this.ArcaneFulcrum.OnUnitLeft(unit);
		}
	}
	
	public bool IsExplored(int playerID)
	{
		FoWTileInfo info = this.FoWTileInfo;
		return info != null ? info.IsExplored(playerID) : false;
	}

	public bool IsVisible(int playerID)
	{
		FoWTileInfo info = this.FoWTileInfo;
		return info != null ? info.IsVisible(playerID) : false;
	}
	
	public void MarkAsDirty()
	{
		this.Grid.SetDirty(this);
	}

	/// <summary>
	/// True when the grid's path search under WalkableMoveValidator returns at least one node.
	/// </summary>
	public bool HasWalkingPathTo(NavNode other)
	{
		return this._grid.GetPath(this, other, NavNode.WalkableMoveValidator).Count != 0;
	}

	/// <summary>
	/// Accepts a link only when it has a node and the Walkable flag. While an arena is active, the
	/// target node must also lie inside that arena.
	/// </summary>
	public static bool WalkableMoveValidator(NavNode.NavLink link, NavNode last)
	{
		if (link.Node == null || !link.Flag.IsSet(NavLinkFlag.Walkable))
		{
			return false;
		}

		// Only allow connected nodes when in an arena
		if (Arena.IsActive && !Arena.Active.IsInArena(link.Node))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// x is the X axis offset and y the Z axis offset; positive y maps to the ZPluss side.
	/// </summary>
	private static NavLocalDirection GetLocalDirection(int x, int y)
	{
		// Trying to move in a direction that isn't supported
		if ((x != 0 && y != 0 && Mathf.Abs(x) != Mathf.Abs(y)) || (x == y && x == 0))
			return NavLocalDirection.None;
		
		// Z+
		if (x < 0 && y > 0)
			return NavLocalDirection.ZPlussXMinus;
		else if (x == 0 && y > 0)
			return NavLocalDirection.ZPluss;
		else if (x > 0 && y > 0)
			return NavLocalDirection.ZPlussXPluss;
		
		// Z
		if (x < 0 && y == 0)
			return NavLocalDirection.XMinus;
		else if (x > 0 && y == 0)
			return NavLocalDirection.XPluss;
		
		// Z-
		if (x < 0 && y < 0)
			return NavLocalDirection.ZMinusXMinus;
		else if (x == 0 && y < 0)
			return NavLocalDirection.ZMinus;
		else if (x > 0 && y < 0)
			return NavLocalDirection.ZMinusXPluss;
		
		return NavLocalDirection.None;
	}
}

#endregion
