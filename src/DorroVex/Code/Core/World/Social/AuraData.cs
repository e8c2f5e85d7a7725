/*
 * Defines an aura asset: its type, a damage type for harm auras, tile range, strength and effect
 * actions, plus a localized name and description keyed by ID. CreateInstance attaches an
 * AuraInstance to a creature. Init copies the values from network data, and OnEnable keeps range
 * and strength within their inspector limits.
 */
using UnityEngine;
using System.Collections.Generic;

public class AuraData : AssetData
{
    #region Fields

    [SerializeField]
    private AuraType _type;

    [SerializeField, HideInInspectorIfNot("_type", AuraType.Harm)]
    private DamageType _damageType;

    [SerializeField, Range(1, 10)]
    private int _range;

    [SerializeField, Range(1, 6)]
    private int _strength;

    [SerializeField]
    private List<EffectAction> _effects;

    #endregion
    #region Properties

    public override string Name
    {
        get { return Localization.Get(string.Format("AURA_NAME_{0}", ID)); }
    }

    public override string Description
    {
        get { return Localization.Get(string.Format("AURA_DESC_{0}", ID)); }
    }

    public int Range
    {
        get { return _range; }
    }

    public AuraType Type
    {
        get { return _type; }
    }

    public DamageType DamageType
    {
        get { return _damageType; }
    }

    public int Strength
    {
        get { return _strength; }
    }

    public List<EffectAction> Effects
    {
        get { return _effects; }
    }

    #endregion
    #region Create

    /// <summary>
    /// Returns null when data or owner is missing, after destroying the new GameObject.
    /// </summary>
    public AuraInstance CreateInstance(CreatureInstance owner)
    {
        AuraInstance instance = new GameObject("Aura").AddComponent<AuraInstance>();
        if (!instance.Init(this, owner))
        {
            GameObject.Destroy(instance.gameObject);
            return null;
        }

        return instance;
    }

    #endregion
    #region Network

    /// <summary>
    /// Replaces the effect list with new actions built from the network entries, in the same order.
    /// </summary>
    public void Init(IOAuraData io)
    {
        _range = io.Range;
        _type = (AuraType) io.Type;
        _damageType = (DamageType) io.DamageType;
        _strength = io.Strength;

        _effects = new List<EffectAction>();
        foreach (IOEffectAction ioEffect in io.Effects)
        {
            EffectAction data = EffectAction.Create(ioEffect);
            _effects.Add(data);
        }
    }

    #endregion
    #region Override

    /// <summary>
    /// Clamping repeats the Range attribute limits for values set outside the inspector; for
    /// example, a range of 0 becomes 1 and a strength of 9 becomes 6. A null effect list becomes an
    /// empty one.
    /// </summary>
    public void OnEnable()
    {
        _range = Mathf.Clamp(_range, 1, 10);
        _strength = Mathf.Clamp(_strength, 1, 6);

        if (_effects == null)
            _effects = new List<EffectAction>();
    }

    #endregion
}
