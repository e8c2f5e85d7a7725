/// <summary>
/// Kills the effect's target object. A UnitInstance goes through its own Kill, an
/// ArcaneFulcrumInstance has its GameObject destroyed, and any other target reports failure.
/// </summary>
public class EffectActionKill : EffectAction
{
	//--------------------------------------------------------------------------
	#region Properties

	public override EffectActionType Type
	{
		get { return EffectActionType.Kill; }
	}

	#endregion // Properties



	//--------------------------------------------------------------------------
	#region Public

	public override bool Apply(EffectActionArgs args)
	{
		if (CanApply(args) == false)
			return false;

		var target = args.TargetObject;

		// A failed cast gives null, which tests false, so each branch runs only for its own type.
		if (target as UnitInstance)
		{
			var unit = target as UnitInstance;
			unit.Kill();
			return true;
		}

		if (target as ArcaneFulcrumInstance)
		{
			var fulcrum = target as ArcaneFulcrumInstance;
			UnityEngine.Object.Destroy(fulcrum.gameObject);
			return true;
		}

		return false;
	}

	#endregion // Public

}
