/// <summary>
/// Brings a dead target creature back at its full MaxHitpoints and returns the result of the
/// creature's own Revive call.
/// </summary>
public class EffectActionRevive : EffectAction
{
	//--------------------------------------------------------------------------
	#region Properties

	public override EffectActionType Type
	{
		get { return EffectActionType.Revive; }
	}

	#endregion // Properties



	//--------------------------------------------------------------------------
	#region Public

	public override bool Apply(EffectActionArgs args)
	{
		// Hitpoints above zero count as alive, so a living target is refused before CanApply is
		// asked.
		if (args.TargetCreature == null || args.TargetCreature.Hitpoints > 0 || CanApply(args) == false)
			return false;

        return args.TargetCreature.Revive(args.TargetCreature.MaxHitpoints);
	}

	#endregion // Public

}
