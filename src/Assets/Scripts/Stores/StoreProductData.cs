using Prime31;

/// <summary>
/// Product data (pricing, texts) received from the billing service.
/// </summary>
public class StoreProductData
{
    public StoreProductData(IAPProduct product)
    {
        Description = product.description;
        Price = product.price;
        CurrencyCode = product.currencyCode;
        FormattedPricing = string.Format("{0}{1}", product.currencySymbol, product.price);
    }

    public string Description { get; private set; }

    /// <summary>
    /// Price as a number (decimal comma or point).
    /// </summary>
    public string Price { get; private set; }

    public string CurrencyCode { get; private set; }

    /// <summary>
    /// Price with its currency symbol, for display.
    /// </summary>
    public string FormattedPricing { get; private set; }
}
