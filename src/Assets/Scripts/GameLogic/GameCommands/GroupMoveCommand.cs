using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Collections;

public class GroupMoveCommand : GameCommand
{
	private class PathData
	{
		private const float ACCELERATION = 2.5f;
		private readonly UnitInstance _unit;
		private List<NavNode> _path;
		private bool _isStarted;
		private int _updateFrame;
		private readonly List<int> _waitForIndices;

		public PathData(UnitInstance unit, List<NavNode> path)
		{
			_path = path;
			_unit = unit;
			IsStarted = _path.Count == 0;
			WaitForUnits = new List<UnitInstance>();
			_waitForIndices = new List<int>();
			LastSharedIndex = -1;
		}

		public UnitInstance Unit { get { return _unit; } }
		public List<NavNode> Path
		{
			get { return _path; }
			set
			{
				_path = value;
				IsStarted = _path.Count == 0;
			}
		}

		public List<NavNode> FullPath
		{
			get
			{
				// Path never holds the unit's current node; FullPath puts it in front.
				var path = new List<NavNode> { _unit.Node };
				path.AddRange(_path);
				return path;
			}
		}

		public NavNode FirstNode { get { return _unit.Node; } }
		public NavNode LastNode { get { return _path.Count > 0 ? _path[_path.Count - 1] : _unit.Node; } }

		public bool IsReady
		{
			get
			{
				for (var i = 0; i < WaitForUnits.Count; i++)
				{
					// A wait index of 0 only requires the other unit to be moving. A positive
					// index also requires its MoveIndex to have reached that index.
					if ((_waitForIndices[i] != 0 && WaitForUnits[i].MoveIndex < _waitForIndices[i]) ||
						WaitForUnits[i].State != UnitState.Moving)
					{
						return false;
					}
				}
				return true;
			}
		}

		public bool ShouldRotate
		{
			get
			{
				for (var i = 0; i < _waitForIndices.Count; i++)
				{
					if (_waitForIndices[i] > 0)
					{
						return true;
					}
				}
				return false;
			}
		}

		public List<UnitInstance> WaitForUnits { get; private set; }
		public int LastSharedIndex { get; set; }
		public bool IsStarted
		{
			// A unit with no path nodes counts as started, so it is never sent a move.
			get { return _isStarted || _path.Count == 0; }
			set { _isStarted = value; }
		}

		public void RemoveLastNode()
		{
			if (_path.Count > 0)
			{
				_path.RemoveAt(_path.Count - 1);
			}
		}

		/// <summary>
		/// Negative indices are dropped, which keeps WaitForUnits and _waitForIndices the same
		/// length and in step.
		/// </summary>
		public void AddWaitForUnit(UnitInstance unit, int index)
		{
			if (index < 0)
			{
				return;
			}
			WaitForUnits.Add(unit);
			_waitForIndices.Add(index);
		}

		public void GetWaitForUnit(int index, out UnitInstance unit, out int waitIndex)
		{
			unit = null;
			waitIndex = -1;
			if (index >= WaitForUnits.Count)
			{
				return;
			}

			unit = WaitForUnits[index];
			waitIndex = _waitForIndices[index];
		}

		public void ClearWait()
		{
			WaitForUnits.Clear();
			_waitForIndices.Clear();
		}

		public bool ContainsFirstNode(PathData other)
		{
			return Path.Contains(other.FirstNode);
		}

		public void SetCurrentSpeed(float speed)
		{
			// Only the first speed set in a frame counts. Run can slow one path from several pairs
			// in the same frame, and ResetCurrentSpeed then skips it.
			if (Unit == null ||
				_updateFrame == Time.frameCount)
			{
				return;
			}

			_updateFrame = Time.frameCount;

			// accelerate to new speed
			speed = Mathf.Lerp(Unit.CurrentSpeed, speed, Time.deltaTime * ACCELERATION);
			Unit.SetCurrentSpeed(speed);
		}

		public void ResetCurrentSpeed()
		{
			// A path that was slowed this frame keeps that speed and is not pushed back toward its
			// base speed.
			if (_updateFrame == Time.frameCount)
			{
				return;
			}

			// accelerate to base speed
			var speed = Mathf.Lerp(Unit.CurrentSpeed, Unit.MoveSpeed, Time.deltaTime * ACCELERATION);
			Unit.SetCurrentSpeed(speed);
		}
	}

	private bool _abort;
	private NavNode _arenaTrigger;
	private PathData[] _paths;

	public GroupMoveCommand(IEnumerable<UnitInstance> group, NavNode node)
	{
		// The cast keeps only the low 32 bits of the tick count.
		Seed = (int)System.DateTime.Now.Ticks;
		Group = new List<UnitInstance>(group);
		Node = node;
	}

	public GroupMoveCommand(IEnumerable<CreatureInstance> group, NavNode node)
		: this(group.Cast<UnitInstance>(), node)
	{
	}

	public override GameCommandType Type { get { return GameCommandType.GroupMove; } }
	public int Seed { get; private set; }
	public List<UnitInstance> Group { get; private set; }
	public UnitInstance Leader { get { return Group != null && Group.Count > 0 ? Group[0] : null; } }
	public NavNode Node { get; private set; }

	/// <summary>
	/// Stop the GroupMove command if the group should not continue. This will
	/// happen if the move paths should differ now.
	/// </summary>
	public bool Stop()
	{
		if (_abort)
		{
			// we already executed Stop before.
			return false;
		}

		// The command does not stop while any two members are heading for the same node, or once
		// the leader has reached the arena trigger's node.
		for (var i = 0; i < Group.Count; i++)
		{
			for (var j = i + 1; j < Group.Count; j++)
			{
				if (Group[i].CurrentMoveNode != Group[j].CurrentMoveNode)
				{
					continue;
				}

				// target changed, so stop the move
				return false;
			}
		}

		if (_arenaTrigger != null && Leader.CurrentMoveNode == Leader.Node)
		{
			return false;
		}

		foreach(var unit in Group)
		{
			var creature = unit as CreatureInstance;
			if (creature == null)
			{
				continue;
			}

			// stop all creatures from moving
			creature.StopMoving();
		}

		// After this, later calls return false. Run no longer starts the pending paths and skips
		// the final turn.
		_abort = true;
		return true;
	}

