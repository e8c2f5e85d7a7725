/// <summary>
/// The kinds of AI actions.
/// </summary>
public enum AIActionType
{
	None,
	Attack,
	Augment,
	Move,
}
