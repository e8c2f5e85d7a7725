/*
 * Holds a creature ability card: an optional action and aura, creature ID restrictions, a rarity,
 * and four maps of creature and action modifiers and attributes to integer values. Unity cannot
 * serialize dictionaries, so OnBeforeSerialize flattens each map into parallel key and value
 * lists, and OnAfterDeserialize rebuilds the maps and drops the lists. Abilities come from assets,
 * from network data through Init, or from CreateGeneric, which makes a random single-attribute
 * bonus scaled by rarity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CreatureAbility : AssetData, ISerializationCallbackReceiver
{
    #region Fields

    [SerializeField]
    private ActionData _action;

    [SerializeField]
    private AuraData _aura;

    /// <summary>
    /// Serialized list of the creature IDs the ability is limited to; an empty list means no limit.
    /// </summary>
    [SerializeField]
    private List<int> _restrictedToCreatureIDs = new List<int>();

    /// <summary>
    /// Key and value lists pair up by index, key i with value i. These four pairs exist only for
    /// serialization and are null between loads.
    /// </summary>
    [SerializeField]
    private List<CreatureModifier> _modifiersKeys;

    [SerializeField]
    private List<int> _modifiersValues;

    [SerializeField]
    private List<CreatureAttribute> _attributesKeys;

    [SerializeField]
    private List<int> _attributesValues;

    [SerializeField]
    private List<ActionModifier> _actionModifiersKeys;

    [SerializeField]
    private List<int> _actionModifiersValues;

    [SerializeField]
    private List<ActionAttribute> _actionAttributesKeys;

    [SerializeField]
    private List<int> _actionAttributesValues;

    [SerializeField]
    private CardRarity _rarity;

    /// <summary>
    /// The dictionaries are the live data that the properties read and change.
    /// </summary>
    private Dictionary<CreatureModifier, int> _creatureModifiers = new Dictionary<CreatureModifier, int>();

    private Dictionary<CreatureAttribute, int> _creatureAttributes = new Dictionary<CreatureAttribute, int>();

    private Dictionary<ActionModifier, int> _actionModifiers = new Dictionary<ActionModifier, int>();

    private Dictionary<ActionAttribute, int> _actionAttributes = new Dictionary<ActionAttribute, int>();

    #endregion
    #region Properties

    public override string Name
    {
        get { return Localization.Get(string.Format("ABILITY_NAME_{0}", ID)); }
    }

    public override string Description
    {
        get { return Localization.Get(string.Format("ABILITY_DESC_{0}", ID)); }
    }

    /// <summary>
    /// An ID of 0 marks a generic ability; any other ID is a default one.
    /// </summary>
    public CreatureAbilityType AbilityType
    {
        get { return ID == 0 ? CreatureAbilityType.Generic : CreatureAbilityType.Default; }
    }

    public bool IsGeneric
    {
        get { return AbilityType == CreatureAbilityType.Generic; }
    }

    public List<int> RestrictedToCreatureIDs
    {
        get { return _restrictedToCreatureIDs; }
    }

    public ActionData Action
    {
        get { return _action; }
    }

    public AuraData Aura
    {
        get { return _aura; }
    }

    /// <summary>
    /// The dictionaries are returned as they are, so callers that add entries change this ability
    /// and what is serialized next.
    /// </summary>
    public Dictionary<CreatureModifier, int> CreatureModifiers
    {
        get { return _creatureModifiers; }
    }

    public Dictionary<CreatureAttribute, int> CreatureAttributes
    {
        get { return _creatureAttributes; }
    }

    public Dictionary<ActionModifier, int> ActionModifiers
    {
        get { return _actionModifiers; }
    }

    public Dictionary<ActionAttribute, int> ActionAttributes
    {
        get { return _actionAttributes; }
    }

    /// <summary>
    /// Only CreateGeneric sets the rarity through the setter; Init writes the field directly.
    /// </summary>
    public CardRarity Rarity
    {
        get { return _rarity; }
        private set { _rarity = value; }
    }

    #endregion
    #region Create

    /// <summary>
    /// Picks any CreatureAttribute uniformly, since Random.Range with ints excludes the upper
    /// bound. It then gives it 1 for Common up to 4 for Legendary, so Rare gives 2. A rarity
    /// outside those four leaves the attribute map empty.
    /// </summary>
    public static CreatureAbility CreateGeneric(CardRarity rarity)
    {
        var generic = ScriptableObject.CreateInstance<CreatureAbility>();
        var attribs = (CreatureAttribute[])Enum.GetValues(typeof(CreatureAttribute));
        var attribToModify = attribs[UnityEngine.Random.Range(0, attribs.Length)];

        generic.Rarity = rarity;
        switch (rarity)
        {
            case CardRarity.Common:
                generic.CreatureAttributes.Add(attribToModify, 1);
                break;

            case CardRarity.Rare:
                generic.CreatureAttributes.Add(attribToModify, 2);
                break;

            case CardRarity.Epic:
                generic.CreatureAttributes.Add(attribToModify, 3);
                break;

            case CardRarity.Legendary:
                generic.CreatureAttributes.Add(attribToModify, 4);
                break;
        }

        return generic;
    }

    #endregion
    #region Network

    /// <summary>
    /// Each map is cleared and refilled from the network entries, with keys cast to their enums.
    /// Dictionary.Add throws if the same key arrives twice.
    /// </summary>
    public void Init(IOCreatureAbility io)
    {
        _action = io.Action;
        _aura = io.Aura;
        _rarity = (CardRarity) io.Rarity;

        _creatureModifiers.Clear();
        foreach (var entry in io.CreatureModifiers)
            _creatureModifiers.Add((CreatureModifier) entry.Key, entry.Value);

        _creatureAttributes.Clear();
        foreach (var entry in io.CreatureAttributes)
            _creatureAttributes.Add((CreatureAttribute) entry.Key, entry.Value);

        _actionModifiers.Clear();
        foreach (var entry in io.ActionModifiers)
            _actionModifiers.Add((ActionModifier) entry.Key, entry.Value);

        _actionAttributes.Clear();
        foreach (var entry in io.ActionAttributes)
            _actionAttributes.Add((ActionAttribute) entry.Key, entry.Value);
    }

    #endregion
    #region Public

    /// <summary>
    /// A null creature never qualifies, and an empty restriction list allows every creature;
    /// otherwise the creature's ID must be listed. For example, restrictions of 4 and 7 accept
    /// creature 7 and reject creature 5.
    /// </summary>
    public bool CanBeAppliedTo(CreatureData creature)
    {
        if (creature == null)
            return false;

        // If nobody is restricted apply to all
        if (RestrictedToCreatureIDs.Count == 0)
            return true;

        // Check creature restriction
        return RestrictedToCreatureIDs.Contains(creature.ID);
    }

    #endregion
    #region ISerializationCallbackReceiver

    /// <summary>
    /// The lists are rebuilt from scratch each time, so they mirror the current maps in enumeration
    /// order.
    /// </summary>
    public void OnBeforeSerialize()
    {
        _modifiersKeys = new List<CreatureModifier>();
        _modifiersValues = new List<int>();

        foreach (var kvp in CreatureModifiers)
        {
            _modifiersKeys.Add(kvp.Key);
            _modifiersValues.Add(kvp.Value);
        }

        _attributesKeys = new List<CreatureAttribute>();
        _attributesValues = new List<int>();
        foreach (var kvp in CreatureAttributes)
        {
            _attributesKeys.Add(kvp.Key);
            _attributesValues.Add(kvp.Value);
        }

        _actionModifiersKeys = new List<ActionModifier>();
        _actionModifiersValues = new List<int>();
        foreach (var kvp in ActionModifiers)
        {
            _actionModifiersKeys.Add(kvp.Key);
            _actionModifiersValues.Add(kvp.Value);
        }

        _actionAttributesKeys = new List<ActionAttribute>();
        _actionAttributesValues = new List<int>();
        foreach (var kvp in ActionAttributes)
        {
            _actionAttributesKeys.Add(kvp.Key);
            _actionAttributesValues.Add(kvp.Value);
        }
    }

    /// <summary>
    /// Rebuilds each map from its paired lists. A value list shorter than its key list throws on
    /// indexing, and a repeated key throws on Add.
    /// </summary>
    public void OnAfterDeserialize()
    {
        _creatureModifiers = new Dictionary<CreatureModifier, int>();
        for (int i = 0; i < _modifiersKeys.Count; ++i)
        {
            var kvp = _modifiersKeys[i];
            var value = _modifiersValues[i];
            _creatureModifiers.Add(kvp, value);
        }

        // Dropping the lists after use leaves the maps as the only copy until the next serialize.
        _modifiersKeys = null;
        _modifiersValues = null;

        _creatureAttributes = new Dictionary<CreatureAttribute, int>();
        for (int i = 0; i < _attributesKeys.Count; ++i)
        {
            var kvp = _attributesKeys[i];
            var value = _attributesValues[i];
            _creatureAttributes.Add(kvp, value);
        }

        _attributesKeys = null;
        _attributesValues = null;

        _actionModifiers = new Dictionary<ActionModifier, int>();
        for (int i = 0; i < _actionModifiersKeys.Count; ++i)
        {
            var kvp = _actionModifiersKeys[i];
            var value = _actionModifiersValues[i];
            _actionModifiers.Add(kvp, value);
        }

        _actionModifiersKeys = null;
        _actionModifiersValues = null;

        _actionAttributes = new Dictionary<ActionAttribute, int>();
        for (int i = 0; i < _actionAttributesKeys.Count; ++i)
        {
            var kvp = _actionAttributesKeys[i];
            var value = _actionAttributesValues[i];
            _actionAttributes.Add(kvp, value);
        }

        _actionAttributesKeys = null;
        _actionAttributesValues = null;
    }

    #endregion
}
