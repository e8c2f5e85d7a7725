using System;
using System.Collections;

// Game command that triggers a player to perform an action
public class PerformActionCommand : GameCommand
{
    // Creates a perform action command.
    public PerformActionCommand(ActionInstance action, ActionPerformData performData)
    {
        // The seed is taken from the clock once, at creation. The copy restored from the IO form
        // reuses it, so Perform sees the same random rolls on every run.
        Seed = (int)DateTime.Now.Ticks;
        // action must be non-null here, since its InstanceID is read.
        ActionInstanceID = action.InstanceID;
        Action = action;
        PerformData = performData;
    }

    // Creates the perform action command from the serializable (transient) object version.
    public PerformActionCommand(IOPerformActionCommand io)
    {
        Seed = io.Seed;
        ActionInstanceID = io.ActionInstanceID;
        Action = io.Action;
        PerformData = io.PerformData;
    }

    // Returns the unique ID of the command.
    public override GameCommandType Type { get { return GameCommandType.PerformAction; } }

    // Returns the ID of the random number generator seed.
    public int Seed { get; private set; }

    // Returns the ID of the action instance to perform.
    public int ActionInstanceID { get; private set; }

    // Returns the action instance to perform.
    public ActionInstance Action { get; private set; }

    // Returns the perform data for the action.
    public ActionPerformData PerformData { get; private set; }

    // Runs the command
    public override IEnumerator Run()
    {
        // Check for null
        if (Action != null && PerformData != null)
        {
            // Initialize random number generator seed
            UnityEngine.Random.seed = Seed;

            // Perform action
            IEnumerator e = Action.Perform(PerformData);
            // Each step of Perform is yielded through, so Run ends only after the action
            // completes.
            while (e.MoveNext())
                yield return e.Current;
        }
    }
}
