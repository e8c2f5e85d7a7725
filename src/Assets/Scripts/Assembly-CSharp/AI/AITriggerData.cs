using System.Collections.Generic;

/// <summary>
/// Contains a list of creature instances to trigger interactions against.
/// </summary>
public class AITriggerData
{
    #region Variables

    private readonly List<CreatureInstance> _creatures;

    private readonly NavNode _targetNode;

    private readonly int _range;

    #endregion

    #region Initialization

    /// <summary>
    /// Creates a AITriggerData.
    /// </summary>
    public AITriggerData(List<CreatureInstance> creatures, NavNode target, int range)
    {
        // The list is kept as given, not copied, so later changes by the caller show through
        // Creatures. No argument is checked for null.
        _creatures = creatures;
        _targetNode = target;
        _range = range;
    }

    #endregion

    #region Accessors

    /// <summary>
    /// Gets the creatures.
    /// </summary>
    public List<CreatureInstance> Creatures
    {
        get { return _creatures; }
    }

    /// <summary>
    /// Gets the target node.
    /// </summary>
    public NavNode TargetNode
    {
        get { return _targetNode; }
    }

    /// <summary>
    /// Gets the range.
    /// </summary>
    public int Range
    {
        get { return _range; }
    }

    #endregion
}
