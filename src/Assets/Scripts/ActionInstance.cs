using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UE = UnityEngine;

/// <summary>
/// Concrete object class that represents a placed Object in the world.
/// </summary>
/// 
public partial class ActionInstance : ObjectInstance
{
	public event Action<ActionInstance, ActionState> StateChanged;
	public event Action<ActionInstance, ActionPerformData> PerformComplete;
	public event Action<ActionInstance, GameObject> ProjectileCreated;
	public event Action<ActionInstance, GameObject> ProjectileHit;

	private int						_readyInTurn							= 0;
	private CreatureInstance		_summonedCreature						= null;
	private HashSet<NavNode>		_activeTargets							= null;
	private HashSet<NavNode>		_chainReactionNodes						= null;
	private ActionState				_state									= ActionState.Ready;
	private Dictionary<ActionModifier, 
						int>		_modifiers								= null;
	
	#region Public Properties
	/// <summary>
	/// Gets the player that owns this unit instance.
	/// </summary>
	public override PlayerInstance Player
	{
		get { return Owner != null ? Owner.Player : null; }
		// The player is always derived from the owner; assignments are ignored.
		set { }
	}

	public ActionCard Card
	{
		get; private set;
	}

	public ActionData Data
	{
		get; private set;
	}

	public ActionState State
	{
		get { return _state; }
		set
		{
			if (_state != value)
			{
				_state = value;
				if (_state == ActionState.Ready) 
				{
					// Becoming Ready clears the stored turn, so ReadyInTurns reports 0.
					_readyInTurn = 0;
				}		
				// The event fires only on an actual change. Assigning the current state does
				// nothing.
				if (StateChanged != null) StateChanged(this, _state);
			}
		}
	}

	public int ReadyInTurns
	{
		get { return Mathf.Max(0, _readyInTurn - GameController.Current.CurrentTurn); }
	}

	public bool IsReady
	{
		get { return State == ActionState.Ready; }
	}

	public bool IsAvailable
	{
		get { return IsReady && PlayerCanAfford; }
	}

	public int Cost
	{
		get
		{
			int cost = Data.Cost;
			// Magic item card cost modifier
			if (Card != null && Card.Type == CardType.MagicItem)
			{
				cost += ((MagicItemCard)Card).CostMod;
			}
			return cost;
		}
	}

	public int Strength
	{
		get
		{
			int strength = Data.Strength + StrengthMod;
			if (Card != null)
			{
				if (Card.Type == CardType.Spell && Owner.HasModifier(CreatureModifier.SpellStrengthMultiplyMod))
				{
					int mult = Owner.GetModifierValue(CreatureModifier.SpellStrengthMultiplyMod);
					// This equals strength * mult. Example: 4 with a multiplier of 3 gives 12. A
					// stored value of 0 is skipped, so it leaves strength unchanged instead of
					// zeroing it.
					if (mult != 0) strength += strength * (mult - 1);
				}
				// The flat bonus is added after the multiplier: (4 * 3) + 2 = 14, not (4 + 2) * 3.
				if (Card.Type == CardType.Spell && Owner.HasModifier(CreatureModifier.SpellStrengthMod))
				{
					strength += Owner.GetModifierValue(CreatureModifier.SpellStrengthMod);
				}
			}
			// The wind bonus comes last, so it is never multiplied.
			if(GameController.Current != null && Data.Lore.IsPartOfWind(GameController.Current.CurrentWindDirection)) 
			{
				++strength; 
			} 			
			return strength;
		}
	}

	public int Range
	{
		get { return Data.Speed + RangeMod; }
	}

	public int SplashRange
	{
		get { return Data.SplashRange + SplashRangeMod; }
	}

	public int CurrentRange
	{
		get
		{
			// The range drops to 0 while the owner cannot perform this action.
			return !Owner.CanPerformAction(this) ? 0 : Range;
		}
	}

	public CreatureInstance Owner
	{
		get; private set;
	}

	public CreatureInstance SummonedCreature
	{
		get { return _summonedCreature; }
	}

	public int SummonedCreatureInstanceID
	{
		get { return SummonedCreature != null ? SummonedCreature.InstanceID : 0; }
	}
	
	public ActionPerformData ActivePerformData
	{
		get; private set;
	}

	public bool IsDefaultAction
	{
		get { return Owner != null && Owner.DefaultAction == this; }
	}

	public bool IsGrandMagicAction
	{
		get { return Owner != null && Owner.GrandMagicAction == this; }
	}

	public bool IsScroll
	{
		get { return Card != null && Card.Type == CardType.Scroll; }
	}

	public Dictionary<ActionModifier, int> Modifiers
	{
		get { return _modifiers; }
	}
	#endregion

	#region Public Attributes
	public int RangeMod
	{
		get; private set;
	}

	public int StrengthMod
	{
		get; private set;
	}
	
	public int SplashRangeMod
	{
		get; private set;
	}

	public bool PlayerCanAfford
	{
		get
		{
			if (Player != null)
			{
				switch (Data.CostCurrency)
				{
				case CurrencyType.Warpstone:
					// AI players can always afford warpstone and gold. Those currencies compare
					// the base Data.Cost, while Power compares Cost, which includes the magic item
					// modifier.
					return (Player.IsAI || Data.Cost <= Player.Warpstones);
				case CurrencyType.Gold:
					return (Player.IsAI || Data.Cost <= Player.Gold);
				case CurrencyType.Power:
					return ((Cost) <= Player.Power);
				default:
					return false;
				}
			}
			// Without a player, the action counts as affordable.
			return true;
		}
	}

	public override string ItemID
	{
		get
		{
			string id;
            // The checks are ordered: an action with no lore is an ability even when it is also
            // the grand magic action or a scroll.
            if (Data.Lore == LoresOfMagic.None)
            {   //Creature
		        id = string.Format("ABILITY_{0}", Data.ID);
            }
            else if (IsGrandMagicAction)
            {	//Grand Magic action
		        id = string.Format("CATACLYSM_{0}", Data.ID);
            }
            else if(IsScroll) 
            {   //Scroll
		        id = string.Format("SCROLL_{0}", Data.ID);
            }
            else 
            {
		        id = string.Format("SPELL_{0}", Data.ID);
            }
            return id;
		}
	}

	#endregion

	#region Public Methods
	/// <summary>
	/// Binds the specified card definition data and attaches this to the specified unit instance as action.
	/// </summary>
	/// <param name="card">The card definition data.</param>
	/// <param name="owner">The unit instance to attach this instance.</param>
	/// <returns><c>true</c> if the owner exists and card data is not null, <c>false</c> otherwise.</returns>
	public bool Init(ActionCard card, CreatureInstance owner)
	{
		if (card == null || card.Action == null || owner == null) return false;
		Card = card;
		return Init(card.Action, owner);
	}

