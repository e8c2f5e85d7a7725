/*
 * Two conditions that each compute a yes/no fact about the current game and report themselves open
 * only when that fact equals the inherited Value, so one class can test both presence and absence.
 * The action condition looks at which candidate lists on the active graph hold actions; the
 * fulcrum condition asks whether any active wizard can move onto an arcane fulcrum's node.
 */
using System.Linq;
using System.Xml.Serialization;

[System.Serializable]
public class AIActionCondition : AICondition
{
    [XmlAttribute("action")]
    public AIActionType ActionType;

    public AIActionCondition()
        : base(AIConditionType.Action) { }

    public override bool IsOpen()
    {
        bool result = false;

        switch (ActionType)
        {
            case AIActionType.Attack:
                result = Graph.AttackActions.Count != 0;
                break;
            case AIActionType.Augment:
                result = Graph.AugmentActions.Count != 0;
                break;
            case AIActionType.Move:
                result = Graph.MoveActions.Count != 0;
                break;
            // None is true only when all three candidate lists are empty at once.
            case AIActionType.None:
                result =
                    Graph.AttackActions.Count == 0 &&
                    Graph.AugmentActions.Count == 0 &&
                    Graph.MoveActions.Count == 0;
                break;
        }

        return result == Value;
    }
}

[System.Serializable]
public class AIArcaneFulcrumCondition : AICondition
{
    public AIArcaneFulcrumCondition() : base(AIConditionType.ArcaneFulcrum) { }

    public override bool IsOpen()
    {
        bool result = false;
        var wizards = AIUtil.ActiveCreatures.Where(c => c.IsWizard).ToList();
        var fulcrums = GameInstance.Current.ArcaneFulcrums;
        foreach (var wizard in wizards)
        {
            foreach (var fulcrum in fulcrums)
            {
                // A single match settles the answer; this break leaves only the inner loop, and
                // the check below then leaves the outer one.
                if (wizard.MoveNodes.Contains(fulcrum.Node))
                {
                    result = true;
                    break;
                }
            }

            if (result)
            {
                break;
            }
        }

        return result == Value;
    }
}
