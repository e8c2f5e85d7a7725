/*
 * Holds the setup of one action effect: optional overrides for action properties, plus two lists
 * of EffectAction objects, one for the direct target and one for splash targets. It is built from
 * inspector data, copied from another instance, or rebuilt from an IOActionEffectData record, and
 * + merges two of them. ActionEffectInstance spawns through CreateInstance and then calls the
 * Apply and Remove methods here as the effect is added, reapplied each turn and ended. Each Apply
 * method runs ModifyAndCanApply before any action; that step rewrites the shared EffectActionArgs
 * and can veto the whole batch.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

[Serializable]
public class ActionEffectData : ISerializationCallbackReceiver
{
    /// <summary>
    /// One bit per overridable property. The value fields below are always stored, but they only
    /// count as overrides when their bit is set.
    /// </summary>
    [Flags]
    public enum OverrideMasks
    {
        ActionTarget = 1 << 0,
        Type = 1 << 1,
        PatternRange = 1 << 2,
        SplashRange = 1 << 3,
        Duration = 1 << 4,
        DurationTime = 1 << 5,
        Cost = 1 << 6,
        IgnoreDefense = 1 << 7,
        CooldownTime = 1 << 8,
        ChainReaction = 1 << 9,
    }

    [SerializeField]
    private OverrideMasks _overrideMask;

    [SerializeField]
    private EffectTargetOverride _actionTarget;

    [SerializeField]
    private ActionType _type;

    [SerializeField]
    private ActionDuration _duration;

    [SerializeField]
    private int _durationTime;

    [SerializeField]
    private int _patternRange;

    [SerializeField]
    private int _splashRange;

    /// <summary>
    /// This range is guarded by the ChainReaction bit.
    /// </summary>
    [SerializeField]
    private int _chainReactionRange;

    [SerializeField]
    private int _cost;

    [SerializeField]
    private bool _ignoreDefense;

    [SerializeField]
    private int _cooldownTime;

    /// <summary>
    /// Destroy destroys every entry as a Unity object, and the copy constructor clones each entry,
    /// so these lists hold Unity objects rather than plain data.
    /// </summary>
    [SerializeField]
    private List<EffectAction> _directActions = null;

    [SerializeField]
    private List<EffectAction> _splashActions = null;

    /// <summary>
    /// Both lists start empty so the other constructors can add to them straight away.
    /// </summary>
    public ActionEffectData()
    {
        this._directActions = new List<EffectAction>();
        this._splashActions = new List<EffectAction>();
    }

    /// <summary>
    /// Deep copy: the mask and value fields are copied, and each EffectAction is cloned with
    /// Instantiate, so destroying this copy's actions leaves other's actions alone.
    /// </summary>
    public ActionEffectData(ActionEffectData other)
        : this()
    {
        this._overrideMask = other._overrideMask;
        this._actionTarget = other._actionTarget;
        this._type = other._type;
        this._duration = other._duration;
        this._durationTime = other._durationTime;
        this._patternRange = other._patternRange;
        this._splashRange = other._splashRange;
        this._chainReactionRange = other._chainReactionRange;
        this._cost = other._cost;
        this._ignoreDefense = other._ignoreDefense;
        this._cooldownTime = other._cooldownTime;

        foreach (var effectAction in other._directActions)
        {
            // Instantiate appends "(Clone)" to the object name, so the name is reset from GetName.
            // An entry that does not come back as an EffectAction is dropped.
            var ins = UnityEngine.Object.Instantiate(effectAction) as EffectAction;
            if (ins != null)
            {
                ins.name = ins.GetName();
                this._directActions.Add(ins);
            }
        }

        foreach (var effectAction in other._splashActions)
        {
            var ins = UnityEngine.Object.Instantiate(effectAction) as EffectAction;
            if (ins != null)
            {
                ins.name = ins.GetName();
                this._splashActions.Add(ins);
            }
        }
    }

    /// <summary>
    /// Rebuilds from a saved record. The enum fields are cast straight from the raw values in io,
    /// and each action record becomes an object through EffectAction.Create.
    /// </summary>
    public ActionEffectData(IOActionEffectData io)
        : this()
    {
        unchecked
        {
            this._overrideMask = (OverrideMasks)io.OverrideMask;
            this._actionTarget = (EffectTargetOverride)io.ActionTarget;
            this._type = (ActionType)io.Type;
            this._duration = (ActionDuration)io.Duration;
            // A stored 255 for duration or cooldown is read as -1; any other value is kept, e.g. 3
            // stays 3.
            this._durationTime = io.DurationTime == 255 ? -1 : io.DurationTime;
            this._cooldownTime = io.CooldownTime == 255 ? -1 : io.CooldownTime;
            this._patternRange = io.PatternRange;
            this._splashRange = io.SplashRange;
            this._chainReactionRange = io.ChainReactionRange;
            this._cost = io.Cost;
            this._ignoreDefense = io.IgnoreDefense;

            foreach (var dirEff in io.DirectActions)
            {
                this._directActions.Add(EffectAction.Create(dirEff));
            }

            foreach (var splEff in io.SplashActions)
            {
                this._splashActions.Add(EffectAction.Create(splEff));
            }
        }
    }

    public OverrideMasks OverrideMask { get { return this._overrideMask; } }

    /// <summary>
    /// Returns a new list on every call, so callers and the apply loops can iterate it without
    /// touching _directActions. A null field gives an empty list.
    /// </summary>
    public List<EffectAction> DirectActions
    {
        get
        {
            if (this._directActions != null)
            {
                return new List<EffectAction>(this._directActions);
            }
            else
            {
                return new List<EffectAction>();
            }
        }
    }

    public List<EffectAction> SplashActions
    {
        get
        {
            if (this._splashActions != null)
            {
                return new List<EffectAction>(this._splashActions);
            }
            else
            {
                return new List<EffectAction>();
            }
        }
    }

    /// <summary>
    /// Each Override getter tests a single bit. The paired value getter returns the stored value
    /// whether the bit is set or not.
    /// </summary>
    public bool OverrideActionTarget { get { return (this._overrideMask & OverrideMasks.ActionTarget) == OverrideMasks.ActionTarget; } }
    public EffectTargetOverride ActionTarget { get { return this._actionTarget; } }

    public bool OverrideType { get { return (this._overrideMask & OverrideMasks.Type) == OverrideMasks.Type; } }
    public ActionType Type { get { return this._type; } }

    public bool OverrideDuration { get { return (this._overrideMask & OverrideMasks.Duration) == OverrideMasks.Duration; } }
    public ActionDuration Duration { get { return this._duration; } }

    public bool OverrideDurationTime { get { return (this._overrideMask & OverrideMasks.DurationTime) == OverrideMasks.DurationTime; } }
    public int DurationTime { get { return this._durationTime; } }

    public bool OverridePatternRange { get { return (this._overrideMask & OverrideMasks.PatternRange) == OverrideMasks.PatternRange; } }
    public int PatternRange { get { return this._patternRange; } }

    public bool OverrideSplashRange { get { return (this._overrideMask & OverrideMasks.SplashRange) == OverrideMasks.SplashRange; } }
    public int SplashRange { get { return this._splashRange; } }

    public bool OverrideChainReactionRange { get { return (this._overrideMask & OverrideMasks.ChainReaction) == OverrideMasks.ChainReaction; } }
    public int ChainReactionRange { get { return this._chainReactionRange; } }

    public bool OverrideCost { get { return (this._overrideMask & OverrideMasks.Cost) == OverrideMasks.Cost; } }
    public int Cost { get { return this._cost; } }

    public bool OverrideIgnoreDefense { get { return (this._overrideMask & OverrideMasks.IgnoreDefense) == OverrideMasks.IgnoreDefense; } }
    public bool IgnoreDefense { get { return this._ignoreDefense; } }

    public bool OverrideCooldownTime { get { return (this._overrideMask & OverrideMasks.CooldownTime) == OverrideMasks.CooldownTime; } }
    public int CooldownTime { get { return this._cooldownTime; } }

    /// <summary>
    /// node is handed to ActionEffectInstance.Init, which uses it to find the target.
    /// </summary>
    public ActionEffectInstance CreateInstance(ActionInstance action, NavNode node, int strength, int duration, Vector3 eulerRotation, bool isSplashAction)
    {
        // AddComponent runs the component's Awake before Init, so the applied lists and turn
        // subscription already exist. When Init returns false, for example for a Unit-targeted
        // action on a node with no creature, the GameObject is destroyed and null is returned.
        var ins = new GameObject(action.Data.name + "-Effect").AddComponent<ActionEffectInstance>();
        if (!ins.Init(this, action, node, strength, duration, eulerRotation, isSplashAction))
        {
            UnityEngine.Object.Destroy(ins.gameObject);
            return null;
        }

        return ins;
    }

    /// <summary>
    /// Destroys every EffectAction object in both lists and empties them. ActionEffectInstance
    /// calls this from OnDestroy.
    /// </summary>
    public void Destroy()
    {
        foreach (var effectAction in this._directActions)
        {
            UnityEngine.Object.Destroy(effectAction);
        }
        this._directActions.Clear();

        foreach (var splashEffectAction in this._splashActions)
        {
            UnityEngine.Object.Destroy(splashEffectAction);
        }
        this._splashActions.Clear();
    }

    /// <summary>
    /// Runs every direct action except the OnRemove ones. Returns false without running any action
    /// when the list is empty or ModifyAndCanApply vetoes; otherwise returns true if at least one
    /// action succeeded.
    /// </summary>
    public bool ApplyDirectActions(EffectActionArgs args)
    {
        if (!this.DirectActions.Any() || !this.ModifyAndCanApply(args))
        {
            return false;
        }

        // While the actions run, the target's LastEffectFrom points at this source. It is restored
        // below if none of them succeeded, so a batch where every action failed leaves no record
        // of its source.
        ObjectInstance lastCreatureApplyFrom = null;
        if (args.TargetCreature != null)
        {
            lastCreatureApplyFrom = args.TargetCreature.LastEffectFrom;
            args.TargetCreature.LastEffectFrom = args.Source;
        }

        bool success = false;
        foreach (var effectAction in this.DirectActions)
        {
            if (effectAction.ApplyType == EffectActionApplyType.OnRemove)
            {
                continue;
            }

            // The |= keeps the loop going after a success, so every action runs, and a single
            // success is enough for true.
            success |= effectAction.Apply(args);
        }

        // No action applied, reset creature last effect from.
        if (!success && args.TargetCreature != null)
        {
            args.TargetCreature.LastEffectFrom = lastCreatureApplyFrom;
        }

        return success;
    }

    /// <summary>
    /// Same steps as above, but only actions of applyType run. The All check comes before
    /// ModifyAndCanApply, so when no action matches, the overrides never rewrite args.
    /// </summary>
    public bool ApplyDirectActions(EffectActionArgs args, EffectActionApplyType applyType)
    {
        if (!this.DirectActions.Any() || this.DirectActions.All(effectAction => effectAction.ApplyType != applyType) || !this.ModifyAndCanApply(args))
        {
            return false;
        }

        ObjectInstance lastCreatureApplyFrom = null;
        if (args.TargetCreature != null)
        {
            lastCreatureApplyFrom = args.TargetCreature.LastEffectFrom;
            args.TargetCreature.LastEffectFrom = args.Source;
        }

        bool success = false;
        foreach (var effectAction in this.DirectActions)
        {
            if (effectAction.ApplyType != applyType)
            {
                continue;
            }

            success |= effectAction.Apply(args);
        }

        // No action applied, reset creature last effect from.
        if (!success && args.TargetCreature != null)
        {
            args.TargetCreature.LastEffectFrom = lastCreatureApplyFrom;
        }

        return success;
    }

    /// <summary>
    /// Splash counterpart of the first direct overload, with identical steps over the splash list.
    /// </summary>
    public bool ApplySplashActions(EffectActionArgs args)
    {
        if (!this.SplashActions.Any() || !this.ModifyAndCanApply(args))
        {
            return false;
        }

        ObjectInstance lastCreatureApplyFrom = null;
        if (args.TargetCreature != null)
        {
            lastCreatureApplyFrom = args.TargetCreature.LastEffectFrom;
            args.TargetCreature.LastEffectFrom = args.Source;
        }

        bool success = false;
        foreach (var effectAction in this.SplashActions)
        {
            if (effectAction.ApplyType == EffectActionApplyType.OnRemove)
            {
                continue;
            }

            success |= effectAction.Apply(args);
        }

        // No action applied, reset creature last effect from.
        if (!success && args.TargetCreature != null)
        {
            args.TargetCreature.LastEffectFrom = lastCreatureApplyFrom;
        }

        return success;
    }

    /// <summary>
    /// Splash counterpart of the typed direct overload.
    /// </summary>
    public bool ApplySplashActions(EffectActionArgs args, EffectActionApplyType applyType)
    {
        if (!this.SplashActions.Any() || this.SplashActions.All(effectAction => effectAction.ApplyType != applyType) || !this.ModifyAndCanApply(args))
        {
            return false;
        }

        ObjectInstance lastCreatureApplyFrom = null;
        if (args.TargetCreature != null)
        {
            lastCreatureApplyFrom = args.TargetCreature.LastEffectFrom;
            args.TargetCreature.LastEffectFrom = args.Source;
        }

        bool success = false;
        foreach (var effectAction in this.SplashActions)
        {
            if (effectAction.ApplyType != applyType)
            {
                continue;
            }

            success |= effectAction.Apply(args);
        }

        // No action applied, reset creature last effect from.
        if (!success && args.TargetCreature != null)
        {
            args.TargetCreature.LastEffectFrom = lastCreatureApplyFrom;
        }

        return success;
    }

    /// <summary>
    /// Undoes the direct actions. Each action's Remove runs in reverse list order, so the last one
    /// applied is undone first. The OnRemove actions then fire through the typed apply, which still
    /// goes through the hex check in ModifyAndCanApply.
    /// </summary>
    public void RemoveDirectActions(EffectActionArgs args)
    {
        if (!this.DirectActions.Any())
        {
            return;
        }

        var reverseActions = new List<EffectAction>(this.DirectActions);
        reverseActions.Reverse();
        foreach (var effectAction in reverseActions)
        {
            effectAction.Remove(args);
        }
        this.ApplyDirectActions(args, EffectActionApplyType.OnRemove);

    }

    /// <summary>
    /// Splash counterpart of RemoveDirectActions, with the same reverse order and the same OnRemove
    /// step.
    /// </summary>
    public void RemoveSplashActions(EffectActionArgs args)
    {
        if (!this.SplashActions.Any())
        {
            return;
        }

        var reverseActions = new List<EffectAction>(this.SplashActions);
        reverseActions.Reverse();
        foreach (var effectAction in reverseActions)
        {
            effectAction.Remove(args);
        }
        this.ApplySplashActions(args, EffectActionApplyType.OnRemove);
    }

    /// <summary>
    /// Writes this effect's Type and IgnoreDefense overrides into args, then vetoes a hex against a
    /// creature unless defense is ignored. Since args is shared, the overrides stay on it for
    /// whoever uses it next.
    /// </summary>
    private bool ModifyAndCanApply(EffectActionArgs args)
    {
        if (this.OverrideType)
        {
            args.ActionType = this.Type;
        }

        if (this.OverrideIgnoreDefense)
        {
            args.IgnoreDefense = this.IgnoreDefense;
        }

        if (!args.IgnoreDefense && args.ActionType == ActionType.Hex && args.TargetCreature != null)
        {
            // Example: strength 5 against willpower 5 gives 0 and fails, while strength 6 gives 1
            // and passes. ImmunityToHex fails whatever the numbers are.
            if ((args.Strength - args.TargetCreature.Willpower) <= 0 || args.TargetCreature.HasModifier(CreatureModifier.ImmunityToHex))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Replaces null lists with empty ones before Unity writes the fields, so the serialized data
    /// always holds lists.
    /// </summary>
    public void OnBeforeSerialize()
    {
        if (this._directActions == null)
        {
            this._directActions = new List<EffectAction>();
        }

        if (this._splashActions == null)
        {
            this._splashActions = new List<EffectAction>();
        }
    }

    public void OnAfterDeserialize()
    {
    }

    /// <summary>
    /// Merges two effects into a new one. It starts from a deep copy of effect1 and appends
    /// effect2's actions. For each property whose bit is set in effect2, it takes effect2's value
    /// and sets the bit; bits set only in effect1 survive. Example: effect1 overrides Cost 3,
    /// effect2 overrides Cost 5 and Type, so the result has Cost 5, effect2's Type and both bits.
    /// </summary>
    public static ActionEffectData operator +(ActionEffectData effect1, ActionEffectData effect2)
    {
        var effectData = new ActionEffectData(effect1);
        // effect2's actions are added as the same objects, not as Instantiate clones like
        // effect1's.
        effectData._directActions.AddRange(effect2._directActions);
        effectData._splashActions.AddRange(effect2._splashActions);

        if (effect2.OverrideActionTarget)
        {
            effectData._overrideMask |= OverrideMasks.ActionTarget;
            effectData._actionTarget = effect2.ActionTarget;
        }

        if (effect2.OverrideCooldownTime)
        {
            effectData._overrideMask |= OverrideMasks.CooldownTime;
            effectData._cooldownTime = effect2.CooldownTime;
        }

        if (effect2.OverrideCost)
        {
            effectData._overrideMask |= OverrideMasks.Cost;
            effectData._cost = effect2.Cost;
        }

        if (effect2.OverrideDuration)
        {
            effectData._overrideMask |= OverrideMasks.Duration;
            effectData._duration = effect2.Duration;
        }

        if (effect2.OverrideDurationTime)
        {
            effectData._overrideMask |= OverrideMasks.DurationTime;
            effectData._durationTime = effect2.DurationTime;
        }

        if (effect2.OverrideIgnoreDefense)
        {
            effectData._overrideMask |= OverrideMasks.IgnoreDefense;
            effectData._ignoreDefense = effect2.IgnoreDefense;
        }

        if (effect2.OverridePatternRange)
        {
            effectData._overrideMask |= OverrideMasks.PatternRange;
            effectData._patternRange = effect2.PatternRange;
        }

        if (effect2.OverrideSplashRange)
        {
            effectData._overrideMask |= OverrideMasks.SplashRange;
            effectData._splashRange = effect2.SplashRange;
        }

        if (effect2.OverrideChainReactionRange)
        {
            effectData._overrideMask |= OverrideMasks.ChainReaction;
            effectData._chainReactionRange = effect2.ChainReactionRange;
        }

        if (effect2.OverrideType)
        {
            effectData._overrideMask |= OverrideMasks.Type;
            effectData._type = effect2.Type;
        }

        return effectData;
    }
}
