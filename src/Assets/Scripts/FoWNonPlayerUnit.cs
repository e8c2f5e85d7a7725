using UnityEngine;

/// <summary>
/// An object that is hidden under the fog of war: its renderers show only while its tile is visible to the visual player.
/// A static one never moves, so its tile is looked up once.
/// </summary>
public class FoWNonPlayerUnit : MonoBehaviour
{
	public bool IsStatic;

	private FoWTileInfo _tile;

	public void LateUpdate()
	{
		FoWManager fow = FoWManager.FindInstance();
		if (fow == null)
			return;

		if (_tile == null || !IsStatic)
			_tile = fow.GetTileFromWorldPosition(transform.position);

		bool visible = _tile != null && fow.IsVisibleToVisualPlayer(_tile);
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			r.enabled = visible;
	}
}
