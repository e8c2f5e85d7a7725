/*
 * Changes one creature stat by an add, subtract, set, double or half step, and can undo it later.
 * The public Apply picks the stat and passes its current value through the private Apply(int),
 * which records the pre-change value in _originalValue for Set, Double and Half. Remove reads that
 * stored value back through Remove(int), so undoing depends on Apply (or Init) having run on this
 * same instance first.
 */
using System;
using UnityEngine;

/// <summary>
/// Effect action; Modify attribute.
/// </summary>
public class EffectActionAttribute : EffectAction
{
    [SerializeField]
    private CreatureAttribute _attribute;

    [SerializeField]
    private EffectActionMod _mod;

    /// <summary>
    /// Double and Half never read this value, so it is hidden in the inspector for those modes.
    /// </summary>
    [HideInInspectorIf("_mod", EffectActionMod.Double, EffectActionMod.Half)]
    [SerializeField]
    private int _value;

    /// <summary>
    /// When set, Remove returns at once and the change stays on the creature.
    /// </summary>
    [SerializeField]
    private bool _isPermanent;

    /// <summary>
    /// Not serialized; it holds the stat as it was before the most recent Set, Double or Half, or
    /// the value given to Init.
    /// </summary>
    private int _originalValue;

    /// <summary>
    /// Gets the effect action type.
    /// </summary>
    public override EffectActionType Type
    {
        get { return EffectActionType.Attribute; }
    }

    /// <summary>
    /// Gets the affected attribute.
    /// </summary>
    public CreatureAttribute Attribute
    {
        get { return _attribute; }
    }

    /// <summary>
    /// Gets the modification.
    /// </summary>
    public EffectActionMod Mod
    {
        get { return _mod; }
    }

    /// <summary>
    /// Gets the modification value.
    /// </summary>
    public int Value
    {
        get { return _value; }
    }

    /// <summary>
    /// Gets the original value of the attribute.
    /// </summary>
    public int OriginalValue
    {
        get { return _originalValue; }
    }

    /// <summary>
    /// Gets a value indicating whether the effect is permanent.
    /// </summary>
    public bool IsPermanent
    {
        get { return _isPermanent; }
    }

    /// <summary>
    /// Applies the action.
    /// </summary>
    /// <param name="args">Arguments.</param> 
    public override bool Apply(EffectActionArgs args)
    {
        var target = args.TargetCreature;
        // Returns false without touching any stat when the node holds no creature or the
        // configured targets reject it.
        if (target == null || !CanApply(args))
        {
            return false;
        }

        switch (_attribute)
        {
            case CreatureAttribute.Speed:
                target.Speed = Apply(target.Speed);
                break;
            case CreatureAttribute.Dexterity:
                target.Dexterity = Apply(target.Dexterity);
                break;
            case CreatureAttribute.Toughness:
                target.Toughness = Apply(target.Toughness);
                break;
            case CreatureAttribute.Willpower:
                target.Willpower = Apply(target.Willpower);
                break;
            case CreatureAttribute.Shield:
                target.Shield = Apply(target.Shield);
                break;
            case CreatureAttribute.Skill:
                target.Skill = Apply(target.Skill);
                break;

            // Hitpoints changes the maximum, not the current hitpoints.
            case CreatureAttribute.Hitpoints:
                target.MaxHitpoints = Apply(target.MaxHitpoints);
                break;

            // Any other attribute value reports failure, so nothing was changed.
            default:
                {
                    return false;
                }

        }

        return true;
    }

    /// <summary>
    /// Remove the action.
    /// </summary>
    /// <param name="args">Arguments.</param>
    public override void Remove(EffectActionArgs args)
    {
        if (_isPermanent)
        {
            return; //Can't remove permanent change
        }

        var target = args.TargetCreature;
        if (target == null)
        {
            return;
        }

        // With no default case, an unlisted attribute is left unchanged.
        switch (_attribute)
        {
            case CreatureAttribute.Speed:
                target.Speed = Remove(target.Speed);
                break;
            case CreatureAttribute.Dexterity:
                target.Dexterity = Remove(target.Dexterity);
                break;
            case CreatureAttribute.Toughness:
                target.Toughness = Remove(target.Toughness);
                break;
            case CreatureAttribute.Willpower:
                target.Willpower = Remove(target.Willpower);
                break;
            case CreatureAttribute.Shield:
                target.Shield = Remove(target.Shield);
                break;
            case CreatureAttribute.Skill:
                target.Skill = Remove(target.Skill);
                break;
            case CreatureAttribute.Hitpoints:
                target.MaxHitpoints = Remove(target.MaxHitpoints);
                break;

        }
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <returns>EffectAction name.</returns>
    public override string GetName()
    {
        return string.Format("Attribute ({0})", _attribute);
    }

    /// <summary>
    /// Inits the EffectAction from IO data.
    /// </summary>
    /// <param name="data">IO data.</param>
    public override void Init(IOEffectAction data)
    {
        base.Init(data);

        var io = (IOEffectActionAttribute)data;
        _attribute = (CreatureAttribute)io.Attribute;
        _mod = (EffectActionMod)io.Mod;
        _value = io.Value;
        // Restoring the original value lets Remove undo a Set, Double or Half even if Apply did
        // not run on this instance.
        _originalValue = io.OriginalValue;
        _isPermanent = io.IsPermanent;
    }

    /// <summary>
    /// Turns one stat value into its modified value; Add and Remove use _value, the other three
    /// overwrite _originalValue first.
    /// </summary>
    private int Apply(int attribute) 
    {
        switch (_mod)
        {
            case EffectActionMod.Add:
                attribute = attribute + _value;
                break;
            case EffectActionMod.Remove:
                attribute = attribute - _value;
                break;
            case EffectActionMod.Set:
                _originalValue = attribute;
                attribute = _value;
                break;
            case EffectActionMod.Double:
                _originalValue = attribute;
                attribute = attribute * 2;
                break;
            case EffectActionMod.Half:
                _originalValue = attribute;
                // Zero or negative values stay as they are; for example 7 becomes CeilToInt(3.5) =
                // 4.
                if(attribute > 0)
                {
                    attribute = Mathf.CeilToInt(attribute / 2f);
                }
                break;
        }

        return attribute;
    }

    /// <summary>
    /// Reverses Apply(int) by moving the current value by the amount Apply changed it, so other
    /// changes made in between are kept.
    /// </summary>
    private int Remove(int attribute)
    {
        switch (_mod)
        {
            case EffectActionMod.Add:
                attribute = attribute - _value;
                break;
            case EffectActionMod.Remove:
                attribute = attribute + _value;
                break;
            case EffectActionMod.Set:
                // With an original of 5 and a set value of 2, Apply gives 2 and Remove adds 3; if
                // the stat rose to 3 in between, Remove gives 6.
                var removedValue = _originalValue - _value;
                attribute = attribute + removedValue;
                break;
            case EffectActionMod.Double:
                attribute = attribute - _originalValue;
                break;
            case EffectActionMod.Half:
                // For an original of 7, Half removed 7 - 4 = 3, which is added back; a
                // non-positive original adds 0.
                attribute = attribute + (_originalValue - (_originalValue > 0 ? Mathf.CeilToInt(_originalValue / 2f) : _originalValue));
                break;

        }

        return attribute;
    }
}
