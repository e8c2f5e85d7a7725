/*
 * Holds a passive action's trigger flags, target kind and the ActionData it runs, filled either by
 * Unity serialization or from saved IO data. CreateInstance turns these settings into a live
 * PassiveActionInstance on a new GameObject for a given owner.
 */
using System;
using UnityEngine;

[Serializable]
public class PassiveActionData
{
	//--------------------------------------------------------------------------
	#region Members

	[EnumMask]
	[SerializeField]
	private PassiveActionTriggers _triggers;

	[SerializeField]
	private PassiveActionTarget _target;

	[SerializeField]
	private ActionData _action;

	#endregion // Members



	//--------------------------------------------------------------------------
	#region Lifetime

	private PassiveActionData()
	{
	}

	public PassiveActionData(IOPassiveActionData io)
	{
		_action = io.ActionData;
		_target = (PassiveActionTarget)io.Target;
		_triggers = (PassiveActionTriggers)io.Triggers;
	}

	#endregion // Lifetime



	//--------------------------------------------------------------------------
	#region Properties

	public PassiveActionTriggers Triggers
	{
		get { return _triggers; }
	}

	public PassiveActionTarget Target
	{
		get { return _target; }
	}

	public ActionData Action
	{
		get { return _action; }
	}

	#endregion // Properties



	//--------------------------------------------------------------------------
	#region Public

	public PassiveActionInstance CreateInstance(CreatureInstance owner)
	{
		var go = new GameObject(_action.name + "-Passive");
		var newInstance = go.AddComponent<PassiveActionInstance>();

		// Init gets this object as its data, so it fails here only for a null owner, and then null
		// is returned.
		if (newInstance.Init(this, owner))
			return newInstance;

		return null;
	}

	#endregion // Public

}
