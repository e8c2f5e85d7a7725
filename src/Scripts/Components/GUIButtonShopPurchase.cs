using UnityEngine;

/// <summary>
/// A frontend shop button: opens the shop's offers of its type (currency packs or plunder packs).
/// </summary>
public class GUIButtonShopPurchase : MonoBehaviour
{
    public ShopPurchaseType Type;

    public void BTN_Purchase()
    {
        switch (Type)
        {
            case ShopPurchaseType.Currencies:
                Shop.OpenCurrencyOption();
                break;
            case ShopPurchaseType.PlunderPack:
                Shop.OpenPlunderPackOption();
                break;
        }
    }
}
