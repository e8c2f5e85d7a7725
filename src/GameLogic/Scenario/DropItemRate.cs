/// <summary>
/// The drop rate of a scenario: the index of DropItem's rate table.
/// </summary>
public enum DropItemRate
{
    Low,
    Medium,
    High,
}