	/// <summary>
	/// Binds the specified unit data and attaches this to the specified unit instance as action.
	/// </summary>
	/// <param name="data">The action definition data.</param>
	/// <param name="owner">The unit instance to attach this instance.</param>
	/// <returns><c>true</c> if the owner and unit data exists, <c>false</c> otherwise.</returns>
	public bool Init(ActionData data, CreatureInstance owner)
	{
		if (data == null || owner == null) return false;
		Data = data;
		Owner = owner;
		// _state already starts as Ready, so a fresh instance raises no StateChanged here.
		State = ActionState.Ready;

		// Add initial modifiers defined by the action data.
		foreach (KeyValuePair<ActionModifier, int> mod in data.Modifiers)
		{
			// AddModifier sums values, so calling Init again on the same instance accumulates
			// modifiers. _modifiers exists only after Awake.
			AddModifier(mod.Key, mod.Value);
		}

		// Parent ourselves to the owner
		transform.parent = owner.transform;
		return true;
	}

	public override void Init(IOObjectInstance data)
	{
		base.Init (data);

		IOActionInstance actionData = (IOActionInstance) data;
		Data = actionData.Data;

		if (Data == null)
		{
			Debug.LogError("No such action data: " + actionData.DataID);
			return;
		}

		Card = actionData.Card;
		// This turns the saved relative count back into an absolute turn.
		_readyInTurn = GameInstance.Current.CurrentTurn + actionData.ReadyInTurns;

		_summonedCreature = actionData.SummonedCreature;
		// The state is assigned to the field, so restoring raises no StateChanged and keeps
		// _readyInTurn.
		_state = (ActionState) actionData.State;

		if (_state == ActionState.Cooldown)
		{
			// Removing the handler first keeps a repeated Init from subscribing twice.
			GameController.Current.TurnStarted -= OnTurnStarted;
			GameController.Current.TurnStarted += OnTurnStarted;
		}
		Owner = actionData.Owner;

		if (Owner == null)
		{
			Debug.LogError("No such creature instance: " + actionData.OwnerInstanceID);
			return;
		}

		// Restored modifiers replace the current ones; for a repeated key the last value wins. The
		// other Init adds onto existing values instead.
		_modifiers.Clear();
		foreach (KeyValuePair<byte, short> mod in actionData.Modifiers)
		{
			ActionModifier key = (ActionModifier) mod.Key;
			int value = mod.Value;

			if (!_modifiers.ContainsKey(key)) _modifiers.Add(key, value);
			else _modifiers[key] = value;
		}

		RangeMod = actionData.RangeMod;
		StrengthMod = actionData.StrengthMod;
		SplashRangeMod = actionData.SplashRangeMod;

		// Parent ourselves to the owner
		transform.parent = Owner.transform;
		gameObject.name = Data.name;
	}
	// Begins the action from the owner to the specified target.
	public IEnumerator Perform (NavNode target, NavNode terminationTarget = null)
	{
		var data = new ActionPerformData
		{
			OriginTarget = target,
			TerminationTarget = terminationTarget
		};
		return Perform(data);
	}

	public bool CanPerform(NavNode target, NavNode fromNode = null)
	{
		if (target == null || State != ActionState.Ready) return false;

		if (Player.IsAI)
		{
			if (Owner.HasMoved && !Data.AICanPerformAfterMove)
			{
				return false;
			}
		}

		if (fromNode == null) fromNode = Owner.Node;
		return IsValidTarget(target, fromNode);
	}

	// Gets the list of nodes that would be valid targets for the action if performed
	public List<NavNode> GetTargetNodes(NavNode fromNode = null)
	{
		if (fromNode == null)
		{
			fromNode = Owner.Node;
		}

		List<NavNode> targets = new List<NavNode>();

		if (fromNode == null)
		{
			return targets;
		}

		if (Owner.State == UnitState.Killed)
		{
			return targets;
		}

		if (Data.UsesActionPoint && !Owner.CanPerformAction(this))
		{
			return targets;
		}

		if (!IsAvailable)
		{
			return targets;
		}

		// Local action type creatures perform their action on themselves
		HashSet<NavNode> collected = new HashSet<NavNode>();
		if (Data.Targeting.IsSet(ActionTargeting.Local))
		{
			collected.Add(fromNode);
		}

		// Direct action type creatures can perform their action on any adjacent node
		// including the node they occupy
		if (Data.Targeting.IsSet(ActionTargeting.Direct))
		{
			List<NavNode> neighbours = fromNode.GetNeighbours(NavLinkFlag.Attackable);
			collected.UnionWith(neighbours);
		}

		// Line of Sight action type creatures can perform their action in a a range around
		// themselves, disturbed by walls preventing visibility (smartly checked by the
		// raytrace algorithm)
		if (Data.Targeting.IsSet(ActionTargeting.LOS))
		{
			List<NavNode> neighbours = fromNode.GetNeighboursInRange(CurrentRange, NavNodeType.None);
			collected.UnionWith(neighbours);
		}

		// Free action type creatures can perform their action on any tile around itself
		if (Data.Targeting.IsSet(ActionTargeting.Free))
		{
			List<NavNode> neighbours = fromNode.GetNeighboursInRange(CurrentRange, NavNodeType.None);
			neighbours.Add(fromNode);
			collected.UnionWith(neighbours);
		}

		foreach (var node in collected)
		{
			if (IsValidTarget(node, fromNode))
			{
				targets.Add(node);
			}
		}

		return targets;
	}

	// Gets the list of nodes that would be covered by the action taking into account the AreaOfEffect information
	public List<NavNode> GetTerminationNodes(NavNode fromNode)
	{
		HashSet<NavNode> terminationNodes = new HashSet<NavNode>();
		switch(Data.Pattern)
		{
			case ActionPattern.Single:
			{
				// A single pattern may end on any node in the grid; the mask check below filters
				// them.
				terminationNodes.UnionWith(fromNode.Grid.Nodes);
			} break;
			case ActionPattern.Adjacent:	
			{
				terminationNodes.UnionWith(fromNode.GetNeighboursInRange(Data.PatternRange, NavLinkFlag.Walkable));
			} break;
			case ActionPattern.Linear:		
			case ActionPattern.Diagonal:	
			case ActionPattern.LinearAndDiagonal:
			{
				if (Data.PatternRange > 1)
				{
					NavLocalDirection direction = NavLocalDirection.None;
					if (Data.Pattern == ActionPattern.Linear || 
					    Data.Pattern == ActionPattern.LinearAndDiagonal)
					{
						direction |= NavLocalDirection.ZPluss | NavLocalDirection.ZMinus | NavLocalDirection.XPluss | NavLocalDirection.XMinus;
					}
					if (Data.Pattern == ActionPattern.Diagonal || 
					    Data.Pattern == ActionPattern.LinearAndDiagonal)
					{
						direction |= NavLocalDirection.ZPlussXPluss | NavLocalDirection.ZPlussXMinus | NavLocalDirection.ZMinusXPluss | NavLocalDirection.ZMinusXMinus;
					}

					// The origin node counts towards PatternRange. Example: range 3 gives the
					// origin plus 2 nodes in each set direction; a range of 1 or less gives the
					// origin only.
					terminationNodes.UnionWith(fromNode.GetNeighboursInDirection(direction, Data.PatternRange - 1, NavLinkFlag.Walkable));
				}
				terminationNodes.Add(fromNode);
			} break;
			case ActionPattern.Arena:
			{
				if (fromNode.Arena != null)
				{
					terminationNodes.UnionWith(fromNode.Arena.Nodes);
				}
			} break;
		}

		var nodes = new List<NavNode>();
		foreach (var t in terminationNodes)
		{
			// Termination nodes are validated from the owner's node with the TerminationTargets
			// mask, not from fromNode.
			if (!IsValidTarget(t, Owner.Node, Data.TerminationTargets)) continue;
			nodes.Add(t);
		}

		return nodes;
	}

