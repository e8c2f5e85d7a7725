/// <summary>
/// The kinds of game commands (the saved ones have the values of IOGameCommand.eGameCommand).
/// </summary>
public enum GameCommandType
{
	Move = 1,
	PerformAction = 2,
	Specific = 3,
	GroupMove,
	Generic,
}
