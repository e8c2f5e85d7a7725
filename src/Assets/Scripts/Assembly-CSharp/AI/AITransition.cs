using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


/// <summary>
/// Xml-serializable behavior transition data object.
/// </summary>
[System.Serializable]
public class AITransition
{
    #region Variables

    [XmlAttribute("priority")]
    public int Priority;

    [XmlAttribute("startId")]
    public int StartId;

    [XmlAttribute("finishId")]
    public int FinishId;

    public AIConditionGroup Conditions;

    /// <summary>
    /// Only the ids are stored. Link rebuilds these references after loading.
    /// </summary>
    [System.NonSerialized]
    private AIBehavior _start;
    [System.NonSerialized]
    private AIBehavior _finish;

    #endregion

    #region Initialization

    /// <summary>
    /// Creates a new AITransition with null values.
    /// </summary>
    public AITransition()
    {
        // XmlSerializer needs this constructor. The -1 ids mean unset until the attributes are
        // read.
        Release();
    }

    /// <summary>
    /// Creates a new AITransition from the given behaviors.
    /// </summary>
    public AITransition(AIBehavior start, AIBehavior finish)
    {
        // Set the start node
        _start = start;
        // Both behaviors must be non-null. Their ids are copied so the transition can be saved.
        StartId = start.Id;

        // Set the finish node
        _finish = finish;
        FinishId = finish.Id;

        // New transitions start with an empty condition group. IsOpen needs Conditions to be
        // non-null.
        Conditions = AICondition.Create(AIConditionType.Group) as AIConditionGroup;
    }

    #endregion

    #region Accessors

    /// <summary>
    /// Gets the start behavior.
    /// </summary>
    [XmlIgnore]
    public AIBehavior Start
    {
        get { return _start; }
    }

    /// <summary>
    /// Gets the finish behavior.
    /// </summary>
    [XmlIgnore]
    public AIBehavior Finish
    {
        get { return _finish; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true if this transition is open.
    /// </summary>
    /// <returns></returns>
    public bool IsOpen()
    {
        // Check the conditions
        return Conditions.IsOpen();
    }

    /// <summary>
    /// Links the transition to behaviors if all behaviors contain ids within this transitio.
    /// </summary>
    /// <returns></returns>
    public bool Link(List<AIBehavior> behaviors)
    {
        // Find the start behavior
        _start = behaviors.FirstOrDefault(b => b.Id == StartId);

        // Find the finish behavior
        _finish = behaviors.FirstOrDefault(b => b.Id == FinishId);

        // Fails if either id is missing or both ids resolve to the same behavior. The fields are
        // assigned even on failure. With duplicate ids, the first match wins.
        return _start != null && _finish != null && _start != _finish;
    }

    /// <summary>
    /// Releases references.
    /// </summary>
    public void Release()
    {
        _start = null;
        // -1 marks an unlinked id.
        StartId = -1;
        _finish = null;
        FinishId = -1;
    }

    #endregion
}
