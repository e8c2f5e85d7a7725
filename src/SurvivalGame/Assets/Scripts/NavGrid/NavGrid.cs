/*
 * Holds a grid of NavNode children stored column by column and answers spatial queries on it:
 * index and world-position lookup, stepping in a direction, and A* paths over node links. Awake
 * publishes the component as the static Instance, and Start builds a NavGridUpdater from the
 * current Nodes. Update pumps that updater each frame, so range-query callbacks run from this
 * component's Update, and SetDirty forwards node type changes to it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NavGrid : MonoBehaviour
{
	public  int NodesXCount;
	public  int NodesYCount;
	public  Vector2 TileSize = new Vector2(1f, 1f);
	private NavNode[] _nodes;
	private NavGridUpdater _updater;
	private Bounds _bounds;
	private static NavGrid _instance;

	public LevelInstance Level {
		get {
			return GetComponentInParent<LevelInstance>();
		}
	}

	/// <summary>
	/// Outside play mode the children are re-read on every access so editor changes show up; in
	/// play mode the first lookup is kept.
	/// </summary>
	public NavNode[] Nodes {
		get {
			if (_nodes == null || !Application.isPlaying) {
				_nodes = GetComponentsInChildren<NavNode>();
			}
			return _nodes;
		}
	}

	public bool IsUpdatingNodes {
		get {
			return _updater != null && _updater.IsWorking;
		}
	}

	/// <summary>
	/// Computed once from the corner nodes, widened by half a tile on each side, with y spanning 0
	/// to 1; a zero extent means not yet computed. Example: corners at x 0 and 9 with TileSize.x 1
	/// give xMin -0.5 and xMax 9.5.
	/// </summary>
	public Bounds Bounds {
		get {
			if (_bounds.extents == Vector3.zero) {
				NavNode lowerLeft = GetNode(0, 0);
				NavNode upperRight = GetNode(NodesXCount - 1, NodesYCount - 1);
				var xMin = lowerLeft.transform.position.x - (TileSize.x * 0.5f);
				var xMax = upperRight.transform.position.x + (TileSize.x * 0.5f);
				var zMin = lowerLeft.transform.position.z - (TileSize.y * 0.5f);
				var zMax = upperRight.transform.position.z + (TileSize.y * 0.5f);
				_bounds.SetMinMax(new Vector3(xMin, 0f, zMin), new Vector3(xMax, 1f, zMax));
			}
			return _bounds;
		}
	}

	public static NavGrid Instance {
		get {
			return _instance;
		}
	}

	/// <summary>
	/// Each step costs 10 and the heuristic is ten times the straight-line distance to toNode. The
	/// result runs from the first step to toNode without fromNode, and is empty when either end is
	/// null, both are the same, or toNode is not reached.
	/// </summary>
	public List<NavNode> GetPath(NavNode fromNode, NavNode toNode, Func<NavNode.NavLink, NavNode, bool> validator = null) {
		if (fromNode == null || toNode == null) {
			return new List<NavNode>();
		}

		// Path state is stored on the nodes, so it is cleared grid-wide before each search.
		foreach (var node in Nodes) {
			node.SetPathParent(null, 0, 0);
		}

		var checkNodes = new List<NavNode>();
		var closedNodes = new List<NavNode>();
		var currentNode = fromNode;
		checkNodes.Add(currentNode);

		while (checkNodes.Count > 0) {
			currentNode = null;
			foreach (var node in checkNodes) {
				if (currentNode == null) {
					currentNode = node;
				} else if (node.PathF < currentNode.PathF) {
					currentNode = node;
				}
			}
			closedNodes.Add(currentNode);
			checkNodes.Remove(currentNode);

			if (currentNode == toNode) {
				break;
			} else if (currentNode == null || !currentNode.IsLinked) {
				continue;
			}

			foreach (var link in currentNode.Links) {
				var neighbour = link.Node;
				if (neighbour == null || closedNodes.Contains(neighbour)) {
					continue;
				}
				if (validator != null && !validator.Invoke(link, toNode)) {
					continue;
				}

				var g = currentNode.PathG + 10;
				var h = Mathf.RoundToInt(Vector3.Distance(neighbour.transform.position, toNode.transform.position) * 10);
				var directionToNeighbour = currentNode.GetDirectionTo(neighbour);
				var linkToNeigbour = neighbour.GetLink(directionToNeighbour);
				// When the goal is still more than one node away in roughly this direction, a link
				// the validator rejects onward from the neighbour adds 10 to its heuristic, so
				// routes blocked next are tried later.
				if (neighbour.DistanceTo(toNode) > 1 && neighbour.GetApproximateDirectionTo(toNode) == directionToNeighbour && validator != null
					&& !(validator.Invoke(linkToNeigbour, toNode))) {
					h += 10;
				}

				if (checkNodes.Contains(neighbour)) {
					// On equal cost, a step that keeps the direction current took from its own
					// parent wins, which favours straight runs.
					if (g < neighbour.PathG || (g == neighbour.PathG && currentNode.PathParent != null && currentNode.PathParent.GetDirectionTo(currentNode) == directionToNeighbour)) {
						neighbour.SetPathParent(currentNode, g, h);
					}
				} else {
					neighbour.SetPathParent(currentNode, g, h);
					checkNodes.Add(neighbour);
				}
			}
		}

		// An unreached toNode has no PathParent, so this walk yields an empty list.
		var list = new List<NavNode>();
		currentNode = toNode;
		while (currentNode.PathParent != null) {
			list.Add(currentNode);
			currentNode = currentNode.PathParent;
		}
		if (list.Count > 0) {
			list.Reverse();
		}
		return list;
	}

	public IEnumerable<NavNode> GetNodes(NavNodeType type) {
		return Nodes.Where(n => n.Type.IsSet(type));
	}
	/// <summary>
	/// Index is idX * NodesYCount + idY, e.g. (2, 3) with 5 rows is index 13.
	/// </summary>
	public NavNode GetNode(int idX, int idY) {
		if (idX < 0 || idX >= NodesXCount || idY < 0 || idY >= NodesYCount) {
			return null;
		} else {
			return GetNode(idX * NodesYCount + idY);
		}
	}
	public NavNode GetNode(int id) {
		if (Nodes == null || id < 0 || id >= Nodes.Length) {
			return null;
		} else {
			return _nodes[id];
		}
	}
	/// <summary>
	/// Points outside the grid clamp to the edge. Example: min x 0, size 10, 10 columns, x 2.5
	/// gives 0.25 * 9 = 2.25, column 2.
	/// </summary>
	public NavNode GetNode(Vector3 worldPos) {
		float valX = Mathf.Clamp01((worldPos.x - Bounds.min.x) / Bounds.size.x);
		float valZ = Mathf.Clamp01((worldPos.z - Bounds.min.z) / Bounds.size.z);
		return GetNode(Mathf.RoundToInt(valX * (NodesXCount - 1)), Mathf.RoundToInt(valZ * (NodesYCount - 1)));
	}
	/// <summary>
	/// Skips gaps in the ids until a node is found; returns null once the ids leave the range
	/// spanned by all nodes.
	/// </summary>
	public NavNode GetNextNode(NavNode current, NavLocalDirection direction) {
		NavNode node = null;
		int xOffset, yOffset;
		GetNodeOffset(direction, out xOffset, out yOffset);
		
		var nodes = new List<NavNode>(Nodes);
		int xMin = nodes.Min(item => item.IdX);
		int xMax = nodes.Max(item => item.IdX);
		int yMin = nodes.Min(item => item.IdY);
		int yMax = nodes.Max(item => item.IdY);
		int x = current.IdX + xOffset;
		int y = current.IdY + yOffset;
		while (x >= xMin && x <= xMax && y >= yMin && y <= yMax) {
			node = nodes.Find(n => n.IdX == x && n.IdY == y);
			if (node != null) {
				break;
			}
			x += xOffset;
			y += yOffset; 
		}
		
		return node;
	}
	public NavGridUpdater.UpdaterReference GetNeighboursInRangeAsync(NavNode node, int range, NavLinkFlag validLink, NavNodeType validNode, Action<List<NavNode>> callback) {
		return _updater.GetNeighboursInRangeAsync(node, range, validLink, validNode, callback);
	}
	public NavGridUpdater.UpdaterReference GetNeighboursInRangeAsync(NavNode node, int range, NavNodeType validNode, Action<List<NavNode>> callback) {
		return _updater.GetNeighboursInRangeAsync(node, range, validNode, callback);
	}
	public void SetDirty(NavNode node) {
		if (_updater != null) {
			_updater.SetDirty(node);
		}
	}

	private static void GetNodeOffset(NavLocalDirection direction, out int xOffset, out int yOffset) {
		xOffset = 0;
		yOffset = 0;
		switch(direction) {
		case NavLocalDirection.ZPluss:
			yOffset = 1;
			break;
		case NavLocalDirection.ZMinus:
			yOffset = -1;
			break;
		case NavLocalDirection.XPluss:
			xOffset = 1;
			break;
		case NavLocalDirection.XMinus:
			xOffset = -1;
			break;
		case NavLocalDirection.ZPlussXPluss:
			yOffset = 1;
			xOffset = 1;
			break;
		case NavLocalDirection.ZPlussXMinus:
			yOffset = 1;
			xOffset = -1;
			break;
		case NavLocalDirection.ZMinusXPluss:
			yOffset = -1;
			xOffset = 1;
			break;
		case NavLocalDirection.ZMinusXMinus:
			yOffset = -1;
			xOffset = -1;
			break;
		}
	}

	public void Awake() {
		_instance = this;
	}
	public void Start() {
		_updater = new NavGridUpdater(this);
	}
	/// <summary>
	/// Instance is cleared only while it still points here, so a grid that replaced it is kept.
	/// </summary>
	public void OnDestroy() {
		if (_updater != null) {
			_updater.Terminate();
		}
		if (_instance == this) {
			_instance = null;
		}
	}
	public void Update() {
		_updater.Update();
	}
}