	public override IEnumerator Run()
	{
		if (Group.Count == 0 ||
			Node == null ||
			Leader == null)
		{
			yield break;
		}

		// calculate move paths for the group
		var pathCalculationCoroutine = MoveGroup();
		// _abort is checked before each step, so Stop ends the path set-up early.
		while (!_abort && pathCalculationCoroutine.MoveNext())
		{
			yield return pathCalculationCoroutine.Current;
		}

		// wait until all units are done moving with their respective paths
		while (Group.Any(u => u.State == UnitState.Moving))
		{
			for (var i = 0; i < _paths.Length; i++)
			{
				var unit = _paths[i].Unit;
				if (unit.State != UnitState.Moving)
				{
					continue;
				}

				for (var j = i + 1; j < _paths.Length; j++)
				{
					var other = _paths[j].Unit;
					if (other.State != UnitState.Moving)
					{
						continue;
					}

					if (unit.CurrentMoveNode != other.CurrentMoveNode)
					{
						continue;
					}

					// units are moving to the same node, so they are probably going over the same path
					var distance0 = Vector3.Distance(unit.transform.position, unit.CurrentMoveNode.transform.position);
					var distance1 = Vector3.Distance(other.transform.position, other.CurrentMoveNode.transform.position);
					if (distance0 <= distance1)
					{
						_paths[j].SetCurrentSpeed(unit.CurrentSpeed * 0.5f);
					}
					else
					{
						_paths[i].SetCurrentSpeed(other.CurrentSpeed * 0.5f);
					}
				}
			}

			// reset the units that are moving normal
			foreach (var path in _paths)
			{
				if (path.Unit.State != UnitState.Moving)
				{
					continue;
				}
				path.ResetCurrentSpeed();
			}

			// wait one frame
			yield return null;
		}

		if (!_abort)
		{
			var leader = Leader as CreatureInstance;
			// The others only turn once the leader has stopped turning, and only if they differ
			// from it by more than 15 degrees.
			while(leader != null && leader.IsRotating)
			{
				yield return null;
			}

			// after we move the group, make all members forward based on leader
			var forward = Leader.transform.eulerAngles;
			for(var i = 1; i < Group.Count; i++)
			{
				var creature = Group[i] as CreatureInstance;
				if (creature != null &&
					Quaternion.Angle(Leader.transform.rotation, creature.transform.rotation) > 15.0f)
				{
					creature.RotateTo(forward);
				}
			}
		}
	}

