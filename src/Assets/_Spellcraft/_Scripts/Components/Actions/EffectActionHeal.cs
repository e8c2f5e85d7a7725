/// <summary>
/// Heals the target creature of an effect. Apply picks the amount from the heal type (the effect
/// strength for Normal, the target's MaxHitpoints for Max) and returns the result of the creature's
/// ApplyHealing. Init reads the heal type from saved data only from version 2 on.
/// </summary>
public class EffectActionHeal : EffectAction
{
	//--------------------------------------------------------------------------
	#region Members

	[UnityEngine.SerializeField]
	private EffectActionHealType _healType;

	#endregion // Members



	//--------------------------------------------------------------------------
	#region Properties

	public override EffectActionType Type
	{
		get { return EffectActionType.Heal; }
	}

	public EffectActionHealType HealType
	{
		get { return _healType; }
	}

	#endregion // Properties



	//--------------------------------------------------------------------------
	#region Public

	public override bool Apply(EffectActionArgs args)
	{
		if (args.TargetCreature == null || CanApply(args) == false)
			return false;

		int healValue = 0;

		// Any other heal type leaves the amount at 0, and ApplyHealing is still called with it.
		switch (HealType)
		{
			case EffectActionHealType.Normal:
				healValue = args.Strength;
				break;

			case EffectActionHealType.Max:
				healValue = args.TargetCreature.MaxHitpoints;
				break;
		}

		return args.TargetCreature.ApplyHealing(healValue);
	}


	public override void Init(IOEffectAction data)
	{
		base.Init(data);

		IOEffectActionHeal healData = data as IOEffectActionHeal;

		// For data below version 2 the field is not read, so _healType keeps the value it already
		// held.
		if (healData.Version >= 2)
			_healType = healData.HealType;
	}

	#endregion // Public

}