	public bool CanTarget(CreatureInstance creature)
	{
		return CanTarget(creature.Node);
	}

	/// <summary>
	/// Gets whether this action can be applied at the specified target position.
	/// </summary>
	/// <param name="target">The target node.</param>
	/// <returns><c>true</c> if this action targets the specified position, <c>false</c> otherwise.</returns>
	public bool CanTarget(NavNode target, NavNode fromNode)
	{
		if (target == null) return false;
		List<NavNode> targets = GetTargetNodes(fromNode);
		return targets.Contains(target);
	}

	/// <summary>
	/// Gets whether this action can be applied at the specified target position.
	/// </summary>
	/// <param name="target">The target node.</param>
	/// <returns><c>true</c> if this action targets the specified position, <c>false</c> otherwise.</returns>
	public bool CanTarget(NavNode target)
	{
		return CanTarget(target, null);
	}

	/// <summary>
	/// Indicates whether an unit could be affected by this action.
	/// </summary>
	/// <param name="node">The position where perform will be.</param>
	/// <returns><c>true</c> if the specified position has valid targets, false otherwise.</returns>
	public bool IsValidTarget(NavNode node)
	{
		return IsValidTarget(node, Owner.Node, Data.Targets);
	}

	/// <summary>
	/// Indicates whether an unit could be affected by this action.
	/// </summary>
	/// <param name="node">The position where perform will be.</param>
	/// <returns><c>true</c> if the specified position has valid targets, false otherwise.</returns>
	public bool IsValidTarget(CreatureInstance creature)
	{
		if (creature.HasModifier(CreatureModifier.CloakOfShadow))
		{
			return false;
		}
		return IsValidTarget (creature.Node, Owner.Node, Data.Targets);
	}

	/// <summary>
	/// Indicates whether an unit could be affected by this action.
	/// </summary>
	/// <param name="node">The position where perform will be.</param>
	/// <returns><c>true</c> if the specified position has valid targets, false otherwise.</returns>
	public bool IsValidTarget(CreatureInstance creature, NavNode from)
	{
		if (creature.HasModifier(CreatureModifier.CloakOfShadow))
		{
			return false;
		}
		return IsValidTarget (creature.Node, from, Data.Targets);
	}
	/// <summary>
	/// Indicates whether an unit could be affected by this action.
	/// </summary>
	/// <param name="node">The position where perform will be.</param>
	/// <returns><c>true</c> if the specified position has valid targets, false otherwise.</returns>
	public bool IsValidTarget(NavNode target, NavNode from)
	{
		return IsValidTarget(target, from, Data.Targets);
	}

	/// <summary>
	/// Gets whether this <c>ActionInstance</c> has modifier enabled.
	/// </summary>
	/// <param name="mod">The modifier to test.</param>
	/// <returns><c>true</c> if this action has the specified modifier enabled, <c>false</c> otherwise.</returns>
	public bool HasModifier(ActionModifier mod)
	{
		// Zero or negative values count as disabled, although GetModifierValue still returns them.
		return _modifiers.ContainsKey(mod) && _modifiers[mod] > 0;
	}

	/// <summary>
	/// Gets the value of specific modifier. Returns <c>0</c> 
	/// if this action does not have the modifier enabled
	/// </summary>
	/// <param name="mod">The modifier to test.</param>
	/// <returns>The value of the specified ActionModifier if it exists for this action</returns>
	public int GetModifierValue(ActionModifier mod)
	{
		if (_modifiers.ContainsKey(mod)) return _modifiers[mod];
		return 0;
	}

	/// <summary>
	/// Adds the specified modifier to this action.
	/// </summary>
	/// <param name="mod">The modifier to add.</param>
	public void AddModifier(ActionModifier mod, int value = 1)
	{
		if (_modifiers.ContainsKey(mod)) _modifiers[mod] += value;
		else _modifiers.Add(mod, value);
	}

	/// <summary>
	/// Adds the specified attribute value to this action.
	/// </summary>
	/// <param name="attribute">The attribute to add to.</param>
	/// <param name="value">The amount to add.</param>
	public void AddAttribute(ActionAttribute attribute, int value = 1)
	{
		switch (attribute)
		{
			case ActionAttribute.Range:
			{
				RangeMod += value;
				break;
			}
			case ActionAttribute.Strength:
			{
				StrengthMod += value;
				break;
			}
			case ActionAttribute.SplashRange:
			{
				SplashRangeMod += value;
				break;
			}
		}
	}

	/// <summary>
	/// Gets whether this action can effect the given node, either directly or splash.
	/// </summary>
	/// <returns><c>true</c> if the node is effectable; otherwise, <c>false</c>.</returns>
	/// <param name="target">Target node.</param>
	public bool CanEffect(NavNode target, NavNode fromNode = null)
	{
		if (fromNode == null) fromNode = Owner.Node;
		if (target == fromNode && Data.Effect.DirectActions.Any(effectAction => effectAction.CanApply(this, target))) 
		{
			return true;
		}
		if (IsSplashNode(target, fromNode) && Data.Effect.SplashActions.Any(effectAction => effectAction.CanApply(this, target))) 
		{
			return true;
		}
		return false;
	}

	public bool IsSplashNode(NavNode target, NavNode fromNode = null)
	{
		if (fromNode == null) fromNode = Owner.Node;
		var nodes = GetSplashNodes(fromNode, -1);
		return nodes.Contains(target);
	}

	#endregion

	#region Private Methods

	// Launches the perform sequence and sets all relevant data
	private void StartPerform(ActionPerformData performData)
	{
		// Start perform coroutine for each target;
		if (Data.HasTerminationTarget && performData.TerminationTarget != null)
		{
			StartCoroutine(PerformRoutine(performData.Effect, Owner.Node, performData.OriginTarget, performData.TerminationTarget));
		}
		else
		{
			StartPerform(performData.Effect, Owner.Node, performData.TargetNodes);
		}
	}