	private IEnumerator MoveGroup()
	{
		// The legacy global Unity random state is reseeded from Seed, so the random values drawn
		// during path building follow from Seed.
		Random.seed = Seed;

		// get leader path
		var leaderPath = Leader.GetMovePath(Node, Group);

		// arena battle: if we are in an arena battle column, limit the leader move to the first arena trigger
		_arenaTrigger = GetArenaTrigger(leaderPath);
		if (_arenaTrigger != null)
		{
			var index = leaderPath.IndexOf(_arenaTrigger);
			// The path is cut just after the first arena trigger, and the trigger becomes the
			// target. For [a, b, T, c, d] the index goes 2 -> 3 and two nodes are removed, giving
			// [a, b, T]. A trigger that is already the last node leaves Node unchanged, but
			// _arenaTrigger is still set, and Stop checks it.
			if (index >= 0 && index < leaderPath.Count - 1)
			{
				index++;
				leaderPath.RemoveRange(index, leaderPath.Count - index);
				Node = _arenaTrigger;
			}
		}

		_paths = new PathData[Group.Count];
		_paths[0] = new PathData(Leader, leaderPath);

		if (!IsInFormation())
		{
			// find closest unit to target and set order
			OrderGroupByClosestToTarget(leaderPath);

			// get paths for the group units
			var nodePaths = new List<NavNode>[_paths.Length];
			nodePaths[0] = leaderPath;
			for (int i = 1; i < nodePaths.Length; i++)
			{
				var unit = Group[i];

				// get the neighbours of the target node that aren't blocked and set the path to the closest neighbour
				var neighbours = Node.GetNeighboursInRange(1, NavLinkFlag.Walkable, NavNodeType.None).
					Where(n => !n.Type.IsSet(NavNodeType.ArcaneFulcrum) &&
						n.LevelObject == null && n.DropItem == null).
					OrderBy(n => n.DistanceTo(unit.Node));
				var nodeDistance = int.MaxValue;
				// Candidates are sorted by distance, and the loop stops at the first one farther
				// away than an accepted one. So only the candidates tied at the nearest distance
				// are tried, and the shortest of their paths is kept.
				foreach (var node in neighbours)
				{
					var dist = node.DistanceTo(unit.Node);
					if (dist > nodeDistance)
					{
						// check next node
						break;
					}

					// The unit already stands on a free neighbour that lies on the leader's path,
					// so it must move somewhere else. nodeDistance is not set here, which leaves
					// farther candidates open.
					if (dist == 0 && leaderPath.Contains(unit.Node))
					{
						// the unit node should be the same as the nearest node for the leader path
						continue;
					}

					// Only set after the skip above, so a skipped node does not limit the search.
					nodeDistance = dist;

					// calculate new path and save if resulting path is shorter than the previous one
					var path = unit.GetMovePath(node, Group);
					if (nodePaths[i] == null)
					{
						nodePaths[i] = path;
					}
					else if (nodePaths[i].Count > path.Count)
					{
						nodePaths[i] = path;
					}
				}

				if (nodePaths[i] == null)
				{
					Debug.LogError("Failed to find move node!");
					yield break;
				}
			}

			if (IsSharingNodes(nodePaths))
			{
				// calculate combined path per unit
				for (var i = 0; i < nodePaths.Length; i++)
				{
					if (nodePaths[i].Count == 0)
					{
						continue;
					}

					// Taken once for each i, before the loop over j changes path i.
					var lastIndexI = nodePaths[i].Count - 1;
					for (var j = i + 1; j < nodePaths.Length; j++)
					{
						if (nodePaths[j].Count == 0)
						{
							// Unit j stays where it is, so path i must not end on the node it
							// stands on.
							if (nodePaths[i][lastIndexI] == Group[j].Node)
							{
								nodePaths[i].RemoveAt(lastIndexI);
							}

							continue;
						}

						var lastIndexJ = nodePaths[j].Count - 1;
						// Two paths must not end on the same node. The later path gives up its
						// end, unless a non-leader path i passes through unit j's start; then i
						// gives up its end instead.
						if (nodePaths[i][lastIndexI] == nodePaths[j][lastIndexJ])
						{
							if (i == 0 || !nodePaths[i].Contains(Group[j].Node))
							{
								nodePaths[j].RemoveAt(lastIndexJ);
							}
							else
							{
								nodePaths[i].RemoveAt(lastIndexI);
							}
						}
						else if (i != 0 && nodePaths[i].Contains(Group[j].Node) && nodePaths[i].Contains(nodePaths[j][lastIndexJ]))
						{
							nodePaths[j].Add(nodePaths[i][lastIndexI]);
							nodePaths[i].RemoveAt(lastIndexI);
						}
						else if (i != 0 && nodePaths[j].Contains(Group[i].Node) && nodePaths[j].Contains(nodePaths[i][lastIndexI]))
						{
							nodePaths[i].Add(nodePaths[j][lastIndexJ]);
							nodePaths[j].RemoveAt(lastIndexJ);
						}
						else if (i != 0)
						{
							if (nodePaths[i].Contains(nodePaths[j][lastIndexJ]))
							{
								var index = nodePaths[i].IndexOf(nodePaths[j][lastIndexJ]);
								nodePaths[i].RemoveRange(index, nodePaths[i].Count - index);
							}
							if (nodePaths[j].Contains(nodePaths[i][lastIndexI]))
							{
								var index = nodePaths[j].IndexOf(nodePaths[i][lastIndexI]);
								nodePaths[j].RemoveRange(index, nodePaths[j].Count - index);
							}
						}
					}
				}

				for (var i = 1; i < Group.Count; i++)
				{
					_paths[i] = new PathData(Group[i], nodePaths[i]);
				}
			}
			else
			{
				for (var i = 1; i < _paths.Length; i++)
				{
					_paths[i] = new PathData(Group[i], nodePaths[i]);
				}
			}

			// reorder the paths so a unit has to move first if another unit has to pass its current position
			for (var i = 0; i < _paths.Length; i++)
			{
				// If unit j's route passes the node where unit i ends, j is moved ahead of i. This
				// is a single pass; a path swapped forward is not checked again against earlier
				// indices.
				for (var j = i + 1; j < _paths.Length; j++)
				{
					if (_paths[j].FullPath.Contains(_paths[i].LastNode))
					{
						var temp = _paths[i];
						_paths[i] = _paths[j];
						_paths[j] = temp;
					}
				}
			}

			// determine units to wait for
			AddPathWait(_paths);
		}
		else if (Group.Count == 3)
		{
			CalculatePathsForThreeUnits(_paths);

			// A flank path of exactly two nodes that starts on the target is dropped, so that unit
			// does not move.
			if (_paths[1].Path.Count == 2 && _paths[1].Path[0] == Node)
			{
				_paths[1].Path.Clear();
			}

			if (_paths[2].Path.Count == 2 && _paths[2].Path[0] == Node)
			{
				_paths[2].Path.Clear();
			}
		}
		else if (Group.Count == 2)
		{
			var unit = Group[1];
			// The follower stays put when it is next to the target and every node of the leader's
			// path is next to it.
			if (unit.Node.DistanceTo(Node) == 1 && leaderPath.All(n => n.DistanceTo(unit.Node) == 1))
			{
				// test if the other unit is in range to attack
				_paths[1] = new PathData(Group[1], new List<NavNode>());
			}
			else
			{
				// get the path for the other unit and simply add the leader path to the end
				var path = unit.GetMovePath(Group[0].Node, Group);
				path.AddRange(_paths[0].Path);
				if (path.Count != 0)
				{
					path.RemoveAt(path.Count - 1);
				}
				_paths[1] = new PathData(unit, path);

				StraightenPaths(_paths);
				AddPathWait(_paths);
			}
		}

		if (Group.Count > 1)
		{
			var isChanged = false;

			if (Group.Count == 2)
			{
				isChanged = OrderPaths(_paths, 0, 1);
			}
			else if (_paths[0].ContainsFirstNode(_paths[1]) && _paths[0].ContainsFirstNode(_paths[2]))
			{
				var index0 = _paths[0].Path.IndexOf(_paths[1].FirstNode);
				var index1 = _paths[0].Path.IndexOf(_paths[2].FirstNode);

				// reorder paths
				isChanged |= OrderPaths(_paths, 0, 1);
				isChanged |= OrderPaths(_paths, 1, 2);

				if (index1 > index0)
				{
					// this should always be true
					var data = _paths[0];
					_paths[0] = _paths[1];
					_paths[1] = data;

					// When the two starts are neighbours, the new second path's first step is set
					// to the new first unit's start, so both move off in file.
					if (_paths[0].FirstNode.DistanceTo(_paths[1].FirstNode) == 1 &&
						_paths[1].Path.Count > 0 &&
						_paths[1].Path[0] != _paths[0].FirstNode)
					{
						_paths[1].Path.RemoveAt(0);
						_paths[1].Path.Insert(0, _paths[0].FirstNode);
					}

					// take this out if we get problems with not-straight paths
					if (_paths[1].Path.Contains(_paths[0].LastNode))
					{
						var index = _paths[1].Path.IndexOf(_paths[0].LastNode);
						var rest = _paths[1].Path.GetRange(index, _paths[1].Path.Count - index);
						_paths[1].Path.RemoveRange(index, _paths[1].Path.Count - index);
						_paths[0].Path.AddRange(rest);
					}
				}
			}
			else if (_paths[0].ContainsFirstNode(_paths[1]))
			{
				var lastNode = _paths[1].LastNode;

				// reorder paths
				isChanged |= OrderPaths(_paths, 0, 1);

				// test if the other paths have to change based on this
				if (isChanged && lastNode != _paths[0].LastNode)
				{
					var distance0 = _paths[2].LastNode.DistanceTo(Node);
					var distance1 = _paths[2].LastNode.DistanceTo(_paths[0].LastNode);

					// After the reorder the third unit is extended only when its end is not next
					// to the target and the two distances add up to more than 3. It heads for
					// whichever is nearer, the target or the new first unit's end, and stops one
					// node short.
					if (distance0 != 1 && distance0 + distance1 > 3)
					{
						if (distance0 <= distance1)
						{
							var path = _paths[2].Unit.GetMovePath(_paths[2].LastNode, Node, Group);
							path.RemoveAt(path.Count - 1);
							_paths[2].Path.AddRange(path);
						}
						else
						{
							var path = _paths[2].Unit.GetMovePath(_paths[2].LastNode, _paths[0].LastNode, Group);
							path.RemoveAt(path.Count - 1);
							_paths[2].Path.AddRange(path);
						}
					}
				}
			}
			else if (_paths[0].ContainsFirstNode(_paths[2]))
			{
				var lastNode = _paths[2].LastNode;

				// reorder paths
				isChanged |= OrderPaths(_paths, 0, 2);

				// test if the other paths have to change based on this
				if (isChanged && lastNode != _paths[0].LastNode)
				{
					var distance0 = _paths[1].LastNode.DistanceTo(Node);
					var distance1 = _paths[1].LastNode.DistanceTo(_paths[0].LastNode);

					if (distance0 != 1 && distance0 + distance1 > 3)
					{
						if (distance0 <= distance1)
						{
							var path = _paths[1].Unit.GetMovePath(_paths[1].LastNode, Node, Group);
							path.RemoveAt(path.Count - 1);
							_paths[1].Path.AddRange(path);
						}
						else
						{
							var path = _paths[1].Unit.GetMovePath(_paths[1].LastNode, _paths[0].LastNode, Group);
							path.RemoveAt(path.Count - 1);
							_paths[1].Path.AddRange(path);
						}
					}
				}
			}

			for (var i = 0; i < _paths.Count(); i++)
			{
				for (var j = i + 1; j < _paths.Count(); j++)
				{
					// A unit whose path runs through the start of a unit that doesn't move at all
					// gets no path either, so it never walks into that unit.
					if (_paths[i].Path.Contains(_paths[j].FirstNode) &&
						_paths[j].Path.Count == 0)
					{
						_paths[i].Path.Clear();
					}

					if (_paths[j].Path.Contains(_paths[i].FirstNode) &&
						_paths[i].Path.Count == 0)
					{
						_paths[j].Path.Clear();
					}
				}
			}

			// OrderPaths clears the waits of the paths it swaps, so the waits must be built again.
			if (isChanged)
			{
				AddPathWait(_paths);
			}
		}

		// Units with a positive wait index turn to face their first step, or the target when they
		// have none, while they wait.
		foreach (var path in _paths)
		{
			if (path == null ||
				path.ShouldRotate == false)
			{
				continue;
			}

			var creature = path.Unit as CreatureInstance;
			if (creature == null)
			{
				continue;
			}

			var t = path.Path.Count > 0 ? path.Path[0].transform : Node.transform;
			creature.RotateTo(t);
		}

		// Each path keeps the highest index in its full path that it shares with any other path.
		for (var i = 0; i < _paths.Length; i++)
		{
			for (var j = i + 1; j < _paths.Length; j++)
			{
				int index0, index1;
				GetLastCrossIndices(_paths[i].FullPath, _paths[j].FullPath, out index0, out index1);
				if (_paths[i].LastSharedIndex < index0)
				{
					_paths[i].LastSharedIndex = index0;
				}

				if (_paths[j].LastSharedIndex < index1)
				{
					_paths[j].LastSharedIndex = index1;
				}
			}
		}

		// move all instances now
		while (_paths.Any(p => !p.IsStarted))
		{
			foreach (var path in _paths)
			{
				if (path.IsStarted)
				{
					continue;
				}

				if (path.IsReady)
				{
					path.IsStarted = true;
					TaskManager.StartTask(path.Unit.Move(path.Path, false));
				}
			}
			yield return null;
		}

		yield return null;
	}

