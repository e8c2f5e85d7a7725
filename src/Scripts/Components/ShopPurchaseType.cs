/// <summary>
/// What a shop purchase button opens.
/// </summary>
public enum ShopPurchaseType
{
    Currencies,
    PlunderPack,
}
