/*
 * Node of an AI behavior tree that is loaded from and saved to XML, where transitions link
 * behaviors by id. The base Apply runs as a coroutine on the active graph and walks the open
 * transitions in order, running each target behavior until one of them reports that it performed
 * an action. After deserialization, LinkTransitions must be called with all loaded behaviors so
 * that transitions point to real objects. Create builds the subclass for a behavior type and names
 * it after the type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class AIBehavior
{
    [XmlAttribute("type")]
    public AIBehaviorType Type;
    [XmlAttribute("id")]
    public int Id;
    [XmlAttribute("Name")]
    public string Name;
    [XmlIgnore]
    public bool IsRoot { get { return Id == 0; } }
    [XmlIgnore]
    public bool HasRunAction { get; protected set; }
    [XmlIgnore]
    public AIGraph Graph { get { return AIGraph.Active; } }

    [XmlArray("Transitions")]
    [XmlArrayItem("Transition")]
    public List<AITransition> Transitions;

    public AIBehavior()
    {
        // Parameterless constructor for XML loading. Id starts at -1 and Transitions stays null
        // unless the XML supplies it.
        Id = -1;
    }

    public AIBehavior(int id)
    {
        Id = id;
        Transitions = new List<AITransition>();
    }

    protected AIBehavior(int id, AIBehaviorType type)
    {
        Id = id;
        Type = type;
        Transitions = new List<AITransition>();
    }

    public AITransition AddTransition(AIBehavior other)
    {
        // A transition to itself is refused and returns null.
        if (other == this) return null;

        var trans = new AITransition(this, other);
        Transitions.Add(trans);
        return trans;
    }

    public void RemoveTransition(AITransition transition)
    {
        Transitions.Remove(transition);
        transition.Release();
    }

    public virtual IEnumerator Apply()
    {
        HasRunAction = false;
        if (Transitions != null)
        {
            // Open transitions are tried in list order. A target behavior that ran no action lets
            // the search continue to the next open transition.
            foreach (var trans in Transitions)
            {
                if (trans.IsOpen())
                {
                    // Waits for the child coroutine to finish before reading its HasRunAction.
                    yield return AIGraph.Active.StartCoroutine(trans.Finish.Apply());
                    if (trans.Finish.HasRunAction)
                    {
                        HasRunAction = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Links the transitions to the appropriate behavior based on the id.
    /// Called when reloading a saved behavior tree from file (or possibly at some later time from the editor).
    /// </summary>
    /// <param name="behaviors"></param>
    public void LinkTransitions(List<AIBehavior> behaviors)
    {
        for(var i=0; i < Transitions.Count;++i)
        {
            var trans = Transitions[i];
            if (!trans.Link(behaviors))
            {
                // A transition whose target id cannot be linked is dropped. i is decremented so
                // that the element shifted into this slot is not skipped.
                Transitions.RemoveAt(i);
                i--;
            }
        }
    }

    public static AIBehavior Create(AIBehaviorType type, int id)
    {
        AIBehavior newBehavior = null;
        switch (type)
        {
            case AIBehaviorType.Behavior:
                newBehavior = new AIBehavior(id);
                break;
            case AIBehaviorType.Attack:
                newBehavior = new AIAttackBehavior(id);
                break;
            case AIBehaviorType.Move:
                newBehavior = new AIMoveBehavior(id);
                break;
            case AIBehaviorType.Augment:
                newBehavior = new AIAugmentBehavior(id);
                break;
        }

        // Unknown types return null without a type or name being set.
        if (newBehavior != null)
        {
            newBehavior.Type = type;
            newBehavior.Name = type.ToString();
        }
        return newBehavior;
    }
}