	private bool IsSharingNodes(List<NavNode>[] paths)
	{
		for (var i = 0; i < paths.Length; i++)
		{
			for (var j = i + 1; j < paths.Length; j++)
			{
				if (paths[i].Any(n => paths[j].Contains(n)))
				{
					return true;
				}
			}
		}
		return false;
	}

	// returns false if the order wasn't changed
	private bool OrderPaths(PathData[] paths, int first, int second)
	{
		// The end nodes are collected before any path is extended here.
		var targetNodes = new List<NavNode>();

		foreach (var path in paths)
		{
			targetNodes.Add(path.LastNode);
		}

		// if first path restarts on second, then reorder
		if (paths[first].ContainsFirstNode(paths[second]))
		{
			// get new path for second to go around the blocked path
			if (paths[first].Path.Contains(paths[second].LastNode))
			{
				// find a node that another unit isn't moving to
				for (var i = 0; i < Group.Count; i++)
				{
					var neighbour = Node.GetNeighboursInRange(i, NavLinkFlag.Walkable, NavNodeType.None).
						FirstOrDefault(n => !targetNodes.Contains(n) &&
							!n.Type.IsSet(NavNodeType.ArcaneFulcrum) &&
							n.LevelObject == null && n.DropItem == null && !paths[first].Path.Contains(n));
					if (neighbour == null)
					{
						// pick another neighbour in range
						continue;
					}

					// if the neighbour is close to the second path last node, use it
					if (paths[second].LastNode.DistanceTo(neighbour) == 1)
					{
						paths[second].Path.Add(neighbour);
						break;
					}

					// find path for second node so that its last node is the neighbour
					var path = paths[second].Unit.GetMovePath(paths[second].LastNode, neighbour, Group);
					if (path.Count == 0)
					{
						continue;
					}

					paths[second].Path.AddRange(path);
					break;
				}
			}

			var temp = paths[first];
			paths[first] = paths[second];
			paths[second] = temp;

			paths[first].ClearWait();
			paths[second].ClearWait();

			return true;
		}

		return false;
	}

