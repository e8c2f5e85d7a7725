using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Performs a random operation to determine if a condition is open.
/// </summary>
[System.Serializable]
public class AIRandomCondition : AICondition
{
    #region Variables

    [XmlAttribute("chance")]
    public int ChanceOfSuccess;

    #endregion

    #region Initialization

    /// <summary>
    /// Creates a AIRandomCondition.
    /// </summary>
    public AIRandomCondition() : base(AIConditionType.Random) { }

    #endregion

    /// <summary>
    /// Returns true if this condition is considered open.
    /// </summary>
    /// <returns></returns>
    public override bool IsOpen()
    {
        // Execute a random operation and return open if we are below the threshold
        var rand = Random.Range(0, 100);
        // Random.Range with int arguments excludes 100, so rand is 0–99. A chance of 30 succeeds
        // 30% of the time, 0 never succeeds and 100 or more always does. Value false inverts this.
        return (rand < ChanceOfSuccess) == Value;
    }
}
