/*
 * Behavior that runs the first augment action of the active graph that is both valid and
 * successfully applied. It records that action as the graph's last action, so the list order of
 * Graph.AugmentActions decides priority. It finishes in a single step.
 */
using System.Collections;

public class AIAugmentBehavior : AIBehavior
{
    public AIAugmentBehavior() { }

    public AIAugmentBehavior(int id)
        : base(id, AIBehaviorType.Augment)
    { }

    public override IEnumerator Apply()
    {
        HasRunAction = false;
        foreach (var augment in Graph.AugmentActions)
        {
            if (augment.IsValid() && augment.Apply())
            {
                HasRunAction = true;
                AIGraph.LastAction = augment;
                break;
            }
        }

        yield break;
    }
}
