using System.Collections.Generic;

/// <summary>
/// The fog-of-war state of one tile (one NavNode) for each player: visible now, explored once.
/// </summary>
public class FoWTileInfo
{
	private readonly FoWManager _manager;
	private readonly HashSet<int> _visible = new HashSet<int>();
	private readonly HashSet<int> _explored = new HashSet<int>();

	public FoWTileInfo(FoWManager manager, NavNode node)
	{
		_manager = manager;
		Node = node;
	}

	public NavNode Node { get; private set; }

	/// <summary>
	/// Visible to the logic player (the player whose turn it is).
	/// </summary>
	public bool IsVisibleLogic
	{
		get { return _manager.LogicPlayer != null && IsVisible(_manager.LogicPlayer.ID); }
	}

	/// <summary>
	/// The state for the visual player (the local human), as a node saves it.
	/// </summary>
	public NavFoWState NavFoWState
	{
		get
		{
			int playerID = _manager.VisualPlayerID;
			if (IsVisible(playerID))
				return NavFoWState.Visible;

			return IsExplored(playerID) ? NavFoWState.Explored : NavFoWState.Invisible;
		}
		set
		{
			int playerID = _manager.VisualPlayerID;
			SetVisible(playerID, value == NavFoWState.Visible);
			SetExplored(playerID, value != NavFoWState.Invisible);
		}
	}

	public FoWTileState GetTileState(int playerID)
	{
		if (IsVisible(playerID))
			return FoWTileState.Visible;

		return IsExplored(playerID) ? FoWTileState.Explored : FoWTileState.Hidden;
	}

	public bool IsVisible(int playerID)
	{
		return _visible.Contains(playerID);
	}

	public bool IsExplored(int playerID)
	{
		return _explored.Contains(playerID);
	}

	/// <summary>
	/// A tile made visible is explored too.
	/// </summary>
	public void SetVisible(int playerID, bool visible)
	{
		if (visible)
		{
			_visible.Add(playerID);
			_explored.Add(playerID);
		}
		else
		{
			_visible.Remove(playerID);
		}
	}

	public void SetExplored(int playerID, bool explored)
	{
		if (explored)
			_explored.Add(playerID);
		else
			_explored.Remove(playerID);
	}
}
