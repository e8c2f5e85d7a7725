using System;
using UnityEngine;
using System.Linq;

/// <summary>
/// Effect action; Blast
/// </summary>
public class EffectActionBlast : EffectAction
{
    [SerializeField]
    private bool _damage;

    /// <summary>
    /// Gets the effect action type.
    /// </summary>
    public override EffectActionType Type
    {
        get { return EffectActionType.Blast; }
    }

    /// <summary>
    /// Gets a value indicating whether the effect deals damage;
    /// </summary>
    public bool Damage
    {
        get { return _damage; }
    }

    /// <summary>
    /// Applies the action.
    /// </summary>
    /// <param name="args">Arguments.</param> 
    public override bool Apply(EffectActionArgs args)
    {
        // Needs a unit on the target node and a passing CanApply. Nothing moves otherwise.
        if(args.TargetUnit == null || !CanApply(args))
        {
            return false;
        }

        //Always rotate away from the target.
        NavLocalDirection dir;
        if(args.Creature == args.TargetCreature) //...unless target is self
        {
            // A self blast pushes the caster backwards, opposite to the way it faces.
            dir = args.Creature.ForwardDirection.Flip();
        }
        else //...just other unit
        {
            // The direction comes from the caster-to-target vector in the XZ plane, so height
            // differences do not change it.
            var diff = (args.TargetCreature.transform.position.XZ() - args.Creature.transform.position.XZ()).normalized;
            var rotation = Quaternion.LookRotation(diff);
            dir = rotation.ToDirection(22.55f);
        }

        Push(args.TargetUnit, args.Strength, args.DamageType, dir);

        return true;
    }

    /// <summary>
    /// Inits the EffectAction from IO data.
    /// </summary>
    /// <param name="data">IO data.</param>
    public override void Init(IOEffectAction data)
    {
        base.Init(data);

        var io = (IOEffectActionBlast)data;
        _damage = io.Damage;
    }

    private void Push(UnitInstance unit, int strength, DamageType damageType, NavLocalDirection direction)
    {
        if (unit is VortexInstance)
        {
            var vortex = (VortexInstance)unit;
            // A vortex is only moved one command in the push direction; _damage is never applied
            // to it.
            GameInstance.Current.RunCommand(vortex.Move(direction), 0f, 0f);
        }
        else if (unit is CreatureInstance)
        {
            var creature = (CreatureInstance)unit;
            // Candidate nodes are walkable neighbours in the push direction that have no unit and,
            // during an arena, lie inside it.
            var path = unit.Node.GetNeighboursInDirection(direction, NavLinkFlag.Walkable, PushNodeValidator);
            // The first node with an arcane fulcrum wins over the far end of the path.
            var node = path.FirstOrDefault(n => n.ArcaneFulcrum != null) ?? path.LastOrDefault(); //Force creature to stop on arcane fulcrum.

            if (node != null)
            {
                // No push command is issued when the chosen node is the one the creature already
                // stands on.
                if (creature.Node != node)
                {
                    GameInstance.Current.RunCommand(creature.Push(node, 20f), 0f, 0f);
                }

                if (_damage)
                {
                    // Damage goes through RunCommand after the push command rather than being
                    // applied inline.
                    GameInstance.Current.RunCommand(new Action(() => {
                        creature.ApplyDamage(strength, damageType, false, false);
                    }), 0f, 0f);
                }
            }
            else if (_damage)
            {
                // With no valid node the creature stays put and takes the damage directly.
                creature.ApplyDamage(strength, damageType, false, false);
            }
        }
    }

    private bool PushNodeValidator(NavNode node)
    {
        if (node.Unit != null)
        {
            return false;
        }

        if (Arena.IsActive)
        {
            return Arena.Active.IsInArena(node);
        }

        return true;
    }
}
