/// <summary>
/// The state of an action instance.
/// </summary>
public enum ActionState
{
	Ready,
	Cooldown,
	Performing,
}
