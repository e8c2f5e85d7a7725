/// <summary>
/// The movement state of a creature.
/// </summary>
public enum CreatureMoveState
{
	Idle,
	Moving,
	Stopping,
}
