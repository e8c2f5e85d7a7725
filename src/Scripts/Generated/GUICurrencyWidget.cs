/*
 * Button handlers for the currency widget; the buy-currency button opens the shop's currency
 * option.
 */
using UnityEngine;

public class GUICurrencyWidget : MonoBehaviour
{
	#region Unity Methods

	#endregion

	#region Public Methods

	public void BTN_BuyCurrency()
	{
	    Shop.OpenCurrencyOption();
	}

	public void BTN_BuyWarpstones()
    {
    }
	
	#endregion
}
