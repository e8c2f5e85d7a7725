/// <summary>
/// The fog-of-war state of a tile for one player.
/// </summary>
public enum FoWTileState
{
	Hidden,
	Explored,
	Visible,
}
