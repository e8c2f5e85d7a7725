/// <summary>
/// The state of a unit in a battle. Ready is Idle under another name: an idle unit is ready to act (the AI checks
/// Ready, everything else Idle).
/// </summary>
public enum UnitState
{
	Idle,
	Ready = Idle,
	Moving,
	PerformingAction,
	Waiting,
	Spent,
	Killed,
}
