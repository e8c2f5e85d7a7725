/*
 * A button handler that opens the crafting popup through GUICraftingPopup's static Show.
 */
using UnityEngine;

public class GUICraftingButton : MonoBehaviour
{
	#region Public Methods

	public void BTN_Craft()
	{
		GUICraftingPopup.Show();
	}

	#endregion
}
