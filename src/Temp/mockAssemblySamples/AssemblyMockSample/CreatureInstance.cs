/*
 * Represents one creature on the battle grid. It tracks hitpoints, a shield, attributes stored as
 * offsets from its CreatureData, and stacked modifiers mirrored into a bitmask that HasModifier
 * reads. It also owns lists of actions, passive actions, magic items and auras. A creature is set
 * up either fresh from CreatureData or restored from an IOCreatureInstance, and both paths end in
 * OnInitialized, which builds the model and finds the animator. An action runs through
 * OnPerformingAction and OnActionPerformed, then OnAttacked on the attacker and OnDefended on each
 * target; these fire passive actions and retaliation through GameInstance.Current.RunCommand.
 * Movement walks a spline in MoveRoutine and reports each reached node to OnMovedToNode, and
 * Update polls fog-of-war visibility every frame to switch layers and the ghost object.
 */
using Fabric;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Lifecycle order matters: Awake allocates every collection, one of the Init overloads must run
/// before Start, and Start disables the component if Data is still null.
/// </summary>
public class CreatureInstance : UnitInstance
{
	/// <summary>
	/// The MaxHitpoints setter clamps to the same value, 30, written as a literal.
	/// </summary>
	public const int MAX_HITPOINTS = 30;
	/// <summary>
	/// The Shield setter clamps to this value, 5, written as a literal.
	/// </summary>
	public const int MAX_SHIELD = 5;
	/// <summary>
	/// Fall multiplies the rounded height drop by this factor, 1, so one unit of drop costs one
	/// hitpoint.
	/// </summary>
	public const int FALL_DAMAGE_PER_UNIT = 1;
	/// <summary>
	/// CanLookAt compares the yaw difference against this value, 80, written as a literal.
	/// </summary>
	public const float MAX_LOOK_ANGLE = 80f;
	/// <summary>
	/// MoveSpeed returns this value, 3.
	/// </summary>
	public const float CHARACTER_MOVE_SPEED = 3f;
	public const float CHARACTER_ROTATION_SPEED = 5f;
	/// <summary>
	/// OnPlayerTurnStarted destroys a killed creature once NrOfRoundsKilled reaches this count, 3.
	/// </summary>
	public const int KILLED_WIZARD_REMAIN_ROUNDS = 3;
	/// <summary>
	/// UpdateMoveNodes uses this range, 10, for the walkable search outside an arena.
	/// </summary>
	public const int SPEED_OUTSIDE_ARENA = 10;
	public const int VIEW_DISTANCE = 3;
	/// <summary>
	/// Init, SetHitpoints and the MaxHitpoints setter write this field directly, which skips the
	/// clamp and the HitpointsChanged event in the Hitpoints setter.
	/// </summary>
	private int _hitpoints;

	private int _shield;

	/// <summary>
	/// Maps each modifier to a stacked value. RemoveModifier(mod, value) can drive a value to zero
	/// or below without removing the entry.
	/// </summary>
	private Dictionary<CreatureModifier, int> _modifiers;

	private List<ActionInstance> _actions;

	private List<PassiveActionInstance> _passiveActions;

	private List<ActionInstance> _magicItems;

	private GameObject _modelInstance;

	/// <summary>
	/// Holds the visibility that Update last acted on. Start stores the inverse of the current
	/// value, so the first Update always fires one visible or hidden callback.
	/// </summary>
	private bool _lastVisibleFogOfWar;

	/// <summary>
	/// Stays null until SetMoveNodes first runs. MoveNodes hides this field behind its own checks.
	/// </summary>
	private List<NavNode> _moveNodes;

	private GameObject _ownershipIndicator;

	private int _maxHitpoints;

	private List<AuraInstance> _auras;

	private GameObject _ghostObject;

	/// <summary>
	/// Handle to a pending asynchronous neighbour search. UpdateMoveNodes cancels it before
	/// starting a new one, and SetMoveNodes clears it when the result arrives.
	/// </summary>
	private NavGridUpdater.UpdaterReference _moveNodesUpdaterRef;

	/// <summary>
	/// Holds one bit per active modifier. A non-toggle modifier counts as active while it has any
	/// entry in _modifiers; a toggle modifier counts only while its value is above zero.
	/// HasModifier reads only this mask, so every change to _modifiers must be followed by
	/// OnModifierChanged or by a full rebuild as in Init.
	/// </summary>
	private long _modifiersMask;

	private CreatureInstance _boundBy;
	public event Action<CreatureInstance, ActionPerformData> PerformingAction;

	public event Action<CreatureInstance, ActionPerformData> ActionPerformed;

	public event Action<CreatureInstance, ActionPerformData> Attacked;

	public event Action<CreatureInstance, ActionPerformData> Defended;

	public event Action<CreatureInstance, CreatureModifier> ModifierChanged;

	/// <summary>
	/// Raised only by the Hitpoints setter, with the new clamped value. Direct writes to _hitpoints
	/// do not raise it.
	/// </summary>
	public event Action<CreatureInstance, int> HitpointsChanged;

	public event Action<CreatureInstance, int> Damaged;

	public event Action<CreatureInstance, int> Healed;

	public event Action<CreatureInstance, int> ShieldChanged;

	public event Action<CreatureInstance, int> Revived;

	/// <summary>
	/// The int is the requested change as computed by each setter, not necessarily the change in
	/// the clamped value.
	/// </summary>
	public event Action<CreatureInstance, CreatureAttribute, int> AttributeChanged;

	public event Action<CreatureInstance> MoveNodesChanged;

	public event Action<CreatureInstance> BecameVisibleFoW;

	public event Action<CreatureInstance> BecameHiddenFoW;

	public event Action<CreatureInstance, ArcaneFulcrumInstance> ArcaneFulcrumEntered;

	public event Action<CreatureInstance, ArcaneFulcrumInstance> ArcaneFulcrumLeft;

	/// <summary>
	/// Receives the node the creature was pushed from; the current Node is already the destination.
	/// </summary>
	public event Action<CreatureInstance, NavNode> Pushed;

	public event Action<CreatureInstance> Regenerated;

	public event Action<CreatureInstance, CreatureInstance> BoundByChanged;

	/// <summary>
	/// Receives the node the creature stood on before the teleport.
	/// </summary>
	public event Action<CreatureInstance, NavNode> Teleported;

	public event Action<CreatureInstance> ActionsChanged;

	public override PlayerInstance Player
	{
		get; set;
	}

	/// <summary>
	/// Every creature can use walkable links; flying adds flyable links.
	/// </summary>
	public override NavLinkFlag MoveFlag
	{
		get
		{
			NavLinkFlag navLinkFlag = NavLinkFlag.Walkable;
			if (IsFlying)
			{
				navLinkFlag |= NavLinkFlag.Flyable;
			}
			return navLinkFlag;
		}
	}

	/// <summary>
	/// Builds the node-type set passed to the asynchronous neighbour search in UpdateMoveNodes. A
	/// wizard outside an active arena gets ArcaneFulcrum added, and a flyer gets Obstacle added.
	/// </summary>
	public override NavNodeType MoveNodeType
	{
		get
		{
			NavNodeType navNodeType = NavNodeType.Normal;
			if (IsWizard && !Arena.IsActive)
			{
				navNodeType |= NavNodeType.ArcaneFulcrum;
			}
			if (IsFlying)
			{
				navNodeType |= NavNodeType.Obstacle;
			}
			return navNodeType;
		}
	}

	public override bool IsFlying => HasModifier(CreatureModifier.Flying);

	public override float MoveSpeed => 3f;

	/// <summary>
	/// Searches the model's children on every call and returns null before the model exists.
	/// </summary>
	public override Collider Collider
	{
		get
		{
			if (_modelInstance != null)
			{
				return _modelInstance.GetComponentInChildren<Collider>();
			}
			return null;
		}
	}

	public CreatureData Data
	{
		get; private set;
	}

	public CreatureType Type => Data.Type;

	public bool IsMonster => Type == CreatureType.Monster;

	public bool IsWizard => Type == CreatureType.Wizard;

	public bool IsSpellcaster => Type == CreatureType.Spellcaster;

	public ActionInstance SummonedBy
	{
		get; set;
	}

	/// <summary>
	/// Returns 0 when there is no summoner; BoundByInstanceID and the action ID properties follow
	/// the same convention.
	/// </summary>
	public int SummonedByInstanceID
	{
		get
		{
			if (SummonedBy != null)
			{
				return SummonedBy.InstanceID;
			}
			return 0;
		}
	}

	public CreatureInstance TransformedForm
	{
		get; set;
	}

	public ActionInstance DefaultAction
	{
		get; private set;
	}

	public int DefaultActionInstanceID
	{
		get
		{
			if (DefaultAction != null)
			{
				return DefaultAction.InstanceID;
			}
			return 0;
		}
	}

	public ActionInstance GrandMagicAction
	{
		get; private set;
	}

	public int GrandMagicActionInstanceID
	{
		get
		{
			if (GrandMagicAction != null)
			{
				return GrandMagicAction.InstanceID;
			}
			return 0;
		}
	}

	/// <summary>
	/// The setter clamps to the range 0 to MaxHitpoints and raises HitpointsChanged only on a real
	/// change. For example, with a maximum of 10, setting 14 stores 10, and setting -3 stores 0.
	/// </summary>
	public int Hitpoints
	{
		get
		{
			return _hitpoints;
		}
		private set
		{
			value = Mathf.Clamp(value, 0, MaxHitpoints);
			if (_hitpoints != value)
			{
				_hitpoints = value;
				if (this.HitpointsChanged != null)
				{
					this.HitpointsChanged(this, _hitpoints);
				}
			}
		}
	}

