using System;

/// <summary>
/// Effect action; Deal damage (attack)
/// </summary>
public class EffectActionDamage : EffectAction
{
    [UnityEngine.SerializeField]
    private bool _ignoreShield;

    [UnityEngine.SerializeField]
    private int _overrideDamageValue;

    public EffectActionDamage ()
    {
    }

    /// <summary>
    /// Gets the effect action type.
    /// </summary>
    public override EffectActionType Type
    {
        get { return EffectActionType.Damage; }
    }

    /// <summary>
    /// Gets a value indicating whether the shield of the target should be ignored.
    /// </summary>
    public bool IgnoreShield
    {
        get { return _ignoreShield; }
    }

    /// <summary>
    /// Gets a value indicating the strength of the effect which overrides action strength.
    /// </summary>
    public int OverrideDamageValue
    {
        get { return _overrideDamageValue; }
    }

    /// <summary>
    /// Applies the action.
    /// </summary>
    /// <param name="args">Arguments.</param> 
    public override bool Apply(EffectActionArgs args)
    {
        var target = args.TargetCreature;
        if (target == null)
        {
            return false;
        }

        if(!CanApply(args))
        {
            return false;
        }

        var data = args.ActionData;
        var creature = args.Creature;

        var ignoreShield = _ignoreShield;
        // && binds tighter than ||, so Pierce on either the action data or the attacking creature
        // is enough.
        var ignorePierce = data != null && data.HasModifier(ActionModifier.Pierce) || creature != null && creature.HasModifier(CreatureModifier.Pierce);
        // Pierce forces shield to be ignored unless the target is immune. An _ignoreShield already
        // set to true stays true.
        if(ignorePierce && !target.HasModifier(CreatureModifier.ImmunityToPierce))
        {
            ignoreShield = true;
        }

        // 0 means no override. A non-zero value replaces strength and also ignores defence.
        if (OverrideDamageValue != 0)
        {
            // args is a struct passed by value, so this override and the multipliers below stay
            // local to this call.
            args.Strength = OverrideDamageValue;
            args.IgnoreDefense = true;
        }

        // Both multipliers stack: strength 5 with a creature mod of 2 and an action mod of 3
        // becomes 30.
        if(target.IsSpellcaster)
        {
            if(creature != null && creature.HasModifier(CreatureModifier.SpellcasterDamageMod))
            {
                args.Strength *=  creature.GetModifierValue(CreatureModifier.SpellcasterDamageMod);
            }

            if(data != null && data.HasModifier(ActionModifier.SpellcasterDamageMod))
            {
                args.Strength *= data.GetModifierValue(ActionModifier.SpellcasterDamageMod);
            }
        }

        //Melee Retribution
        if (target.HasModifier(CreatureModifier.MeleeRetribution)
            && creature != null
            && data != null
            && data.DamageType == DamageType.Physical
            && data.Targeting == ActionTargeting.Direct)
        {
            // Retribution applies only to direct physical attacks with a known attacker and action
            // data. It reflects the hitpoints actually lost: 10 down to 6 sends 4 back.
            var hp = target.Hitpoints;
            if (target.ApplyDamage(args.Strength, args.DamageType, ignoreShield, args.IgnoreDefense))
            {
                var hpDiff = hp - target.Hitpoints;
                // The reflected damage ignores the attacker's shield and defence. Nothing is
                // reflected when ApplyDamage returns false.
                creature.ApplyDamage(hpDiff, DamageType.Physical, true, true);
                return true;
            }
            else
            {
                return false;
            }

        }
        else
        {
            return target.ApplyDamage(args.Strength, args.DamageType, ignoreShield, args.IgnoreDefense);
        }
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <returns>EffectAction name.</returns>
    public override string GetName()
    {
        return "Damage";
    }

    /// <summary>
    /// Inits the EffectAction from IO data.
    /// </summary>
    /// <param name="data">IO data.</param>
    public override void Init(IOEffectAction data)
    {
        base.Init(data);

        var io = (IOEffectActionDamage)data;
        _ignoreShield = io.IgnoreShield;
        _overrideDamageValue = io.OverrideDamageValue;
    }
}
