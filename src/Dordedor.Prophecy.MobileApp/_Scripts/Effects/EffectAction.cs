using System;
using UnityEngine;
using System.Linq;

/// <summary>
/// Base class for special effect actions.
/// </summary>
public abstract class EffectAction : ScriptableObject, ISerializationCallbackReceiver
{
    [SerializeField]
    private EffectActionApplyType _applyType;

    [SerializeField]
    private bool _overrideTargets;

    [SerializeField]
    [EnumMask]
    private ActionTargets _targets;

    /// <summary>
    /// Gets the effect action type.
    /// </summary>
    public abstract EffectActionType Type { get; }

    /// <summary>
    /// Gets the apply type.
    /// </summary>
    public EffectActionApplyType ApplyType
    {
        get { return _applyType; }
    }

    /// <summary>
    /// Gets a value indicating whether the default targets should be overriden:
    /// </summary>
    public bool OverrideTargets
    {
        get { return _overrideTargets; }
    }

    /// <summary>
    /// Gets the targets.
    /// </summary>
    public ActionTargets Targets
    {
        get { return _targets; }
    }

    /// <summary>
    /// Creates the effect action from io data.
    /// </summary>
    /// <returns>EffectAction. Null if type not supported.</returns>
    /// <param name="io">Data.</param>
    public static EffectAction Create(IOEffectAction io)
    {
        // The int from the IO data is cast without a range check. A value that matches no case
        // below leaves action null, and Create returns null.
        var type = (EffectActionType)io.Type;

        EffectAction action = null;
        switch (type)
        {
            case EffectActionType.Damage:
                action = ScriptableObject.CreateInstance<EffectActionDamage>();
                break;
            case EffectActionType.Heal:
                action = ScriptableObject.CreateInstance<EffectActionHeal>();
                break;
            case EffectActionType.Attribute:
                action = ScriptableObject.CreateInstance<EffectActionAttribute>();
                break;
            case EffectActionType.Modifier:
                action = ScriptableObject.CreateInstance<EffectActionModifier>();
                break;
            case EffectActionType.Dispel:
                action = ScriptableObject.CreateInstance<EffectActionDispel>();
                break;
            case EffectActionType.Blast:
                action = ScriptableObject.CreateInstance<EffectActionBlast>();
                break;
            case EffectActionType.Teleport:
                action = ScriptableObject.CreateInstance<EffectActionTeleport>();
                break;
            case EffectActionType.Transformation:
                action = ScriptableObject.CreateInstance<EffectActionTransformation>();
                break;
            case EffectActionType.Leech:
                action = ScriptableObject.CreateInstance<EffectActionLeech>();
                break;
            case EffectActionType.ChangePlayer:
                action = ScriptableObject.CreateInstance<EffectActionChangePlayer>();
                break;
            case EffectActionType.Kill:
                action = ScriptableObject.CreateInstance<EffectActionKill>();
                break;
            case EffectActionType.Reactivate:
                action = ScriptableObject.CreateInstance<EffectActionReactivate>();
                break;
            case EffectActionType.NodeType:
                action = ScriptableObject.CreateInstance<EffectActionNodeType>();
                break;
            case EffectActionType.Revive:
                action = ScriptableObject.CreateInstance<EffectActionRevive>();
                break;
            case EffectActionType.Replenish:
                action = ScriptableObject.CreateInstance<EffectActionReplenish>();
                break;
        }

        // Init runs only on an instance that was created, so an unsupported type gives null rather
        // than an uninitialised object.
        if (action != null)
        {
            action.Init(io);
        }

        return action;
    }

    /// <summary>
    /// Inits the EffectAction from IO data.
    /// </summary>
    /// <param name="data">IO data.</param>
    public virtual void Init(IOEffectAction data)
    {
        // Subclasses call this first and then cast data to their own IO type, so data must be that
        // subtype or the cast throws InvalidCastException.
        _overrideTargets = data.OverrideTargets;
        _targets = (ActionTargets)data.Targets;
        _applyType = (EffectActionApplyType)data.ApplyType;
    }

    /// <summary>
    /// Applies the action.
    /// </summary>
    /// <param name="args">Arguments.</param> 
    public abstract bool Apply(EffectActionArgs args);

