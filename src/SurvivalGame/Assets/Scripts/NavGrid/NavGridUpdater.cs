/*
 * Runs neighbour-in-range searches on background threads against a plain copy of the grid, so
 * worker threads read only Node and Link snapshots instead of NavNode components. Each request
 * becomes a Command run by its own CommandThread; Update polls for finished threads, maps result
 * nodes back to NavNodes by grid ids and invokes the callback unless canceled. Occupied, arena and
 * arcane-fulcrum sets and pending type changes are refreshed only when a request arrives while no
 * thread is running. The returned UpdaterReference binds to the thread just created and can cancel
 * it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

public class NavGridUpdater
{
	/// <summary>
	/// Links keeps the slot index of the source node's link array, with room for 8 entries.
	/// </summary>
	private class Node
	{
		private int _idX;
		private int _idY;
		private NavNodeType _type;
		private Link[] _links;

		public Node(NavNode node) {
			this.ID = node.Id;
			this._idX = node.IdX;
			this._idY = node.IdY;
			this._type = node.Type;
			this._links = new Link[8];
		}

		public int ID { get; private set; }
		public int IdX {
			get { return _idX; }
		}
		public int IdY {
			get { return _idY; }
		}
		public NavNodeType Type {
			get { return _type; }
			set { _type = (value); }
		}
		public Link[] Links {
			get { return _links; }
		}
	}

	private class Link
	{
		private Node _node;
		private NavLinkFlag _flag;

		public Link(Node node, NavLinkFlag flag) {
			this._node = node;
			this._flag = flag;
		}

		public Node Node {
			get { return _node; }
		}
		public NavLinkFlag Flag {
			get { return _flag; }
		}
	}

	private class NodeRange
	{
		private Node _node;

		public NodeRange(Node node, int range) {
			this._node = node;
			this.Range = range;
		}

		public Node Node {
			get { return _node; }
		}
		public int Range { get; set; }
	}

	private class Command
	{
		private Node _node;
		private int _range;
		private NavLinkFlag _moveFlag;
		private NavNodeType _moveNodeType;
		private Action<List<NavNode>> _callback;

		public Command(Node node, int range, NavLinkFlag validLink, NavNodeType validNode, Action<List<NavNode>> callback) {
			this._callback = callback;
			this._node = node;
			this._range = range;
			this._moveFlag = validLink;
			this._moveNodeType = validNode;
		}

		public Action<List<NavNode>> Callback {
			get { return _callback; }
		}
		public Node Node {
			get { return _node; }
		}
		public int Range {
			get { return _range; }
		}
		public NavLinkFlag MoveFlag {
			get { return _moveFlag; }
		}
		public NavNodeType MoveNodeType {
			get { return _moveNodeType; }
		}
		public HashSet<Node> Nodes { get; set; }
	}

	private class CommandThread
	{
		private bool _isDone;
		private bool _isCanceled;
		private volatile System.Object _lockObject;
		private Thread _thread;
		private NavGridUpdater _updater;
		private HashSet<NodeRange> _nodeRanges;
		
		public CommandThread(NavGridUpdater updater, Command command) {
			_lockObject = new System.Object();
			this._updater = updater;
			this.Command = command;
			this._nodeRanges = new HashSet<NodeRange>();
			this._thread = new Thread(this.Run);
		}

		public Command Command { get; private set; }
		/// <summary>
		/// Written by the worker and read by the main thread, so both flags go through the shared
		/// lock.
		/// </summary>
		public bool IsDone {
			get {
				var result = false;
				lock (_lockObject) {
					result = _isDone;
				}
				return result;
			}
			private set {
				lock (_lockObject) {
					_isDone = value;
				}
			}
		}
		public bool IsCanceled {
			get {
				var result = false;
				lock (_lockObject) {
					result = _isCanceled;
				}
				return result;
			}
			set {
				lock (_lockObject) {
					_isCanceled = value;
				}
			}
		}

		public void Start() {
			_thread.Start();
		}
		public void Abort() {
			_thread.Abort();
		}

		/// <summary>
		/// True when this search already reached node in the same or fewer steps. Example: first
		/// reached at step 3, then at step 2, IsChecked(node, 2) is false, so the node is expanded
		/// again with more range left.
		/// </summary>
		public bool IsChecked(Node node, int range) {
			return _nodeRanges.Any(n => n.Node == node && n.Range <= range);
		}
		/// <summary>
		/// One entry per node; a repeat overwrites the recorded step count.
		/// </summary>
		public void AddNodeRange(Node node, int range) {
			var nodeRange = _nodeRanges.FirstOrDefault(n => n.Node == node);
			if (nodeRange != null) {
				nodeRange.Range = range;
			} else {
				_nodeRanges.Add(new NodeRange(node, range));
			}
		}

		/// <summary>
		/// A None flag selects the island search, any other flag the link-limited walk. IsDone is
		/// set last, so Update reads Nodes only after it is filled.
		/// </summary>
		private void Run() {
			if (Command.MoveFlag != NavLinkFlag.None) {
				Command.Nodes = _updater.GetNeighboursInRange(this, Command.Node, Command.Range, Command.MoveFlag, Command.MoveNodeType);
			} else {
				Command.Nodes = _updater.GetNeighboursInRange(this, Command.Node, Command.Range, Command.MoveNodeType);
			}
			IsDone = true;
		}
	}

	private NavGrid _grid;
	private Node[] _nodes;
	private List<CommandThread> _threads;
	private HashSet<int> _occupiedNodes;
	private HashSet<int> _arenaNodes;
	private HashSet<int> _arcaneFulcrumNodes;
	private bool _isArenaActive;

	private NavGridUpdater() {
		_threads = new List<CommandThread>();
		_occupiedNodes = new HashSet<int>();
		_arenaNodes = new HashSet<int>();
		_arcaneFulcrumNodes = new HashSet<int>();
		dirtyNodes = new HashSet<NavNode>();
	}
	/// <summary>
	/// All snapshots are created in a first pass so the second can resolve each link's target by
	/// its grid ids.
	/// </summary>
	public NavGridUpdater(NavGrid grid)
		: this() {
		_grid = grid;
		_nodes = new Node[_grid.Nodes.Length];
		for (int i = 0; i < _nodes.Length; i++) {
			var tmpNode = _grid.Nodes[i];
			if (tmpNode == null) {
				_nodes[i] = null;
			} else {
				_nodes[i] = new Node(tmpNode);
			}
		}
		for (int i = 0; i < _nodes.Length; i++) {
			var tmpNode = _grid.Nodes[i];
			if (tmpNode == null || tmpNode.Links == null) {
				continue;
			}
			var node = _nodes[i];
			for (int j = 0; j < tmpNode.Links.Length; j++) {
				var tmpLink = tmpNode.Links[j];
				if (tmpLink == null || tmpLink.Node == null) {
					node.Links[j] = null;
				} else {
					var link = new Link(GetNode(tmpLink.Node), tmpLink.Flag);
					node.Links[j] = link;
				}
			}
		}
	}

	public bool IsWorking {
		get {
			return _threads.Count > 0;
		}
	}

	/// <summary>
	/// RemoveAt shifts the list, so i is stepped back to avoid skipping the next thread.
	/// </summary>
	public void Update() {
		for (int i = 0; i < _threads.Count; i++) {
			var cmdThread = _threads[i];
			if (cmdThread.IsDone) {
				Command cmd = cmdThread.Command;
				if (cmd.Callback != null && !cmdThread.IsCanceled) {
					List<NavNode> nodes = new List<NavNode>();
					foreach (var node in cmd.Nodes) {
						var tmpNode = _grid.GetNode(node.IdX, node.IdY);
						nodes.Add(tmpNode);
					}
					cmd.Callback.Invoke(nodes);
				}
				_threads.RemoveAt(i);
				i--;
			}
		}
	}
	public void Terminate() {
		foreach (var t in _threads) {
			t.Abort();
		}
		_threads.Clear();
	}

	/// <summary>
	/// The shared sets are refreshed only with no thread running, so a running worker never sees
	/// them change.
	/// </summary>
	public NavGridUpdater.UpdaterReference GetNeighboursInRangeAsync(NavNode navNode, int range, NavLinkFlag validLink, NavNodeType validNode, Action<List<NavNode>> callback) {
		if (_threads.Count == 0) {
			UpdateNodes();
		}
		Node node = GetNode(navNode.IdX, navNode.IdY);
		var cmd = new Command(node, range, validLink, validNode, callback);
		return CreateThread(cmd);
	}
	public NavGridUpdater.UpdaterReference GetNeighboursInRangeAsync(NavNode navNode, int range, NavNodeType validNode, Action<List<NavNode>> callback) {
		if (_threads.Count == 0) {
			UpdateNodes();
		}
		Node node = GetNode(navNode.IdX, navNode.IdY);
		var cmd = new Command(node, range, NavLinkFlag.None, validNode, callback);
		return CreateThread(cmd);
	}
	public void SetDirty(NavNode node) {
		dirtyNodes.Add(node);
	}

	/// <summary>
	/// The thread must be in _threads before the UpdaterReference is built, because the reference
	/// takes the last entry of that list.
	/// </summary>
	private NavGridUpdater.UpdaterReference CreateThread(Command cmd) {
		var thread = new CommandThread(this, cmd);
		_threads.Add(thread);
		thread.Start();
		var handle = new NavGridUpdater.UpdaterReference(this);
		return handle;
	}
	private CommandThread GetLastCommandthread() {
		return _threads[_threads.Count - 1];
	}

	private Node GetNode(int idX, int idY) {
		return _nodes.FirstOrDefault(n => n != null && n.IdX == idX && n.IdY == idY);
	}
	private Node GetNode(NavNode navNode) {
		return GetNode(navNode.IdX, navNode.IdY);
	}

	/// <summary>
	/// Takes the square of half-width range around node (range 2 gives a 5 by 5 box), keeps nodes
	/// of validNodeType (None accepts any), drops invalid move nodes other than the origin, then
	/// keeps only nodes linked to the origin through that set. The origin is included; a canceled
	/// search, null node or range of 0 or less gives an empty set.
	/// </summary>
	private HashSet<Node> GetNeighboursInRange(CommandThread owner, Node node, int range, NavNodeType validNodeType) {
		if (owner.IsCanceled || node == null || range <= 0) {
			return new HashSet<Node>();
		}
		var xMin = node.IdX - range;
		var xMax = node.IdX + range;
		var yMin = node.IdY - range;
		var yMax = node.IdY + range;
		HashSet<Node> nodes = _nodes.Where(n => {
			return n != null && n.IdX >= xMin && n.IdX <= xMax && n.IdY >= yMin && n.IdY <= yMax
				&& (validNodeType == NavNodeType.None || validNodeType.IsSet(n.Type));
		}).ToHashSet();
		// Called with the default type, so only occupancy and arena membership decide here.
		nodes.RemoveWhere(n => n.ID != node.ID && !IsValidMoveNode(n));
		var neighbours = GetIsland(node, nodes);
		return neighbours;
	}
	/// <summary>
	/// Narrows the island to nodes reached within range link steps whose link flags pass validLink;
	/// the origin appears only if a link leads back to it.
	/// </summary>
	private HashSet<Node> GetNeighboursInRange(CommandThread owner, Node node, int range, NavLinkFlag validLink, NavNodeType validNodeType = NavNodeType.None) {
		HashSet<Node> nodes = GetNeighboursInRange(owner, node, range, validNodeType);
		HashSet<Node> neighbours = new HashSet<Node>();
		GetNeighboursInRangeRecursive(owner, node, validLink, validNodeType, nodes, neighbours, range);
		return neighbours;
	}
	/// <summary>
	/// currentRange is the step count of node. When a type is given, links into arcane-fulcrum
	/// nodes are skipped unless the type includes ArcaneFulcrum or Obstacle; occupied nodes are
	/// skipped unless validLink includes Flyable.
	/// </summary>
	private void GetNeighboursInRangeRecursive(CommandThread owner, Node node, NavLinkFlag validLink, NavNodeType validNodeType, HashSet<Node> nodes, HashSet<Node> neighbours, int maxRange, int currentRange = 1) {
		if (owner.IsCanceled || currentRange > maxRange || owner.IsChecked(node, currentRange)) {
			return;
		}
		owner.AddNodeRange(node, currentRange);
		foreach (var link in node.Links) {
			if (owner.IsCanceled) {
				return;
			} else if (link == null || link.Node == null) {
				continue;
			}

			if (validNodeType != NavNodeType.None && !validNodeType.IsSet(NavNodeType.ArcaneFulcrum)
				&& !validNodeType.IsSet(NavNodeType.Obstacle) && IsArcaneFulcrumNode(link.Node)) {
				continue;
			}

			if (validNodeType != NavNodeType.None && !validNodeType.IsSet(link.Node.Type)) {
				continue;
			}
			
			if (!validLink.IsSet(NavLinkFlag.Flyable) && IsOccupiedNode(link.Node)) {
				continue;
			}

			if (link.Flag.IsSet(validLink) && nodes.Contains(link.Node)) {
				neighbours.Add(link.Node);
				GetNeighboursInRangeRecursive(owner, link.Node, validLink, validNodeType, nodes, neighbours, maxRange, currentRange + 1);	
			}
		}
	}

	private void UpdateNodes() {
		UpdateDirtyNodes();
		UpdateOccupiedNodes();
		UpdateArenaNodes();
		UpdateArcaneFulcrumNodes();
	}
	private void UpdateOccupiedNodes() {
		_occupiedNodes.Clear();

		var gameInstance = GameInstance.Current;
		if (gameInstance == null) {
			return;
		}

		var units = gameInstance.Units;
		foreach (var unit in units) {
			if (unit.CurrentMoveTargetNode == null) {
				continue;
			}
			// A unit marks its node as occupied only while it has a move target node.
			_occupiedNodes.Add(unit.NodeID);
		}
	}
	private void UpdateArenaNodes() {
		// Rebuilt only when the arena's active state changes.
		if (Arena.IsActive == _isArenaActive) {
			return;
		}

		_isArenaActive = Arena.IsActive;
		_arenaNodes.Clear();
		if (_isArenaActive) {
			foreach (var node in Arena.Active.Nodes) {
				_arenaNodes.Add(node.Id);
			}
		}
	}
	private void UpdateArcaneFulcrumNodes() {
		_arcaneFulcrumNodes.Clear();

		var gameInstance = GameInstance.Current;
		if (gameInstance == null) {
			return;
		}
		var arcFulcrums = gameInstance.ArcaneFulcrums;
		foreach (var arcFulcrum in arcFulcrums) {
			_arcaneFulcrumNodes.Add(arcFulcrum.Node.Id);
		}
	}
	/// <summary>
	/// Type changes reach the snapshots only here, at the next refresh.
	/// </summary>
	private void UpdateDirtyNodes() {
		foreach (var dirty in dirtyNodes) {
			Node node = GetNode(dirty);
			node.Type = dirty.Type;
		}
		dirtyNodes.Clear();
	}

	private HashSet<NavNode> dirtyNodes;

	private HashSet<Node> GetIsland(Node fromNode, HashSet<Node> nodes) {
		var neighbours = new HashSet<Node>() { fromNode };
		GetNeighboursRecursive(fromNode, nodes, neighbours);
		return neighbours;
	}
	private void GetNeighboursRecursive(Node node, HashSet<Node> nodes, HashSet<Node> neighbours) {
		foreach (var link in node.Links) {
			if (link == null || link.Node == null) {
				continue;
			}
			
			if (!neighbours.Contains(link.Node) && nodes.Contains(link.Node)) {
				neighbours.Add(link.Node);
				GetNeighboursRecursive(link.Node, nodes, neighbours);
			}
		}
	}

	/// <summary>
	/// With an active arena only arena nodes qualify; occupied nodes never do.
	/// </summary>
	private bool IsValidMoveNode(Node node, NavNodeType validNodeType = NavNodeType.None) {
		if (validNodeType != NavNodeType.None && !validNodeType.IsSet(NavNodeType.ArcaneFulcrum) && _arcaneFulcrumNodes.Contains(node.ID)) {
			return false;
		}
		if (!_isArenaActive) {
			return !_occupiedNodes.Contains(node.ID);
		} else {
			return _arenaNodes.Contains(node.ID) && !_occupiedNodes.Contains(node.ID);
		}
	}
	private bool IsOccupiedNode(Node node) {
		return _occupiedNodes.Contains(node.ID);
	}
	private bool IsArcaneFulcrumNode(Node node) {
		return _arcaneFulcrumNodes.Contains(node.ID);
	}

	/// <summary>
	/// Must be constructed right after the thread is added, since it captures whichever thread is
	/// last in the list.
	/// </summary>
	public class UpdaterReference
	{
		private CommandThread _thread;

		public UpdaterReference(NavGridUpdater u) {
			_thread = u.GetLastCommandthread();
		}

		public void Cancel() {
			_thread.IsCanceled = true;
		}
	}
}
