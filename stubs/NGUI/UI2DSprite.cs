// Stand-in for UI2DSprite (NGUI): a widget showing a Unity 2D sprite.
using UnityEngine;

public class UI2DSprite : UIWidget
{
	public Sprite sprite2D;
}
