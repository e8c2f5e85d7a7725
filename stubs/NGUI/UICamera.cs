// Stand-in for UICamera (NGUI): marks a camera that sends UI events; Raycast says whether a screen point is over an active widget's collider.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static List<UICamera> list = new List<UICamera>();

	/// <summary>The camera sending UI events: the first UI camera in the scene (the one a click comes through).</summary>
	public static UICamera current
	{
		get
		{
			foreach (UICamera cam in list)
				if (cam != null) return cam;
			return null;
		}
	}

	void Awake() { list.Add(this); }
	void OnDestroy() { list.Remove(this); }

	/// <summary>True if the screen point is over an active, enabled widget with an enabled collider seen by an enabled UI camera.</summary>
	public static bool Raycast(Vector3 inPos)
	{
		foreach (UICamera uiCam in list)
		{
			if (uiCam == null || !uiCam.enabled || !uiCam.gameObject.activeInHierarchy) continue;
			Camera cam = uiCam.GetComponent<Camera>();
			if (cam == null || !cam.enabled) continue;
			Vector3 world = cam.ViewportToWorldPoint(new Vector3(inPos.x / Screen.width, inPos.y / Screen.height, 0f));
			foreach (UIWidget w in Object.FindObjectsOfType<UIWidget>())
			{
				if (!w.enabled || !w.gameObject.activeInHierarchy || (cam.cullingMask & (1 << w.gameObject.layer)) == 0) continue;
				Collider col = w.GetComponent<Collider>();
				if (col == null || !col.enabled) continue;
				BoxCollider box = col as BoxCollider;
				Vector3 center = box != null ? box.center : Vector3.zero;
				Vector3 size = box != null ? box.size : new Vector3(w.width, w.height, 0f);
				Vector3 p = w.transform.InverseTransformPoint(world);
				if (Mathf.Abs(p.x - center.x) <= size.x * 0.5f && Mathf.Abs(p.y - center.y) <= size.y * 0.5f) return true;
			}
		}
		return false;
	}
}
