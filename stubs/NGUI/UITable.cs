// Stand-in for UITable (NGUI): lays out its active children in rows of 'columns' cells (0 = one row), each cell as big as its widgets.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public enum Direction { Down, Up }

	public int columns;
	public Direction direction = Direction.Down;
	public Vector2 padding;
	public bool hideInactive = true;
	public bool repositionNow;
	public System.Action onReposition;

	void Start() { Reposition(); }

	void LateUpdate()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	/// <summary>Places each child so its widgets' bounds fill its cell, cells left to right, rows top down (or bottom up).</summary>
	public void Reposition()
	{
		List<Transform> children = new List<Transform>();
		foreach (Transform child in transform)
			if (!hideInactive || child.gameObject.activeSelf) children.Add(child);

		int count = children.Count;
		int cols = columns > 0 ? columns : Mathf.Max(1, count);
		Vector4[] bounds = new Vector4[count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[(count + cols - 1) / cols];
		for (int i = 0; i < count; i++)
		{
			Vector3 at = children[i].localPosition;
			Vector4 b = NGUIMath.CalculateRelativeWidgetBounds(transform, children[i]);
			bounds[i] = new Vector4(b.x - at.x, b.y - at.y, b.z - at.x, b.w - at.y);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].z - bounds[i].x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].w - bounds[i].y);
		}

		float x = 0f, y = 0f;
		for (int i = 0; i < count; i++)
		{
			int col = i % cols;
			if (col == 0 && i > 0) { x = 0f; y += rowHeight[i / cols - 1] + padding.y * 2f; }
			Vector3 pos = children[i].localPosition;
			pos.x = x + padding.x - bounds[i].x;
			pos.y = direction == Direction.Down ? -(y + padding.y) - bounds[i].w : y + padding.y - bounds[i].y;
			children[i].localPosition = pos;
			x += colWidth[col] + padding.x * 2f;
		}
		if (onReposition != null) onReposition();
	}
}
