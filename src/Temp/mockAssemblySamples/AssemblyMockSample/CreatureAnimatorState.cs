/// <summary>
/// The state of a CreatureAnimator.
/// </summary>
public enum CreatureAnimatorState
{
	Idle,
	Action,
	Die,
	Spawn,
	Heal,
}
