/// <summary>
/// Refills the power of the player who owns the target creature to its maximum when the effect
/// applies.
/// </summary>
public class EffectActionReplenish : EffectAction
{
    //--------------------------------------------------------------------------
    #region Properties

    public override EffectActionType Type
    {
        get { return EffectActionType.Replenish; }
    }

    #endregion // Properties


    //--------------------------------------------------------------------------
    #region Public

    public override bool Apply(EffectActionArgs args)
	{
		// Returns false with nothing changed when there is no target creature or CanApply rejects
		// the arguments.
		if (args.TargetCreature == null || CanApply(args) == false)
			return false;

		var player = args.TargetCreature.Player;

		// Passes MaxPower itself, not an increment, so a player at 2 of 5 is asked to go to 5.
		player.SetPower(player.MaxPower);

		return true;
	}

	#endregion // Public

}