	/// <summary>
	/// The setter clamps to the range 0 to 30 and reports the clamped delta. For example, a maximum
	/// of 28 set to 33 becomes 30 with delta 2. Lowering the maximum trims current hitpoints
	/// silently, without HitpointsChanged.
	/// </summary>
	public int MaxHitpoints
	{
		get
		{
			return _maxHitpoints;
		}
		set
		{
			int clamped = Mathf.Clamp(value, 0, 30);
			if (_maxHitpoints != clamped)
			{
				int delta = clamped - _maxHitpoints;
				_maxHitpoints = clamped;
				if (_hitpoints > _maxHitpoints)
				{
					_hitpoints = _maxHitpoints;
				}
				if (this.AttributeChanged != null)
				{
					this.AttributeChanged(this, CreatureAttribute.Hitpoints, delta);
				}
			}
		}
	}

	/// <summary>
	/// Clamps to the range 0 to 5 and raises ShieldChanged only when the stored value changes.
	/// </summary>
	public int Shield
	{
		get
		{
			return _shield;
		}
		set
		{
			int clamped = Mathf.Clamp(value, 0, 5);
			if (_shield != clamped)
			{
				_shield = clamped;
				if (this.ShieldChanged != null)
				{
					this.ShieldChanged(this, _shield);
				}
			}
		}
	}

	/// <summary>
	/// The Mod properties hold unclamped offsets from the CreatureData base values. The matching
	/// attribute getters add the offset to the base value and clamp the sum.
	/// </summary>
	public int SkillMod
	{
		get; private set;
	}

	public int SpeedMod
	{
		get; private set;
	}

	public int DexterityMod
	{
		get; private set;
	}

	public int ToughnessMod
	{
		get; private set;
	}

	public int WillpowerMod
	{
		get; private set;
	}

	/// <summary>
	/// The getter clamps the sum to the range 1 to 8. In the setter, delta comes from the requested
	/// value: with base 4 and a current Speed of 4, setting 10 stores SpeedMod 6 and reports 6,
	/// while Speed reads 8. Move nodes are recomputed only when the clamped value actually changes.
	/// </summary>
	public int Speed
	{
		get
		{
			return Mathf.Clamp(Data.Speed + SpeedMod, 1, 8);
		}
		set
		{
			// Captures the clamped value before SpeedMod changes, so the recompute test below
			// compares old and new visible speed.
			int speed = Speed;
			int delta = value - Speed;
			SpeedMod = value - Data.Speed;
			if (this.AttributeChanged != null)
			{
				this.AttributeChanged(this, CreatureAttribute.Speed, delta);
			}
			if (speed != Speed)
			{
				UpdateMoveNodes();
			}
		}
	}

	/// <summary>
	/// Same pattern as Speed, clamped to the range 1 to 8, with no move-node refresh.
	/// </summary>
	public int Dexterity
	{
		get
		{
			return Mathf.Clamp(Data.Dexterity + DexterityMod, 1, 8);
		}
		set
		{
			int delta = value - Dexterity;
			DexterityMod = value - Data.Dexterity;
			if (this.AttributeChanged != null)
			{
				this.AttributeChanged(this, CreatureAttribute.Dexterity, delta);
			}
		}
	}

	public int Toughness
	{
		get
		{
			return Mathf.Clamp(Data.Toughness + ToughnessMod, 1, 8);
		}
		set
		{
			int delta = value - Toughness;
			ToughnessMod = value - Data.Toughness;
			if (this.AttributeChanged != null)
			{
				this.AttributeChanged(this, CreatureAttribute.Toughness, delta);
			}
		}
	}

	public int Willpower
	{
		get
		{
			return Mathf.Clamp(Data.Willpower + WillpowerMod, 1, 8);
		}
		set
		{
			int delta = value - Willpower;
			WillpowerMod = value - Data.Willpower;
			if (this.AttributeChanged != null)
			{
				this.AttributeChanged(this, CreatureAttribute.Willpower, delta);
			}
		}
	}

	/// <summary>
	/// Unlike the other attributes, Skill is clamped to the range -6 to 6, so it can be negative.
	/// </summary>
	public int Skill
	{
		get
		{
			return Mathf.Clamp(Data.Skill + SkillMod, -6, 6);
		}
		set
		{
			int delta = value - Skill;
			SkillMod = value - Data.Skill;
			if (this.AttributeChanged != null)
			{
				this.AttributeChanged(this, CreatureAttribute.Skill, delta);
			}
		}
	}

	/// <summary>
	/// These wrappers are read-only views over the live lists, so later adds and removes show
	/// through them.
	/// </summary>
	public ReadOnlyCollection<ActionInstance> Actions => _actions.AsReadOnly();

	public ReadOnlyCollection<PassiveActionInstance> PassiveActions => _passiveActions.AsReadOnly();

	public ReadOnlyCollection<ActionInstance> MagicItems => _magicItems.AsReadOnly();

	/// <summary>
	/// Returns a fresh copy, so edits to it change neither the creature nor the mask.
	/// </summary>
	public Dictionary<CreatureModifier, int> Modifiers => new Dictionary<CreatureModifier, int>(_modifiers);

	public bool HasMoved
	{
		get; private set;
	}

	/// <summary>
	/// Zero once the creature has moved this turn or while Terror is active; otherwise the clamped
	/// Speed.
	/// </summary>
	public int MoveRange
	{
		get
		{
			if (HasMoved || HasModifier(CreatureModifier.Terror))
			{
				return 0;
			}
			return Speed;
		}
	}

	public int ActionCount
	{
		get; private set;
	}

	public CreatureAnimator Animator
	{
		get; private set;
	}

	public ActionInstance ActiveAction
	{
		get; set;
	}

	public Transform LookAtTarget
	{
		get; private set;
	}

	public bool IsRotating
	{
		get; private set;
	}

	/// <summary>
	/// A creature owned by the local human is always visible. An enemy creature is visible only
	/// when the fog tile under it is Visible for that player. The result is false when neither
	/// player is the local human, or when no FoWManager or tile is found.
	/// </summary>
	public bool IsVisibleLocalHuman
	{
		get
		{
			if (Player.IsLocalHuman)
			{
				return true;
			}
			PlayerInstance enemyPlayer = Player.EnemyPlayer;
			if (enemyPlayer.IsLocalHuman)
			{
				FoWManager foWManager = FoWManager.FindInstance();
				if (foWManager != null)
				{
					FoWTileInfo tileFromWorldPosition = foWManager.GetTileFromWorldPosition(base.transform.position);
					if (tileFromWorldPosition != null)
					{
						return tileFromWorldPosition.GetTileState(enemyPlayer.ID) == FoWTileState.Visible;
					}
				}
			}
			return false;
		}
	}

	public bool IsVisibleCurrentPlayer
	{
		get
		{
			if (Node != null)
			{
				return Node.IsVisibleLogic;
			}
			return false;
		}
	}

	/// <summary>
	/// The blocked cases return a new empty list. Otherwise callers receive the cached list itself,
	/// not a copy.
	/// </summary>
	public List<NavNode> MoveNodes
	{
		get
		{
			if (HasMoved || HasModifier(CreatureModifier.Terror) || _moveNodes == null)
			{
				return new List<NavNode>();
			}
			return _moveNodes;
		}
	}

	/// <summary>
	/// Loaded lazily from Resources at "VFX/OwnershipIndicator" and parented to the creature. It
	/// stays null, and is retried on the next access, if the resource is missing.
	/// </summary>
	public GameObject OwnershipIndicator
	{
		get
		{
			if (_ownershipIndicator == null)
			{
				GameObject gameObject = Resources.Load("VFX/OwnershipIndicator", typeof(GameObject)) as GameObject;
				if (gameObject != null)
				{
					_ownershipIndicator = (UnityEngine.Object.Instantiate(gameObject, base.transform.position, gameObject.transform.rotation) as GameObject);
					if (_ownershipIndicator != null)
					{
						_ownershipIndicator.transform.parent = base.transform;
					}
				}
			}
			return _ownershipIndicator;
		}
	}

	public CreatureEffects Effects
	{
		get; private set;
	}

	public Projector BlobShadowProjector
	{
		get
		{
			if (_modelInstance != null)
			{
				return _modelInstance.GetComponentInChildren<Projector>();
			}
			return null;
		}
	}

	public int SpawnID
	{
		get; set;
	}

	/// <summary>
	/// Only spawn IDs of 100 or more count as triggers. For example, 105 yields 105 and 42 yields
	/// -1.
	/// </summary>
	public int TriggerID
	{
		get
		{
			if (SpawnID >= 100)
			{
				return SpawnID;
			}
			return -1;
		}
	}

	/// <summary>
	/// Terror always blocks. A creature that has not moved can always act. After moving, it can act
	/// only if the default action, a regular action, a magic item or the grand magic action is
	/// available, performable and has at least one target node, checked in that order.
	/// </summary>
	public bool CanAct
	{
		get
		{
			if (HasModifier(CreatureModifier.Terror))
			{
				return false;
			}
			if (!HasMoved)
			{
				return true;
			}
			if (DefaultAction != null && DefaultAction.IsAvailable && CanPerformAction(DefaultAction) && DefaultAction.GetTargetNodes().Any())
			{
				return true;
			}
			if (Actions != null && Actions.Any((ActionInstance a) => a.IsAvailable && CanPerformAction(a) && a.GetTargetNodes().Any()))
			{
				return true;
			}
			if (MagicItems != null && MagicItems.Any((ActionInstance a) => a.IsAvailable && CanPerformAction(a) && a.GetTargetNodes().Any()))
			{
				return true;
			}
			if (GrandMagicAction != null && GrandMagicAction.IsAvailable && CanPerformAction(GrandMagicAction) && GrandMagicAction.GetTargetNodes().Any())
			{
				return true;
			}
			return false;
		}
	}

	public ReadOnlyCollection<AuraInstance> Auras => _auras.AsReadOnly();

	/// <summary>
	/// OnBecameVisibleFogOfWar sets this to true for AI-owned creatures.
	/// </summary>
	public bool IsActiveAI
	{
		get; set;
	}