    /// <summary>
    /// Remove the action.
    /// </summary>
    /// <param name="args">Arguments.</param>
    public virtual void Remove(EffectActionArgs args)
    {
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <returns>EffectAction name.</returns>
    public virtual string GetName()
    {
        return Type.ToString();
    }

    /// <summary>
    /// Checks if the action can be applied to the target node.
    /// </summary>
    /// <param name="action">Action data.</param>
    /// <param name="target">Target node.</param>
    /// <returns>A value indicating whether the action can be applied to the target or not.</returns>
    public bool CanApply(ActionInstance action, NavNode target)
    {
        // Only the fields read by the protected overload are filled. Source, Strength, FromNode
        // and DamageType keep their defaults.
        var args = new EffectActionArgs
        {
            ActionData = action.Data,
            Target = target,
            Creature = action.Owner,
            Player = action.Player,
        };
        return CanApply(args);
    }

    /// <summary>
    /// Checks if the action can be applied to the target node in the arguments.
    /// </summary>
    /// <param name="args">Arguments.</param>
    protected bool CanApply(EffectActionArgs args)
    {
        // The effect's own targets replace the action's only when _overrideTargets is set.
        // Otherwise args.ActionData must be non-null.
        var targets = _overrideTargets ? _targets : args.ActionData.Targets;

        // TargetObject is null both for a null Target and for a node holding neither a unit nor an
        // arcane fulcrum. Both cases count as an empty tile.
        if (args.TargetObject == null)
        {
            return targets.IsSet(ActionTargets.EmptyTile);
        }

        if (args.TargetCreature != null)
        {
            // Dead creatures (hitpoints 0 or below) are rejected before the self check. A dead
            // caster can target itself only if KilledUnit is also set.
            if(args.TargetCreature.Hitpoints <= 0 && !targets.IsSet(ActionTargets.KilledUnit))
            {
                return false;
            }

            // The self check runs before the enemy/ally split, so the acting creature matches only
            // Self, never an Allied flag.
            if (args.TargetCreature == args.Creature)
            {
                return targets.IsSet(ActionTargets.Self);
            }

            // Ownership is compared by player reference: any other player counts as an enemy.
            var isEnemy = args.TargetCreature.Player != args.Player;
            if (isEnemy)
            {
                // A creature can be a monster, a wizard and a spellcaster at once, and any flag
                // that matches is enough. If none matches, it falls through to the fulcrum check
                // and ends false.
                if (args.TargetCreature.IsMonster && targets.IsSet(ActionTargets.EnemyMonster))
                {
                    return true;
                }
                else if (args.TargetCreature.IsWizard && targets.IsSet(ActionTargets.EnemyWizard))
                {
                    return true;
                }
                else if(args.TargetCreature.IsSpellcaster && targets.IsSet(ActionTargets.EnemySpellcaster))
                {
                    return true;
                }
            }
            else
            {
                if (args.TargetCreature.IsMonster && targets.IsSet(ActionTargets.AlliedMonster))
                {
                    return true;
                }
                else if (args.TargetCreature.IsWizard && targets.IsSet(ActionTargets.AlliedWizard))
                {
                    return true;
                }
                else if (args.TargetCreature.IsSpellcaster && targets.IsSet(ActionTargets.AlliedSpellcaster))
                {
                    return true;
                }
            }
        }

        // Only arcane fulcrum objects are accepted past this point; every other object ends false.
        if(args.TargetObject is ArcaneFulcrumInstance)
        {
            return targets.IsSet(ActionTargets.ArcaneFulcrum);
        }

        return false;
    }

    /// <summary>
    /// Called when the scriptable object is loaded.
    /// </summary>
    public virtual void OnEnable()
    {
        // Keeps effect action instances out of the editor hierarchy view.
        this.hideFlags = HideFlags.HideInHierarchy;
    }

    /// <summary>
    /// Called when the object is serialized.
    /// </summary>
    public void OnBeforeSerialize()
    {
        // The asset name is rewritten from GetName on every serialize, so a name typed in the
        // editor does not persist.
        this.name = this.GetName();
    }

    /// <summary>
    /// Not used.
    /// </summary>
    public void OnAfterDeserialize()
    {
    }
}
