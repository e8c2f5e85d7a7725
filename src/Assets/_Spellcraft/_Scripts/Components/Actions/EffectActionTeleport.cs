/// <summary>
/// Moves the acting creature, not the target creature, to the target in the effect args and returns
/// the result of its Teleport call.
/// </summary>
public class EffectActionTeleport : EffectAction
{
	//--------------------------------------------------------------------------
	#region Properties

	public override EffectActionType Type
	{
		get { return EffectActionType.Teleport; }
	}

	#endregion // Properties



	//--------------------------------------------------------------------------
	#region Public

	public override bool Apply(EffectActionArgs args)
	{
		var creature = args.Creature;
		var target = args.Target;

		// Both must be set before CanApply is consulted.
		if (creature == null || target == null || CanApply(args) == false)
			return false;

		return creature.Teleport(target);
	}

	#endregion // Public

}
