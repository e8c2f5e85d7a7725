// Stand-in for UIPanel (NGUI): groups widgets with a depth, an alpha and a clip region (x, y = centre, z, w = size).
using UnityEngine;

public class UIPanel : UIRect
{
	public int depth;
	public Vector4 baseClipRegion = new Vector4(0, 0, 300, 200);
	public Vector2 clipOffset;
	[SerializeField] float mAlpha = 1f;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
}
