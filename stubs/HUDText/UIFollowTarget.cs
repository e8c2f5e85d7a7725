// Stand-in for UIFollowTarget (Tasharen HUD Text, NGUI add-on): keeps a UI object over a 3D target's screen position; children hidden while it is off screen.
using UnityEngine;

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
	public Camera gameCamera;
	public Camera uiCamera;

	int mIsVisible = -1;

	void Start()
	{
		if (target == null)
		{
			enabled = false;
			return;
		}
		if (gameCamera == null) gameCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
	}

	void Update()
	{
		if (target == null || gameCamera == null || uiCamera == null) return;
		Vector3 pos = gameCamera.WorldToViewportPoint(target.position);
		bool visible = pos.z > 0f && pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f;
		if (visible)
		{
			transform.position = uiCamera.ViewportToWorldPoint(pos);
			pos = transform.localPosition;
			transform.localPosition = new Vector3(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), 0f);
		}
		if (mIsVisible == (visible ? 1 : 0)) return;
		mIsVisible = visible ? 1 : 0;
		foreach (Transform child in transform)
			child.gameObject.SetActive(visible);
	}
}