	private void StartPerform(ActionEffectData effect, NavNode fromNode, List<NavNode> targets)
	{
		if (targets.Count > 0)
		{
			_activeTargets.UnionWith(targets);
			foreach (var target in targets)
			{
				StartCoroutine(PerformRoutine(effect, fromNode, target));
			}
		}
		else if (_activeTargets.Count == 0)
		{
			OnPerformComplete();
		}
	}

	private void StartPerform(ActionEffectData effect, NavNode fromNode, NavNode target)
	{
		StartPerform(effect, fromNode, new List<NavNode>() { target });
	}

	// Begines the perform action on a target target
	private IEnumerator PerformRoutine(ActionEffectData effect, NavNode fromNode, NavNode target, NavNode terminationTarget = null)
	{
		// Play initial visual effects
		// Play projectile visual effects, if any
		// Apply action to the target target
		// Calculate splash targets, play splash visual effects
		// Apply splash actions to splash targets.
		// When all targets are complete, call OnPerformComplete on this object

		GameObject projectile = null;
		if (Data.ProjectileObject != null)
		{
			CreatureInstance originCreature = fromNode.Unit as CreatureInstance;
			Transform originTransform = null;
			if (originCreature != null && !string.IsNullOrEmpty(Data.ProjectileOrigin))
			{
				originTransform = originCreature.transform.GetChild(Data.ProjectileOrigin);
			}

			UnitInstance targetInstance = target.Unit;
			Transform targetTransform = targetInstance != null ? targetInstance.EffectTarget : target.EffectTarget;
			Vector3 projectilePosition = originTransform != null ? originTransform.position : fromNode.EffectTarget.position;
			Quaternion projectileRotation = originTransform != null ? originTransform.rotation : Data.ProjectileObject.transform.rotation;

			// Temporarily disable the collider so we can fit our projectile in a tight space (used when starting beam projectiles).
			Owner.Collider.enabled = false;
            projectile = Instantiate(Data.ProjectileObject, projectilePosition, projectileRotation) as GameObject;

			if (projectile != null)
			{
				if (ProjectileCreated != null)
				{
					ProjectileCreated(this, projectile);
				}

				var settings = projectile.GetComponent<EffectSettings>();

				if (settings != null)
				{
					GameObject fauxTarget = GameObject.Find("FauxTarget") ?? new GameObject("FauxTarget");
					settings.IsHit = true;

					if (!ActivePerformData.IsHit)
					{
						var angle = UE.Random.Range(-90f, 90f) * Mathf.Deg2Rad;

						Vector3 dirVector = target.transform.position - fromNode.transform.position;
						dirVector.y = 0;
						dirVector.Normalize();
						float angleToTarget = Quaternion.LookRotation(dirVector).eulerAngles.y * Mathf.Deg2Rad;

						var angleStep = Mathf.PI / 8;

						// This is the fallback when no sweep ray finds a usable surface: a random
						// point within 2 units of the target.
						var newTargetPos = targetTransform.position + (UE.Random.onUnitSphere) * 2f;

						//Too hackish for my taste.. should make it in a more general way..
						for (int i = 0; i < 8; i++)
						{
							Vector3 rayDirV3 = new Vector3(Mathf.Cos(angleToTarget + angle), 0, Mathf.Sin(angleToTarget + angle)).normalized;
						
							angle += angleStep;
							if(angle > Mathf.PI / 2) angle -= Mathf.PI / 2;

							Ray ray = new Ray(projectile.transform.position, rayDirV3);
						
							RaycastHit rayHitInfo;
							if (!Arena.Raycast (ray, out rayHitInfo))
							{
								continue;
							}
							
							RaycastHit lineHit;
							// perform a second raycast to check if the 
							if (Physics.Linecast(projectile.transform.position, rayHitInfo.point, out lineHit, (int)settings.LayerMask))
							{
								if (lineHit.transform == rayHitInfo.transform)
								{
									newTargetPos = rayHitInfo.point;
									break;
								}
							}
							else
							{
								newTargetPos = rayHitInfo.point;
								break;
							}
						}

						fauxTarget.transform.position = newTargetPos;
						int mask = 1 << LayerMask.NameToLayer("AutoTransparency");
						settings.LayerMask |= mask;
						settings.IsHit = false;

						targetTransform = fauxTarget.transform;
					}

					settings.Target = targetTransform.gameObject;
					settings.MoveDistance = Vector3.Distance(projectile.transform.position, targetTransform.position);

					// Check if this is a miss and we need to destroy this projectile
					if (!ActivePerformData.IsHit)
					{
						settings.DeactivateAfterCollision = true;
						settings.DeactivateTimeDelay = 0f;
						if (Data.Type == ActionType.Vortex)
						{
							settings.MoveSpeed *= 2f;
						}
					}

					// Wait for the projectile to hit its target
					bool hit = false;

					settings.CollisionEnter += (object sender, CollisionInfo info)=>
					{
						hit = true;
					};

					// A projectile that never reports a collision releases the wait after 4
					// seconds, so the perform can't stall.
					float timeout = Time.time + 4f;
					while (!hit && Time.time < timeout)
					{
						yield return null;
					}

				}
				else
				{
					Debug.LogError(string.Format("No EffectSettings found for Projectile ({0})", this.name), this);
					Destroy(projectile);
				}

				if (ProjectileHit != null)
				{
					ProjectileHit(this, projectile);
				}
			}

			// This is re-enabled only after the wait above, so the owner has no collider for the
			// whole flight.
			Owner.Collider.enabled = true;
		}

		// Apply direct action effects to the target;
		// Special termination target action
		if (Data.HasTerminationTarget && terminationTarget != null)
		{
			if (Data.Pattern == ActionPattern.Single)
			{
				// Only the termination target is counted here. The termination branch of
				// StartPerform never adds the origin target.
				_activeTargets.Add(terminationTarget);
				OnImpact(effect, target, terminationTarget, projectile);
			}
			else // Multi-target pattern action
			{
				NavLocalDirection direction = target.GetDirectionTo(terminationTarget);

				int patternRange = effect.OverridePatternRange ? effect.PatternRange : Data.PatternRange;
				// The termination path steps patternRange - 1 nodes from the target. The regular
				// linear path further down steps the full patternRange. Example: with range 3, the
				// target plus 2 nodes here, the target plus 3 there.
				var terminationTargets = target.GetNeighboursInDirection(direction, patternRange - 1, NavLinkFlag.Walkable);
				terminationTargets.Insert(0, target);
				_activeTargets.UnionWith(terminationTargets);
				OnImpact(effect, fromNode, terminationTargets, projectile, direction);
			}
		}
		// Regular action handling
		else
		{
			switch (Data.Pattern)
			{
				case ActionPattern.Single:
				{
					OnImpact(effect, fromNode, target, projectile);
				} break;
				case ActionPattern.Adjacent:
				{
					int patternRange = effect.OverridePatternRange ? effect.PatternRange : Data.PatternRange;
					var terminationTargets = target.GetNeighboursInRange(patternRange, NavLinkFlag.Attackable);
					terminationTargets.Insert(0, target);
					_activeTargets.UnionWith(terminationTargets);
					OnImpact(effect, fromNode, terminationTargets, projectile);
				} break;
				case ActionPattern.Linear:
				case ActionPattern.Diagonal:
				case ActionPattern.LinearAndDiagonal:
				{
					NavLocalDirection direction = NavLocalDirection.None;
					if (Data.Pattern == ActionPattern.Linear || 
						Data.Pattern == ActionPattern.LinearAndDiagonal)
					{
						direction |= NavLocalDirection.ZPluss | NavLocalDirection.ZMinus | NavLocalDirection.XPluss | NavLocalDirection.XMinus;
					}
					if (Data.Pattern == ActionPattern.Diagonal || 
						Data.Pattern == ActionPattern.LinearAndDiagonal)
					{
						direction |= NavLocalDirection.ZPlussXPluss | NavLocalDirection.ZPlussXMinus | NavLocalDirection.ZMinusXPluss | NavLocalDirection.ZMinusXMinus;
					}
                    
                    int patternRange = effect.OverridePatternRange ? effect.PatternRange : Data.PatternRange;
					var terminationTargets = target.GetNeighboursInDirection(direction, patternRange, NavLinkFlag.Walkable);
					terminationTargets.Insert(0, target);
					_activeTargets.UnionWith(terminationTargets);
					OnImpact(effect, fromNode, terminationTargets, projectile);
				} break;
				case ActionPattern.Cone:
				{
					Vector3 targetForward = target.transform.position - fromNode.transform.position;
					targetForward.y = 0;
					targetForward.Normalize();
					// This is half the cone angle plus 2%. Example: ConeAngle 90 accepts creatures
					// up to 45.9 degrees either side. Only creature nodes are collected, and
					// distance is in world units, not grid steps.
					float angle = Data.ConeAngle * 0.51f;

					var creatures = GameInstance.Current.Creatures;
					var terminationTargets = new List<NavNode>();

					//closest first
					foreach (var creature in creatures)
					{
						// The target node is skipped here because it is inserted at index 0 below.
						if (creature.Node == target) continue;

						var dist = Vector3.Distance(target.transform.position, creature.transform.position);
						if(dist > Data.PatternRange) continue;

						Vector3 closeForward = creature.Node.transform.position - target.transform.position;
						closeForward.y = 0;
						closeForward.Normalize();
						if (Vector3.Angle(targetForward, closeForward) <= angle)
						{
							terminationTargets.Add(creature.Node);
						}
					}

					terminationTargets.Insert(0, target);
					_activeTargets.UnionWith(terminationTargets);
					OnImpact(effect, fromNode, terminationTargets, projectile);
				} break;
				case ActionPattern.Arena:
				{
					if (target.Arena != null)
					{
						var terminationTargets = target.Arena.Nodes;
						_activeTargets.UnionWith(terminationTargets);
						OnImpact(effect, fromNode, terminationTargets, projectile);
					}
					else
					{
						// With no arena there is no impact to remove the target from
						// _activeTargets. Removing it here is what lets the perform complete
						// instead of waiting forever.
						_activeTargets.Remove(target);
						if (_activeTargets.Count == 0)
						{
							OnPerformComplete();
						}
					}
				} break;
			}
		}
	}


