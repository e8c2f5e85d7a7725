/*
 * Drains hitpoints from one creature into the other. Damage of the effect's strength hits the
 * source, and the hitpoints the source actually lost are healed on the receiver. With _fromOwner
 * false the target creature feeds the acting creature, and with it true the acting creature feeds
 * the target. Init copies the damage type, shield and defense flags and the direction from saved
 * data.
 */
using System;
using UnityEngine;

public class EffectActionLeech : EffectAction
{
	//--------------------------------------------------------------------------
	#region Members

	[SerializeField]
	private bool _ignoreDefense = false;

	[SerializeField]
	private bool _fromOwner = false;

	[SerializeField]
    private DamageType _damageType = DamageType.Other;

	[SerializeField]
	private bool _ignoreShield = true;

	#endregion // Members



	//--------------------------------------------------------------------------
	#region Properties

	public override EffectActionType Type
	{
		get { return EffectActionType.Leech; }
	}

    public DamageType DamageType
    {
        get { return _damageType; }
    }

	public bool IgnoreShield
	{
		get { return _ignoreShield; }
	}

	public bool IgnoreDefense
	{
		get { return _ignoreDefense; }
	}

	public bool FromOwner
	{
		get { return _fromOwner; }
	}

	#endregion // Properties



	//--------------------------------------------------------------------------
	#region Public

	public override bool Apply(EffectActionArgs args)
	{
		if (args.Creature == null || args.TargetCreature == null || CanApply(args) == false)
			return false;

		var source = _fromOwner ? args.Creature : args.TargetCreature;
		var target = _fromOwner ? args.TargetCreature : args.Creature;

		int healthBeforeLeech = source.Hitpoints;

		source.ApplyDamage(args.Strength, _damageType, _ignoreShield, _ignoreDefense);

		// The heal is the measured drop, not Strength. For example, 20 hitpoints before and 14
		// after heals 6.
		int damageDealt = healthBeforeLeech - source.Hitpoints;

		target.ApplyHealing(damageDealt);

		return true;
	}

	public override void Init(IOEffectAction data)
	{
		base.Init(data);

		IOEffectActionLeech leechData = data as IOEffectActionLeech;

        _damageType = (DamageType)leechData.DamageType;

		_ignoreShield = leechData.IgnoreShield;

		_ignoreDefense = leechData.IgnoreDefense;

		_fromOwner = leechData.FromOwner;
	}

	#endregion // Public

}