	/// <summary>
	/// Reset in OnKilled and counted up in OnPlayerTurnStarted while the creature is killed inside
	/// an active arena.
	/// </summary>
	public int NrOfRoundsKilled
	{
		get; private set;
	}

	public CreatureMoveState MoveState
	{
		get; private set;
	}

	/// <summary>
	/// ApplyDamage reads this value through LastEffectFromAction to choose the defence, so set it
	/// before applying damage from a new source.
	/// </summary>
	public ObjectInstance LastEffectFrom
	{
		get; set;
	}

	/// <summary>
	/// Resolves the source to the action behind it: an action itself, the action that created an
	/// effect, or the action that summoned a vortex. Any other source, an aura included, yields
	/// null.
	/// </summary>
	public ActionInstance LastEffectFromAction
	{
		get
		{
			ActionInstance actionInstance = LastEffectFrom as ActionInstance;
			if (actionInstance != null)
			{
				return actionInstance;
			}
			ActionEffectInstance actionEffectInstance = LastEffectFrom as ActionEffectInstance;
			if (actionEffectInstance != null)
			{
				return actionEffectInstance.CreatedByAction;
			}
			VortexInstance vortexInstance = LastEffectFrom as VortexInstance;
			if (vortexInstance != null)
			{
				return vortexInstance.SummonedByAction;
			}
			return null;
		}
	}

	/// <summary>
	/// Unlike LastEffectFromAction, an aura source resolves here to the aura's owner.
	/// </summary>
	public CreatureInstance LastEffectFromCreature
	{
		get
		{
			ActionInstance actionInstance = LastEffectFrom as ActionInstance;
			if (actionInstance != null)
			{
				return actionInstance.Owner;
			}
			VortexInstance vortexInstance = LastEffectFrom as VortexInstance;
			if (vortexInstance != null)
			{
				return vortexInstance.SummonedByCreature;
			}
			AuraInstance auraInstance = LastEffectFrom as AuraInstance;
			if (auraInstance != null)
			{
				return auraInstance.Owner;
			}
			ActionEffectInstance actionEffectInstance = LastEffectFrom as ActionEffectInstance;
			if (actionEffectInstance != null)
			{
				return actionEffectInstance.CreatedByCreature;
			}
			return null;
		}
	}

	public PlayerInstance LastEffectFromPlayer
	{
		get
		{
			if (LastEffectFrom != null)
			{
				return LastEffectFrom.Player;
			}
			return null;
		}
	}

	/// <summary>
	/// Looked up from the current game on every access rather than cached.
	/// </summary>
	public CreatureStats Stats => GameInstance.Current.Stats.GetStats(this);

	/// <summary>
	/// The setter raises BoundByChanged only when the binder actually changes, null included.
	/// </summary>
	public CreatureInstance BoundBy
	{
		get
		{
			return _boundBy;
		}
		set
		{
			if (_boundBy != value)
			{
				_boundBy = value;
				if (this.BoundByChanged != null)
				{
					this.BoundByChanged(this, _boundBy);
				}
			}
		}
	}

	public int BoundByInstanceID
	{
		get
		{
			if (BoundBy != null)
			{
				return BoundBy.InstanceID;
			}
			return 0;
		}
	}

	public override string ItemID => Data.ItemID;

	/// <summary>
	/// Sets up a fresh creature. It refuses a second call once Data is set.
	/// </summary>
	public bool Init(CreatureData data, NavNode node, PlayerInstance player)
	{
		if (Data != null)
		{
			Debug.LogError("Already initialized");
			return false;
		}
		if (!Init(node))
		{
			return false;
		}
		if (data == null || player == null)
		{
			return false;
		}
		Data = data;
		// Writes the fields directly, so no HitpointsChanged or AttributeChanged fires during
		// setup.
		_maxHitpoints = data.StartHitpoints;
		_hitpoints = data.StartHitpoints;
		Player = player;
		// Wizards receive no default action or regular actions from their data, but still get
		// passive actions, modifiers and the aura below.
		if (Data.Type != CreatureType.Wizard)
		{
			if (Data.DefaultAction != null)
			{
				DefaultAction = Data.DefaultAction.CreateInstance(this);
			}
			foreach (ActionData action in Data.Actions)
			{
				AddAction(action);
			}
		}
		foreach (PassiveActionData passiveAction in Data.PassiveActions)
		{
			AddPassiveAction(passiveAction);
		}
		// Goes through AddModifier, so the mask is built and ModifierChanged fires; a Flying
		// modifier also triggers UpdateMoveNodes here.
		foreach (KeyValuePair<CreatureModifier, int> modifier in Data.Modifiers)
		{
			AddModifier(modifier.Key, modifier.Value);
		}
		AddAura(Data.Aura);
		OnInitialized();
		return true;
	}

	/// <summary>
	/// Restores a creature from saved state. The cast throws InvalidCastException if data is not an
	/// IOCreatureInstance.
	/// </summary>
	public override void Init(IOObjectInstance data)
	{
		base.Init(data);
		IOCreatureInstance iOCreatureInstance = (IOCreatureInstance)data;
		Data = iOCreatureInstance.Data;
		if (Data == null)
		{
			Debug.LogError("No such creature: " + data.InstanceID);
			return;
		}
		// Saved values are written to fields and Mod properties directly, bypassing the clamps and
		// events of the public setters.
		_maxHitpoints = iOCreatureInstance.MaxHitpoints;
		_hitpoints = iOCreatureInstance.Hitpoints;
		_shield = iOCreatureInstance.Shield;
		SkillMod = iOCreatureInstance.SkillMod;
		SpeedMod = iOCreatureInstance.SpeedMod;
		DexterityMod = iOCreatureInstance.DexterityMod;
		ToughnessMod = iOCreatureInstance.ToughnessMod;
		WillpowerMod = iOCreatureInstance.WillpowerMod;
		HasMoved = iOCreatureInstance.HasMoved;
		ActionCount = iOCreatureInstance.ActionCount;
		SpawnID = iOCreatureInstance.SpawnID;
		IsActiveAI = iOCreatureInstance.IsActiveAI;
		NrOfRoundsKilled = iOCreatureInstance.NrOfRoundsKilled;
		_modifiers.Clear();
		// Saved keys are bytes cast back to CreatureModifier. If a key occurs twice, the later
		// value wins.
		foreach (KeyValuePair<byte, short> modifier in iOCreatureInstance.Modifiers)
		{
			CreatureModifier key = (CreatureModifier)modifier.Key;
			int value = modifier.Value;
			if (!_modifiers.ContainsKey(key))
			{
				_modifiers.Add(key, value);
			}
			else
			{
				_modifiers[key] = value;
			}
		}
		// Rebuilds the mask from scratch using the same active rule as OnModifierChanged, since
		// the dictionary was filled without it.
		_modifiersMask = 0L;
		foreach (KeyValuePair<CreatureModifier, int> activeModifier in _modifiers)
		{
			CreatureModifier activeKey = activeModifier.Key;
			if (!activeKey.IsToggle() || activeModifier.Value > 0)
			{
				_modifiersMask |= activeKey.BitMask();
			}
		}
		SummonedBy = iOCreatureInstance.SummonedBy;
		// Uses the property, so BoundByChanged can fire during restore.
		BoundBy = iOCreatureInstance.BoundBy;
		DefaultAction = iOCreatureInstance.DefaultAction;
		GrandMagicAction = iOCreatureInstance.GrandMagicAction;
		_actions.Clear();
		foreach (ActionInstance action in iOCreatureInstance.Actions)
		{
			_actions.Add(action);
		}
		_passiveActions.Clear();
		foreach (PassiveActionInstance passiveAction in iOCreatureInstance.PassiveActions)
		{
			_passiveActions.Add(passiveAction);
		}
		_magicItems.Clear();
		foreach (ActionInstance magicItemAction in iOCreatureInstance.MagicItemActions)
		{
			_magicItems.Add(magicItemAction);
		}
		_auras.Clear();
		foreach (AuraInstance aura in iOCreatureInstance.Auras)
		{
			_auras.Add(aura);
		}
		base.gameObject.name = Data.name;
		OnInitialized();
		// A zero vector leaves the player's forward rotation that OnInitialized applied.
		if (iOCreatureInstance.Rotation != Vector3.zero)
		{
			base.transform.rotation = Quaternion.Euler(iOCreatureInstance.Rotation);
		}
	}

	/// <summary>
	/// Coroutine that ends silently if the unit is busy, the node cannot be stood on, or the
	/// creature already moved. HasMoved is set before walking, so a second call in the same turn
	/// exits early.
	/// </summary>
	public IEnumerator Move(NavNode node)
	{
		if (base.State != UnitState.Idle || MoveState != CreatureMoveState.Idle)
		{
			yield break;
		}
		if (!CanStandOn(node))
		{
			yield break;
		}
		if (HasMoved)
		{
			yield break;
		}
		HasMoved = true;
		CurrentSpeed = 0f;
		// Steps the MoveTo enumerator by hand so each value it yields passes straight through to
		// the caller's coroutine.
		IEnumerator e = MoveTo(node, false, null);
		while (e.MoveNext())
		{
			object current = e.Current;
			yield return current;
		}
	}