	// Impacts the given targets
	private void OnImpact(ActionEffectData effect, NavNode fromNode, IEnumerable<NavNode> nodes, GameObject projectile, NavLocalDirection direction = NavLocalDirection.None)
	{
		foreach (var node in nodes)
		{
			OnImpact(effect, fromNode, node, projectile, direction);
		}
	}

	// Impacts a single target
	private void OnImpact(ActionEffectData effect, NavNode fromNode, NavNode node, GameObject projectile, NavLocalDirection direction = NavLocalDirection.None)
	{
		// Impacts that arrive after the perform has ended, such as a second target after a miss,
		// are ignored.
		if (State != ActionState.Performing) return;

		// A miss ends the whole perform on the first impact. No effects are applied to any target.
		if (!ActivePerformData.IsHit)
		{
			OnPerformComplete();
			return;
		}

		if (Data.HitVFX != null)
		{
			Instantiate(Data.HitVFX, node.transform.position, Quaternion.identity);
		}

		if (Data.SplashVFX != null)
		{
			var nodes = GetSplashNodes(node, effect);
			foreach (var n in nodes)
			{
				var go = Instantiate(Data.SplashVFX, n.EffectTarget.position, Quaternion.identity) as GameObject;
				if (go != null)
				{
					var settings = go.GetComponentInChildren<EffectSettings>();
					if (settings != null)
					{
						settings.Target = n.EffectTarget.gameObject;
					}
				}
			}
		}

		// Handle special actions on direct action target
		if (Data.Type == ActionType.Summon)
		{
			// If we are summoning, spawn the creature.
			_summonedCreature = GameController.Current.SpawnCreature(Data.SummonCreature, node, Player);
			if (_summonedCreature != null)
			{
				_summonedCreature.SummonedBy = this;

				// Apply any direct effects to the summon (like adding cards)
				ApplyEffect(effect, fromNode, node, ActivePerformData.Strength);

				// For monster card - special case
				// Give the summon its cards
				var monsterCard = Card as MonsterCard;
				if (monsterCard != null)
				{
					foreach (var card in monsterCard.AbilityCards)
					{
						_summonedCreature.AddAbility(card);
					}
				}
			}
		}
		else if (Data.Type == ActionType.Vortex)
		{
			// A vortex cast on the owner's own node uses the owner's facing; any other node uses
			// the direction from the owner to it.
			direction = node == Owner.Node ? Owner.ForwardDirection : Owner.Node.GetDirectionTo(node);
			var vortexData = new VortexData(effect, direction, ActivePerformData.Strength);
			var vortex = GameController.Current.SpawnVortex(vortexData, node, this, projectile);
			if (vortex != null)
			{
				ApplyEffect(effect, fromNode, node, ActivePerformData.Strength);
			}
		}
		else
		{
			// Determine duration
			ActionDuration duration = effect.OverrideDuration ? effect.Duration : Data.Duration;
			int effectInstanceDuration = 0;
			switch (duration)
			{
				case ActionDuration.Instant:
					{
						// Nothing to do
						effectInstanceDuration = 0;
						break;
					}
				case ActionDuration.Permanent:
					{
						// -1 marks a permanent instance. 0 (instant) makes ApplyEffect apply the
						// actions directly instead of creating an effect instance.
						effectInstanceDuration = -1;
						break;
					}
				case ActionDuration.Turns:
					{
						effectInstanceDuration = effect.OverrideDurationTime ? effect.DurationTime : Data.DurationTime;
						break;
					}
				case ActionDuration.Rounds:
					{
						int rounds = effect.OverrideDurationTime ? effect.DurationTime : Data.DurationTime;
						// A round is two turns, so 3 rounds last 6 turns.
						effectInstanceDuration = (2 * rounds);
						break;
					}
			} // switch (action.Duration)

			// Apply the effects to the direct target
			ApplyEffect(effect, fromNode, node, ActivePerformData.Strength, effectInstanceDuration, direction);
		}

		//Check chain reactions
		var chainReactionDistance = effect.OverrideChainReactionRange ? effect.ChainReactionRange : Data.ChainReactionDistance;
		if (chainReactionDistance > 0)
		{
			// This set is created with the first impacted node and cleared in OnPerformComplete.
			// It lives across chained impacts so no node is chained to twice in one perform.
			if (_chainReactionNodes == null)
			{
				_chainReactionNodes = new HashSet<NavNode>() { node };
			}

			var creatures = GameInstance.Current.Creatures;
			// Creatures are sorted by grid distance from the impact, so the first one beyond the
			// range ends the search.
			creatures = creatures.OrderBy(c => node.DistanceTo(c.Node)).ToList();
			foreach (var creature in creatures)
			{
				if (_chainReactionNodes.Contains(creature.Node)) continue;
				if (node.DistanceTo(creature.Node) > chainReactionDistance) break;
				if (IsValidTarget(creature, node))
				{
					_chainReactionNodes.Add(creature.Node);
					StartPerform(effect, node, creature.Node);
					// Unfortunately this kinda limits it to one hit - but since the triggering spell is the only source right now IE BladeStorm - we're ok
					break;
				}
			}
		}

		// Check if the perform is completed, and fire event
		_activeTargets.Remove(node);
		if (_activeTargets.Count == 0)
		{
			OnPerformComplete();
		}
	}
	
