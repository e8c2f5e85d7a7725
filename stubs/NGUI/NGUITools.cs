// Stand-in for NGUITools (NGUI): active checks, depth adjustment and finding the camera that draws a layer.
using UnityEngine;

public static class NGUITools
{
	public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

	/// <summary>Raises the depth of the panels under go (returns 1), or of its widgets if go holds no panel (returns 2).</summary>
	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null) return 0;
		if (go.GetComponent<UIPanel>() != null)
		{
			foreach (UIPanel panel in go.GetComponentsInChildren<UIPanel>(true)) panel.depth += adjustment;
			return 1;
		}
		foreach (UIWidget widget in go.GetComponentsInChildren<UIWidget>(true)) widget.depth += adjustment;
		return 2;
	}

	/// <summary>The UI camera, else the main camera, else any camera whose culling mask includes the layer.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (UICamera uiCam in UICamera.list)
		{
			Camera cam = uiCam != null ? uiCam.GetComponent<Camera>() : null;
			if (cam != null && (cam.cullingMask & mask) != 0) return cam;
		}
		Camera main = Camera.main;
		if (main != null && (main.cullingMask & mask) != 0) return main;
		foreach (Camera cam in Object.FindObjectsOfType<Camera>())
			if ((cam.cullingMask & mask) != 0) return cam;
		return null;
	}
}
