/*
 * Base of the conditions that open or close AI transitions. Subclasses evaluate some game state
 * and return whether the result equals Value, so setting Value to false inverts a condition. The
 * base IsOpen simply returns Value. Graph, Player and Enemy are read from AIGraph.Active on every
 * access, so conditions can only be evaluated while a graph is active. Create maps a condition
 * type to its subclass.
 */
using System.Xml.Serialization;

[System.Serializable]
public class AICondition
{
    [XmlAttribute("value")]
    public bool Value;
    [XmlAttribute("type")]
    public AIConditionType Type;

    [XmlIgnore]
    public AIGraph Graph { get { return AIGraph.Active; } }
    [XmlIgnore]
    public AIPlayerInstance Player { get { return AIGraph.Active.Player; } }
    [XmlIgnore]
    public PlayerInstance Enemy { get { return Player.EnemyPlayer; } }

    public AICondition()
    {
        // Parameterless constructor for XML loading. Type is Invalid and Value is false until the
        // attributes are read.
        Type = AIConditionType.Invalid;
    }

    protected AICondition(AIConditionType type)
    {
        Type = type;
        // Subclasses start with Value true, so they are not inverted unless configured to be.
        Value = true;
    }

    public virtual bool IsOpen()
    {
        return Value;
    }

    public static AICondition Create(AIConditionType type)
    {
        AICondition condition = null;
        switch (type)
        {
            case AIConditionType.Group:
                condition = new AIConditionGroup();
                break;
            case AIConditionType.Creature:
                condition = new AICreatureCondition();
                break;
            case AIConditionType.Power:
                condition = new AIPowerCondition();
                break;
            case AIConditionType.Random:
                condition = new AIRandomCondition();
                break;
            case AIConditionType.Hitpoint:
                condition = new AIHitpointCondition();
                break;
            case AIConditionType.KillChance:
                condition = new AIKillChanceCondition();
                break;
            case AIConditionType.Victory:
                condition = new AIVictoryCondition();
                break;
            case AIConditionType.ArcaneFulcrum:
                condition = new AIArcaneFulcrumCondition();
                break;
            case AIConditionType.Weight:
                condition = new AIWeightCondition();
                break;
            case AIConditionType.Action:
                condition = new AIActionCondition();
                break;
            case AIConditionType.Modifier:
                condition = new AIModifierCondition();
                break;
        }

        // Unknown types return null.
        if (condition != null)
            condition.Type = type;
        return condition;
    }
}
