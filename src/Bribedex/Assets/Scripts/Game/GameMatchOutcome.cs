/// <summary>
/// The outcome of a match for a player.
/// </summary>
public enum GameMatchOutcome
{
	None,
	Won,
	Lost,
}
