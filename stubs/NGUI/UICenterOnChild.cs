// Stand-in for UICenterOnChild (NGUI): springs the parent scroll view until a child sits in the centre of its panel, then calls onFinished.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public System.Action onFinished;

	UIScrollView mScrollView;
	Vector3 mRemaining;
	bool mMoving;

	public void CenterOn(Transform target)
	{
		if (target == null) return;
		mScrollView = GetComponentInParent<UIScrollView>();
		UIPanel panel = mScrollView != null ? mScrollView.panel : null;
		if (panel == null)
		{
			mMoving = false;
			if (onFinished != null) onFinished();
			return;
		}
		Vector3 local = panel.transform.InverseTransformPoint(target.position);
		Vector3 offset = new Vector3(local.x - panel.baseClipRegion.x - panel.clipOffset.x, local.y - panel.baseClipRegion.y - panel.clipOffset.y, 0f);
		// Always drops the vertical offset here; NGUI's drops an axis only when the scroll view
		// cannot move along it.
		mRemaining = mScrollView.Constrain(Vector3.zero - offset);
		mMoving = true;
	}

	void Update()
	{
		if (!mMoving || mScrollView == null) return;
		Vector3 step = Vector3.Lerp(Vector3.zero, mRemaining, SpringPosition.SpringLerp(springStrength, RealTime.deltaTime));
		if (Vector3.Distance(mRemaining, step) < 0.5f) step = mRemaining;
		mScrollView.MoveRelative(step);
		mRemaining -= step;
		if (mRemaining.x != 0f || mRemaining.y != 0f) return;
		mMoving = false;
		if (onFinished != null) onFinished();
	}
}
