/*
 * Holds one AI player's behavior graph, reads and writes it as XML, and drives that player's turn.
 * Apply makes the graph the static Active instance and runs ApplyRoutine on the player's coroutine
 * host. Each loop rebuilds AIUtil's node cache, then gathers, weights and sorts the attack,
 * augment and move lists that conditions such as the kill-chance check read. It then drops bad
 * actions, runs the root behavior, and waits for any LastAction to finish. The loop repeats while
 * the root runs an action, then ends the turn. Load calls LinkTransitions so transitions refer to
 * behavior objects and new ids stay unique.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using UnityEngine;
using System.Xml.Serialization;

[XmlRoot("AIGraph")]
public class AIGraph
{
	/// <summary>
	/// Minimum seconds between steps: the longer pause follows a successful non-move action, and
	/// the shorter one follows a move, a failure or no action.
	/// </summary>
	public const float ACTION_WAIT_TIME     = 1.0f;
	public const float MOVEMENT_WAIT_TIME   = 0.25f;

	[XmlAttribute("name")]
	public string Name;

	public AIWeight Weights = new AIWeight();

	[XmlArray("Behaviors")]
	[XmlArrayItem("Behavior")]
	public List<AIBehavior> Behaviors;

	// simulated creatures
	public List<AICreatureData> Creatures;

	// dynamic/temporary data
	private int _currentId  = 1;

	//
	// Properties

	[XmlIgnore]
	public AIBehavior Root { get { return Behaviors[0]; } }

	[XmlIgnore]
	public AIPlayerInstance Player { get; set; }

	/// <summary>
	/// Rebuilt each loop of ApplyRoutine and sorted highest weight first; null until the first
	/// loop.
	/// </summary>
	[XmlIgnore]
	public List<AIAttackAction> AttackActions { get; private set; }

	[XmlIgnore]
	public List<AIAugmentAction> AugmentActions { get; private set; }

	[XmlIgnore]
	public List<AIMoveAction> MoveActions { get; private set; }

	/// <summary>
	/// Set by Apply, so it is the graph whose turn started last; AIMoveAction reads creature data
	/// through it.
	/// </summary>
	[XmlIgnore]
	public static AIGraph Active { get; private set; }
		
	[XmlIgnore]
	public static AIActionType LastActionType { get { return LastAction != null ? LastAction.Type : AIActionType.None; } }
	
	/// <summary>
	/// Cleared before each root run; ApplyRoutine waits on its IsPerformed flag.
	/// </summary>
	[XmlIgnore]
	public static AIAction LastAction { get; set; }


	[XmlIgnore]
	private static Type[] ExtraTypes
	{
		get
		{
			// XmlSerializer can only read or write derived condition and behavior types listed
			// here.
			return new[]{
				typeof(AIConditionGroup),
				typeof(AICondition),
				typeof(AITransition),
				typeof(AIBehavior),
				typeof(AIGraph),
				typeof(AICreatureCondition),
				typeof(AIPowerCondition),
				typeof(AIRandomCondition),
				typeof(AIHitpointCondition),
				typeof(AIKillChanceCondition),
				typeof(AIVictoryCondition),
				typeof(AIArcaneFulcrumCondition),
				typeof(AIWeightCondition),
				typeof(AIActionCondition),
				typeof(AIAttackBehavior),
				typeof(AIMoveBehavior),
				typeof(AIAugmentBehavior),
				typeof(AIModifierCondition)
			};
		}
	}

	
	/// <summary>
	/// The only behavior, with id 0, is named Root; AddBehavior ids start at 1, so they do not
	/// collide with it.
	/// </summary>
	public static AIGraph Create(string name)
	{
		var graph = new AIGraph
		{
			Behaviors = new List<AIBehavior>
			{
				AIBehavior.Create(AIBehaviorType.Behavior, 0)
			},
			Name = name
		};
		
		graph.Root.Name = "Root";
		return graph;

	}

	public AIBehavior AddBehavior(AIBehaviorType type, Vector2 position)
	{
		// The id is taken before the null check, so a failed create still uses up an id.
		var behavior = AIBehavior.Create(type, _currentId++);
		if (behavior == null)
			return null;

		Behaviors.Add(behavior);
		return behavior;
	}

	public void RemoveBehavior(AIBehavior behavior)
	{
		// don't remove root
		if (behavior == Behaviors[0])
			return;

		// Transitions into and out of the behavior are released first, so no other behavior keeps
		// pointing at it.
		RemoveTransitions(behavior);
		Behaviors.Remove(behavior);
	}

	public void LinkTransitions()
	{
		foreach (var behavior in Behaviors)
		{
			behavior.LinkTransitions(Behaviors);
			// Keeps _currentId above every loaded id, so behaviors added later get unique ids.
			if (behavior.Id >= _currentId)
				_currentId = behavior.Id + 1;

			// sort transitions by priority
			behavior.Transitions = behavior.Transitions.OrderByDescending(t => t.Priority).ToList();
		}
	}

	public void AddCreatureData(AICreatureData data)
	{
		if (Creatures == null)
			Creatures = new List<AICreatureData>();
		
		Creatures.Add(data);
	}

	public void RemoveCreatureData(AICreatureData data)
	{
		Creatures.Remove(data);
	}

	public AICreatureData GetCreatureData(int spawnID)
	{
		// Null when no creature data is set or no entry matches the spawn id; callers then fall
		// back to defaults.
		if (Creatures == null || Creatures.Count == 0)
			return null;
		
		return Creatures.FirstOrDefault(c => c.SpawnID == spawnID);
	}
	
	public void Apply()
	{
		// Without a player there is no coroutine host, so nothing runs and Active stays unchanged.
		if (Player == null)
			return;

		Active = this;
		StartCoroutine(ApplyRoutine());
	}

	public Coroutine StartCoroutine(IEnumerator routine)
	{
		return Player.StartCoroutine(routine);
	}
	
	public void Save(string path)
	{
		var serializer = new XmlSerializer(typeof(AIGraph), ExtraTypes);
		var encoding   = new UTF8Encoding(true);
		// Overwrites the file, writing UTF-8 with a byte order mark.
		var writer     = new StreamWriter(path, false, encoding);
		serializer.Serialize(writer, this);
		writer.Close();
	}

	public static AIGraph Load(TextAsset data)
	{
		AIGraph graph;
		try
		{
			var serializer = new XmlSerializer(typeof(AIGraph), ExtraTypes);
			var buffer     = Encoding.UTF8.GetBytes(data.text);
			var reader     = new MemoryStream(buffer);
			graph          = serializer.Deserialize(reader) as AIGraph;
		}
		catch (Exception) // file not valid
		{
			// Any serializer or parse failure gives null instead of an exception.
			return null;
		}

		if (graph == null)
			return null;

		graph.LinkTransitions();
		return graph;
	}
	
	private void RemoveTransitions(AIBehavior behavior)
	{
		foreach (var source in Behaviors)
		{
			for (var index = 0; index < source.Transitions.Count; index++)
			{
				var transition = source.Transitions[index];
				if (transition.Start == behavior || transition.Finish == behavior)
				{
					transition.Release();
					source.Transitions.RemoveAt(index);
					// Stepping back makes up for RemoveAt shifting later items down, so no
					// transition is skipped.
					index--;
				}
			}
		}
	}

	private IEnumerator ApplyRoutine()
	{
		// let nav node grid update first
		while (NavGrid.Instance.IsUpdatingNodes)
			yield return null;

		// out of power, skip turn
		if (Player.Power == 0)
		{
			// Waits one frame, then ends the turn without acting.
			yield return null;
			GameInstance.Current.EndTurn();
			yield break;
		}

		// no creatures spawned on current arena
		var canAct = Arena.IsActive && Player.ActiveCreatures.Count > 0;
		if (!canAct)
			yield break;

		// wait for vortexes to move
		while (GameInstance.Current.Vortexes.Count > 0 && GameInstance.Current.Vortexes.Any(v => !v.HasMovedThisTurn))
			yield return null;
		
		// Zero on the first pass, so the first action is not delayed.
		var activeWaitTime = 0f;
		var hasActions     = true;
		while (hasActions)
		{
			// wait until commands have been proccessed
			while (GameInstance.Current.IsCommandsRunning)
				yield return null;

			// cant do its thing once you won
			if (GameInstance.Current.State == GameState.GameOver)
				break;

			// stopwatch to enure that actions take atleast some time
			var startTime = Time.realtimeSinceStartup;
		
			// let nav node grid update first
			while (NavGrid.Instance.IsUpdatingNodes)
				yield return null;

			// cache node paths
			var routine = AIUtil.BuildNodeCache();
			// Stepping the inner routine by hand passes on each yielded value, spreading nested
			// work over frames on the same coroutine.
			while (routine.MoveNext())
				yield return routine.Current;
			
			// no power and no moves == skip
			if (Player.Power <= 0 && !CanMoveCreatures())
				break;
			
			// The three lists are rebuilt in this order on every pass, after the node cache that
			// move validity and scoring use.
			routine = FindAttackActions();
			while (routine.MoveNext())
				yield return routine.Current;

			routine = FindAugmentActions();
			while (routine.MoveNext())
				yield return routine.Current;

			routine = FindMoveActions();
			while (routine.MoveNext())
				yield return routine.Current;

			// Bad actions are removed only after all three lists are weighted.
			RemoveBadActions();
		
			// wait atleast some time on move on to the next creature
			if (LastActionType != AIActionType.None)
			{
				// With activeWaitTime 1.0 and a search that took 0.3 s, the wait is 0.7 s; a
				// slower search gives 0.
				var waitTime = Mathf.Max(0.0f, activeWaitTime - (Time.realtimeSinceStartup - startTime));
				if (!Mathf.Approximately(waitTime, 0.0f))
					yield return new WaitForSeconds(waitTime);
			}

			// select which action is most important
			LastAction = null;
			routine = Root.Apply();
			while (routine.MoveNext())
				yield return routine.Current;

			// The loop ends once the root runs no action.
			hasActions = Root.HasRunAction;
			if (LastAction == null)
				continue;

			// Stops early if LastAction is cleared while waiting.
			while (LastAction != null && !LastAction.IsPerformed)
				yield return null;

			// After a successful attack or augment the next pass pauses up to 1 s; after a move, a
			// failure or no action, 0.25 s.
			activeWaitTime = LastAction == null || LastActionType == AIActionType.Move || !LastAction.IsSuccessful ? MOVEMENT_WAIT_TIME : ACTION_WAIT_TIME;
		}

		GameInstance.Current.EndTurn();
	}

	private IEnumerator FindAttackActions()
	{
		AttackActions = new List<AIAttackAction>();

		foreach (var creature in AIUtil.ActiveCreatures)
			AttackActions.AddRange(AIUtil.FindAttackActions(creature));

		// Yields a frame between collecting and weighting, and again before sorting, to spread the
		// load.
		yield return null;

		// need to get neighbour nodes for each action, take a seperate loop to spread load
		foreach (var action in AttackActions)
			action.CalculateWeight();

		yield return null;

		// sort weigth
		AttackActions = AttackActions.OrderByDescending(a => a.TotalWeight).ToList();
	}

	private IEnumerator FindAugmentActions()
	{
		AugmentActions = new List<AIAugmentAction>();

		foreach (var creature in AIUtil.ActiveCreatures)
			AugmentActions.AddRange(AIUtil.FindAugmentActions(creature));

		yield return null;

		// need to get neighbour nodes for each action, take a seperate loop to spread load
		foreach (var action in AugmentActions)
			action.CalculateWeight();

		// sort weigth
		AugmentActions = AugmentActions.OrderByDescending(a => a.TotalWeight).ToList();
	}

	private IEnumerator FindMoveActions()
	{
		MoveActions = new List<AIMoveAction>();
		
		foreach (var creature in AIUtil.ActiveCreatures)
		{
			var creatureMoveActions = AIUtil.FindMovementActions(creature);
			// Creatures with a null or empty result add nothing.
			if (creatureMoveActions == null || creatureMoveActions.Count == 0)
				continue;
			
			MoveActions.AddRange(creatureMoveActions);
		}

		yield return null;

		// need to get neighbour nodes for each action, take a seperate loop to spread load
		foreach (var action in MoveActions)
			action.CalculateWeight();
		
		// sort weigth
		MoveActions = MoveActions.OrderByDescending(a => a.TotalWeight).ToList();
	}

	private void RemoveBadActions()
	{
		AttackActions.RemoveAll(a => a.IsBadMove);
		AugmentActions.RemoveAll(a => a.IsBadMove);
		MoveActions.RemoveAll(a => a.IsBadMove);
	}

	private bool CanMoveCreatures()
	{
		var creatures = AIUtil.ActiveCreatures;
		foreach (var creature in creatures)
		{
			// True as soon as any active creature has a cached reachable node.
			if (AIUtil.GetCachedMoveNodes(creature).Count > 0)
				return true;
		}

		return false;
	}
}
