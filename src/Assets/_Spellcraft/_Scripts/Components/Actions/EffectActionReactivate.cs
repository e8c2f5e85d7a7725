/// <summary>
/// Sets actions on the target creature back to Ready. For the Spell type, every action whose card
/// is a SpellCard is reset, except those built from the same data as the running action. Init reads
/// the type from saved data from version 2 on and uses Spell for older data.
/// </summary>
public class EffectActionReactivate : EffectAction
{
    //--------------------------------------------------------------------------
    #region Members

    [UnityEngine.SerializeField]
    private EffectActionReactivateType _type;

    #endregion // Members



    //--------------------------------------------------------------------------
    #region Properties

    public override EffectActionType Type
    {
        get { return EffectActionType.Reactivate; }
    }

    public EffectActionReactivateType ReactivateType
    {
        get { return _type; }
    }

    #endregion // Properties



    //--------------------------------------------------------------------------
    #region Public

    public override bool Apply(EffectActionArgs args)
    {
		if (args.TargetCreature == null || CanApply(args) == false)
			return false;

		switch (_type)
		{
			case EffectActionReactivateType.Spell:
				// we dont reactivate the own action (e.g. TapHeal)
				var allActions = args.TargetCreature.GetAllActions();
				foreach (var iAction in allActions)
				{
					// Comparing data IDs rather than instances skips every action sharing the
					// triggering action's data, not just the running one.
					if (iAction.Data.ID != args.ActionData.ID && iAction.Card is SpellCard)
						iAction.State = ActionState.Ready;
				}
				break;

			// Any other reactivate type changes nothing and reports failure.
			default:
				return false;
		}

		return true;
    }

	public override void Init(IOEffectAction data)
	{
		base.Init(data);

		IOEffectActionReactivate reactData = data as IOEffectActionReactivate;

		// Version 1 := every spell is ready again
		_type = reactData.Version >= 2 ? reactData.ReactivateType : EffectActionReactivateType.Spell;
	}

    #endregion // Public
	
}
