/// <summary>
/// Whether an action effect sticks to the unit hit or to the node.
/// </summary>
public enum ActionTargetType
{
    Unit,
    Node,
}
