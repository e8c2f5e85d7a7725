/*
 * Runtime holder of a passive action. It is a GameObject parented to its owning creature, with the
 * action instance as its child, and it keeps the trigger and target settings. Owner and Player are
 * read through the held action, so both are null until an Init sets it. Init(data, owner) creates
 * a new action instance. Init(io) restores one from saved data and rebuilds the same parenting.
 */
using System;
using UnityEngine;

public class PassiveActionInstance : ObjectInstance
{
    //--------------------------------------------------------------------------
    #region Lifetime

    public PassiveActionInstance()
    {
    }

    #endregion // Lifetime



    //--------------------------------------------------------------------------
    #region Properties

    public override PlayerInstance Player
    {
        get { return Owner != null ? Owner.Player : null; }
		// Assignments are ignored, since the player always comes from the owner.
		set {}
    }

	public override string ItemID
	{
		get 
		{ 
			// For example, action data ID 12 gives "PASSIVE_ACTION_12".
			return Action != null 
				           ? String.Format("PASSIVE_ACTION_{0}", Action.Data.ID) 
				           : "PASSIVE_ACTION_UNKNOWN"; 
		}
	}

    public CreatureInstance Owner
    {
        get
        {
            return Action != null ? Action.Owner : null;
        }
    }

    public ActionInstance Action { get; private set; }

	public PassiveActionTriggers Triggers { get; private set; }

	public PassiveActionTarget Target { get; private set; }
	
    #endregion // Properties



    //--------------------------------------------------------------------------
    #region Public

    public bool Init(PassiveActionData data, CreatureInstance owner)
    {
        if (data == null || owner == null)
            return false;

        Triggers = data.Triggers;
		Target = data.Target;
        Action = data.Action.CreateInstance(owner);
        Action.transform.parent = transform;
        
        transform.parent = owner.transform;

        gameObject.name = Action.Data.name + "-Passive";

        return true;
    }

	public override void Init(IOObjectInstance io)
	{
		base.Init(io);

		var passiveAction = io as IOPassiveActionInstance;

		Action = passiveAction.Action;
		Triggers = (PassiveActionTriggers)passiveAction.Triggers;
		Target = (PassiveActionTarget)passiveAction.Target;

		gameObject.name = Action.Data.name + "-Passive";
		transform.parent = Action.Owner.transform;

		Action.transform.parent = transform;
	}

	#endregion // Public
}
