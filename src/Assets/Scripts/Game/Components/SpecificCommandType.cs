/// <summary>
/// The kinds of specific commands.
/// </summary>
public enum SpecificCommandType
{
	EndRound,
	ChangeWindDirection,
}
