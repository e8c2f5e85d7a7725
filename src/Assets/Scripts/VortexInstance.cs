/*
 * A vortex unit built from VortexData and the action that summoned it, either fresh through
 * Init(data, node, action, vortexObject) or from a save through Init(IOObjectInstance). Move steps
 * it one neighbouring node, and each node change calls OnMovedToNode, which applies the vortex
 * effect there and on the summoning action's splash nodes. _movedInTurn records the turn of the
 * summon or of the last move attempt for HasMovedThisTurn. When killed, it unlinks from its node,
 * may apply its effect one last time and spawns the action's end visual; OnDestroy destroys the
 * effect data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A vortex summoned by a spell: it stands on a node, drifts one node with each change of the winds of
// magic (or when blasted), applies its effect to what it passes over and dissipates when it leaves the arena.
public class VortexInstance : UnitInstance
{
	/// <summary>
	/// Turn number of the summon or of the last move attempt. HasMovedThisTurn stays true while
	/// this is at least the current turn.
	/// </summary>
	private int _movedInTurn;

	public override PlayerInstance Player
	{
		get; set;
	}

	public override string ItemID
	{
		// A loaded vortex without its summoning action falls back to "SPELL_" followed by the
		// action ID.
		get { return SummonedByAction != null ? SummonedByAction.ItemID : string.Format("SPELL_{0}", Data.Action.ID); }
	}

	public override NavLinkFlag MoveFlag
	{
		get { return NavLinkFlag.Walkable | NavLinkFlag.Flyable; }
	}

	public override NavNodeType MoveNodeType
	{
		get { return NavNodeType.Normal | NavNodeType.Obstacle; }
	}

	// A vortex passes over the units on its way.
	public override bool IsFlying
	{
		get { return true; }
	}

	public VortexData Data
	{
		get; private set;
	}

	public int MoveCount
	{
		get; private set;
	}

	public bool HasMovedThisTurn
	{
		get { return GameInstance.Current != null && _movedInTurn >= GameInstance.Current.CurrentTurn; }
	}

	public ActionInstance SummonedByAction
	{
		get; private set;
	}

	public CreatureInstance SummonedByCreature
	{
		get; private set;
	}

	public bool Init(VortexData data, NavNode node, ActionInstance action, GameObject vortexObject)
	{
		if (data == null || action == null || !Init(node))
		{
			return false;
		}
		Data = data;
		SummonedByAction = action;
		SummonedByCreature = action.Owner;
		Player = action.Player;
		// Counting the summon turn as moved makes HasMovedThisTurn true right after casting.
		_movedInTurn = GameInstance.Current != null ? GameInstance.Current.CurrentTurn : 0;
		if (vortexObject != null)
		{
			// The spell's visual is reparented and centred on the vortex so it follows every move.
			vortexObject.transform.parent = base.transform;
			vortexObject.transform.localPosition = Vector3.zero;
		}
		base.transform.rotation = data.StartDirection.ToRotation();
		return true;
	}

	public override void Init(IOObjectInstance data)
	{
		base.Init(data);
		// The cast throws if the saved object is not a vortex record.
		IOVortexInstance ioVortex = (IOVortexInstance)data;
		Data = new VortexData(ioVortex.Data);
		MoveCount = ioVortex.MoveCount;
		SummonedByAction = ioVortex.SummonedByAction;
		SummonedByCreature = ioVortex.SummonedByCreature;
		// A saved record without a player takes the summoning creature's player.
		if (Player == null && SummonedByCreature != null)
		{
			Player = SummonedByCreature.Player;
		}
		base.gameObject.name = Data.Action != null ? Data.Action.name + "-Vortex" : "Vortex";
	}

	// Drifts one node in the direction; leaving the arena (or the grid) dissipates the vortex.
	public IEnumerator Move(NavLocalDirection direction)
	{
		if (State == UnitState.Killed || Node == null)
		{
			yield break;
		}
		// The turn is marked before the checks, so a vortex that is blocked or dissipates this
		// turn still counts as moved.
		_movedInTurn = GameInstance.Current != null ? GameInstance.Current.CurrentTurn : 0;
		NavNode next = Node.GetNeighbourInDirection(direction);
		if (next == null || (Arena.IsActive && !Arena.Active.IsInArena(next)))
		{
			Kill();
			yield break;
		}
		// A blocking neighbour leaves the vortex in place, and MoveCount does not rise.
		if (next.Type.IsSet(NavNodeType.Blocking))
		{
			yield break;
		}
		base.transform.rotation = direction.ToRotation();
		// The base movement coroutine is stepped here and each of its steps is yielded, so the
		// caller waits for the whole move. MoveCount only rises after the move ends.
		IEnumerator e = Move(new List<NavNode> { next }, false);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		MoveCount++;
	}

	protected override void OnMovedToNode(NavNode fromNode, NavNode toNode)
	{
		base.OnMovedToNode(fromNode, toNode);
		ApplyEffect(fromNode, toNode);
	}

	protected override void OnKilled()
	{
		// The node is kept before unlinking so the end effect can still hit it, with that node as
		// both the from node and the target.
		NavNode node = Node;
		LinkWithNode(null);
		if (Data != null && Data.Action != null)
		{
			if (Data.Action.ApplyEffectOnEnd && node != null)
			{
				ApplyEffect(node, node);
			}
			if (Data.Action.EndVfx != null)
			{
				Object.Instantiate(Data.Action.EndVfx, base.transform.position, Quaternion.identity);
			}
		}
		base.OnKilled();
	}

	public override void OnDestroy()
	{
		if (Data != null && Data.Effect != null)
		{
			Data.Effect.Destroy();
		}
		base.OnDestroy();
	}

	// Applies the vortex effect to what stands on the node (and its splash nodes) with the vortex as the source.
	private void ApplyEffect(NavNode fromNode, NavNode target)
	{
		// Skips the target when the vortex itself is the unit standing on it, so it never hits
		// itself.
		if (Data == null || Data.Action == null || target == null || target.Unit == this)
		{
			return;
		}
		// Each application works on a new ActionEffectData built from Data.Effect and destroys it
		// at the end.
		ActionEffectData effect = new ActionEffectData(Data.Effect);
		EffectActionArgs args = new EffectActionArgs
		{
			Source = this,
			Player = Player,
			ActionType = GetEffectType(Data.Action.VortexType),
			DamageType = Data.Action.DamageType,
			IgnoreDefense = Data.Action.HasModifier(ActionModifier.IgnoreDefense),
			ActionData = Data.Action,
			Creature = SummonedByCreature,
			FromNode = fromNode,
			Target = target,
			Strength = Data.Strength
		};
		effect.ApplyDirectActions(args);
		if (SummonedByAction != null)
		{
			// Splash nodes reuse the same args with only Target changed, so FromNode stays the
			// node the vortex came from.
			foreach (NavNode n in SummonedByAction.GetSplashNodes(target, effect))
			{
				args.Target = n;
				effect.ApplySplashActions(args);
			}
		}
		effect.Destroy();
	}

	private static ActionType GetEffectType(VortexType type)
	{
		// Augment and Hex keep their own kind; any other vortex type is applied as harm.
		switch (type)
		{
			case VortexType.Augment:
				return ActionType.Augment;
			case VortexType.Hex:
				return ActionType.Hex;
			default:
				return ActionType.Harm;
		}
	}
}
