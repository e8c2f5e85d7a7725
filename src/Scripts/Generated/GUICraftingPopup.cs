/*
 * Shows one crafting popup, created from a Resources prefab on the first Show and reused
 * afterwards; the close button only deactivates it.
 */
using UnityEngine;

/// <summary>
/// Popup holding the crafting view (GUICraftingView), opened from a crafting button.
/// </summary>
public class GUICraftingPopup : MonoBehaviour
{
	private const string RESOURCE_PATH = "Prefabs/GUI/GUI-CraftingPopup";

	private static GUICraftingPopup _instance;

	public static void Show()
	{
		if (_instance == null)
		{
			var prefab = Resources.Load(RESOURCE_PATH, typeof(GUICraftingPopup));
			if (prefab == null)
			{
				Debug.LogError("Missing prefab for GUICraftingPopup!");
				return;
			}

			_instance = Instantiate(prefab) as GUICraftingPopup;
			if (_instance == null)
			{
				Debug.LogError("Failed instantiating GUICraftingPopup!");
				return;
			}
		}

		// Later calls only reactivate the existing object, which keeps whatever state it had.
		_instance.gameObject.SetActive(true);
	}

	#region NGUI Buttons

	public void BTN_Close()
	{
		gameObject.SetActive(false);
	}

	#endregion
}