	private void CalculatePathsForThreeUnits(PathData[] paths)
	{
		var leftPath = new List<NavNode>();
		var rightPath = new List<NavNode>();

		// The flank paths are built from the leader's full path, so the leader must move at least
		// one node. Otherwise both flank units get empty paths.
		var pathSideBy = paths[0].FullPath;
		if (pathSideBy.Count < 2)
		{
			Debug.LogError("GroupMoveCommand::CalculatePathsForThreeUnits - fullPath.Count < 2");
			paths[1] = new PathData(Group[1], leftPath);
			paths[2] = new PathData(Group[2], rightPath);
			return;
		}

		var direction = pathSideBy[pathSideBy.Count - 2].GetDirectionTo(pathSideBy[pathSideBy.Count - 1]);
		// Ignoring links lets these end slots be found even where the nodes aren't linked as
		// walkable.
		var lastLeftNode = GetLeftBack(pathSideBy[pathSideBy.Count - 1], direction, true);
		var lastRightNode = GetRightBack(pathSideBy[pathSideBy.Count - 1], direction, true);

		for (var i = pathSideBy.Count - 1; i >= 0; i--)
		{
			var center = pathSideBy[i];
			var prev = i > 0 ? pathSideBy[i - 1] : null;
			var next = i < pathSideBy.Count - 1 ? pathSideBy[i + 1] : null;

			direction = next != null ? center.GetDirectionTo(next) : direction;

			var left = GetLeftBack(center, direction);

			var left0 = int.MaxValue;
			var left1 = int.MaxValue;
			if (left != null)
			{
				// For the first node, or where there is no previous leader node, the test counts
				// as passed (1). A back-left node is kept only if it is next to the last flank
				// node and to the previous leader node.
				left0 = leftPath.Count == 0 ? 1 : left.DistanceTo(leftPath[leftPath.Count - 1]);
				left1 = prev == null ? 1 : prev.DistanceTo(left);
			}

			if (left0 == 1 && left1 == 1)
			{
				leftPath.Add(left);
			}
			else if (left0 == 2 && left1 == 1 && leftPath.Count > 0 && leftPath[leftPath.Count - 1].DistanceTo(center) == 1)
			{
				leftPath.Add(center);
				leftPath.Add(left);
			}
			else if (leftPath.Count == 0)
			{
				leftPath.Add(center);
			}
			else
			{
				left0 = center.DistanceTo(leftPath[leftPath.Count - 1]);
				left1 = prev != null ? prev.DistanceTo(leftPath[leftPath.Count - 1]) : int.MaxValue;
				if (left0 == 1 && !leftPath.Contains(center))
				{
					leftPath.Add(center);
				}
				else if (left1 == 1 && !leftPath.Contains(prev))
				{
					leftPath.Add(prev);
				}
			}

			// Reused for the right side. -1 fails the == 1 checks just as int.MaxValue does. left0
			// can only be 2 when rightPath is non-empty, because an empty path gives 1.
			left0 = -1;
			left1 = -1;

			var right = GetRightBack(center, direction);
			if (right != null)
			{
				left0 = rightPath.Count == 0 ? 1 : right.DistanceTo(rightPath[rightPath.Count - 1]);
				left1 = prev == null ? 1 : prev.DistanceTo(right);
			}

			if (left0 == 1 && left1 == 1)
			{
				rightPath.Add(right);
			}
			else if (left0 == 2 && left1 == 1 && rightPath[rightPath.Count - 1].DistanceTo(center) == 1)
			{
				rightPath.Add(center);
				rightPath.Add(right);
			}
			else if (rightPath.Count == 0)
			{
				rightPath.Add(center);
			}
			else
			{
				left0 = center.DistanceTo(rightPath[rightPath.Count - 1]);
				left1 = prev != null ? prev.DistanceTo(rightPath[rightPath.Count - 1]) : int.MaxValue;
				if (left0 == 1 && !rightPath.Contains(center))
				{
					rightPath.Add(center);
				}
				else if (left1 == 1 && !rightPath.Contains(prev))
				{
					rightPath.Add(prev);
				}
			}
		}

		// The paths are built from the end backwards, so index 0 lies next to the leader's
		// destination, and that node belongs to the leader.
		if (leftPath.Count > 0 && leftPath[0] == pathSideBy[pathSideBy.Count - 1])
		{
			leftPath.RemoveAt(0);
		}

		if (rightPath.Count > 0 && rightPath[0] == pathSideBy[pathSideBy.Count - 1])
		{
			rightPath.RemoveAt(0);
		}

		// right/left becomes confused if we use reverse
		leftPath.Reverse();
		rightPath.Reverse();

		// Identical flank paths would end on the same node, so the right one gives up its end.
		if (IsEqual(leftPath, rightPath) && leftPath.Count > 0)
		{
			rightPath.RemoveAt(rightPath.Count - 1);
		}

		var bPos = Group[0].transform.position;
		var tPos = pathSideBy[pathSideBy.Count - 1].transform.position;
		var off = tPos - bPos;
		var normOff = off.normalized;

		// The leader's line is lengthened by half a unit at both ends, so crossings right at the
		// endpoints still count.
		bPos += (-normOff * 0.5f);
		tPos += normOff * 0.5f;

		var uPos1 = Group[1].transform.position;
		var uPos2 = Group[2].transform.position;
		var leftPos = lastLeftNode.transform.position;
		var rightPos = lastRightNode.transform.position;

		var intersects0 = IsLinesIntersecting(bPos, tPos, uPos1, leftPos);
		var intersects1 = IsLinesIntersecting(bPos, tPos, uPos2, leftPos);
		var intersects2 = IsLinesIntersecting(bPos, tPos, uPos1, rightPos);
		var intersects3 = IsLinesIntersecting(bPos, tPos, uPos2, rightPos);

		// Unit 1 gets the left path when it can reach the left end slot without crossing the
		// leader's line and unit 2 can't, or when the same holds for the right side.
		if ((!intersects0 && intersects1) || (intersects2 && !intersects3))
		{
			// it's ok
			paths[1] = new PathData(Group[1], leftPath);
			paths[2] = new PathData(Group[2], rightPath);
		}
		else if ((intersects0 && !intersects1) || (!intersects2 && intersects3))
		{
			// swap paths
			paths[2] = new PathData(Group[2], leftPath);
			paths[1] = new PathData(Group[1], rightPath);
		}
		else
		{
			var distance0 = Vector3.Distance(uPos1, leftPos);
			var distance1 = Vector3.Distance(uPos1, rightPos);
			var distance2 = Vector3.Distance(uPos2, leftPos);
			var distance3 = Vector3.Distance(uPos2, rightPos);

			if (distance0 < distance2 && distance1 < distance3)
			{
				// leaftPath is closest to the units
				var lastLeftPath = leftPath.Count > 0 ? leftPath[leftPath.Count - 1] : Group[1].Node;
				var lastRightPath = rightPath.Count > 0 ? rightPath[rightPath.Count - 1] : Group[2].Node;
				if (distance0 <= distance1 ||
					Mathf.Approximately(distance0, 0.0f) ||
					leftPath.Contains(lastRightPath))
				{
					if (!rightPath.Contains(lastLeftPath))
					{
						paths[1] = new PathData(Group[1], leftPath);
						paths[2] = new PathData(Group[2], rightPath);
					}
					else
					{
						paths[2] = new PathData(Group[2], leftPath);
						paths[1] = new PathData(Group[1], rightPath);
					}
				}
				else
				{
					paths[2] = new PathData(Group[2], leftPath);
					paths[1] = new PathData(Group[1], rightPath);
				}
			}
			else if (distance2 < distance0 && distance3 < distance1)
			{
				// rightPath is closest to the units
				var lastLeftPath = leftPath.Count > 0 ? leftPath[leftPath.Count - 1] : Group[2].Node;
				var lastRightPath = rightPath.Count > 0 ? rightPath[rightPath.Count - 1] : Group[2].Node;
				if (distance2 <= distance3 ||
					Mathf.Approximately(distance2, 0.0f) ||
					rightPath.Contains(lastLeftPath))
				{
					if (!leftPath.Contains(lastRightPath))
					{
						paths[2] = new PathData(Group[2], leftPath);
						paths[1] = new PathData(Group[1], rightPath);
					}
					else
					{
						paths[1] = new PathData(Group[1], leftPath);
						paths[2] = new PathData(Group[2], rightPath);
					}
				}
				else
				{
					paths[1] = new PathData(Group[1], leftPath);
					paths[2] = new PathData(Group[2], rightPath);
				}
			}
			else if (distance0 <= distance2)
			{
				// units are swapped
				paths[1] = new PathData(Group[1], leftPath);
				paths[2] = new PathData(Group[2], rightPath);
			}
			else
			{
				// units are not swapped
				paths[2] = new PathData(Group[2], leftPath);
				paths[1] = new PathData(Group[1], rightPath);
			}
		}

		if (paths[1].Path.Count != 0 && paths[2].Path.Count == 0)
		{
			// if the second unit isn't moving at all and the first one is,
			// check if the second unit gets in the way. If so, put it in
			// formation
			var center = paths[2].FirstNode;
			if (center.DistanceTo(paths[0].FirstNode) <= center.DistanceTo(paths[1].FirstNode) &&
				center.DistanceTo(paths[0].FirstNode) < paths[0].FirstNode.DistanceTo(paths[1].FirstNode))
			{
				// closest to leader
				center = paths[0].FirstNode;
			}
			else
			{
				// closest to other unit
				center = paths[1].FirstNode;
			}

			// The idle unit only moves when it is exactly one step from the chosen centre.
			if (paths[2].Unit.Node.DistanceTo(center) == 1)
			{
				// start as spread from first unit
				paths[2].Path = new List<NavNode> {center};
			}
		}

		if (paths[2].Path.Count != 0 && paths[1].Path.Count == 0)
		{
			// if the first unit isn't moving at all and the second one is,
			// check if the first unit gets in the way. If so, put it in
			// formation
			var center = paths[1].FirstNode;
			if (center.DistanceTo(paths[0].FirstNode) <= center.DistanceTo(paths[2].FirstNode) &&
				center.DistanceTo(paths[0].FirstNode) < paths[0].FirstNode.DistanceTo(paths[2].FirstNode))
			{
				// closest to leader
				center = paths[0].FirstNode;
			}
			else
			{
				// closest to other unit
				center = paths[2].FirstNode;
			}

			if (paths[1].Unit.Node.DistanceTo(center) == 1)
			{
				// start as spread from first unit
				paths[1].Path = new List<NavNode> {center};
			}
		}

		// save paths for later
		var tempPath0 = new List<NavNode>(paths[1].Path);
		var tempPath1 = new List<NavNode>(paths[2].Path);

		UpdatePathStart(paths);

		CleanPaths(paths);

		StraightenPaths(paths);

		// update again if needed
		if ((paths[1].Path.Contains(paths[2].FirstNode) && paths[1].Path.Contains(paths[2].LastNode)) ||
			(paths[2].Path.Contains(paths[1].FirstNode) && (paths[2].Path.Contains(paths[1].LastNode))))
		{
			paths[1].Path = tempPath1;
			paths[2].Path = tempPath0;

			UpdatePathStart(paths);

			CleanPaths(paths);

			StraightenPaths(paths);
		}

		if (paths[1].LastNode == paths[2].LastNode)
		{
			// same destination, so remove one of the paths
			if (paths[2].Path.Count >= paths[1].Path.Count)
			{
				paths[2].RemoveLastNode();
			}
			else
			{
				paths[1].RemoveLastNode();
			}
		}

		// remove the start node if there for some reason
		for (var i = 1; i < paths.Length; i++)
		{
			var path = paths[i];
			if (path.Path.Count == 0)
			{
				continue;
			}

			if (path.Path[0] == path.FirstNode)
			{
				path.Path.RemoveAt(0);
			}
		}

		var fullPath1 = paths[1].FullPath;
		var fullPath2 = paths[2].FullPath;
		// A last step that ends at the same distance from the target as the step before is a
		// sideways step and is dropped. It is kept when the other flank uses the node before it.
		if (fullPath1.Count >= 2 &&
			fullPath1[fullPath1.Count - 1].DistanceTo(Node) == fullPath1[fullPath1.Count - 2].DistanceTo(Node) &&
			!fullPath2.Contains(fullPath1[fullPath1.Count - 2]))
		{
			paths[1].Path.RemoveAt(paths[1].Path.Count - 1);
		}

		if (fullPath2.Count >= 2 &&
			fullPath2[fullPath2.Count - 1].DistanceTo(Node) == fullPath2[fullPath2.Count - 2].DistanceTo(Node) &&
			!fullPath1.Contains(fullPath2[fullPath2.Count - 2]))
		{
			paths[2].Path.RemoveAt(paths[2].Path.Count - 1);
		}


		// The order chosen here only decides who waits for whom in AddPathWait. The PathData
		// objects are shared, so the waits end up on the entries in paths, and paths itself keeps
		// its order.
		var newPath = new PathData[paths.Length];
		newPath[0] = paths[0];

		if (paths[1].Path.Contains(paths[2].LastNode) || paths[2].Path.Contains(paths[1].FirstNode))
		{
			newPath[1] = paths[1];
			newPath[2] = paths[2];
		}
		else if (paths[2].Path.Contains(paths[1].LastNode) || paths[1].Path.Contains(paths[2].FirstNode))
		{
			newPath[1] = paths[2];
			newPath[2] = paths[1];
		}
		else if (paths[1].Path.Contains(paths[2].FirstNode))
		{
			newPath[1] = paths[1];
			newPath[2] = paths[2];
		}
		else if (paths[2].Path.Contains(paths[1].FirstNode))
		{
			newPath[1] = paths[2];
			newPath[2] = paths[1];
		}
		else if (paths[1].Path.Count == 0 && paths[2].Path.Count != 0)
		{
			newPath[1] = paths[2];
			newPath[2] = paths[1];
		}
		else if (paths[2].Path.Count == 0 && paths[1].Path.Count != 0)
		{
			newPath[1] = paths[1];
			newPath[2] = paths[2];
		}
		else
		{
			int index0, index1;
			GetPathCrossIndices(paths[1].FullPath, paths[2].FullPath, out index0, out index1);
			// If the full paths share no node, or the first shared node comes later on path 1 than
			// on path 2, path 1 goes first.
			if (index0 == -1 || index0 > index1)
			{
				newPath[1] = paths[1];
				newPath[2] = paths[2];
			}
			else
			{
				newPath[1] = paths[2];
				newPath[2] = paths[1];
			}
		}

		AddPathWait(newPath);
	}

