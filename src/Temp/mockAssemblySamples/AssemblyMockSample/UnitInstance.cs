/*
 * Moves units over a grid of NavNodes. LinkWithNode registers the unit in its node's Units list,
 * GetMovePath asks the grid for a path filtered by MovePathValidator, and Move hands the path to
 * StartMoving, which walks it node by node in frame time. StartMoving links the unit to the
 * destination before walking, keeps MoveIndex and RemainingWalkDistance current, and raises
 * MovedToNode at each node it reaches. OnMovementStopped ends a walk: it relinks the unit to the
 * last node reached if the walk stopped early and clears the path. ChangeState will not take a
 * unit out of Killed; only OnRevived does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Base class of the units that stand on a NavNode of the grid and move over it (creatures and vortexes).
public abstract class UnitInstance : ObjectInstance
{
	public const float DEFAULT_MOVE_SPEED = 3f;

	private UnitState _state = UnitState.Idle;

	/// <summary>
	/// Set only while GetMovePath runs, so the validators let the path pass units in this list; the
	/// previous value is restored afterwards.
	/// </summary>
	private List<UnitInstance> _ignoreUnits;

	/// <summary>
	/// Last node whose position was reached during the current walk; OnMovementStopped uses it to
	/// relink the unit when the walk ends early.
	/// </summary>
	private NavNode _lastReachedNode;

	/// <summary>
	/// True while the StartMoving loop runs; StopMoving then only raises _stopRequested, so the
	/// walk ends on a node and not between two nodes.
	/// </summary>
	private bool _isRoutineMoving;

	private bool _stopRequested;

	public event Action<UnitInstance, UnitState> StateChanged;

	public event Action<UnitInstance> MovementStarted;

	public event Action<UnitInstance, NavNode, NavNode> MovedToNode;

	public event Action<UnitInstance> MovementStopped;

	public event Action<UnitInstance> Killed;

	public UnitState State
	{
		get { return _state; }
	}

	public NavNode Node
	{
		get; private set;
	}

	public int NodeID
	{
		// -1 when the unit stands on no node.
		get { return Node != null ? Node.Id : -1; }
	}

	public virtual NavLinkFlag MoveFlag
	{
		get { return NavLinkFlag.Walkable; }
	}

	public virtual NavNodeType MoveNodeType
	{
		get { return NavNodeType.Normal; }
	}

	public virtual bool IsFlying
	{
		get { return false; }
	}

	public virtual float MoveSpeed
	{
		get { return DEFAULT_MOVE_SPEED; }
	}

	public float CurrentSpeed
	{
		get; set;
	}

	public float RemainingWalkDistance
	{
		get; set;
	}

	// The nodes of the current move, without the start node.
	public List<NavNode> MovePath
	{
		get; private set;
	}

	// Index in MovePath of the node the unit is moving to.
	public int MoveIndex
	{
		get; set;
	}

	public NavNode MoveStartNode
	{
		get; private set;
	}

	// The node the unit is moving to, or the node it stands on when it does not move.
	public NavNode CurrentMoveNode
	{
		get
		{
			// MoveIndex has a public setter, so it is range-checked before use; outside the path,
			// the node the unit is linked to is returned.
			if (MovePath != null && MoveIndex >= 0 && MoveIndex < MovePath.Count)
			{
				return MovePath[MoveIndex];
			}
			return Node;
		}
	}

	// The node the current move ends on, or the node the unit stands on; null when it is on no node.
	public NavNode CurrentMoveTargetNode
	{
		get
		{
			// Example: path A, B, C with MoveIndex 1 gives C.
			if (MovePath != null && MovePath.Count > 0 && MoveIndex < MovePath.Count)
			{
				return MovePath[MovePath.Count - 1];
			}
			return Node;
		}
	}

	public bool IsAIControlled
	{
		get { return Player != null && Player.IsAI; }
	}

	public bool IsLocalHumanControlled
	{
		get { return Player != null && Player.IsLocalHuman; }
	}

	// The grid direction the unit faces.
	public NavLocalDirection ForwardDirection
	{
		get
		{
			Vector3 forward = base.transform.forward;
			// Each axis counts only past the threshold. For example, forward (0.5, 0, 0.866) gives
			// x = 1 and z = 1, which is ZPlussXPluss, while (0.2, 0, 0.98) gives x = 0 and z = 1,
			// which is ZPluss.
			int x = Mathf.Abs(forward.x) > 0.383f ? (forward.x > 0f ? 1 : -1) : 0;
			int z = Mathf.Abs(forward.z) > 0.383f ? (forward.z > 0f ? 1 : -1) : 0;
			NavLocalDirection direction = ToDirection(x, z);
			// A forward with no x or z part past the threshold, such as one pointing straight up,
			// falls back to the player's direction.
			if (direction == NavLocalDirection.None && Player != null)
			{
				direction = Player.ForwardDirection;
			}
			return direction;
		}
	}

	// The point effects and projectiles aim at.
	public Transform EffectTarget
	{
		get
		{
			// Searched on every access; without an EffectTarget child the unit's own transform is
			// used.
			EffectTarget target = base.GetComponentInChildren<EffectTarget>();
			return target != null ? target.transform : base.transform;
		}
	}

	public override void Init(IOObjectInstance data)
	{
		base.Init(data);
		// Data of another IOObjectInstance kind gets only the base initialisation.
		IOUnitInstance ioUnit = data as IOUnitInstance;
		if (ioUnit == null)
		{
			return;
		}
		_state = (UnitState)ioUnit.State;
		LinkWithNode(ioUnit.Node);
		if (Node != null)
		{
			base.transform.position = Node.transform.position;
		}
	}

	// Places the unit on its start node.
	public bool Init(NavNode node)
	{
		if (node == null)
		{
			return false;
		}
		LinkWithNode(node);
		base.transform.position = node.transform.position;
		_state = UnitState.Idle;
		return true;
	}

	public void LinkWithNode(NavNode node)
	{
		// The unit is taken off the old node's list before it is linked, so it is not left listed
		// where it was; the Contains check keeps it from being added twice.
		if (Node != null && Node.Units != null)
		{
			Node.Units.Remove(this);
		}
		Node = node;
		if (Node != null && Node.Units != null && !Node.Units.Contains(this))
		{
			Node.Units.Add(this);
		}
	}

	public void ChangeState(UnitState state)
	{
		// A killed unit only leaves that state when it is revived.
		if (_state == state || (_state == UnitState.Killed && state != UnitState.Killed))
		{
			return;
		}
		// StateChanged fires only for a real change of state.
		_state = state;
		if (StateChanged != null)
		{
			StateChanged(this, _state);
		}
	}

	public virtual bool CanStandOn(NavNode node)
	{
		if (node == null || !node.Type.IsSet(NavNodeType.Walkable))
		{
			return false;
		}
		if (Arena.IsActive && !Arena.Active.IsInArena(node))
		{
			return false;
		}
		// All is true for an empty list, so a free node can be stood on; an occupied node only if
		// every unit on it is ignored.
		return node.Units == null || node.Units.All(IgnoreUnitOnMove);
	}

	public bool IgnoreUnitOnMove(UnitInstance unit)
	{
		return unit == null || unit == this || (_ignoreUnits != null && _ignoreUnits.Contains(unit));
	}

	public List<NavNode> GetMovePath(NavNode toNode)
	{
		return GetMovePath(Node, toNode, null);
	}

	public List<NavNode> GetMovePath(NavNode toNode, List<UnitInstance> ignoreUnits)
	{
		return GetMovePath(Node, toNode, ignoreUnits);
	}

	// Path from fromNode to toNode (without fromNode) the unit may walk, empty when there is none.
	public List<NavNode> GetMovePath(NavNode fromNode, NavNode toNode, List<UnitInstance> ignoreUnits = null)
	{
		// Callers treat an empty list as "no move"; MoveTo, for example, then does nothing.
		if (fromNode == null || toNode == null || fromNode == toNode || fromNode.Grid == null)
		{
			return new List<NavNode>();
		}
		// Saved and restored in finally, so the ignore list holds only for this path search, even
		// if GetPath throws.
		List<UnitInstance> previous = _ignoreUnits;
		_ignoreUnits = ignoreUnits;
		try
		{
			return fromNode.Grid.GetPath(fromNode, toNode, MovePathValidator);
		}
		finally
		{
			_ignoreUnits = previous;
		}
	}

	// Moves the unit to the node along its move path.
	public IEnumerator MoveTo(NavNode node, bool instant, List<UnitInstance> ignoreUnits = null)
	{
		if (node == null || node == Node || _state == UnitState.Killed)
		{
			yield break;
		}
		List<NavNode> path = GetMovePath(Node, node, ignoreUnits);
		if (path.Count == 0)
		{
			yield break;
		}
		// Stepped by hand rather than started as a new coroutine, so the caller's coroutine waits
		// for the whole walk.
		IEnumerator e = Move(path, instant);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
	}

	// Moves the unit node by node along the path (the start node excluded).
	public IEnumerator Move(List<NavNode> path, bool instant)
	{
		// A unit that is already moving is refused, so two walks never drive the same unit.
		if (path == null || path.Count == 0 || _state == UnitState.Killed || _state == UnitState.Moving)
		{
			yield break;
		}
		if (instant)
		{
			MoveInstant(path[path.Count - 1]);
			yield break;
		}
		// A copy, so changes the caller makes to its list do not alter the walk.
		MovePath = new List<NavNode>(path);
		MoveStartNode = Node;
		MoveIndex = 0;
		_lastReachedNode = Node;
		_stopRequested = false;
		if (GameController.Current != null)
		{
			// Triggers are checked once, against the whole path, before the unit moves.
			GameController.Current.CheckTriggers(this, MovePath);
		}
		IEnumerator e = StartMoving();
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		// StartMoving can return while the state is still Moving; this waits until
		// OnMovementStopped has set the unit back to Idle.
		while (_state == UnitState.Moving)
		{
			yield return null;
		}
	}

	// Places the unit on the node at once.
	public bool MoveInstant(NavNode node)
	{
		if (node == null || _state == UnitState.Killed)
		{
			return false;
		}
		NavNode fromNode = Node;
		// An empty path makes CurrentMoveNode and CurrentMoveTargetNode fall back to Node.
		MovePath = new List<NavNode>();
		// The node hooks are coroutines, so they run only while the component is active and
		// enabled.
		if (fromNode != null && fromNode != node && base.isActiveAndEnabled)
		{
			StartCoroutine(fromNode.OnUnitLeaving(this));
		}
		LinkWithNode(node);
		base.transform.position = node.transform.position;
		// No MovedToNode when the unit came from no node or was placed on the node it already
		// stood on.
		if (fromNode != null && fromNode != node)
		{
			OnMovedToNode(fromNode, node);
			if (base.isActiveAndEnabled)
			{
				StartCoroutine(node.OnUnitEntered(this));
			}
		}
		return true;
	}

	public virtual void StopMoving()
	{
		if (_state != UnitState.Moving)
		{
			return;
		}
		if (_isRoutineMoving)
		{
			// The running walk stops at the next node it reaches.
			_stopRequested = true;
		}
		else
		{
			OnMovementStopped();
		}
	}

	public virtual void Kill()
	{
		if (_state != UnitState.Killed)
		{
			// During a walk this only asks the walk to stop; the state becomes Killed at once, so
			// OnMovementStopped will not later set it to Idle.
			StopMoving();
			OnKilled();
		}
	}

	protected bool MovePathValidator(NavNode.NavLink link)
	{
		NavNode node = link.Node;
		// The link must share at least one flag bit with MoveFlag; for the default unit that is
		// Walkable.
		if (node == null || (link.Flag & MoveFlag) == 0)
		{
			return false;
		}
		// A MoveNodeType of None turns the node-type check off.
		if (MoveNodeType != NavNodeType.None && !MoveNodeType.IsSet(node.Type))
		{
			return false;
		}
		if (Arena.IsActive && !Arena.Active.IsInArena(node))
		{
			return false;
		}
		// Flying units pass over the others.
		if (!IsFlying && node.Unit != null && !IgnoreUnitOnMove(node.Unit))
		{
			return false;
		}
		return true;
	}

	protected virtual bool MovePathValidator(NavNode.NavLink link, NavNode toNode)
	{
		if (!MovePathValidator(link))
		{
			return false;
		}
		// On top of the one-argument checks, this refuses the destination itself when a unit that
		// is not ignored stands there, so flying units may pass over others but not end on them.
		return link.Node != toNode || link.Node.Unit == null || IgnoreUnitOnMove(link.Node.Unit);
	}

	// Walks MovePath in simulated time at the current speed.
	protected virtual IEnumerator StartMoving()
	{
		if (MovePath == null || MovePath.Count == 0)
		{
			yield break;
		}
		if (Node != null)
		{
			// Waits for the leave hook to finish before the walk begins.
			yield return StartCoroutine(Node.OnUnitLeaving(this));
		}
		ChangeState(UnitState.Moving);
		// The unit is listed on the destination for the whole walk; OnMovementStopped relinks it
		// if the walk ends early.
		LinkWithNode(MovePath[MovePath.Count - 1]);
		MoveIndex = 0;
		CurrentSpeed = MoveSpeed;
		_isRoutineMoving = true;
		OnMovementStarted();
		while (MoveIndex < MovePath.Count)
		{
			NavNode toNode = MovePath[MoveIndex];
			Vector3 target = toNode.transform.position;
			while (true)
			{
				Vector3 delta = target - base.transform.position;
				// The floor of 0.1 keeps a unit with zero or negative speed moving.
				float step = Mathf.Max(CurrentSpeed, 0.1f) * Time.deltaTime;
				// Distance to the next node plus the rest of the path. For example, 0.5 to go,
				// with two more segments of 1 after it, gives 2.5.
				RemainingWalkDistance = delta.magnitude + GetPathLength(MoveIndex);
				// Snaps to the node when it lies within this frame's step, so the unit never
				// overshoots.
				if (delta.magnitude <= step)
				{
					base.transform.position = target;
					break;
				}
				base.transform.position += delta.normalized * step;
				yield return null;
			}
			NavNode fromNode = (MoveIndex > 0) ? MovePath[MoveIndex - 1] : MoveStartNode;
			OnMovedToNode(fromNode, toNode);
			// A stop request is honoured only after a node is reached.
			if (_stopRequested)
			{
				break;
			}
			MoveIndex++;
			yield return null;
		}
		RemainingWalkDistance = 0f;
		OnMovementStopped();
	}

	public void SetCurrentSpeed(float speed)
	{
		CurrentSpeed = speed;
	}

	protected virtual void OnMovementStarted()
	{
		if (MovementStarted != null)
		{
			MovementStarted(this);
		}
	}

	protected virtual void OnMovedToNode(NavNode fromNode, NavNode toNode)
	{
		_lastReachedNode = toNode;
		if (MovedToNode != null)
		{
			MovedToNode(this, fromNode, toNode);
		}
	}

	protected virtual void OnMovementStopped()
	{
		_isRoutineMoving = false;
		_stopRequested = false;
		if (_state == UnitState.Moving)
		{
			ChangeState(UnitState.Idle);
		}
		// Stopped before the end of the path: stand on the last node reached.
		if (_lastReachedNode != null && _lastReachedNode != Node && MovePath != null && MovePath.Contains(Node))
		{
			// Example: on path A, B, C stopped after A, Node is C and the last reached node is A,
			// so the unit is relinked to A.
			LinkWithNode(_lastReachedNode);
		}
		_lastReachedNode = null;
		MovePath = new List<NavNode>();
		MoveIndex = 0;
		if (MovementStopped != null)
		{
			MovementStopped(this);
		}
		if (Node != null && base.isActiveAndEnabled)
		{
			// The enter hook runs on the node the unit ends on.
			StartCoroutine(Node.OnUnitEntered(this));
		}
	}

	protected virtual void OnKilled()
	{
		ChangeState(UnitState.Killed);
		if (Killed != null)
		{
			Killed(this);
		}
	}

	public void OnRevived()
	{
		// Leaving Killed is done here directly, because ChangeState refuses it.
		if (_state != UnitState.Killed)
		{
			return;
		}
		_state = UnitState.Idle;
		if (StateChanged != null)
		{
			StateChanged(this, _state);
		}
	}

	public override void Awake()
	{
		// Set before base.Awake so the path is never null when movement code reads it.
		MovePath = new List<NavNode>();
		base.Awake();
	}

	public override void OnDestroy()
	{
		// Unlinking keeps the node from listing a destroyed unit.
		LinkWithNode(null);
		base.OnDestroy();
	}

	// Length of MovePath from the node at index to its end.
	private float GetPathLength(int index)
	{
		float length = 0f;
		// Sums the segments after index. For example, index 0 on three nodes spaced 1 apart gives
		// 2.
		for (int i = index + 1; i < MovePath.Count; i++)
		{
			length += Vector3.Distance(MovePath[i - 1].transform.position, MovePath[i].transform.position);
		}
		return length;
	}

	private static NavLocalDirection ToDirection(int x, int z)
	{
		if (z > 0)
		{
			return x < 0 ? NavLocalDirection.ZPlussXMinus : (x > 0 ? NavLocalDirection.ZPlussXPluss : NavLocalDirection.ZPluss);
		}
		if (z < 0)
		{
			return x < 0 ? NavLocalDirection.ZMinusXMinus : (x > 0 ? NavLocalDirection.ZMinusXPluss : NavLocalDirection.ZMinus);
		}
		return x < 0 ? NavLocalDirection.XMinus : (x > 0 ? NavLocalDirection.XPluss : NavLocalDirection.None);
	}
}
