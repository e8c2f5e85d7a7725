/// <summary>
/// The state of a game. Init and PreGame are one state under two names: a new GameInstance is in it until StartGame
/// (GameInstance.StartGame checks Init, GameController.StartGame checks PreGame).
/// </summary>
public enum GameState
{
	Init,
	PreGame = Init,
	Running,
	GameOver,
	Playback,
}
