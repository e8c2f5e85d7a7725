/// <summary>
/// The fog-of-war state of a node as the game logic sees it.
/// </summary>
public enum NavFoWState
{
	Invisible,
	Explored,
	Visible,
}