	/// <summary>
	/// Knocks the creature to toNode in a straight tween. It does nothing for the same node, a null
	/// node, or a creature at zero hitpoints. Duration is distance divided by Speed: for example, 2
	/// units at Speed 4 takes 0.5 seconds.
	/// </summary>
	public IEnumerator Push(NavNode toNode, float speed)
	{
		if (toNode == Node || toNode == null || Hitpoints <= 0)
		{
			yield break;
		}
		StopMoving();
		// The elevator under the start node is paused during the push, then re-enabled and lowered
		// once the creature lands.
		Elevator elevator = Node.Elevator;
		if (elevator != null)
		{
			elevator.enabled = false;
		}
		yield return StartCoroutine(Node.OnUnitLeaving(this));
		ChangeState(UnitState.Moving);
		NavNode fromNode = Node;
		// Links to the destination before tweening, so the node occupancy changes at the start of
		// the push.
		LinkWithNode(toNode);
		OnMovementStarted();
		float distance = Vector3.Distance(fromNode.transform.position, toNode.transform.position);
		float time = Mathf.Abs(distance) / Speed;
		Vector3 targetPos = toNode.transform.position;
		// Keeps the current height when the creature starts above the target, so Fall below sees
		// the drop and applies damage.
		if (base.transform.position.y > toNode.transform.position.y)
		{
			targetPos.y = base.transform.position.y;
		}
		Hashtable args = iTween.Hash(new object[]
		{
			"position",
			targetPos,
			"time",
			time,
			"easetype",
			iTween.EaseType.easeOutExpo
		});
		iTween.MoveTo(base.gameObject, args);
		// Waits the tween's duration plus one frame before treating the creature as arrived.
		yield return new WaitForSeconds(time);
		yield return null;
		OnMovedToNode(fromNode, toNode);
		Fall();
		if (elevator != null)
		{
			elevator.enabled = true;
			yield return StartCoroutine(elevator.MoveDown());
		}
		StopMoving();
		yield return null;
		if (this.Pushed != null)
		{
			this.Pushed(this, fromNode);
		}
	}

