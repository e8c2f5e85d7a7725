using System;
using UnityEngine;

/// <summary>
/// Effect action; Dispel augments or hexes.
/// </summary>
public class EffectActionDispel : EffectAction
{
    [SerializeField]
    private EffectActionDispelType _type;

    /// <summary>
    /// Gets the effect action type.
    /// </summary>
    public override EffectActionType Type
    {
        get { return EffectActionType.Dispel; }
    }

    /// <summary>
    /// Gets the remove type.
    /// </summary>
    public EffectActionDispelType DispelType
    {
        get { return _type; }
    }

    /// <summary>
    /// Applies the action.
    /// </summary>
    /// <param name="args">Arguments.</param> 
    public override bool Apply(EffectActionArgs args)
    {
		// Needs a creature target that passes CanApply.
		if (args.TargetCreature == null || !CanApply (args)) 
		{
			return false;
		}

        switch (_type)
        {
            case EffectActionDispelType.Augment:
                args.TargetCreature.Dispel(ActionType.Augment);
                break;
            case EffectActionDispelType.Hex:
                args.TargetCreature.Dispel(ActionType.Hex);
                break;
            case EffectActionDispelType.SummonSpell:
                // Removes the summoning action from its owner and destroys that action's
                // GameObject. A creature that was not summoned is left alone, yet the call still
                // reports true.
                var action = args.TargetCreature.SummonedBy;
                if (action != null)
                {
                    action.Owner.RemoveAction(action, true);
                    UnityEngine.Object.Destroy(action.gameObject);
                }
                break;
            // Dispel types not handled here report false.
            default:
                {
                    return false;
                }
        }

        return true;
    }

    /// <summary>
    /// Inits the EffectAction from IO data.
    /// </summary>
    /// <param name="data">IO data.</param>
    public override void Init(IOEffectAction data)
    {
        base.Init(data);

        var io = (IOEffectActionDispel)data;
        _type = (EffectActionDispelType)io.DispelType;
    }
}