	public List<NavNode> GetSplashNodes(NavNode fromNode, int range = -1)
	{
		// A range of -1 means use SplashRange. Zero or less yields no splash nodes.
		int splashRange = range == -1 ? SplashRange : range;
		if (splashRange > 0)
		{
			var nodes = fromNode.GetNeighboursInRange(splashRange, NavNodeType.None);
			// If we are in the arena, restrict to the nodes to that arena
			if (Arena.Active != null)
			{
				// Inside an active arena, splash never leaves it; null neighbours are dropped too.
				nodes.RemoveAll((n) => n == null || !Arena.Active.IsInArena(n));
			}
			return nodes;
		}

		// Always returns empty array, i.e. no splash area
		return new List<NavNode>();
	}

	public List<NavNode> GetSplashNodes(NavNode fromNode, ActionEffectData effect)
	{
		var nodes = GetSplashNodes(fromNode, effect.OverrideSplashRange ? effect.SplashRange : -1);
		return nodes.Where((n) => effect.SplashActions.Any(effectAction => effectAction.CanApply(this, n))).ToList();
	}

	public List<NavNode> GetPatternNodes(NavNode fromNode, ActionEffectData effect = null)
	{
		if (effect == null) effect = Data.Effect;

		List<NavNode> nodes;
		switch (Data.Pattern)
		{
			case ActionPattern.Adjacent:
				int pattenRange = effect.OverridePatternRange ? effect.PatternRange : Data.PatternRange;
				nodes = fromNode.GetNeighboursInRange(pattenRange, NavNodeType.None);
				break;
			case ActionPattern.Arena:
				if (fromNode.Arena != null)
				{
					nodes = fromNode.Arena.Nodes;
				}
				else
				{
					nodes = new List<NavNode>();
				}
				break;
			default:
				// Only the Adjacent and Arena patterns have pattern nodes.
				return new List<NavNode>();
		}

		return nodes.Where((n) => effect.DirectActions.Any(effectAction => effectAction.CanApply(this, n))).ToList();
	}

