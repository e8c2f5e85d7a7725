// Stand-in for NGUIMath (NGUI): the bounds of widgets seen from another transform.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>(minX, minY, maxX, maxY) in relativeTo's space of the active widgets under content (centre pivot); all zero if none.</summary>
	public static Vector4 CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		bool any = false;
		Vector4 b = new Vector4(0f, 0f, 0f, 0f);
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			for (int c = 0; c < 4; c++)
			{
				Vector3 corner = new Vector3((c & 1) == 0 ? -w.width * 0.5f : w.width * 0.5f, c < 2 ? -w.height * 0.5f : w.height * 0.5f, 0f);
				Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(corner));
				if (!any) { b = new Vector4(p.x, p.y, p.x, p.y); any = true; }
				b = new Vector4(Mathf.Min(b.x, p.x), Mathf.Min(b.y, p.y), Mathf.Max(b.z, p.x), Mathf.Max(b.w, p.y));
			}
		}
		return b;
	}
}
