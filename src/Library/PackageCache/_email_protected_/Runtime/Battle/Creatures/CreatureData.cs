/*
 * Holds a creature's editable starting definition as a serialized asset: stats, prefabs, icons,
 * actions, modifiers, passive actions and aura. Unity's serializer does not store Dictionary
 * fields, so OnBeforeSerialize flattens the modifier dictionary into two parallel lists and
 * OnAfterDeserialize rebuilds it from them. Init overwrites most fields from an IOCreatureData
 * record, Validate compares this asset with such a record field by field, and Apply overwrites
 * only the six stats. CreateInstance spawns a CreatureInstance GameObject from this data, and
 * LoadAssets drives the model prefab's loader as a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class CreatureData : AssetData, ISerializationCallbackReceiver
{
	/// <summary>
	/// Type of creature 
	/// </summary>
	[SerializeField]
	private CreatureType _type;

	/// <summary>
	/// 3D model GameObject
	/// </summary>
	[Resource(typeof(GameObject))]
	[SerializeField]
	private Resource _modelPrefab;
	/// <summary>
	/// Model prefab used in resurrection
	/// </summary>
	[Resource(typeof(GameObject))]
	[SerializeField]
	private Resource _frontendPrefab;

	/// <summary>
	/// Selection icon in forge/wizard screen
	/// </summary>
	[SerializeField]
	private Sprite _frontendIcon;
	/// <summary>
	/// Status icon fpr statuses in UI such as CURSED
	/// </summary>
	[SerializeField]
	private Sprite _statusIcon;
	/// <summary>
	/// The icon that is shown on the card
	/// </summary>
	[SerializeField]
	private Sprite _cardImage;

	/// <summary>
	/// Start hitpoints 
	/// </summary>
	[Range(1, 20)]
	[SerializeField]
	private int _startHitpoints;
	/// <summary>
	/// Start melee skill
	/// </summary>
	[Range(-6, 6)]
	[SerializeField]
	private int _skill;
	/// <summary>
	/// Start speed
	/// </summary>
	[Range(1, 8)]
	[SerializeField]
	private int _speed;
	/// <summary>
	/// Start dexterery
	/// </summary>
	[Range(1, 8)]
	[SerializeField]
	private int _dexterity;
	/// <summary>
	/// Start toughness 
	/// </summary>
	[Range(1, 8)]
	[SerializeField]
	private int _toughness;
	/// <summary>
	/// Start willpower 
	/// </summary>
	[Range(1, 8)]
	[SerializeField]
	private int _willpower;

	/// <summary>
	/// The default action executed from home area 
	/// </summary>
	[HideInInspectorIf("_type", CreatureType.Wizard)]
	[SerializeField]
	private ActionData _defaultAction;

	/// <summary>
	/// Action to be unlocked by slotting a grand magic item
	/// </summary>
	[HideInInspectorIfNot("_type", CreatureType.Wizard)]
	[SerializeField]
	private ActionData _grandMagicAction;

	/// <summary>
	/// Starting list of action belonging to this creature 
	/// </summary>
	[SerializeField]
	private List<ActionData> _actions;
	/// <summary>
	/// Runtime modifier lookup, not serialized itself; the two lists below carry its contents
	/// through serialization. HasModifier treats a value of zero or less as absent.
	/// </summary>
	private Dictionary<CreatureModifier, int> _modifiers = new Dictionary<CreatureModifier, int>();
	/// <summary>
	/// Parallel lists in which index i of the keys pairs with index i of the values.
	/// OnAfterDeserialize reads the values list at every key index, so it must be at least as long
	/// as the keys list.
	/// </summary>
	[SerializeField]
	private List<CreatureModifier> _modifiersKeys;
	[SerializeField]
	private List<int> _modifiersValues;

	[SerializeField]
	private List<PassiveActionData> _passiveActions;

	[SerializeField]
	private AuraData _aura;

	/// <summary>
	/// Only applies to wizards. Determines the number of available item slots set in the editor, should be between 0 and 3 
	/// </summary>
	[HideInInspectorIfNot("_type", CreatureType.Wizard)]
	[SerializeField]
	private int _itemSlotCount = 2;

	[SerializeField]
	private string _sfxId;

	/// <summary>
	/// If set to 0, no bonus is applied
	/// </summary>
	[Range(0, 3)]
	[SerializeField]
	private int _arcaneFulcrumBonusPower = 2;

	[SerializeField]
	private bool _isLocked;

	public override string Name
	{
		get { return Localization.Get(string.Format("CREATURE_NAME_{0}", ID)); }
	}

	public override string Description
	{
		get { return Localization.Get(string.Format("CREATURE_DESC_{0}", ID)); }
	}

	/// <summary>
	/// Cuts the localized description at its first newline, so "Fast.\nFlies" gives "Fast."; text
	/// without a newline is returned whole. Description does a fresh localization lookup on every
	/// access.
	/// </summary>
	public string ShortDescription
	{
		get
		{
			int index = Description.IndexOf("\n", StringComparison.Ordinal);
			if(index != -1)
			{
				var result = Description.Substring(0, index);
				return result;
			}
			return Description;
		}
	}

	public CreatureType Type
	{
		get { return _type; }
	}

	/// <summary>
	/// Returns null when no resource is assigned or when the resource's asset is not a GameObject.
	/// </summary>
	public GameObject ModelPrefab
	{
		get
		{
			if(_modelPrefab != null)
				return _modelPrefab.Asset as GameObject;
			return null;
		}
	}

	public GameObject FrontendPrefab
	{
		get
		{
			if(_frontendPrefab != null)
				return _frontendPrefab.Asset as GameObject;
			return null;
		}
	}

	public Sprite FrontendIcon
	{
		get { return _frontendIcon; }
	}

	public Sprite StatusIcon
	{
		get { return _statusIcon; }
	}

	public Sprite CardImage
	{
		get { return _cardImage; }
	}

	public int StartHitpoints
	{
		get { return _startHitpoints; }
	}

	public int Skill
	{
		get { return _skill; }
	}

	public int Speed
	{
		get { return _speed; }
	}

	public int Dexterity
	{
		get { return _dexterity; }
	}

	public int Toughness
	{
		get { return _toughness; }
	}

	public int Willpower
	{
		get { return _willpower; }
	}

	/// <summary>
	/// Returns a new copy on every call and never returns null, so callers may change the list
	/// without altering the asset. SpellSlotCount and Validate each build a fresh copy on every
	/// access.
	/// </summary>
	public List<ActionData> Actions
	{
		get
		{
			if(_actions != null)
				return new List<ActionData>(_actions);
			return new List<ActionData>();
		}
	}

	public Dictionary<CreatureModifier, int> Modifiers
	{
		get { return _modifiers; }
	}

	public List<PassiveActionData> PassiveActions
	{
		get { return _passiveActions; }
	}

	public ActionData GrandMagicAction
	{
		get { return _grandMagicAction; }
	}
	/// <summary>
	/// Yields 0 when no grand magic action is set, so Validate can compare it directly with the
	/// record's ID; AuraID and DefaultActionID follow the same rule.
	/// </summary>
	public int GrandMagicActionID
	{
		get { return GrandMagicAction != null ? GrandMagicAction.ID : 0; }
	}

	public string SFXId
	{
		get { return _sfxId; }
	}
	/// <summary>
	/// A wizard gets one spell slot per starting action; every other type gets none.
	/// </summary>
	public int SpellSlotCount
	{
		get
		{
			if(Type == CreatureType.Wizard)
				return Actions.Count;
			else return 0;
		}
	}
	public int ItemSlotCount
	{
		get
		{
			return _itemSlotCount;
		}
	}

	public AuraData Aura
	{
		get { return _aura; }
	}
	public int AuraID
	{
		get { return Aura != null ? Aura.ID : 0; }
	}
	
	public ActionData DefaultAction
	{
		get { return _defaultAction; }
	}
	public int DefaultActionID
	{
		get { return DefaultAction != null ? DefaultAction.ID : 0; }
	}

	public int ArcaneFulcrumBonusPower
	{
		get { return _arcaneFulcrumBonusPower; }
	}

	public bool IsLocked
	{
		get
		{
			return _isLocked;
		}
	}

	public string LockedDescription
	{
		get { return Localization.Get(string.Format("LOCKED_DESC_{0}", ID)); }
	}

	/// <summary>
	/// Prefixes the ID with the creature type, so a wizard with ID 7 gives "WIZARD_7"; any unlisted
	/// type falls back to "CREATURE_".
	/// </summary>
	public string ItemID
	{
		get
		{
			switch(Type)
			{
			case CreatureType.Monster:
				return string.Format("MONSTER_{0}", ID);
			case CreatureType.Wizard:
				return string.Format("WIZARD_{0}", ID);
			case CreatureType.Spellcaster:
				return string.Format("SPELLCASTER_{0}", ID);
			default:
				return string.Format("CREATURE_{0}", ID);
			}
		}
	}

	/// <summary>
	/// Builds a GameObject named after this asset and adds a CreatureInstance to it. If that
	/// instance's Init fails, the object is destroyed and null is returned, so callers must check
	/// for null.
	/// </summary>
	public CreatureInstance CreateInstance(NavNode node, PlayerInstance player)
	{
		var creature = new GameObject(name).AddComponent<CreatureInstance>();
		if(!creature.Init(this, node, player))
		{
			UnityEngine.Object.Destroy(creature.gameObject);
			return null;
		}

		return creature;
	}

	public bool HasModifier(CreatureModifier modifier)
	{
		return _modifiers.ContainsKey(modifier) && _modifiers[modifier] > 0;
	}

	/// <summary>
	/// Copies stats, actions, modifiers, passives and aura from the record into new collections,
	/// leaving the type, prefabs and icons untouched. A passive action that resolves to no action
	/// is logged and dropped, so the passive count can end up smaller than the record's.
	/// </summary>
	public void Init(IOCreatureData data)
	{
		_startHitpoints = data.StartHitpoints;
		_skill = data.Skill;
		_speed = data.Speed;
		_dexterity = data.Dexterity;
		_toughness = data.Toughness;
		_willpower = data.Willpower;
		_defaultAction = data.DefaultAction;
		_grandMagicAction = data.GrandMagicAction;
		_actions = new List<ActionData>(data.Actions);
		_modifiers = new Dictionary<CreatureModifier, int>();
		foreach(var item in data.Modifiers)
		{
			_modifiers.Add((CreatureModifier)item.Key, (int)item.Value);
		}

		_passiveActions = new List<PassiveActionData>();
		foreach(var passiveData in data.PassiveActions)
		{
			var passive = new PassiveActionData(passiveData);
			if(passive.Action != null)
				_passiveActions.Add(passive);
			else
				Debug.LogError("No such action data: " + passiveData.ActionDataID);
		}
		_aura = data.Aura;

		// A value of -1 in the record keeps the current bonus instead of overwriting it.
		if(data.ArcaneFulcrumBonusPower != -1)
		{
			_arcaneFulcrumBonusPower = data.ArcaneFulcrumBonusPower;
		}
	}

	/// <summary>
	/// Returns true only if the record matches this asset in ID, type, all six stats, referenced
	/// action and aura IDs, bonus power, collection sizes, and collection contents; it stops at the
	/// first mismatch.
	/// </summary>
	public bool Validate(IOCreatureData ioCreature)
	{
		if(ID != ioCreature.ID)
			return false;

		if((int)Type != ioCreature.Type)
			return false;

		if(StartHitpoints != ioCreature.StartHitpoints)
			return false;
		if(Skill != ioCreature.Skill)
			return false;
		if(Speed != ioCreature.Speed)
			return false;
		if(Dexterity != ioCreature.Dexterity)
			return false;
		if(Toughness != ioCreature.Toughness)
			return false;
		if(Willpower != ioCreature.Willpower)
			return false;

		if(DefaultActionID != ioCreature.DefaultActionID)
			return false;

		if(GrandMagicActionID != ioCreature.GrandMagicActionID)
			return false;

		if(AuraID != ioCreature.AuraID)
			return false;

		if(ArcaneFulcrumBonusPower != ioCreature.ArcaneFulcrumBonusPower)
			return false;

		if(Actions.Count != ioCreature.ActionsID.Count)
			return false;
		if(PassiveActions.Count != ioCreature.PassiveActions.Count)
			return false;
		if(Modifiers.Count != ioCreature.Modifiers.Count)
			return false;

		// Actions are checked by membership only, so the same IDs in a different order still pass.
		if(!Actions.All(action => ioCreature.ActionsID.Contains(action.ID)))
			return false;

		// Record keys are bytes, so each modifier is cast to byte for the lookup and the value
		// must be equal too.
		foreach(var item in Modifiers)
		{
			if(!ioCreature.Modifiers.ContainsKey((byte)item.Key))
				return false;
			if(ioCreature.Modifiers[(byte)item.Key] != item.Value)
				return false;
		}

		// Passive actions are compared position by position on action ID, triggers and target, so
		// their order matters.
		for(int i = 0; i < PassiveActions.Count; i++)
		{
			var data = PassiveActions[i];
			var ioData = ioCreature.PassiveActions[i];
			if(data.Action.ID != ioData.ActionDataID)
				return false;
			if((int)data.Triggers != ioData.Triggers)
				return false;
			if((int)data.Target != ioData.Target)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Overwrites only the six stats, with Hitpoints going to the start hitpoints. Nothing is
	/// clamped here, so out-of-range values stay until OnEnable clamps them.
	/// </summary>
	public void Apply(CreatureAttributes attributes)
	{
		_skill = attributes.Skill;
		_startHitpoints = attributes.Hitpoints;
		_speed = attributes.Speed;
		_dexterity = attributes.Dexterity;
		_toughness = attributes.Toughness;
		_willpower = attributes.Willpower;
	}

	/// <summary>
	/// Steps the model resource's loader and passes on each value it yields, so the calling
	/// coroutine waits until loading ends. Does nothing when no model prefab is set, and the
	/// frontend prefab is not loaded here.
	/// </summary>
	public IEnumerator LoadAssets()
	{
		if(_modelPrefab != null)
		{
			var loader = _modelPrefab.LoadAsset();
			while(loader.MoveNext())
				yield return loader.Current;
		}
	}

	#region Unity
	/// <summary>
	/// The Range attributes only limit inspector input, so values are clamped again to the same
	/// ranges; for example, a skill of 9 becomes 6.
	/// </summary>
	public void OnEnable()
	{
		_skill = Mathf.Clamp(_skill, -6, 6);
		_startHitpoints = Mathf.Clamp(_startHitpoints, 1, 20);
		_speed = Mathf.Clamp(_speed, 1, 8);
		_dexterity = Mathf.Clamp(_dexterity, 1, 8);
		_toughness = Mathf.Clamp(_toughness, 1, 8);
		_willpower = Mathf.Clamp(_willpower, 1, 8);
	}

	/// <summary>
	/// Clears the fields that do not apply to the type before saving: monsters and spellcasters
	/// lose the grand magic action and their item slots, while wizards lose the default action. The
	/// modifier dictionary is then copied into fresh key and value lists.
	/// </summary>
	public void OnBeforeSerialize()
	{
		switch(_type)
		{
		case CreatureType.Monster:
		case CreatureType.Spellcaster:
			_grandMagicAction = null;
			_itemSlotCount = 0;
			break;
		case CreatureType.Wizard:
			_defaultAction = null;
			break;
		}

		_modifiersKeys = new List<CreatureModifier>();
		_modifiersValues = new List<int>();
		foreach(var entry in _modifiers)
		{
			_modifiersKeys.Add(entry.Key);
			_modifiersValues.Add(entry.Value);
		}
	}

	/// <summary>
	/// Rebuilds the dictionary from the parallel lists. Dictionary.Add throws if the keys list
	/// holds the same modifier twice.
	/// </summary>
	public void OnAfterDeserialize()
	{
		_modifiers = new Dictionary<CreatureModifier, int>();
		for(int i = 0; i < _modifiersKeys.Count; i++)
		{
			var key = _modifiersKeys[i];
			var value = _modifiersValues[i];

			_modifiers.Add(key, value);
		}
	}

	#endregion
}