	// Called when performing the action has completed
	private void OnPerformComplete()
	{
		_activeTargets.Clear();
		_chainReactionNodes = null;
		Owner.OnActionPerformed(ActivePerformData);

		// Start action cooldown 
		if (IsScroll || Data.CooldownTime < 0)
		{
			// A scroll or a negative cooldown stays in Cooldown for good; the action is removed
			// and destroyed below.
			State = ActionState.Cooldown;
		}
		else if (_summonedCreature != null)
		{
			State = ActionState.Cooldown;
			// While a summon lives, the action stays in Cooldown. OnSummonedCreatureKilled makes
			// it Ready again.
			_summonedCreature.Killed += OnSummonedCreatureKilled;
		}
		else if (ReadyInTurns > 0)
		{
			State = ActionState.Cooldown;
			// OnTurnStarted unsubscribes itself once ReadyInTurns reaches 0.
			GameController.Current.TurnStarted += OnTurnStarted;
		}
		else
		{
			State = ActionState.Ready;
		}


		// Call complete method
		if (PerformComplete != null) PerformComplete(this, ActivePerformData);

		// Only targets at exactly 0 hitpoints count as kills.
		bool anyDied = ActivePerformData.TargetCreatures.Any(target => target != null && target.Hitpoints == 0);
		if (anyDied)
		{
			if (HasModifier(ActionModifier.PowerGainOnKill))
			{
				int amount = GetModifierValue(ActionModifier.PowerGainOnKill);
				Player.AddPower(amount);
			}
			if (HasModifier(ActionModifier.RegenerateOnKill))
			{
				int amount = GetModifierValue(ActionModifier.RegenerateOnKill);
				Owner.ApplyHealing(amount);
			}
		}

		// An action the owner received from another creature with SpellLeeching is spent after one
		// use, like a scroll, unless the owner is a monster or the action uses Direct targeting.
		bool hasLeeching = ActivePerformData.OriginCreature != null && 
							ActivePerformData.OriginCreature != Owner &&
							ActivePerformData.OriginCreature.HasModifier (CreatureModifier.SpellLeeching) &&
							Owner.Type != CreatureType.Monster &&
							!Data.Targeting.IsSet (ActionTargeting.Direct);

		// Reset the perform data, can't do this in the perform coroutine since we don't wait for full action
		ActivePerformData = null;

		// track these only for the local player
		if (Player.IsLocalHuman)
		{
			// Analytics events are sent only for the local human player.
			string action_id = string.Format ("Gameplay:Action:Performed:{0}", ItemID);
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent (action_id);
		}

		// Scrolls always die after 1 use
		if (IsScroll || Data.CooldownTime < 0 || hasLeeching)
		{
			if (IsScroll && Player.IsLocalHuman)	
			{	//remove scroll from inventory
				Game.Inventory.RemoveCard(Card);
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.Sink, "Scrolls", 1, "perform", string.Format("SCROLL_{0}", Data.ID));
			}			
			GameInstance.Current.RunCommand(() => 
			                                {
				Owner.RemoveAction(this, true);	}, 1f, 0f);
			GameInstance.Current.RunCommand (() => {
				Destroy (gameObject);
			}, 0, 0);
		}
	}

	private void ApplyEffect(ActionEffectData effect, NavNode fromNode, NavNode target, int strength, int duration = 0, NavLocalDirection direction = 0)
	{
		// The effect is copied so the shared definition is never mutated. Each splash node below
		// gets its own copy. A copy is destroyed here only when no instance was created from it.
		effect = new ActionEffectData(effect);

		// Any non-zero duration, including -1, creates an effect instance, but only on targets
		// matching EffectInstanceTargets. Everything else gets the direct and splash actions
		// applied immediately.
		if (duration != 0 && IsValidTarget(target, Data.EffectInstanceTargets))
		{
			ActionEffectInstance inst = effect.CreateInstance(this, target, strength, duration, direction.ToRotation().eulerAngles + Vector3.up * 90, false);
			if (inst == null)
			{
				effect.Destroy();
			}
			else
			{
				// Apply effect instance to any splash targets;
				var splashNodes = GetSplashNodes(target, effect);
				foreach (var n in splashNodes)
				{
					var eff = new ActionEffectData(effect);
					inst = eff.CreateInstance(this, n, strength, duration, direction.ToRotation().eulerAngles + Vector3.up * 90, true);
					if (inst == null)
					{
						eff.Destroy();
					}
				}
			}
		}
		else
		{
			var args = new EffectActionArgs
			{
				Player = Player,
				ActionType = Data.Type,
				DamageType = Data.DamageType,
				IgnoreDefense = Data.HasModifier(ActionModifier.IgnoreDefense),
				Creature = Owner,
				Target = target,
				FromNode = fromNode,
				Strength = strength,
				Source = this,
				ActionData = Data
			};

			effect.ApplyDirectActions(args);

			var splashNodes = GetSplashNodes(target, effect);
			foreach (var n in splashNodes)
			{
				// The same args object is reused for every splash node; only Target changes.
				args.Target = n;
				effect.ApplySplashActions(args);
			}

			effect.Destroy();
		}
	}

	// Indicates whether an unit could be the target of the specified target in this node.
	private bool IsValidTarget(NavNode target, ActionTargets mask)
	{
		// If node has another type of object behind it blocking it's visibility, 
		// it can't be a valid target.
		if (target == null || !target.IsVisibleLogic)
		{
			return false;
		}

		// Action self only?
		if (target.Unit == Owner && mask.IsSet(ActionTargets.Self))
		{
			return true;
		}

		// Must be a normal type node if empty tile is enabled
		if (target.Object == null && mask.IsSet(ActionTargets.EmptyTile))
		{
			// An empty tile with EmptyTile set is decided here by node type alone.
			return NavNodeType.Normal.IsSet(target.Type);
		}

		// If there is a unit behind on this node check to see if we can target it
		CreatureInstance creature = target.Creature;
		if (creature != null)
		{
			if (creature.Hitpoints <= 0 && !mask.IsSet(ActionTargets.KilledUnit))
			{
				return false;
			}

			if (creature.HasModifier(CreatureModifier.CloakOfShadow))
			{
				return false;
			}

			if (creature == Owner)
			{
				return mask.IsSet(ActionTargets.Self);
			}

			// perform the split below based on whether we are allied with the unit.
			bool areEnemies = creature.Player != Player;
			if (areEnemies)
			{
				if (creature.IsMonster)
				{
					return mask.IsSet(ActionTargets.EnemyMonster);
				}
				if (creature.IsWizard)
				{
					return mask.IsSet(ActionTargets.EnemyWizard);
				}
				if (creature.IsSpellcaster)
				{
					return mask.IsSet(ActionTargets.EnemySpellcaster);
				}
			}
			else
			{
				if (creature.IsMonster)
				{
					return mask.IsSet(ActionTargets.AlliedMonster);
				}
				if (creature.IsWizard)
				{
					return mask.IsSet(ActionTargets.AlliedWizard);
				}
				if (creature.IsSpellcaster)
				{
					return mask.IsSet(ActionTargets.AlliedSpellcaster);
				}

			}
		} // if (unit != null)

		// If there is a vortex on this node check to see if we can target it
		if (target.Unit is VortexInstance)
		{
			return mask.IsSet(ActionTargets.Vortex);
		}

		// If there is an arcane fulcrum on this node check to see if we can target it
		if (target.ArcaneFulcrum != null)
		{
			return mask.IsSet(ActionTargets.ArcaneFulcrum);
		}

		// If we haven't target any valid units return false
		return false;
	}

	private void OnSummonedCreatureKilled(UnitInstance unit)
	{
		State = ActionState.Ready;
		_summonedCreature = null;
	}
	
	private void OnTurnStarted(GameController gameController)
	{
		if (ReadyInTurns == 0) 
		{
			State = ActionState.Ready;
			gameController.TurnStarted -= OnTurnStarted;
		}
	}

	private bool IsValidTarget(NavNode target, NavNode from, ActionTargets mask)
	{
		if (target == null || !target.IsVisibleLogic)
		{
			return false;
		}

		// Check if it's a self-targeting action and the target is the unit
		if (Data.Targeting.IsSet(ActionTargeting.Local))
		{
			// Self-targeted local actions pass without any range or line-of-sight check.
			if (target == from || target.Unit == Owner)
			{
				if (mask.IsSet(ActionTargets.Self))
				{
					return true;
				}
			}
		}

		// Check if we can target the specified target
		if(IsValidTarget(target, mask))
		{
			return IsValidTargeting(target, from);
		}

		return false;
	}

	private bool IsValidTargeting(NavNode target, NavNode from)
	{
		if (target == null || from == null)
		{
			return false;
		}

		// Free target types can be anywhere
		if (Data.Targeting.IsSet(ActionTargeting.Free))
		{
			return true;
		}

		// Local type target types can only target themselves
		if (Data.Targeting.IsSet(ActionTargeting.Local) && from.Unit == Owner)
		{
			return true;
		}

		// Direct action type creatures can perform their action on any adjacent node
		// including the node they occupy
		if (Data.Targeting.IsSet(ActionTargeting.Direct))
		{
			NavNode.NavLink link = from.GetLinkWith(target);
			if (link != null && link.Flag.IsSet(NavLinkFlag.Attackable))
			{
				return true;
			}
		}

		// Line of Sight action type creatures can perform their action in a a range around
		// themselves, disturbed by walls preventing visibility (smartly checked by the
		// raytrace algorithm)
		if (Data.Targeting.IsSet(ActionTargeting.LOS))
		{
			return LOSRayCast(from, target) == target;
		}

		return false;
	}

	private NavNode LOSRayCast(NavNode from, NavNode target, float distance = float.PositiveInfinity)
	{
		int origNodeLayer = 0;
       	if (Owner.Collider != null)
       	{
			origNodeLayer = Owner.Collider.gameObject.layer;
           	// The owner's collider sits on layer 2 only for this cast and is put back below. The
           	// restore must stay after the raycast.
           	Owner.Collider.gameObject.layer = 2;
		}

		// fire the ray from above the center of the origin unit
		Vector3 fromPos = from.transform.position;
		if (Owner.CapsuleCollider != null)
		{
			// The ray starts at 90% of the owner's scaled capsule height. It aims at the target
			// unit's capsule centre, or at the node when there is no unit.
			float offset = Owner.CapsuleCollider.transform.localScale.y * Owner.CapsuleCollider.height * 0.9f;
			fromPos += Vector3.up * offset;
		}

        Vector3 targetPos = target.transform.position;
        if(target.Unit != null && target.Unit.CapsuleCollider != null) {
            targetPos = target.Unit.CapsuleCollider.transform.TransformPoint(target.Unit.CapsuleCollider.center);
        }

		Vector3 direction = (targetPos - fromPos).normalized;

		Ray ray = new Ray(fromPos, direction);
        RaycastHit hit;
        NavNode rayCastHit = null;

        // With no hit the result is null, so the LOS test fails. It passes only when the first
        // thing hit resolves to the target node.
        if (Physics.Raycast(ray, out hit, distance))
        {
            if(target.Unit != null) {
                var creature = hit.collider.GetComponentInParent<CreatureInstance>();
				rayCastHit = creature != null ? creature.Node : null;
			}
			else {
				rayCastHit = hit.collider.GetComponent<NavNode>();
			}
		}

		// put back the original layer
		if (Owner.Collider != null)
		{
			Owner.Collider.gameObject.layer = origNodeLayer;
		}

		return rayCastHit;
	}

	public override void Awake()
	{
		// These collections are created before base.Awake and are needed by both Init overloads.
		_activeTargets = new HashSet<NavNode>();
		_modifiers = new Dictionary<ActionModifier, int>();
		base.Awake();
	}

	public override void OnDestroy()
	{
		if (_summonedCreature != null)
		{
			_summonedCreature.Killed -= OnSummonedCreatureKilled;
		}

		// C# ignores removing a handler that was never added, so both unsubscribes are
		// unconditional within their null checks.
		if (GameController.Current != null)
		{
			GameController.Current.TurnStarted -= OnTurnStarted;
		}
		
		if (Owner != null)
		{
			Owner.RemoveAction(this, false);
		}

		base.OnDestroy();
	}

	private ActionTargets GetSplashTargets(ActionEffectData effect)
	{
		ActionTargets targets = Data.Targets;
		int splashRange = effect.OverrideSplashRange ? effect.SplashRange : Data.SplashRange;
		// Ignore if this action does not have a splash range ((default action or single target)
		// or no splash action or no splash action has Override set
		if (splashRange <= 0 || 
		    effect.SplashActions.Count == 0 || 
		    effect.SplashActions.All(eff => !eff.OverrideTargets))
		{
			return targets;
		}

		if (effect.SplashActions.Count == 1)
		{
			return effect.SplashActions[0].Targets;
		}

		ActionTargets[] subTargets = new ActionTargets[effect.SplashActions.Count];
		for (int i = 0; i < subTargets.Length; i++)
		{
			subTargets[i] = effect.SplashActions[i].OverrideTargets ?  effect.SplashActions[i].Targets : Data.Targets;
		}

		// Reset targets and AND the tests together
		targets = subTargets[0];
		for (int i = 1; i < subTargets.Length; i++)
		{
			targets &= subTargets[i];
		}

		return targets;
	}
	#endregion

	#region Perform
	/// <summary>
	/// Performs the action: pays its cost, rolls the die (a 1 fumbles, a 6 is unstoppable), starts its cooldown,
	/// animates the owner and applies the effects; ends when the perform has completed.
	/// </summary>
	public IEnumerator Perform(ActionPerformData performData)
	{
		// Bailing out here pays no cost and leaves the state untouched.
		if (performData == null || performData.OriginTarget == null || Owner == null || State != ActionState.Ready || Owner.State == UnitState.Killed)
		{
			yield break;
		}

		performData.Action = this;
		if (performData.StartNode == null) performData.StartNode = Owner.Node;
		if (performData.FromNode == null) performData.FromNode = Owner.Node;

		// Pay the cost in the action's currency
		if (Player != null && !Player.UseCurrency(Cost, Data.CostCurrency))
		{
			yield break;
		}

		// Roll the die: it selects the effect (fumble, normal, unstoppable) and adds to the strength
		performData.SetDice(Data.EffectRequiresDieRoll ? Dice.D6() : 0);
		performData.SetTarget(performData.OriginTarget);

		// Start the cooldown, counted in the owner's turns (a round is two turns)
		int cooldown = performData.Effect != null && performData.Effect.OverrideCooldownTime ? performData.Effect.CooldownTime : Data.CooldownTime;
		if (cooldown > 0 && GameController.Current != null)
		{
			// The cooldown is read after SetDice because the roll selects performData.Effect,
			// which may override it. Worked example: cooldown 2 performed on turn 10 gives ready
			// on turn 14. A cooldown of 0 or less leaves _readyInTurn unchanged.
			_readyInTurn = GameController.Current.CurrentTurn + 2 * cooldown;
		}

		// ActivePerformData is set before State so StateChanged listeners can read it. OnImpact
		// only proceeds while State is Performing.
		ActivePerformData = performData;
		State = ActionState.Performing;
		if (Owner.Animator != null)
		{
			Owner.OnPerformingAction(performData, () => StartPerform(performData));
		}
		else
		{
			Owner.ActiveAction = this;
			StartPerform(performData);
		}

		// OnPerformComplete clears the active perform data
		while (ActivePerformData == performData)
		{
			yield return null;
		}
	}

	/// <summary>
	/// The lowest die roll with which the action hits the creature, and the damage range of the hitting rolls.
	/// </summary>
	public int GetHitDice(CreatureInstance target, out int minDamage, out int maxDamage)
	{
		return GUIUtil.GetHitDice(this, target, out minDamage, out maxDamage);
	}

	/// <summary>
	/// Whether the action can be performed now, is ready but not affordable, or is cooling down.
	/// </summary>
	public ActionStatus GetStatus()
	{
		return GUIUtil.GetStatus(this);
	}
	#endregion
}