	private void AddPathWait(PathData[] paths)
	{
		// All earlier waits are dropped, so every call builds the wait lists again from the
		// current paths.
		foreach (var path in paths)
		{
			path.ClearWait();
		}

		for (var i = 0; i < paths.Length; i++)
		{
			var path0 = paths[i];
			for (var j = i + 1; j < paths.Length; j++)
			{
				var path1 = paths[j];

				int index0, index1;
				// First try a shared node. Only if the full paths share none is a crossing of
				// their segments on the ground plane used.
				GetPathCrossIndices(path0.FullPath, path1.FullPath, out index0, out index1);

				if (index0 == -1)
				{
					GetPathIntersectionIndices(path0.FullPath, path1.FullPath, out index0, out index1);
					if (index0 == -1)
					{
						continue;
					}
				}

				if (path1.FullPath.Contains(path0.LastNode))
				{
					// path1 runs through the node where path0 stops, so path0 is held back until
					// path1 is past the shared point: wait = index1 - index0 + 1. With the shared
					// node at index 2 of path0's full path and index 4 of path1's, the wait is 3,
					// and path0 starts once path1's MoveIndex reaches 3.
					var wait = (index1 - (index0 - 1));
					if (wait > 0)
					{
						path0.AddWaitForUnit(path1.Unit, wait);
					}
				}
				else
				{
					// Otherwise the roles swap and path1 waits for path0 with the mirrored
					// formula. A result of zero or less adds no wait.
					var wait = (index0 - (index1 - 1));
					if (wait > 0)
					{
						path1.AddWaitForUnit(path0.Unit, wait);
					}
				}
			}
		}

		// Chained waits only matter when a third unit can be involved.
		if (paths.Length < 3)
		{
			return;
		}

		// Take care of wait bottlenecks since units can split of from each other.
		// Since only two paths can split, we only have to do this for 3 units or more.
		for (var i = 0; i < paths.Length; i++)
		{
			var path0 = paths[i];

			for (var j = i + 1; j < paths.Length; j++)
			{
				var path1 = paths[j];

				// Pairs with no waits at all, or that already wait for each other directly, are
				// skipped. A second link between the same two units could make each wait for the
				// other forever.
				if (path0.WaitForUnits.Count == 0 && path1.WaitForUnits.Count == 0 ||
					(path0.WaitForUnits.Contains(path1.Unit) || path1.WaitForUnits.Contains(path0.Unit)))
				{
					// can't wait for the same unit Ie. stalling
					continue;
				}

				int index0, index1;
				GetPathCrossIndices(path0.FullPath, path1.FullPath, out index0, out index1);

				if (index0 == -1)
				{
					GetPathIntersectionIndices(path0.FullPath, path1.FullPath, out index0, out index1);
					if (index0 == -1)
					{
						continue;
					}
				}

				if (path1.FullPath.Contains(path0.LastNode) && path1.WaitForUnits.Count != 0)
				{
					// This passes a wait along a chain: path0 also waits for the unit that path1
					// waits for. With index0 = 5 and index1 = 2 the wait becomes -3, then -4. If
					// path1 waits for unit U at index 1, path0 waits for U with 4 - 1 = 3.
					var wait = index1 - index0;
					wait += wait >= 0 ? 1 : -1;

					if (wait < 0)
					{
						// add a wait for the unit this is waiting for so the other unit always waits 
						UnitInstance unit;
						int unitIndex;
						path1.GetWaitForUnit(0, out unit, out unitIndex);
						wait = Mathf.Abs(wait) - unitIndex;

						if (wait > 0)
						{
							path0.AddWaitForUnit(unit, wait);
						}
					}
				}
				else if (path0.WaitForUnits.Count != 0)
				{
					var waitIndex = index0 - index1;
					waitIndex += waitIndex >= 0 ? 1 : -1;

					if (waitIndex < 0)
					{
						// add a wait for the unit this is waiting for so the other unit always waits 
						UnitInstance unit;
						int unitIndex;
						path0.GetWaitForUnit(0, out unit, out unitIndex);
						waitIndex = Mathf.Abs(waitIndex) - unitIndex;

						if (waitIndex > 0)
						{					
							path1.AddWaitForUnit(unit, waitIndex);
						}
					}
				}
			}
		}
	}

