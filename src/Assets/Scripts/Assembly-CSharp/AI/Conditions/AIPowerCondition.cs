using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Performs power comparison to determine if a condition is open.
/// </summary>
[System.Serializable]
public class AIPowerCondition : AICondition
{
    #region Variables

    /// <summary>
    /// Threshold checked against the player's current power.
    /// </summary>
    [XmlAttribute("power")]
    public int Power = 0;

    [XmlAttribute("compare")]
    public AICompareType Compare;

    #endregion

    #region Initialization

    /// <summary>
    /// Creates a AIPowerCondition.
    /// </summary>
    public AIPowerCondition() : base(AIConditionType.Power) { }

    #endregion

    /// <summary>
    /// Returns true if this condition is considered open.
    /// </summary>
    /// <returns></returns>
    public override bool IsOpen()
    {
        // Get the power level
        int powerLevel = this.Player.Power;
        // An unrecognised Compare value leaves this false.
        bool result = false;

        switch(this.Compare)
        {
            case AICompareType.Less:
                result = powerLevel < this.Power;
                break;
            case AICompareType.LessEqual:
                result = powerLevel <= this.Power;
                break;
            case AICompareType.Equal:
                result = powerLevel == this.Power;
                break;
            case AICompareType.GreaterEqual:
                result = powerLevel >= this.Power;
                break;
            case AICompareType.Greater:
                result = powerLevel > this.Power;
                break;
        }

        // Value false inverts the test. For example, with Power 5 and Greater, a player at 3 makes
        // the condition open.
        return result == Value;
    }
}
