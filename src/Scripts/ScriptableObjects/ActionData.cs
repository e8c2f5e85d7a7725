/*
 * Holds the configured data for one action or spell: type, targeting, range, effects, cost,
 * duration and visual resources. Several getters derive their result from other fields rather than
 * returning the stored value, so pattern, targeting and type decide which stored numbers take
 * effect. Init fills the fields from an IOActionData record, and OnEnable clamps and normalises
 * them. OnBeforeSerialize and OnAfterDeserialize carry the modifier dictionary through two
 * parallel lists, because Unity does not serialise a Dictionary. CreateInstance turns the data
 * into a live ActionInstance on a new GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActionData : AssetData, ISerializationCallbackReceiver
{
	/// <summary>
	/// Used whenever _projectileOrigin is empty, both in OnEnable and in OnBeforeSerialize.
	/// </summary>
	private const string DEFAULT_PROJECTILE_ORIGIN = "mixamorig:LeftHand";
	
	#region Properties

	#region General Information

	/// <summary>
	/// All actions and spells are tagged with the type of action.
	/// </summary>
	[SerializeField]
	private ActionType _type;

	public ActionType Type
	{
		get { return _type; }
	}

	/// <summary>
	/// Harm maps by DamageType, and Vortex first branches on VortexType and then on DamageType for
	/// harm vortices. Example: a Vortex with VortexType.Harm and DamageType.Magic gives HarmMagic.
	/// Any combination that matches no case falls through to Unknown.
	/// </summary>
	public ActionPrimaryType PrimaryType
	{
		get
		{
			switch (Type)
			{
			    case ActionType.Harm:
			    {
				    switch (DamageType)
				    {
					    case DamageType.Physical:
						    return ActionPrimaryType.HarmPhysical;
					    case DamageType.Ranged:
						    return ActionPrimaryType.HarmRanged;
					    case DamageType.Magic:
						    return ActionPrimaryType.HarmMagic;
					    case DamageType.Other:
						    return ActionPrimaryType.HarmOther;
				    }
				    break;
			    }
			    case ActionType.Augment:
				    return ActionPrimaryType.Augment;
			    case ActionType.Hex:
				    return ActionPrimaryType.Hex;
			    case ActionType.Vortex:
			    {
				    switch (VortexType)
				    {
					    case VortexType.Harm:
						    switch (DamageType)
						    {
							    case DamageType.Physical:
								    return ActionPrimaryType.HarmPhysical;
							    case DamageType.Ranged:
								    return ActionPrimaryType.HarmRanged;
							    case DamageType.Magic:
								    return ActionPrimaryType.HarmMagic;
							    case DamageType.Other:
								    return ActionPrimaryType.HarmOther;
						    }
						    break;
					    case VortexType.Augment:
						    return ActionPrimaryType.Augment;
					    case VortexType.Hex:
						    return ActionPrimaryType.Hex;
				    }
				    break;
			    }
			}
			return ActionPrimaryType.Unknown;
		}
	}

	public override string Name
	{
		// The localisation key is built from the asset ID, so ID 12 looks up "ACTION_NAME_12";
		// Description uses the same scheme with ACTION_DESC_.
		get { return Localization.Get( string.Format("ACTION_NAME_{0}", ID) ); }
	}
	public override string Description
	{
		get { return Localization.Get( string.Format("ACTION_DESC_{0}", ID) ); }
	}
	#endregion
	#region Lore & Animation
	
	/// <summary>
	/// What lore of magic is associated with this action.
	/// </summary>
	[SerializeField]
	private LoresOfMagic _lore;
	
	public LoresOfMagic Lore
	{
		get { return _lore; }
	}
	
	/// <summary>
	/// Name for Animation State in Animator
	/// </summary>
	[SerializeField]
	private string _animationStateName;
	
	public string AnimationStateName
	{
		get { return _animationStateName; }
	}
	
	#endregion
	#region Action Targeting
		
	/// <summary>
	/// What, how targets are selected. 
	/// </summary>
	[SerializeField, EnumMask]
	private ActionTargets _targets;

	public ActionTargets Targets
	{
		get { return _targets; }
	}

	/// <summary>
	/// How, the targets are selected. 
	/// </summary>
	[SerializeField, EnumMask]
	private ActionTargeting _targeting;

	public ActionTargeting Targeting
	{
		get { return _targeting; }
	}

	/// <summary>
	/// How far targeting range can go. LOS (Line of Sight) may limit range further 
	/// by obstructions such as cover.
	/// </summary>
	[SerializeField, HideInInspectorIf("_type", ActionType.Summon, ActionType.Vortex)]
	private ActionPattern _pattern;

	public ActionPattern Pattern
	{
		get { return _pattern; }
	}

	[SerializeField, HideInInspectorIf("_pattern", ActionPattern.Single, ActionPattern.Arena)]
	private int _patternRange;

	public int PatternRange
	{
		get { return _patternRange; }
	}

	[SerializeField, HideInInspectorIfNot("_pattern", ActionPattern.Cone)]
	private float _coneAngle;

	public float ConeAngle
	{
		get { return _coneAngle; }
	}

	
	/// <summary>
	/// If applicable, requires moving a creature into a termination target
	/// </summary>
	[SerializeField, HideInInspectorIf("_type", ActionType.Summon, ActionType.Vortex)]
	private bool _hasTerminationTarget;

	public bool HasTerminationTarget
	{
		get { return _hasTerminationTarget; }
	}
	
	/// <summary>
	/// What is the termination target of this action.
	/// </summary>
	[SerializeField, EnumMask]
	private ActionTargets _terminationTargets;

	public ActionTargets TerminationTargets
	{
		get { return _terminationTargets; }
	}
	
	#endregion
	#region Action Distance
		
	[SerializeField, HideInInspectorIf("_pattern", ActionPattern.Adjacent, ActionPattern.Arena)]
	private int _splashRange;

	/// <summary>
	/// The stored splash range only counts for the five listed patterns; every other pattern
	/// reports 0 whatever is stored.
	/// </summary>
	public int SplashRange
	{
		get
		{
			switch (Pattern)
			{
			    case ActionPattern.Single:
			    case ActionPattern.Linear:
			    case ActionPattern.Diagonal:
			    case ActionPattern.LinearAndDiagonal:
			    case ActionPattern.Cone:
				    return _splashRange;
			}
			return 0;
		}
	}
	
	[SerializeField, Range(0, 100)]
	private int _chainReactionDistance;
	
	public bool HasChainReaction
	{
		get { return ChainReactionDistance > 0; }
	}
	/// <summary>
	/// Only a single-target action with no termination target that is not a Summon has a chain
	/// reaction; HasChainReaction depends on this getter, and OnEnable zeroes the stored value
	/// under the same rule.
	/// </summary>
	public int ChainReactionDistance
	{
		get
		{
			if (!HasTerminationTarget && Pattern == ActionPattern.Single && Type != ActionType.Summon)
				return _chainReactionDistance;
			return 0;
		}
	}

	#endregion
	#region Action Effect
   
	/// <summary>
	/// Strength can be Augmented or Hexed, status effects are applies based on this, what is the lore of this effect.
	/// </summary>
	[SerializeField, Range(1, 8)]
	private int _strength;
	
	public int Strength
	{
		get { return _strength; }
	}
	
	/// <summary>
	/// Speed can be Augmented or Hexed, status effects are applies based on this, what is the lore of this effect.
	/// </summary>
	[SerializeField, Range(1, 8)]
	private int _speed;

	/// <summary>
	/// Targeting is a flag mask, and the checks run in order: LOS or Free returns the stored speed,
	/// otherwise Direct or Adjacent returns 1, otherwise 0. Example: LOS and Direct both set gives
	/// the stored speed.
	/// </summary>
	public int Speed
	{
		get
		{
			if (Targeting.IsSet (ActionTargeting.LOS) || Targeting.IsSet (ActionTargeting.Free))
				return _speed;
			if (Targeting.IsSet (ActionTargeting.Direct) || Targeting.IsSet (ActionTargeting.Adjacent))
				return 1;
			return 0;
		}
	}
	
	[SerializeField]
	private string _sfxId;
	
	public string SFXId
	{
		get { return _sfxId; }
	}
	
	[SerializeField]
	private DamageType _damageType;

	public DamageType DamageType
	{
		get { return _damageType; }
	}
	
	[SerializeField, HideInInspectorIfNot("_type", ActionType.Vortex)]
	private VortexType _vortexType;

	public VortexType VortexType
	{
		get { return _vortexType; }
	}

	[SerializeField]
	private List<ActionModifier> _modifiersKeys;
	[SerializeField]
	private List<int> _modifiersValues;

	/// <summary>
	/// Runtime modifier lookup; it is not serialised directly and is rebuilt on deserialisation or
	/// by Init.
	/// </summary>
	private Dictionary<ActionModifier, int> _modifiers;
	
	public Dictionary<ActionModifier, int> Modifiers
	{
		get { return _modifiers; }
	}
	
	[SerializeField, Tooltip("Cost of using this action")]
	private int _cost;
	
	public int Cost
	{
		get { return _cost; }
	}
	
	[SerializeField, Tooltip("Type of currency for action cost. Power by as default")]
	private CurrencyType _costCurrency = CurrencyType.Power;
	
	public CurrencyType CostCurrency
	{
		get {
			return _costCurrency;
		}
	}
	
	[SerializeField, Tooltip("If true, when this action is performed, it'll consume an action point.")]
	private bool _usesActionPoint = true;

	public bool UsesActionPoint
	{
		get { return _usesActionPoint; }
	}
	
	[SerializeField]
	private bool _effectRequiresDieRoll = true;
	
	public bool EffectRequiresDieRoll {
		get { return _effectRequiresDieRoll; }
	}
	
	[SerializeField]
	private ActionTier _tier;
	
	public ActionTier Tier
	{
		get { return _tier; }
	}
	
	[SerializeField]
	private bool _isAvailableAsScroll;

	public bool IsAvailableAsScroll
	{
		get { return _isAvailableAsScroll; }
	}
	
	[SerializeField]
	private bool _isAvailableAsSpecialScroll;
	
	public bool IsAvailableAsSpecialScroll {
		get { return _isAvailableAsSpecialScroll; }
	}
	
	[SerializeField, HideInInspectorIf("_tier", ActionTier.None)]
	private CardRarity _spellRarity;
	
	public CardRarity SpellRarity {
		get { return _spellRarity; }
	}
	
	
	[SerializeField]
	private ActionEffectData _effect;

	public ActionEffectData Effect
	{
		get { return _effect; }
	}
	
	[SerializeField, Tooltip("This effect will happen exclusively if Roll == Fumble. Data.Effect will never happen")] 
	private ActionEffectData _fumbleEffect;

	public ActionEffectData FumbleEffect
	{
		get { return _fumbleEffect; }
	}

	[SerializeField, Tooltip("This effect will happen IN ADDITION to Data.Effect. Effect above will happen first, then this")]
	private ActionEffectData _irresistableEffect;

	public ActionEffectData IrresistableEffect
	{
		get { return _irresistableEffect; }
	}
	
	#endregion

	#region Action Spawn

	[SerializeField, HideInInspectorIfNot("_type", ActionType.Summon)]
	private CreatureData _summonCreature;
	public CreatureData SummonCreature
	{
		get { return _summonCreature; }
	}
	public int SummonCreatureID
	{
		// Returns 0 when no creature is assigned.
		get { return SummonCreature != null ? SummonCreature.ID : 0; }
	}

	#endregion
	#region VisualEffects

	/// <summary>
	/// How this spell is cast. Apart from Summon, all spells affect targeted tiles.
	/// </summary>
	[SerializeField, HideInInspectorIf("_type", ActionType.Summon, ActionType.Vortex)]
	private ActionTargetType _targetType;

	public ActionTargetType TargetType
	{
		get { return _targetType; }
	}
	
	[SerializeField, Resource(typeof(GameObject))]
	private Resource _projectileObject;

	public GameObject ProjectileObject
	{
		// Each resource getter returns null both when the Resource is unset and when its asset is
		// not a GameObject.
		get { return _projectileObject != null ? _projectileObject.Asset as GameObject : null; }
	}
	
	[SerializeField]
	private float _projectileSpeed;

	public float ProjectileSpeed
	{
		get { return _projectileSpeed; }
	}
	
	[SerializeField]
	private string _projectileOrigin;

	public string ProjectileOrigin {
		get { return _projectileOrigin; }
	}
	
	[SerializeField, Resource(typeof(GameObject))]
	private Resource _hitVFX;

	public GameObject HitVFX
	{
		get { return _hitVFX != null ? _hitVFX.Asset as GameObject : null; }
	}
	
	[SerializeField, Resource(typeof(GameObject))]
	private Resource _splashVFX;

	public GameObject SplashVFX
	{
		get { return _splashVFX != null ? _splashVFX.Asset as GameObject : null; }
	}
	
	[SerializeField, Resource(typeof(GameObject))]
	private Resource _endVFX;

	public GameObject EndVfx
	{
		get { return _endVFX != null ? _endVFX.Asset as GameObject : null; }
	}
	
	[SerializeField, Resource(typeof(GameObject))]
	private Resource _instanceVFX;
	
	public GameObject InstanceVFX
	{
		get { return _instanceVFX != null ? _instanceVFX.Asset as GameObject : null; }
	}
	#endregion
	#region Action Duration

	/// <summary>
	/// How long does the action persist on the Board Grid.
	/// </summary>
	[SerializeField, HideInInspectorIf("_type", ActionType.Summon, ActionType.Vortex)]
	private ActionDuration _duration;

	public ActionDuration Duration
	{
		get { return _duration; }
	}

	/// <summary>
	/// How many turns does a spell persist for. If 0, the spell is permanent effect over entire battle
	/// </summary>
	[SerializeField, HideInInspectorIf("_duration", ActionDuration.Instant, ActionDuration.Permanent)]
	private int _durationTime;

	public int DurationTime
	{
		get { return _durationTime; }
	}
	
	[SerializeField, HideInInspectorIfNot("_type", ActionType.Vortex)]
	private bool _applyEffectOnEnd;
	
	public bool ApplyEffectOnEnd {
		get {
			return _applyEffectOnEnd;
		}
	}
	
	[SerializeField, Tooltip("Cooldown of action after use (in turns)"), HideInInspectorIf("_type", ActionType.Summon)] 
	private int _cooldownTime;

	public int CooldownTime
	{
		get { return _cooldownTime; }
	}
	
	[SerializeField]
	private bool _aiCanPerformAfterMove = true;
	
	public bool AICanPerformAfterMove
	{
		get { return _aiCanPerformAfterMove; }
	}
	
	[SerializeField, EnumMask]
	private ActionTargets _effectInstanceTargets = (ActionTargets) int.MaxValue;
	public ActionTargets EffectInstanceTargets
	{
		get { return _effectInstanceTargets; }
	}
	
	[SerializeField, HideInInspectorIfNot("_type", ActionType.Augment)]
	private int _minDice = -1;
	
	public int MinDice {
		get {
			return _minDice;
		}
	}
	#endregion
	#endregion

	/// <summary>
	/// Builds a new GameObject named after this asset and attaches an ActionInstance. If that
	/// component's Init rejects the data, the object is destroyed and null is returned, so callers
	/// must check for null.
	/// </summary>
	public ActionInstance CreateInstance( CreatureInstance owner )
	{
		GameObject obj = new GameObject (name);
		ActionInstance action = obj.AddComponent<ActionInstance>();
		
		if (!action.Init (this, owner))
		{
		    // Failed
			Destroy (action.gameObject);
			return null;
		}
		return action;
	}
	/// <summary>
	/// Copies the numeric fields of the record into the typed fields by casting, and builds new
	/// effect objects from the record's effect data.
	/// </summary>
	public void Init (IOActionData data)
	{
		// General
		_type                = (ActionType) data.Type;
		_lore                = (LoresOfMagic) data.Lore;
		
		// Hit
		_vortexType          = (VortexType) data.VortexType;
		_damageType          = (DamageType) data.DamageType;
		_strength            = data.Strength;
		_speed               = data.Speed;
		
		// Targeting
		_targetType          = (ActionTargetType) data.TargetType;
		_targeting           = (ActionTargeting) data.Targeting;
		_targets             = (ActionTargets) data.Targets;
		_pattern             = (ActionPattern) data.Pattern;
		_patternRange        = data.PatternRange;
		_coneAngle           = data.ConeAngle;
		
		// Termination
		_terminationTargets  = (ActionTargets) data.TerminationTargets;
		
		// Area
		_splashRange         = data.SplashRange;
		_chainReactionDistance = data.ChainReactionDistance;
		
		// Duration
		_duration            = (ActionDuration) data.Duration;
		_durationTime        = data.DurationTime;
		// A stored 0xFF becomes -1, a value the lower bound of OnEnable's clamp keeps.
		_cooldownTime              = data.CooldownTime == 0xFF ? -1 : data.CooldownTime;
		
		// Cost & Upkeep
		_cost                = data.Cost;
		_costCurrency        =(CurrencyType) data.CurrencyCost;
		_usesActionPoint     = data.UsesActionPoint;
		
		// Visual Effects
		_projectileSpeed     = data.ProjectileSpeed;
		
		// Spell Effect
		_effect              = new ActionEffectData (data.Effect);
		_fumbleEffect        = new ActionEffectData (data.FumbleEffect);
		_irresistableEffect  = new ActionEffectData (data.IrresistableEffect);
		
		// Spawning Creature
		_summonCreature      = data.SummonCreature;
		
		// Modifiers
		_modifiers           = new Dictionary<ActionModifier, int>();
		// Each byte key is cast to ActionModifier and each short value is widened to int; Add
		// throws if the same key appears twice.
		foreach(KeyValuePair<byte, short> pair in data.Modifiers)
		{
			ActionModifier key = (ActionModifier)pair.Key;
			int value = pair.Value;
			_modifiers.Add(key, value);
		}
		
		// Tier
		if (data.Tier != 0xFF)
			_tier = (ActionTier)data.Tier;
	}
	/// <summary>
	/// A modifier only counts as present when its value is above 0, so a stored 0 or a negative
	/// value reads as absent here, while GetModifierValue still returns it.
	/// </summary>
	public bool HasModifier (ActionModifier mod)
	{
		return _modifiers.ContainsKey (mod) && _modifiers[mod] > 0;
	}
	public int GetModifierValue (ActionModifier mod)
	{
		if (_modifiers.ContainsKey (mod))
			return _modifiers[mod];
		return 0;
	}

	#region Messanging
	
	/// <summary>
	/// Clamps numbers into their ranges and forces type-dependent settings. The order matters:
	/// Summon and Vortex are forced to Instant and Single first, so the Instant check below clears
	/// their VFX and the chain-reaction check sees the forced pattern. Example: a Vortex keeps
	/// _endVFX but loses _instanceVFX.
	/// </summary>
	public void OnEnable ()
	{
		_strength       = Mathf.Clamp (_strength, 1, 8);
		_speed          = Mathf.Clamp (_speed, 1, 8);
		// Pattern range and duration time are raised to at least 1, and cooldown to at least -1.
		_patternRange   = Mathf.Clamp (_patternRange, 1, int.MaxValue);
		_durationTime   = Mathf.Clamp (_durationTime, 1, int.MaxValue);
		_cooldownTime         = Mathf.Clamp (_cooldownTime, -1, int.MaxValue);
		_projectileSpeed = Mathf.Max(1F, _projectileSpeed);
		
		if (string.IsNullOrEmpty(_projectileOrigin))
			_projectileOrigin = DEFAULT_PROJECTILE_ORIGIN;
		
		if (_type == ActionType.Summon || _type == ActionType.Vortex)
		{
		    _duration = ActionDuration.Instant;
		    _pattern = ActionPattern.Single;
		    _hasTerminationTarget = false;
		}
		if (_type == ActionType.Summon)
		{
		    _splashRange = 0;
		    _targets = ActionTargets.EmptyTile;
		}
		if (_duration == ActionDuration.Instant)
		{
		    _instanceVFX = null;
		    if ( Type != ActionType.Vortex )
				_endVFX = null;
		}
		// Equality only matches when Direct is the sole flag set; a combined mask keeps its stored
		// speed.
		if (_targeting == ActionTargeting.Direct)
		    _speed = 1;
		
		_chainReactionDistance = Mathf.Clamp (_chainReactionDistance, 0, 100);
		// Applies the same rule the ChainReactionDistance getter uses, so the stored value matches
		// what the getter reports.
		if (_hasTerminationTarget || Pattern != ActionPattern.Single || Type == ActionType.Summon)
			_chainReactionDistance = 0;

		// Effects are always non-null after OnEnable, so callers can read them without null
		// checks.
		if (_effect == null)
			_effect = new ActionEffectData ();
		if (_fumbleEffect == null)
			_fumbleEffect = new ActionEffectData ();
		if (_irresistableEffect == null)
			_irresistableEffect = new ActionEffectData ();
		
		// None and RealMoney are replaced by Power as the cost currency.
		if (_costCurrency == CurrencyType.None || _costCurrency == CurrencyType.RealMoney)
			_costCurrency = CurrencyType.Power;
	}
	
	/// <summary>
	/// Clears references that do not apply before Unity writes the asset: the summon creature for
	/// non-Summon types and the splash VFX when splash range is 0 or less. The modifier lists are
	/// then rebuilt from scratch on every call, so entries left over from the last save cannot
	/// linger.
	/// </summary>
	public void OnBeforeSerialize ()
	{
		if (_type != ActionType.Summon)
			_summonCreature = null;
		
		if (_splashRange <= 0)
			_splashVFX = null;
		
		if (_type == ActionType.Summon || _type == ActionType.Vortex)
		{
			_duration = ActionDuration.Instant;
			_pattern = ActionPattern.Single;
		}
		if (string.IsNullOrEmpty(_projectileOrigin))
			_projectileOrigin = DEFAULT_PROJECTILE_ORIGIN;
		
		_modifiersKeys = new List<ActionModifier>();
		_modifiersValues = new List<int>();
		
		// With no dictionary yet, an empty one is created and both lists stay empty.
		if (_modifiers == null)
		{
			_modifiers = new Dictionary<ActionModifier, int>();
		}
		else
		{
			foreach (KeyValuePair<ActionModifier, int> pair in _modifiers)
			{
				_modifiersKeys.Add(pair.Key);
				_modifiersValues.Add(pair.Value);
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the dictionary by index, which relies on both lists having the same length and
	/// order, as OnBeforeSerialize writes them. The lists are nulled afterwards, so _modifiers is
	/// the only copy kept at runtime.
	/// </summary>
	public void OnAfterDeserialize ()
	{
		_modifiers = new Dictionary<ActionModifier, int>();
		for(int i=0; i<_modifiersKeys.Count; i++)
		{
			ActionModifier key = _modifiersKeys[i];
			int value = _modifiersValues[i];
			_modifiers.Add(key, value);
		}
		
		_modifiersKeys = null;
		_modifiersValues = null;
	}

	#endregion
}