	static bool IsEqual(List<NavNode> lhs, List<NavNode> rhs)
	{
		if (lhs.Count != rhs.Count)
		{
			return false;
		}

		for (var i = 0; i < lhs.Count; i++)
		{
			if (lhs[i] != rhs[i])
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Updates the path start so that the path start node is the same as the unit current node,
	/// or a calculated node that makes use of existing path nodes.
	/// </summary>
	private void UpdatePathStart(PathData[] paths)
	{
		for (var i = 1; i < paths.Length; i++)
		{
			if (paths[i].Path.Count == 0)
			{
				continue;
			}

			// A first node one step away is kept. A farther one gets a path from the unit to it
			// prepended, with the duplicated joint removed.
			var distance = paths[i].Path[0].DistanceTo(paths[i].Unit.Node);
			if (distance == 0)
			{
				// remove start node if this is the unit node
				var path = new List<NavNode>(paths[i].Path);
				path.RemoveAt(0);
				paths[i].Path = path;
			}
			else if (distance > 1)
			{
				// we shouldn't use the same path
				var path = Group[i].GetMovePath(paths[i].Path[0], Group);
				path.RemoveAt(path.Count - 1);
				path.AddRange(paths[i].Path);
				paths[i].Path = path;
			}
		}
	}

	/// <summary>
	/// Clean up the paths to make them look more natural.
	/// </summary>
	private void CleanPaths(PathData[] paths)
	{
		// clean up paths as needed
		var destinationNode = paths[0].LastNode;
		var leaderDestinationDistance = Leader.Node.DistanceTo(destinationNode);
		for (var index1 = 1; index1 < paths.Length; index1++)
		{
			var path = paths[index1].Path;
			var unitDestinationDistance = paths[index1].FirstNode.DistanceTo(destinationNode);

			for (var i = 0; i < path.Count; i++)
			{
				var start = path[i];

				for (var j = i + 2; j < path.Count; j++)
				{
					// A node within one step of a node at least two places later makes the nodes
					// between them unneeded. In [a, b, c, d] with a next to d, this gives [a, d].
					var distance = start.DistanceTo(path[j]);
					if (distance > 1)
					{
						continue;
					}

					if (unitDestinationDistance < leaderDestinationDistance &&
						path.Count - (j - (i + 1)) >= paths[0].Path.Count - 1)
					{
						// don't do this if it results in the new path being the same
						// size as the leader path
						continue;
					}

					// only remove on no units
					// can't use NavNode as a key for NPC paths since we need to take other
					// paths on account
					if (path[j].Unit != null)
					{
						continue;
					}
					
					path.RemoveRange(i + 1, j - (i + 1));

					// start the loop over
					i = -1;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Straightens the paths so they are more similar to each other.
	/// </summary>
	private void StraightenPaths(PathData[] paths)
	{
		for (var index = 1; index < paths.Length; index++)
		{
			// This works on the full path so the unit's own node can anchor the first step. That
			// node is removed again before the path is stored.
			var path = new List<NavNode>(paths[index].FullPath);
			var changed = false;

			for (var i = 0; i < path.Count - 2; i++)
			{
				if (path[i].DistanceTo(path[i + 2]) <= 1)
				{
					path.RemoveAt(i + 1);
					// Each change starts the scan again.
					changed = true;
					i = -1;
					continue;
				}

				// sort the node, so the path is moving forward or up without turning
				var direction = path[i].GetDirectionTo(path[i + 2]);
				var prevDirection = path[i].GetDirectionTo(path[i + 1]);
				// 0 means no single direction connects the nodes. If the first step already points
				// the same way as the two-step direction, nothing needs to change.
				if ((int)direction == 0 || direction == prevDirection)
				{
					continue;
				}

				// The middle node is only replaced by a node that is reached from both ends in
				// that direction, is free of other units (the leader may be there) and holds no
				// blocking object.
				var center = path[i].GetNeighbourInDirection(direction, NavLinkFlag.Walkable, NavNodeType.None);
				var center0 = path[i + 2].GetNeighbourInDirection(direction.Flip(), NavLinkFlag.Walkable, NavNodeType.None);

				// skip if it is another character or if it should avoid other characters
				if (center == null ||
					center != center0 ||
					center.Type.IsSet(NavNodeType.ArcaneFulcrum) ||
					(center.Unit != null && center.Unit != Leader) ||
					(center.LevelObject != null || center.DropItem != null))
				{
					continue;
				}

				path[i + 1] = center;
				i = -1;
				changed = true;
			}

			if (changed)
			{
				// remove the start node
				path.RemoveAt(0);

				paths[index].Path = path;
			}
		}
	}

	// gets the first encounter of two paths crossing
	private void GetPathCrossIndices(List<NavNode> lhs, List<NavNode> rhs, out int index0, out int index1)
	{
		index0 = -1;
		index1 = -1;

		// The shared node with the lowest index in lhs wins, then the lowest index in rhs. Both
		// indices stay -1 when nothing is shared.
		for (var i = 0; i < lhs.Count; i++)
		{
			for (var j = 0; j < rhs.Count; j++)
			{
				if (lhs[i] != rhs[j])
				{
					continue;
				}

				index0 = i;
				index1 = j;
				return;
			}
		}
	}

	// gets the first encounter of two paths crossing
	private void GetPathCrossIndices(List<NavNode> lhs, List<NavNode> rhs, out int index0, out int index1, out int count)
	{
		index0 = -1;
		index1 = -1;
		count = 0;

		for (var i = 0; i < lhs.Count; i++)
		{
			for (var j = 0; j < rhs.Count; j++)
			{
				if (lhs[i] != rhs[j])
				{
					continue;
				}

				if (index0 == -1)
				{
					index0 = i;
					index1 = j;
				}
				count++;
			}
		}
	}

	// gets the last encounter of two paths crossing
	void GetLastCrossIndices(List<NavNode> lhs, List<NavNode> rhs, out int index0, out int index1)
	{
		index0 = -1;
		index1 = -1;

		// Same search as above, but from the ends of both paths.
		for (var i = lhs.Count - 1; i >= 0 ; i--)
		{
			for (var j = rhs.Count - 1; j >= 0; j--)
			{
				if (lhs[i] != rhs[j])
				{
					continue;
				}

				index0 = i;
				index1 = j;
				return;
			}
		}
	}

	private void GetPathIntersectionIndices(List<NavNode> lhs, List<NavNode> rhs, out int index0, out int index1)
	{
		index0 = -1;
		index1 = -1;

		// Segments are tested in order and the first crossing pair is returned. Each index is that
		// of its segment's start node.
		for (var i = 0; i < lhs.Count - 1; i++)
		{
			for (var j = 0; j < rhs.Count - 1; j++)
			{
				if (!IsLinesIntersecting(lhs[i].transform.position, lhs[i + 1].transform.position, rhs[j].transform.position, rhs[j + 1].transform.position))
				{
					continue;
				}

				index0 = i;
				index1 = j;
				return;
			}
		}
	}
	
	private void OrderGroupByClosestToTarget(List<NavNode> leaderPath)
	{
		if (Group.Count < 3)
		{
			return;
		}

		// we need to find all units on the move path first, so save old group
		// and then reorder it
		var group = new List<UnitInstance>(Group);
		var leader = Leader;

		// sort group by distance to leader ignoring leader
		Group.RemoveAt(0);
		var distance0 = Group[0].Node.DistanceTo(Node);
		var distance1 = Group[1].Node.DistanceTo(Node);
		if (distance1 < distance0)
		{
			var temp = Group[1];
			Group[1] = Group[0];
			Group[0] = temp;
		}
		else if (distance0 == distance1)
		{
			// calculate path with obstacles and test which is closest
			var path0 = Group[0].GetMovePath(Node, group);
			var path1 = Group[1].GetMovePath(Node, group);

			if (path1.Count < path0.Count)
			{
				// change order
				var temp = Group[1];
				Group[1] = Group[0];
				Group[0] = temp;
			}
			else if (path0.Count == path1.Count)
			{
				// test distance to leader path
				var a2 = Group[0].Node.DistanceTo(leaderPath[0]);
				var b2 = Group[1].Node.DistanceTo(leaderPath[0]);
				if (b2 > a2)
				{
					// change order
					var temp = Group[1];
					Group[1] = Group[0];
					Group[0] = temp;
				}
			}
		}
		
		// add back the leader
		Group.Insert(0, leader);
	}

	private bool IsInFormation()
	{
		var minIndex0 = int.MaxValue;
		var maxIndex0 = int.MinValue;
		var minIndex1 = int.MaxValue;
		var maxIndex1 = int.MinValue;

		foreach (var unit in Group)
		{
			var n = unit.Node;
			minIndex0 = Mathf.Min(minIndex0, n.IdX);
			maxIndex0 = Mathf.Max(maxIndex0, n.IdX);
			minIndex1 = Mathf.Min(minIndex1, n.IdY);
			maxIndex1 = Mathf.Max(maxIndex1, n.IdY);
		}

		// if we are more than group length away from the first node then we assume
		// that the group isn't in formation
		return (maxIndex0 - minIndex0) < Group.Count &&
			(maxIndex1 - minIndex1) < Group.Count;
	}

	private static NavNode GetLeftBack(NavNode center, NavLocalDirection direction, bool ignoreLink = false)
	{
		var flag = (NavLocalDirection)0;
		switch (direction)
		{
			// Each travel direction maps to the neighbour behind it on the left, e.g. moving along
			// +Z gives the node at -Z -X. A direction not listed leaves flag at 0.
			case NavLocalDirection.ZPluss:
				flag = NavLocalDirection.ZMinusXMinus;
				break;
			case NavLocalDirection.ZMinus:
				flag = NavLocalDirection.ZPlussXPluss;
				break;
			case NavLocalDirection.XPluss:
				flag = NavLocalDirection.ZPlussXMinus;
				break;
			case NavLocalDirection.XMinus:
				flag = NavLocalDirection.ZMinusXPluss;
				break;
			case NavLocalDirection.ZPlussXPluss:
				flag = NavLocalDirection.XMinus;
				break;
			case NavLocalDirection.ZPlussXMinus:
				flag = NavLocalDirection.ZMinus;
				break;
			case NavLocalDirection.ZMinusXPluss:
				flag = NavLocalDirection.ZPluss;
				break;
			case NavLocalDirection.ZMinusXMinus:
				flag = NavLocalDirection.XPluss;
				break;
		}

		return GetNodeInDirection(center, flag, ignoreLink);
	}

	private static NavNode GetRightBack(NavNode center, NavLocalDirection direction, bool ignoreLink = false)
	{
		var flag = (NavLocalDirection)0;
		switch (direction)
		{
			// Mirror of GetLeftBack: moving along +Z gives the node at -Z +X.
			case NavLocalDirection.ZPluss:
				flag = NavLocalDirection.ZMinusXPluss;
				break;
			case NavLocalDirection.ZMinus:
				flag = NavLocalDirection.ZPlussXMinus;
				break;
			case NavLocalDirection.XPluss:
				flag = NavLocalDirection.ZMinusXMinus;
				break;
			case NavLocalDirection.XMinus:
				flag = NavLocalDirection.ZPlussXPluss;
				break;
			case NavLocalDirection.ZPlussXPluss:
				flag = NavLocalDirection.ZMinus;
				break;
			case NavLocalDirection.ZPlussXMinus:
				flag = NavLocalDirection.XPluss;
				break;
			case NavLocalDirection.ZMinusXPluss:
				flag = NavLocalDirection.XMinus;
				break;
			case NavLocalDirection.ZMinusXMinus:
				flag = NavLocalDirection.ZPluss;
				break;
		}

		return GetNodeInDirection(center, flag, ignoreLink);
	}

	private static NavNode GetNodeInDirection(NavNode center, NavLocalDirection direction, bool ignoreLink)
	{
		if (ignoreLink)
		{
			return center.GetNeighbourInDirection(direction, (NavLinkFlag)0, NavNodeType.None);
		}

		var left = center.GetNeighbourInDirection(direction, NavLinkFlag.Walkable, NavNodeType.Walkable);
		// Blocked nodes count as missing, so callers fall back to other nodes.
		left = left == null || left.Type.IsSet(NavNodeType.ArcaneFulcrum) || left.LevelObject != null || left.DropItem != null ? null : left;
		return left;
	}

	/// <summary>
	/// Checks two segments on the XZ plane; Y is ignored. Parallel or collinear segments,
	/// overlapping ones included, give false, and endpoints count as touching. For (0,0)-(2,2) and
	/// (0,2)-(2,0): det = -8, and the crossing point is (1, 1).
	/// </summary>
	public static bool IsLinesIntersecting(Vector3 pLine00, Vector3 pLine01, Vector3 pLine10, Vector3 pLine11)
	{
		var l0x0 = pLine00.x;
		var l0x1 = pLine01.x;
		var l0z0 = pLine00.z;
		var l0z1 = pLine01.z;

		var l1x0 = pLine10.x;
		var l1x1 = pLine11.x;
		var l1z0 = pLine10.z;
		var l1z1 = pLine11.z;

		double a1 = l0z1 - l0z0;
		double b1 = l0x0 - l0x1;
		double c1 = a1 * l0x0 + b1 * l0z0;

		double a2 = l1z1 - l1z0;
		double b2 = l1x0 - l1x1;
		double c2 = a2 * l1x0 + b2 * l1z0;

		double det = a1 * b2 - a2 * b1;

		if (Mathf.Approximately((float)det, 0))
		{
			return false;
		}
		else
		{
			// calculate intersection point
			var p = new Vector3(
				(float)((b2 * c1 - b1 * c2) / det),
				0,
				(float)((a1 * c2 - a2 * c1) / det));

			// Check if the x and z coordinates of the point are within both lines
			if (Mathf.Min(l1x0, l1x1) <= p.x && p.x <= Mathf.Max(l1x0, l1x1) &&
				Mathf.Min(l1z0, l1z1) <= p.z && p.z <= Mathf.Max(l1z0, l1z1) &&
				Mathf.Min(l0x0, l0x1) <= p.x && p.x <= Mathf.Max(l0x0, l0x1) &&
				Mathf.Min(l0z0, l0z1) <= p.z && p.z <= Mathf.Max(l0z0, l0z1))
			{
				return true;
			}

			return false;
		}
	}

	private NavNode GetArenaTrigger(IEnumerable<NavNode> path)
	{
		foreach (var node in path)
		{
			// This is the first trigger in path order.
			if (node.IsArenaTrigger)
			{
				return node;
			}
		}
		return null;
	}
}
