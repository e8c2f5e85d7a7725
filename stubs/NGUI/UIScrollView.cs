// Stand-in for UIScrollView (NGUI): content under a clipping panel that moves sideways (the movement no caller changes), with drag start/finish events.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;

	UIPanel mPanel;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

	/// <summary>Moves the content by relative, keeping the clip region where it is on screen.</summary>
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel != null) panel.clipOffset = new Vector2(panel.clipOffset.x - relative.x, panel.clipOffset.y - relative.y);
	}

	/// <summary>Moves the content back inside the clip region (left / top aligned when smaller); true if it moved.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		if (panel == null) return false;
		Vector4 b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		if (b.x == b.z && b.y == b.w) return false;
		Vector4 clip = panel.baseClipRegion;
		float cx = clip.x + panel.clipOffset.x, cy = clip.y + panel.clipOffset.y;
		float dx = Offset(b.x, b.z, cx - clip.z * 0.5f, cx + clip.z * 0.5f, true);
		float dy = Offset(b.y, b.w, cy - clip.w * 0.5f, cy + clip.w * 0.5f, false);
		Vector3 move = Constrain(new Vector3(dx, dy, 0f));
		if (move.x == 0f && move.y == 0f) return false;
		MoveRelative(move);
		return true;
	}

	static float Offset(float min, float max, float low, float high, bool alignLow)
	{
		if (max - min <= high - low) return alignLow ? low - min : high - max;
		if (min > low) return low - min;
		if (max < high) return high - max;
		return 0f;
	}

	/// <summary>The part of a move along the scroll view's (horizontal) axis.</summary>
	internal Vector3 Constrain(Vector3 v)
	{
		v.y = 0f;
		return v;
	}
}
