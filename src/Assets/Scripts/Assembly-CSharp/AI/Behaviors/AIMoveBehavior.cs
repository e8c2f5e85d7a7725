using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


/// <summary>
/// Tries the graph's move actions in order and runs at most one per Apply. It finishes without
/// yielding.
/// </summary>
[System.Serializable]
public class AIMoveBehavior : AIBehavior
{
    #region Variables

    /// <summary>
    /// When true, only actions whose target node has the ArcaneFulcrum flag are tried.
    /// </summary>
    [XmlAttribute("arcaneFulcrum")]
    public bool ArcaneFulcrumMove;

    #endregion

    #region Initialization

    /// <summary>
    /// Creates a new AIMoveBehavior with default base values
    /// </summary>
    public AIMoveBehavior()
    {
    }

    /// <summary>
    /// Creates a new AIMoveBehavior with the given Id
    /// </summary>
    public AIMoveBehavior(int id)
        : base(id, AIBehaviorType.Move)
    {
    }

    #endregion

    /// <summary>
    /// Applies the behavior logic for Move/Retreat actions.
    /// </summary>
    /// <returns></returns>
    public override IEnumerator Apply()
    {
        // Sets if the behavior has run an action
        this.HasRunAction = false;

        // Return if there are no move actions
        if (Graph.MoveActions.Count == 0) yield break;

        // Clone list of actions
        var moveActions = new List<AIMoveAction>(Graph.MoveActions);

        // Filter move actions based on if they are arcane fulcrums.
        if (this.ArcaneFulcrumMove)
            moveActions = moveActions.Where(a => a.TargetNode.Type.IsSet(NavNodeType.ArcaneFulcrum)).ToList();

        // Loop through all move actions
        foreach (var action in moveActions)
        {
            // Invalid actions are skipped so the next candidate still gets a chance.
            if (!action.IsValid()) continue;

            // Run the action
            if (action.Apply())
            {
                // Only the first action that succeeds runs. It is recorded as AIGraph.LastAction.
                this.HasRunAction = true;

                // Set the most recent action
                AIGraph.LastAction = action;

                // action performed; leave
                break;
            }
        }
    }
}
