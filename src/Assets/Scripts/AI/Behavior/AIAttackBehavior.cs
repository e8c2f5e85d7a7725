/*
 * Tries the graph's attack actions in list order and runs the first that is valid and starts
 * successfully, recording it as the last action; finishes in a single step.
 */
using System.Collections;

public class AIAttackBehavior : AIBehavior
{
    public AIAttackBehavior() { }
    public AIAttackBehavior(int id) : base(id, AIBehaviorType.Attack) { }

    public override IEnumerator Apply()
    {
        HasRunAction = false;

        foreach (var action in Graph.AttackActions)
        {
            if (action.IsValid() && action.Apply())
            {
                HasRunAction = true;
                AIGraph.LastAction = action;
                break;
            }
        }

        yield break;
    }
}
