// Stand-in for UITable (NGUI): lays out its active children left to right in one row, each cell as big as its widgets.
using UnityEngine;

public class UITable : MonoBehaviour
{
	public bool repositionNow;

	void Start() { Reposition(); }

	void LateUpdate()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	/// <summary>Places each active child so its widgets' bounds fill its cell, cells left to right, tops on the table's origin.</summary>
	public void Reposition()
	{
		float x = 0f;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf) continue;
			Vector3 pos = child.localPosition;
			Vector4 b = NGUIMath.CalculateRelativeWidgetBounds(transform, child);
			float minX = b.x - pos.x, maxX = b.z - pos.x, maxY = b.w - pos.y;
			pos.x = x - minX;
			pos.y = -maxY;
			child.localPosition = pos;
			x += maxX - minX;
		}
	}
}
