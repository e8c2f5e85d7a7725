/*
 * Combines its child conditions with OR when IsOrCompare is set and with AND otherwise, stopping
 * at the first child that decides the outcome. An empty group is closed under OR and open under
 * AND, before Value is applied.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class AIConditionGroup : AICondition
{
    [XmlAttribute("isOrCompare")]
    public bool IsOrCompare;
    [XmlArray("Conditions")]
    [XmlArrayItem("Condition")]
    public List<AICondition> Conditions;

    public AIConditionGroup()
        : base(AIConditionType.Group)
    {
        Conditions = new List<AICondition>();
    }

    public override bool IsOpen()
    {
        bool isOpen;
        if (IsOrCompare)
        {
            // if one condition is true, the group is true
            isOpen = false;
            foreach (var condition in Conditions)
            {
                if (condition.IsOpen())
                {
                    isOpen = true;
                    break;
                }
            }
        }
        else
        {
            // if one false, then the group is false
            isOpen = true;
            foreach (var condition in Conditions)
            {
                if (!condition.IsOpen())
                {
                    isOpen = false;
                    break;
                }
            }
        }

        // Comparing with Value allows the whole group to be negated. For example, an AND group
        // whose children all pass, with Value false, is closed.
        return isOpen == Value;
    }

    public void AddCondition(AIConditionType type)
    {
        AICondition cond = Create(type);
        // A type that Create does not know is silently ignored.
        if (cond == null)
            return;

        Conditions.Add(cond);
    }

    public void RemoveCondition(int index)
    {
        Conditions.RemoveAt(index);
    }
}