	public bool Teleport(NavNode toNode)
	{
		// Keeps the origin node because MoveInstant changes Node before the Teleported event
		// fires.
		NavNode node = Node;
		if (MoveInstant(toNode))
		{
			if (this.Teleported != null)
			{
				this.Teleported(this, node);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// An ArcaneFulcrum node accepts only a wizard, and only when it is empty. A node with a drop
	/// item accepts only creatures of non-AI players. Everything else falls back to the base rules.
	/// </summary>
	public override bool CanStandOn(NavNode node)
	{
		if (node.Type.IsSet(NavNodeType.ArcaneFulcrum))
		{
			if (node.Unit == null)
			{
				return IsWizard;
			}
			return false;
		}
		if (node.DropItem != null)
		{
			return !Player.IsAI;
		}
		return base.CanStandOn(node);
	}

	/// <summary>
	/// The steps run in order: immunity, then removal of CloakOfShadow, then defence, then
	/// additional and reduced damage, then shield, then hitpoints. For example, 6 Physical damage
	/// against Toughness 3 leaves 3; TakeAdditionalDamage 1 makes 4; a shield of 2 absorbs 2;
	/// hitpoints 5 drop to 3. Returns true only when hitpoints were reduced.
	/// </summary>
	public bool ApplyDamage(int damage, DamageType damageType, bool ignoreShield = false, bool ignoreDefense = false)
	{
		if (base.State == UnitState.Killed || damage <= 0)
		{
			return false;
		}
		if (HasModifier(CreatureModifier.ImmunityToDamage))
		{
			return false;
		}
		if (HasModifier(CreatureModifier.CloakOfShadow))
		{
			RemoveModifier(CreatureModifier.CloakOfShadow);
		}
		if (!ignoreDefense)
		{
			// Defence depends on the damage type of LastEffectFromAction, and is 0 when that
			// resolves to null.
			damage -= GetDefence(LastEffectFromAction);
		}
		if (HasModifier(CreatureModifier.TakeAdditionalDamage))
		{
			damage += GetModifierValue(CreatureModifier.TakeAdditionalDamage);
		}
		if (HasModifier(CreatureModifier.TakeReducedDamage))
		{
			damage -= GetModifierValue(CreatureModifier.TakeReducedDamage);
		}
		if (damage <= 0)
		{
			return false;
		}
		// The shield absorbs what it can. With shield 3 and damage 5 the shield drops to 0 and 2
		// damage goes through; with shield 3 and damage 2 the shield drops to 1 and nothing goes
		// through.
		if (Shield > 0 && !ignoreShield)
		{
			int shield = Shield;
			Shield -= damage;
			damage -= shield - Shield;
		}
		if (damage <= 0)
		{
			return false;
		}
		Hitpoints -= damage;
		OnDamaged(damage);
		if (Hitpoints <= 0)
		{
			Kill();
		}
		return true;
	}

	/// <summary>
	/// The amount is clamped to the missing hitpoints. For example, with maximum 10, hitpoints 7
	/// and amount 5, it heals 3. Negative amounts and a full creature return false.
	/// </summary>
	public bool ApplyHealing(int amount)
	{
		if (base.State == UnitState.Killed)
		{
			return false;
		}
		amount = Mathf.Clamp(amount, 0, MaxHitpoints - Hitpoints);
		if (amount <= 0)
		{
			return false;
		}
		Hitpoints += amount;
		OnHealed(amount);
		return true;
	}

	/// <summary>
	/// Works only on a killed creature given a positive value; the Hitpoints setter caps the value
	/// at MaxHitpoints. Augments and hexes are dispelled so the revived creature starts without
	/// them.
	/// </summary>
	public bool Revive(int hitpoints)
	{
		if (base.State != UnitState.Killed || hitpoints <= 0)
		{
			return false;
		}
		Hitpoints = hitpoints;
		Effects.GhostEffect(true, 1f);
		Effects.ShowWeaponEffect(true);
		Dispel(ActionType.Augment);
		Dispel(ActionType.Hex);
		OnRevived();
		Animator.CrossFade("Move/Idle.Idle", 1f);
		Audio.TriggerEvent("sfx_creature_onRevive");
		if (this.Revived != null)
		{
			this.Revived(this, hitpoints);
		}
		return true;
	}

	/// <summary>
	/// Runs at most once per death. Hitpoints drop to 0 first, OnKilled passive actions fire next,
	/// and OnKilled itself is queued as a game command.
	/// </summary>
	public override void Kill()
	{
		if (base.State != UnitState.Killed)
		{
			StopMoving();
			Hitpoints = 0;
			TriggerPassiveActions(PassiveActionTriggers.OnKilled, Node);
			GameInstance.Current.RunCommand(OnKilled);
		}
	}

	/// <summary>
	/// Snaps the creature down to its node and deals the height drop rounded to whole units as
	/// damage. For example, a drop of 2.4 deals 2.
	/// </summary>
	public void Fall()
	{
		if (base.transform.position.y > Node.transform.position.y)
		{
			int damage = Mathf.RoundToInt(base.transform.position.y - Node.transform.position.y);
			base.transform.position = Node.transform.position;
			ApplyDamage(1 * damage, DamageType.Other);
		}
	}

	public ActionInstance AddAction(ActionData actionData)
	{
		if (actionData == null)
		{
			return null;
		}
		ActionInstance actionInstance = actionData.CreateInstance(this);
		if (actionInstance != null)
		{
			_actions.Add(actionInstance);
			if (this.ActionsChanged != null)
			{
				this.ActionsChanged(this);
			}
		}
		return actionInstance;
	}

	/// <summary>
	/// Cards of type MagicItem go to the magic-item list and all others to the regular actions.
	/// ActionsChanged fires only when an instance was created.
	/// </summary>
	public ActionInstance AddAction(ActionCard card)
	{
		if (card == null)
		{
			return null;
		}
		ActionInstance actionInstance = card.CreateInstance(this);
		if (actionInstance != null)
		{
			if (card.Type == CardType.MagicItem)
			{
				_magicItems.Add(actionInstance);
			}
			else
			{
				_actions.Add(actionInstance);
			}
			if (this.ActionsChanged != null)
			{
				this.ActionsChanged(this);
			}
		}
		return actionInstance;
	}

	/// <summary>
	/// Creates a fresh grand magic action from Data unless the current one is Ready, so a ready
	/// action is kept and a used one is renewed.
	/// </summary>
	public void AddGrandMagicAction()
	{
		if ((GrandMagicAction == null || GrandMagicAction.State != ActionState.Ready) && !(Data.GrandMagicAction == null))
		{
			GrandMagicAction = Data.GrandMagicAction.CreateInstance(this);
			if (this.ActionsChanged != null)
			{
				this.ActionsChanged(this);
			}
		}
	}

	/// <summary>
	/// Adds the aura without raising any event.
	/// </summary>
	public void AddAura(AuraData auraData)
	{
		if (!(auraData == null))
		{
			AuraInstance auraInstance = auraData.CreateInstance(this);
			if (auraInstance != null)
			{
				_auras.Add(auraInstance);
			}
		}
	}

	/// <summary>
	/// Applies every part of an ability. Action modifiers and attributes go to the newly added
	/// action, or to DefaultAction when the ability adds none; with neither, they are skipped.
	/// </summary>
	public void AddAbility(CreatureAbility ability)
	{
		if (ability == null)
		{
			return;
		}
		ActionInstance actionInstance = AddAction(ability.Action);
		AddAura(ability.Aura);
		foreach (KeyValuePair<CreatureModifier, int> creatureModifier in ability.CreatureModifiers)
		{
			AddModifier(creatureModifier.Key, creatureModifier.Value);
		}
		foreach (KeyValuePair<CreatureAttribute, int> creatureAttribute in ability.CreatureAttributes)
		{
			AddAttribute(creatureAttribute.Key, creatureAttribute.Value);
		}
		actionInstance = (actionInstance ?? DefaultAction);
		if (!(actionInstance != null))
		{
			return;
		}
		foreach (KeyValuePair<ActionModifier, int> actionModifier in ability.ActionModifiers)
		{
			actionInstance.AddModifier(actionModifier.Key, actionModifier.Value);
		}
		foreach (KeyValuePair<ActionAttribute, int> actionAttribute in ability.ActionAttributes)
		{
			actionInstance.AddAttribute(actionAttribute.Key, actionAttribute.Value);
		}
	}

	public void AddAbility(AbilityCard card)
	{
		if (!(card == null))
		{
			AddAbility(card.Ability);
		}
	}

	public void AddPassiveAction(PassiveActionData passiveActionData)
	{
		if (!(passiveActionData == null))
		{
			PassiveActionInstance passiveActionInstance = passiveActionData.CreateInstance(this);
			if (passiveActionInstance != null)
			{
				_passiveActions.Add(passiveActionInstance);
			}
		}
	}

	/// <summary>
	/// Looks for the action first as the grand magic action, then among regular actions, then among
	/// magic items. Pass triggerEvent false to suppress ActionsChanged.
	/// </summary>
	public bool RemoveAction(ActionInstance action, bool triggerEvent = true)
	{
		bool removed = false;
		if (action == GrandMagicAction)
		{
			GrandMagicAction = null;
			removed = true;
		}
		else
		{
			removed = _actions.Remove(action);
			if (!removed)
			{
				removed = _magicItems.Remove(action);
			}
		}
		if (removed && triggerEvent && this.ActionsChanged != null)
		{
			this.ActionsChanged(this);
		}
		return removed;
	}

	/// <summary>
	/// Values stack. For example, Regeneration 2 plus 1 becomes 3.
	/// </summary>
	public void AddModifier(CreatureModifier mod, int value = 1)
	{
		if (!_modifiers.ContainsKey(mod))
		{
			_modifiers.Add(mod, value);
		}
		else
		{
			_modifiers[mod] += value;
		}
		OnModifierChanged(mod);
	}

	/// <summary>
	/// Subtracts without removing the entry; a missing modifier is stored as -value. A toggle
	/// modifier brought to 0 becomes inactive, but a non-toggle modifier stays active while its
	/// entry exists.
	/// </summary>
	public void RemoveModifier(CreatureModifier mod, int value)
	{
		if (!_modifiers.ContainsKey(mod))
		{
			_modifiers.Add(mod, -value);
		}
		else
		{
			_modifiers[mod] -= value;
		}
		OnModifierChanged(mod);
	}

	/// <summary>
	/// Deletes the entry outright, which deactivates the modifier whatever its kind. Nothing
	/// happens, and no event fires, if the modifier is absent.
	/// </summary>
	public void RemoveModifier(CreatureModifier mod)
	{
		if (_modifiers.Remove(mod))
		{
			OnModifierChanged(mod);
		}
	}

	public void SetModifier(CreatureModifier mod, int value)
	{
		if (_modifiers.ContainsKey(mod))
		{
			_modifiers[mod] = value;
		}
		else
		{
			_modifiers.Add(mod, value);
		}
		OnModifierChanged(mod);
	}

	/// <summary>
	/// Writes hitpoints directly, with no clamp, no HitpointsChanged event and no Kill at zero.
	/// </summary>
	public void SetHitpoints(int hitpoints)
	{
		_hitpoints = hitpoints;
	}

	/// <summary>
	/// Reads only the mask, so it reflects the active rule, not mere presence in _modifiers.
	/// </summary>
	public bool HasModifier(CreatureModifier mod)
	{
		return (_modifiersMask & mod.BitMask()) == mod.BitMask();
	}

	/// <summary>
	/// Each case goes through the matching setter, so its clamps and events apply. Hitpoints raises
	/// the maximum before the current value: for example, maximum 10 and hitpoints 8 with +2 give
	/// 12 and 10.
	/// </summary>
	public void AddAttribute(CreatureAttribute attribute, int value = 1)
	{
		switch (attribute)
		{
		case CreatureAttribute.Speed:
			Speed += value;
			break;
		case CreatureAttribute.Dexterity:
			Dexterity += value;
			break;
		case CreatureAttribute.Toughness:
			Toughness += value;
			break;
		case CreatureAttribute.Willpower:
			Willpower += value;
			break;
		case CreatureAttribute.Shield:
			Shield += value;
			break;
		case CreatureAttribute.Skill:
			Skill += value;
			break;
		case CreatureAttribute.Hitpoints:
			MaxHitpoints += value;
			Hitpoints += value;
			break;
		}
	}

	/// <summary>
	/// Retaliation needs a living creature with Retaliation, outside its own player's turn, against
	/// another player's action, and a default action that can reach the attacker's node.
	/// </summary>
	public bool CanRetaliateAgainst(ActionInstance action)
	{
		if (base.State == UnitState.Killed)
		{
			return false;
		}
		if (!HasModifier(CreatureModifier.Retaliation))
		{
			return false;
		}
		if (Player.IsCurrentTurn)
		{
			return false;
		}
		if (Player == action.Player)
		{
			return false;
		}
		if (DefaultAction != null)
		{
			return DefaultAction.CanPerform(action.Owner.Node, null);
		}
		return false;
	}

	public int GetModifierValue(CreatureModifier mod)
	{
		if (_modifiers.ContainsKey(mod))
		{
			return _modifiers[mod];
		}
		return 0;
	}

	public List<NavNode> GetDefaultActionMarkNodes(NavNode fromNode = null)
	{
		if (fromNode == null)
		{
			fromNode = Node;
		}
		if (DefaultAction != null)
		{
			return DefaultAction.GetTargetNodes(fromNode);
		}
		return new List<NavNode>();
	}

	public int GetDefaultActionCost(NavNode target)
	{
		if (DefaultAction != null && DefaultAction.IsValidTarget(target))
		{
			return DefaultAction.Cost;
		}
		return 0;
	}

	/// <summary>
	/// Physical uses Toughness, unless another creature owns the action and has
	/// EnemyToughnessOverride, whose value then replaces it. Ranged uses Dexterity, Magic uses
	/// Willpower, and Other uses 0.
	/// </summary>
	public int GetDefence(ActionInstance action)
	{
		if (action == null)
		{
			return 0;
		}
		int defence = 0;
		switch (action.Data.DamageType)
		{
		case DamageType.Physical:
			if (action.Owner != null && action.Owner != this && action.Owner.HasModifier(CreatureModifier.EnemyToughnessOverride))
			{
				defence = action.Owner.GetModifierValue(CreatureModifier.EnemyToughnessOverride);
			}
			else
			{
				defence = Toughness;
			}
			break;
		case DamageType.Ranged:
			defence = Dexterity;
			break;
		case DamageType.Magic:
			defence = Willpower;
			break;
		case DamageType.Other:
			defence = 0;
			break;
		}
		return defence;
	}

	/// <summary>
	/// A null target clears the head look. A target outside the look cone turns the body; one
	/// inside it turns only the look target.
	/// </summary>
	public void RotateOrLookAt(Transform target)
	{
		if (target == null)
		{
			LookAt(null);
		}
		else if (!CanLookAt(target))
		{
			RotateTo(target);
		}
		else
		{
			LookAt(target);
		}
	}

	public void RotateOrLookAtNearestEnemy()
	{
		CreatureInstance nearestEnemy = GetNearestEnemy();
		if (nearestEnemy != null)
		{
			RotateOrLookAt(nearestEnemy.transform);
		}
	}

	/// <summary>
	/// Aims at the target's EffectTarget child when there is one, and resets the animator's look
	/// weight to 0.
	/// </summary>
	public void LookAt(Transform target)
	{
		if (target != null)
		{
			EffectTarget componentInChildren = target.GetComponentInChildren<EffectTarget>();
			if (componentInChildren != null)
			{
				target = componentInChildren.transform;
			}
		}
		LookAtTarget = target;
		Animator.LookAtWeight = 0f;
	}

	/// <summary>
	/// True when the horizontal angle between the facing and the direction to the target is under
	/// 80 degrees, compared as raw Euler yaw values. A target at the same position returns false.
	/// </summary>
	public bool CanLookAt(Transform target)
	{
		Vector3 vector = (target.position - base.transform.position).normalized;
		if (vector == Vector3.zero)
		{
			return false;
		}
		Vector3 eulerAngles = Quaternion.LookRotation(vector).eulerAngles;
		if (eulerAngles != Vector3.zero)
		{
			Vector3 eulerAngles2 = Quaternion.LookRotation(base.transform.forward).eulerAngles;
			float f = eulerAngles.y - eulerAngles2.y;
			if (Mathf.Abs(f) < 80f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Works on the ground plane only and skips turns of 1 degree or less, so only yaw changes.
	/// </summary>
	public void RotateTo(Transform target)
	{
		Vector3 vector = (target.position.XZ() - base.transform.position.XZ()).normalized;
		Quaternion quaternion = Quaternion.LookRotation(vector);
		if (Quaternion.Angle(base.transform.rotation, quaternion) > 1f)
		{
			Vector3 rotation = new Vector3(0f, quaternion.eulerAngles.y, 0f);
			RotateTo(rotation);
		}
	}

	/// <summary>
	/// IsRotating stays true until iTween sends the OnRotationComplete message at the end of the
	/// tween.
	/// </summary>
	public void RotateTo(Vector3 rotation)
	{
		IsRotating = true;
		Hashtable hashtable = new Hashtable();
		hashtable["rotation"] = rotation;
		hashtable["speed"] = 100f;
		hashtable["easetype"] = iTween.EaseType.easeOutQuad;
		hashtable["oncomplete"] = "OnRotationComplete";
		iTween.RotateTo(base.gameObject, hashtable);
	}

	public void RotateToNearestEnemy()
	{
		CreatureInstance nearestEnemy = GetNearestEnemy();
		if (nearestEnemy != null)
		{
			RotateTo(nearestEnemy.transform);
		}
	}

	public void AnimateAction(ActionPerformData performData, Action callback)
	{
		StartCoroutine(Animator.AnimateAction(performData, callback));
	}

	/// <summary>
	/// Finds effects among this object's child components and removes each one of the given type.
	/// </summary>
	public void Dispel(ActionType effectType)
	{
		List<ActionEffectInstance> appliedEffects = GetAppliedEffects(effectType);
		foreach (ActionEffectInstance item in appliedEffects)
		{
			item.Remove();
		}
	}

	/// <summary>
	/// Marks the action as active and enters PerformingAction before the animation starts, so
	/// PerformingAction handlers see the new state.
	/// </summary>
	public void OnPerformingAction(ActionPerformData performData, Action animationCallback)
	{
		ActiveAction = performData.Action;
		ChangeState(UnitState.PerformingAction);
		AnimateAction(performData, animationCallback);
		if (this.PerformingAction != null)
		{
			this.PerformingAction(this, performData);
		}
	}

	/// <summary>
	/// ActionCount grows only on the owner's turn and only for actions that use an action point.
	/// ActiveAction is cleared last, so ActionPerformed handlers can still read it.
	/// </summary>
	public void OnActionPerformed(ActionPerformData performData)
	{
		if (Player.IsCurrentTurn && performData.Action.Data.UsesActionPoint)
		{
			ActionCount++;
		}
		if (HasModifier(CreatureModifier.CloakOfShadow))
		{
			RemoveModifier(CreatureModifier.CloakOfShadow);
		}
		if (performData.Action.Data.Type == ActionType.Harm)
		{
			OnAttacked(performData);
		}
		if (this.ActionPerformed != null)
		{
			this.ActionPerformed(this, performData);
		}
		// A creature that has moved and can no longer act becomes Spent; otherwise it returns to
		// Idle.
		if (base.State != UnitState.Killed)
		{
			if (HasMoved && !CanPerformAction())
			{
				ChangeState(UnitState.Spent);
			}
			else
			{
				ChangeState(UnitState.Idle);
			}
		}
		ActiveAction = null;
	}

	/// <summary>
	/// Runs on the attacker after a Harm action. Flaming strips Regeneration from targets, and
	/// Banish kills monster targets unless the roll is a fumble.
	/// </summary>
	public void OnAttacked(ActionPerformData performData)
	{
		ActionInstance action = performData.Action;
		foreach (CreatureInstance targetCreature in performData.TargetCreatures)
		{
			if (targetCreature == null)
			{
				continue;
			}
			if (action.HasModifier(ActionModifier.Flaming) || HasModifier(CreatureModifier.FlamingWeapon))
			{
				targetCreature.RemoveModifier(CreatureModifier.Regeneration);
			}
			if ((action.HasModifier(ActionModifier.Banish) || HasModifier(CreatureModifier.Banish)) && performData.Roll != ActionRoll.Fumble && targetCreature.IsMonster)
			{
				targetCreature.Kill();
			}
		}
		// When the action belongs to one of this creature's own passive actions, attack triggers
		// are skipped, so a passive attack does not set off further passive actions.
		PassiveActionInstance triggeringPassiveAction = _passiveActions.Find((PassiveActionInstance pa) => pa.Action == performData.Action);
		if (triggeringPassiveAction == null)
		{
			switch (performData.Roll)
			{
			case ActionRoll.Normal:
				TriggerPassiveActions(PassiveActionTriggers.OnAttackedNormal, performData.OriginTarget);
				break;
			case ActionRoll.Fumble:
				TriggerPassiveActions(PassiveActionTriggers.OnAttackedFumble, performData.OriginTarget);
				break;
			case ActionRoll.Unstoppable:
				TriggerPassiveActions(PassiveActionTriggers.OnAttackedUnstoppable, performData.OriginTarget);
				break;
			}
		}
		if (this.Attacked != null)
		{
			this.Attacked(this, performData);
		}
		// The attacker is never told it defended, and the creature at the origin target is
		// notified only if it was not already among the targets.
		foreach (CreatureInstance targetCreature2 in performData.TargetCreatures)
		{
			if (!(targetCreature2 == this))
			{
				targetCreature2.OnDefended(performData);
			}
		}
		CreatureInstance creatureInstance = performData.OriginTarget.Unit as CreatureInstance;
		if (creatureInstance != null && creatureInstance != this && !performData.TargetCreatures.Contains(creatureInstance))
		{
			creatureInstance.OnDefended(performData);
		}
		// Return queues a walk back to the start node with a delay of 1 unless the roll was a
		// fumble.
		if ((action.HasModifier(ActionModifier.Return) || HasModifier(CreatureModifier.Return)) && performData.Roll != ActionRoll.Fumble && Node != performData.StartNode)
		{
			GameInstance.Current.RunCommand(MoveTo(performData.StartNode, false, null), 1f);
		}
	}

	/// <summary>
	/// Skipped for killed creatures. Defence triggers aim at the attacker's node, and retaliation
	/// queues the default action against that node.
	/// </summary>
	public void OnDefended(ActionPerformData performData)
	{
		if (base.State == UnitState.Killed)
		{
			return;
		}
		PassiveActionInstance action = _passiveActions.Find((PassiveActionInstance pa) => pa.Action == performData.Action);
		if (action == null)
		{
			switch (performData.Roll)
			{
			case ActionRoll.Normal:
				TriggerPassiveActions(PassiveActionTriggers.OnDefendedNormal, performData.Action.Owner.Node);
				break;
			case ActionRoll.Fumble:
				TriggerPassiveActions(PassiveActionTriggers.OnDefendedFumble, performData.Action.Owner.Node);
				break;
			case ActionRoll.Unstoppable:
				TriggerPassiveActions(PassiveActionTriggers.OnDefendedUnstoppable, performData.Action.Owner.Node);
				break;
			}
		}
		if (CanRetaliateAgainst(performData.Action))
		{
			GameInstance.Current.RunCommand(DefaultAction.Perform(performData.Action.Owner.Node));
		}
		if (this.Defended != null)
		{
			this.Defended(this, performData);
		}
	}

	/// <summary>
	/// Turn-start upkeep applies only inside an active arena. A killed creature is unlinked and
	/// destroyed once it has stayed killed for 3 turn starts.
	/// </summary>
	public void OnPlayerTurnStarted()
	{
		HasMoved = false;
		if (Arena.IsActive)
		{
			if (HasModifier(CreatureModifier.Regeneration))
			{
				GameInstance.Current.RunCommand(Regenerate());
			}
			if (HasModifier(CreatureModifier.RandomMovement))
			{
				MoveToRandomNode();
			}
			if (base.State == UnitState.Killed)
			{
				NrOfRoundsKilled++;
				if (NrOfRoundsKilled >= 3)
				{
					LinkWithNode(null);
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
		}
	}

	public void OnPlayerTurnEnded()
	{
		HasMoved = false;
		ActionCount = 0;
		ChangeState(UnitState.Idle);
	}

	public List<ActionEffectInstance> GetAppliedEffects()
	{
		ActionEffectInstance[] componentsInChildren = base.GetComponentsInChildren<ActionEffectInstance>();
		return new List<ActionEffectInstance>(componentsInChildren);
	}

	public List<ActionEffectInstance> GetAppliedEffects(ActionType effectType)
	{
		List<ActionEffectInstance> list = new List<ActionEffectInstance>();
		ActionEffectInstance[] componentsInChildren = base.GetComponentsInChildren<ActionEffectInstance>();
		if (componentsInChildren != null)
		{
			list.AddRange(from effect in componentsInChildren
			where effect.Type == effectType
			select effect);
		}
		return list;
	}

	/// <summary>
	/// Killed or unplaced creatures get no move nodes. Inside an arena, or on an arena trigger
	/// node, the search is asynchronous within Speed; otherwise it is synchronous within 10
	/// walkable nodes. Both end in SetMoveNodes.
	/// </summary>
	public void UpdateMoveNodes()
	{
		if (base.State == UnitState.Killed || Node == null)
		{
			_moveNodes = new List<NavNode>();
		}
		else if (Arena.IsActive || Node.IsArenaTrigger)
		{
			if (_moveNodesUpdaterRef != null)
			{
				_moveNodesUpdaterRef.Cancel();
			}
			_moveNodesUpdaterRef = Node.GetNeighboursInRangeAsync(Speed, MoveFlag, MoveNodeType, SetMoveNodes);
		}
		else
		{
			List<NavNode> neighboursInRange = Node.GetNeighboursInRange(10, NavNodeType.Walkable);
			SetMoveNodes(neighboursInRange);
		}
	}

	/// <summary>
	/// The checks run in order. Terror, NoAction or zero hitpoints always block; Frenzy lets the
	/// default action skip the later checks. An AI creature cannot use an action after moving
	/// unless its data allows it, and AI monsters get one action per turn. A null action asks
	/// whether any action is possible.
	/// </summary>
	public bool CanPerformAction(ActionInstance action = null)
	{
		if (Hitpoints <= 0 || HasModifier(CreatureModifier.Terror) || HasModifier(CreatureModifier.NoAction))
		{
			return false;
		}
		if (HasModifier(CreatureModifier.Frenzy) && action != null && action == DefaultAction)
		{
			return true;
		}
		if (action != null && !action.IsAvailable)
		{
			return false;
		}
		if (action != null && Player.IsAI && !action.Data.AICanPerformAfterMove && HasMoved)
		{
			return false;
		}
		if (!IsMonster || !Player.IsAI)
		{
			return true;
		}
		return ActionCount == 0;
	}

	/// <summary>
	/// Keeps a single ghost copy. It is shown only while the creature is hidden from the local
	/// human.
	/// </summary>
	public void AddGhostObject(GameObject obj)
	{
		if (!(_ghostObject != null) && !(obj == null))
		{
			_ghostObject = (UnityEngine.Object.Instantiate(obj, base.transform.position, base.transform.rotation) as GameObject);
			if (_ghostObject != null)
			{
				_ghostObject.transform.parent = base.transform;
				_ghostObject.SetActive(!IsVisibleLocalHuman);
			}
		}
	}

	/// <summary>
	/// The field is left as is; once Unity completes the deferred destroy it compares equal to
	/// null, which lets AddGhostObject create a new ghost.
	/// </summary>
	public void RemoveGhostObject()
	{
		if (_ghostObject != null)
		{
			UnityEngine.Object.Destroy(_ghostObject);
		}
	}

	public void OnArcaneFulcrumLeft(ArcaneFulcrumInstance arcaneFulcrum)
	{
		if (this.ArcaneFulcrumLeft != null)
		{
			this.ArcaneFulcrumLeft(this, arcaneFulcrum);
		}
	}

	public void OnArcaneFulcrumEntered(ArcaneFulcrumInstance arcaneFulcrum)
	{
		if (this.ArcaneFulcrumEntered != null)
		{
			this.ArcaneFulcrumEntered(this, arcaneFulcrum);
		}
	}

	/// <summary>
	/// Resets regular actions and magic items to Ready; the default and grand magic actions are not
	/// touched.
	/// </summary>
	public void OnArenaCompleted()
	{
		foreach (ActionInstance action in Actions)
		{
			action.State = ActionState.Ready;
		}
		foreach (ActionInstance magicItem in MagicItems)
		{
			magicItem.State = ActionState.Ready;
		}
	}

	/// <summary>
	/// Sorts the enemy's active creatures by straight-line distance between node positions and
	/// returns the closest one, or null.
	/// </summary>
	public CreatureInstance GetNearestEnemy(NavNode fromNode = null)
	{
		if (fromNode == null)
		{
			fromNode = Node;
		}
		if (fromNode == null)
		{
			return null;
		}
		PlayerInstance enemyPlayer = Player.EnemyPlayer;
		if (enemyPlayer != null)
		{
			Vector3 pos = fromNode.transform.position;
			List<CreatureInstance> list = enemyPlayer.ActiveCreatures;
			list.Sort((CreatureInstance c1, CreatureInstance c2) => Vector3.Distance(pos, c1.Node.transform.position).CompareTo(Vector3.Distance(pos, c2.Node.transform.position)));
			return list.FirstOrDefault();
		}
		return null;
	}

	/// <summary>
	/// While the creature is walking this only requests a stop; MoveRoutine acts on it when the
	/// next node is reached.
	/// </summary>
	public override void StopMoving()
	{
		if (MoveState == CreatureMoveState.Moving)
		{
			MoveState = CreatureMoveState.Stopping;
		}
		else
		{
			base.StopMoving();
		}
	}

	/// <summary>
	/// Returns regular actions, then the default action, magic items and the grand magic action, in
	/// a new list.
	/// </summary>
	public List<ActionInstance> GetAllActions()
	{
		List<ActionInstance> list = new List<ActionInstance>(_actions);
		if (DefaultAction != null)
		{
			list.Add(DefaultAction);
		}
		if (MagicItems != null && MagicItems.Count > 0)
		{
			list.AddRange(MagicItems);
		}
		if (GrandMagicAction != null)
		{
			list.Add(GrandMagicAction);
		}
		return list;
	}

	/// <summary>
	/// An ArcaneFulcrum node is allowed only as the destination, only for a wizard, and only if it
	/// is empty or its unit may be ignored. Nodes with a level object or drop item are allowed only
	/// as the destination.
	/// </summary>
	protected override bool MovePathValidator(NavNode.NavLink link, NavNode toNode)
	{
		NavNode node = link.Node;
		if (node == null)
		{
			return false;
		}
		if (node.Type.IsSet(NavNodeType.ArcaneFulcrum))
		{
			if (node != toNode)
			{
				return false;
			}
			return IsWizard && (node.Unit == null || IgnoreUnitOnMove(node.Unit));
		}
		if ((node.LevelObject != null || node.DropItem != null) && node != toNode)
		{
			return false;
		}
		return base.MovePathValidator(link);
	}

	/// <summary>
	/// Links to the last path node before walking, so the destination is occupied for the whole
	/// walk. The path is checked again after OnUnitLeaving; if it was emptied meanwhile, the
	/// creature re-enters its node and stops.
	/// </summary>
	protected override IEnumerator StartMoving()
	{
		if (MovePath.Count == 0)
		{
			Debug.LogError("CreatureInstance::StartMoving() - move path is empty");
			yield break;
		}
		if (base.gameObject.GetComponent<iTween>() != null)
		{
			iTween.Stop("MoveTo");
		}
		yield return StartCoroutine(Node.OnUnitLeaving(this));
		if (MovePath == null || MovePath.Count == 0)
		{
			yield return StartCoroutine(Node.OnUnitEntered(this));
			yield break;
		}
		ChangeState(UnitState.Moving);
		MoveState = CreatureMoveState.Moving;
		NavNode lastNode = MovePath.Last();
		LinkWithNode(lastNode);
		LookAt(null);
		MoveIndex = 0;
		OnMovementStarted();
		IEnumerator e = MoveRoutine();
		while (e.MoveNext())
		{
			object current = e.Current;
			yield return current;
		}
	}

	protected override void OnMovementStarted()
	{
		UpdateMoveNodes();
		base.OnMovementStarted();
	}

	/// <summary>
	/// Base processing comes first, then node effects are swapped and movement penalties applied.
	/// </summary>
	protected override void OnMovedToNode(NavNode fromNode, NavNode toNode)
	{
		base.OnMovedToNode(fromNode, toNode);
		UpdateAppliedEffects(fromNode, toNode);
	}

	/// <summary>
	/// Settles the state, snaps onto the node over 0.1 seconds, and clears any pitch or roll left
	/// by the spline. AI creatures in an active arena turn toward the nearest enemy instead.
	/// </summary>
	protected override void OnMovementStopped()
	{
		ChangeState((!CanPerformAction()) ? UnitState.Spent : UnitState.Idle);
		CurrentSpeed = 0f;
		base.OnMovementStopped();
		iTween.MoveTo(base.gameObject, Node.transform.position, 0.1f);
		if (ActiveAction == null)
		{
			if (IsAIControlled && Arena.Active != null && Arena.Active.State == Arena.ArenaState.Active)
			{
				RotateToNearestEnemy();
			}
			else
			{
				RotateTo(new Vector3(0f, base.transform.localRotation.eulerAngles.y, 0f));
			}
		}
		MoveState = CreatureMoveState.Idle;
	}

	/// <summary>
	/// Wizards of human players stay linked to their node with the collider on; every other
	/// creature is unlinked and loses collision.
	/// </summary>
	protected override void OnKilled()
	{
		NrOfRoundsKilled = 0;
		Hitpoints = 0;
		if (!IsWizard || Player.IsAI)
		{
			LinkWithNode(null);
			if (Collider != null)
			{
				Collider.enabled = false;
			}
		}
		Audio.TriggerEvent($"sfx_creature_{Data.SFXId}_onKilled");
		base.OnKilled();
	}

	/// <summary>
	/// The object is activated briefly because GetComponentInChildren skips inactive objects by
	/// default; it is then restored to its previous state. Without an animator the component
	/// disables itself.
	/// </summary>
	private void OnInitialized()
	{
		if (_modelInstance == null && Data.ModelPrefab != null)
		{
			_modelInstance = (UnityEngine.Object.Instantiate(Data.ModelPrefab, base.transform.position, Quaternion.identity) as GameObject);
			if (_modelInstance != null)
			{
				_modelInstance.transform.parent = base.transform;
			}
		}
		base.transform.parent = Player.transform;
		base.transform.rotation = Player.ForwardRotation;
		Rigidbody orAddComponent = base.gameObject.GetOrAddComponent<Rigidbody>();
		orAddComponent.isKinematic = true;
		orAddComponent.useGravity = false;
		OwnershipIndicator.SetActive(Player.IsLocalHuman);
		bool activeSelf = base.gameObject.activeSelf;
		base.gameObject.SetActive(true);
		Animator = base.GetComponentInChildren<CreatureAnimator>();
		base.gameObject.SetActive(activeSelf);
		if (Animator == null)
		{
			Debug.LogError("CreatureAnimator not found for Creature", this);
			base.enabled = false;
		}
		Effects = base.GetComponentInChildren<CreatureEffects>();
	}

	/// <summary>
	/// Each passive action listening for the trigger is queued against the given node, or against
	/// this creature's node when it targets Self.
	/// </summary>
	private void TriggerPassiveActions(PassiveActionTriggers trigger, NavNode target)
	{
		foreach (PassiveActionInstance passiveAction in _passiveActions)
		{
			if (passiveAction.Triggers.IsSet(trigger))
			{
				NavNode actionTarget = target;
				if (passiveAction.Target == PassiveActionTarget.Self)
				{
					actionTarget = Node;
				}
				GameInstance.Current.RunCommand(passiveAction.Action.Perform(actionTarget));
			}
		}
	}

	/// <summary>
	/// Effects on the node left are removed from this creature and those on the node entered are
	/// applied. MoveDamage then ignores the shield.
	/// </summary>
	private void UpdateAppliedEffects(NavNode fromNode, NavNode toNode)
	{
		List<ActionEffectInstance> appliedEffects = fromNode.GetAppliedEffects();
		foreach (ActionEffectInstance item in appliedEffects)
		{
			item.Remove(this);
		}
		appliedEffects = toNode.GetAppliedEffects();
		foreach (ActionEffectInstance enteredEffect in appliedEffects)
		{
			enteredEffect.Apply(this);
		}
		if (HasModifier(CreatureModifier.MoveDamage))
		{
			ApplyDamage(GetModifierValue(CreatureModifier.MoveDamage), DamageType.Other, ignoreShield: true);
		}
		if (!HasModifier(CreatureModifier.ElevationSickness))
		{
			return;
		}
		// Any elevation change costs Skill at modifier value 1 or more and also Willpower at 2 or
		// more. For example, value 2 and elevation 3 to 1 lowers both by 1.
		int elevationChange = Mathf.Abs(fromNode.Elevation - toNode.Elevation);
		if (elevationChange != 0)
		{
			int modifierValue = GetModifierValue(CreatureModifier.ElevationSickness);
			if (modifierValue >= 1)
			{
				Skill--;
			}
			if (modifierValue >= 2)
			{
				Willpower--;
			}
		}
	}

	/// <summary>
	/// Recomputes the modifier's bit with the active rule, then runs side effects: Flying refreshes
	/// move nodes, and RandomMovement moves the creature at once.
	/// </summary>
	private void OnModifierChanged(CreatureModifier modifier)
	{
		if (_modifiers.ContainsKey(modifier) && (!modifier.IsToggle() || _modifiers[modifier] > 0))
		{
			_modifiersMask |= modifier.BitMask();
		}
		else
		{
			_modifiersMask &= ~modifier.BitMask();
		}
		switch (modifier)
		{
		case CreatureModifier.Flying:
			UpdateMoveNodes();
			break;
		case CreatureModifier.RandomMovement:
			if (HasModifier(CreatureModifier.RandomMovement))
			{
				MoveToRandomNode();
			}
			break;
		}
		if (this.ModifierChanged != null)
		{
			this.ModifierChanged(this, modifier);
		}
	}

	private void OnDamaged(int damage)
	{
		if (this.Damaged != null)
		{
			this.Damaged(this, damage);
		}
		Audio.TriggerEvent($"sfx_creature_{Data.SFXId}_onDamaged");
	}

	private void OnHealed(int amount)
	{
		if (this.Healed != null)
		{
			this.Healed(this, amount);
		}
		Audio.TriggerEvent("sfx_creature_onHeal");
	}

	/// <summary>
	/// Auras are reset to the Ignore Raycast layer after the recursive layer change so they stay
	/// out of raycasts.
	/// </summary>
	private void OnBecameVisibleFogOfWar()
	{
		base.gameObject.SetLayerRecursively("Creatures");
		foreach (AuraInstance aura in _auras)
		{
			aura.gameObject.SetLayerRecursively("Ignore Raycast");
		}
		if (_ghostObject != null)
		{
			_ghostObject.SetActive(false);
		}
		if (Player.IsAI)
		{
			IsActiveAI = true;
		}
		if (this.BecameVisibleFoW != null)
		{
			this.BecameVisibleFoW(this);
		}
	}

	private void OnBecameHiddenFogOfWar()
	{
		base.gameObject.SetLayerRecursively("FogOfWar");
		foreach (AuraInstance aura in _auras)
		{
			aura.gameObject.SetLayerRecursively("Ignore Raycast");
		}
		if (_ghostObject != null)
		{
			_ghostObject.SetActive(true);
		}
		if (this.BecameHiddenFoW != null)
		{
			this.BecameHiddenFoW(this);
		}
	}

	/// <summary>
	/// In an active arena MoveNodeType leaves out ArcaneFulcrum, so a wizard's reachable fulcrums
	/// are added here. Each must lie in the arena with a move path no longer than MoveRange.
	/// </summary>
	private void SetMoveNodes(List<NavNode> nodes)
	{
		_moveNodes = nodes.Where(CanStandOn).ToList();
		_moveNodesUpdaterRef = null;
		if (IsWizard && Arena.IsActive)
		{
			List<ArcaneFulcrumInstance> arcaneFulcrums = GameInstance.Current.ArcaneFulcrums;
			foreach (ArcaneFulcrumInstance item in arcaneFulcrums)
			{
				NavNode node = item.Node;
				if (Arena.Active.IsInArena(node) && Node.DistanceTo(node) <= MoveRange)
				{
					List<NavNode> movePath = GetMovePath(node, (List<UnitInstance>)null);
					if (movePath.Any() && movePath.Count() <= MoveRange)
					{
						_moveNodes.Add(node);
					}
				}
			}
		}
		if (this.MoveNodesChanged != null)
		{
			this.MoveNodesChanged(this);
		}
	}

	/// <summary>
	/// Random.Range with integers excludes its upper bound, so the index always lies inside the
	/// list.
	/// </summary>
	private void MoveToRandomNode()
	{
		if (MoveNodes.Count != 0 && Hitpoints != 0)
		{
			NavNode node = MoveNodes[Random.Range(0, MoveNodes.Count)];
			GameController.Current.Move(this, node);
		}
	}

	private void OnRotationComplete()
	{
		IsRotating = false;
	}

	/// <summary>
	/// Before walking, a flyer lifts to clear the tallest creature on its path, uses its normal fly
	/// height if any node is unwalkable or occupied, or stays at ground height otherwise.
	/// </summary>
	private IEnumerator MoveRoutine()
	{
		if (IsFlying)
		{
			List<CreatureInstance> creatures = (from n in MovePath.FindAll((NavNode n) => n != Node && n.Creature != null)
			select n.Creature).ToList();
			if (creatures.Any())
			{
				float maxHeight = creatures.Max((CreatureInstance c) => c.CapsuleCollider.transform.localPosition.y + c.CapsuleCollider.center.y + c.CapsuleCollider.height * c.CapsuleCollider.transform.localScale.y);
				Animator.SetFlyHeight(maxHeight);
			}
			else if (MovePath.Any((NavNode n) => !n.Type.IsSet(NavNodeType.Walkable) || n.Unit != null))
			{
				Animator.SetFlyHeight(Animator.FlyHeight);
			}
			else
			{
				Animator.SetFlyHeight(0f);
			}
		}
		RotateTo(MovePath[0].transform);
		if (MoveState == CreatureMoveState.Stopping)
		{
			OnMovementStopped();
			yield break;
		}
		// The spline runs from the current position through each path node. Segments holds
		// cumulative distances, so its last entry is the total length.
		Vector3[] positions = new Vector3[MovePath.Count + 1];
		positions[0] = base.transform.position;
		for (int k = 1; k < positions.Length; k++)
		{
			positions[k] = MovePath[k - 1].transform.position;
		}
		HermiteSpline spline = new HermiteSpline(positions, 0.9f);
		float[] segments = spline.Segments;
		float totalDistance = segments[segments.Length - 1];
		RemainingWalkDistance = totalDistance;
		float distance = 0f;
		CurrentSpeed = Animator.MovementSpeedCurve.Evaluate(0.5f);
		while (MoveIndex < MovePath.Count && distance < totalDistance)
		{
			// In an arena, speed follows the curve. The first segment ramps from 0 to 0.5, middle
			// segments use 0.5, and the last segment, or a stopping one, runs from 0.5 to 1. For
			// example, with segments 2, 4 and 6, distance 1 in the first segment reads 0.25, and
			// distance 5 in the last reads 0.75.
			if (Arena.IsActive)
			{
				float curvePosition = 0.5f;
				if (MoveIndex == MovePath.Count - 1 || MoveState == CreatureMoveState.Stopping)
				{
					float previousSegment = (MoveIndex > 0) ? segments[MoveIndex - 1] : 0f;
					curvePosition = 0.5f + (distance - previousSegment) / (segments[MoveIndex] - previousSegment) * 0.5f;
				}
				else if (MoveIndex == 0)
				{
					curvePosition = distance / segments[MoveIndex] * 0.5f;
				}
				CurrentSpeed = Animator.MovementSpeedCurve.Evaluate(curvePosition);
			}
			distance += CurrentSpeed * Time.deltaTime * 0.5f;
			RemainingWalkDistance = totalDistance - distance;
			Vector3 position = default(Vector3);
			Quaternion rotation = default(Quaternion);
			spline.EvaluateDistance(distance, out position, out rotation);
			base.transform.position = position;
			base.transform.rotation = rotation;
			// Reaching a segment's cumulative distance counts as arriving at that node; a pending
			// stop ends the walk there.
			if (distance >= segments[MoveIndex])
			{
				NavNode toNode = MovePath[MoveIndex];
				NavNode fromNode = (MoveIndex > 0) ? MovePath[MoveIndex - 1] : MoveStartNode;
				OnMovedToNode(fromNode, toNode);
				if (MoveState == CreatureMoveState.Stopping)
				{
					break;
				}
				MoveIndex++;
			}
			yield return null;
		}
		RemainingWalkDistance = 0f;
		OnMovementStopped();
	}

	/// <summary>
	/// Heals by the Regeneration value and, if anything healed, waits until the animator leaves its
	/// transition and Heal states.
	/// </summary>
	private IEnumerator Regenerate()
	{
		if (ApplyHealing(GetModifierValue(CreatureModifier.Regeneration)))
		{
			if (this.Regenerated != null)
			{
				this.Regenerated(this);
			}
			yield return null;
			while (Animator.IsInTransition || Animator.State == CreatureAnimatorState.Heal)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// The collections are created before base.Awake so that any base setup, and both Init
	/// overloads, find them allocated.
	/// </summary>
	public override void Awake()
	{
		_modifiers = new Dictionary<CreatureModifier, int>();
		_actions = new List<ActionInstance>();
		_passiveActions = new List<PassiveActionInstance>();
		_magicItems = new List<ActionInstance>();
		_auras = new List<AuraInstance>();
		base.Awake();
	}

	public override void Start()
	{
		if (Data == null)
		{
			Debug.LogError("CreatureInstance not initialized (call Init() when creating instance)", this);
			base.enabled = false;
			return;
		}
		switch (base.State)
		{
		case UnitState.Idle:
		case UnitState.Spent:
			if (Animator != null)
			{
				Animator.Play("Move/Idle.Idle");
			}
			break;
		case UnitState.Killed:
			if (Animator != null)
			{
				Animator.Play("Die");
			}
			if (Effects != null)
			{
				Effects.GhostEffect(false, 1f);
			}
			break;
		}
		_lastVisibleFogOfWar = !IsVisibleLocalHuman;
		base.Start();
	}

	/// <summary>
	/// Polls visibility every frame and fires a visible or hidden callback only when it changes.
	/// </summary>
	public void Update()
	{
		bool visible = IsVisibleLocalHuman;
		if (_lastVisibleFogOfWar != visible)
		{
			if (visible)
			{
				OnBecameVisibleFogOfWar();
			}
			else
			{
				OnBecameHiddenFogOfWar();
			}
			_lastVisibleFogOfWar = visible;
		}
	}

	/// <summary>
	/// Auras are destroyed explicitly along with the creature.
	/// </summary>
	public override void OnDestroy()
	{
		foreach (AuraInstance aura in _auras)
		{
			UnityEngine.Object.Destroy(aura.gameObject);
		}
		base.OnDestroy();
	}
}
