/// <summary>
/// The game modes.
/// </summary>
public enum GameMode
{
	Campaign,
	Skirmish,
	Tutorial,
	OnlineMultiplayer,
}
