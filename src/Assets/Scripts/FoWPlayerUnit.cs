using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A viewer of the fog of war: the tiles within ViewRadiusInTiles of it are visible to (and explored by) its player,
/// the player of the unit on the same object, or the visual player for a viewer without a unit (FoWTrigger).
/// </summary>
public class FoWPlayerUnit : MonoBehaviour
{
	public static readonly List<FoWPlayerUnit> All = new List<FoWPlayerUnit>();

	public int ViewRadiusInTiles = 3;

	/// <summary>
	/// The player the unit on this object belongs to, or null when there is none.
	/// </summary>
	public PlayerInstance Player
	{
		get
		{
			ObjectInstance unit = GetComponent<ObjectInstance>();
			return unit != null ? unit.Player : null;
		}
	}

	public void OnEnable()
	{
		if (!All.Contains(this))
			All.Add(this);
	}

	public void OnDisable()
	{
		All.Remove(this);
	}

	public void OnDestroy()
	{
		All.Remove(this);
	}
}
