/*
 * Google Play in-app store that loads StoreProduct assets from Resources and starts billing
 * through the IAP plugin. Once billing is reported as supported, it requests store data for every
 * loaded product ID and attaches that data to the matching products. Purchases run one at a time:
 * _currentProduct holds the product in flight from _Purchase until OnProductPurchased reports the
 * result, sends a GameAnalytics business event and clears it. Restoring and listing purchases both
 * read IAP.androidPurchasedItems and keep only items in the Purchased state.
 */
using GameAnalyticsSDK;
using System;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;

public class MobileStore : Store
{
    /// <summary>
    /// Folder under a Resources directory from which every StoreProduct asset is loaded.
    /// </summary>
    private const string PRODUCTS_PATH = "Products";

    private bool _isInitialized;
    private List<StoreProduct> _products;

    /// <summary>
    /// Product whose purchase is in flight; while it is not null, IsReady is false and new
    /// purchases are refused.
    /// </summary>
    private StoreProduct _currentProduct;

    protected override bool IsReady
    {
        get { return _isInitialized && _currentProduct == null; }
    }

    protected override void _Init()
    {
        // Repeat calls return here, so the billing event handlers are never added a second time.
        if (_isInitialized)
            return;
        var products = Resources.LoadAll<StoreProduct>(PRODUCTS_PATH);
        _products = new List<StoreProduct>(products);
        // Product data is requested only after the plugin reports that billing is supported.
        GoogleIABManager.billingSupportedEvent += () =>
        {
            _RequestProductData();
        };
        GoogleIABManager.billingNotSupportedEvent += s =>
        {
            Debug.LogError(string.Format("Billing not supported ({0})", s));
        };
        var key = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
        IAP.init(key);
        _isInitialized = true;
    }

    protected override bool _Purchase(string id)
    {
        var product = _GetProduct(id);
        if (product == null)
        {
            Debug.LogWarning(string.Format("No product with ID {0}", id));
            return false;
        }
        return _Purchase(product);
    }

    protected override bool _Purchase(StoreProduct product)
    {
        if (_currentProduct != null)
        {
            Debug.LogWarning("Purchase is already in progress");
            return false;
        }
        // Set before the plugin is called, so a second purchase attempted before the callback is
        // rejected.
        _currentProduct = product;
        if (product.IsConsumable)
        {
            IAP.purchaseConsumableProduct(product.ID, OnProductPurchased);
        }
        else
        {
            IAP.purchaseNonconsumableProduct(product.ID, OnProductPurchased);
        }
        // True means the purchase was started, not completed; the outcome arrives later in
        // OnProductPurchased.
        return true;
    }

    protected override void _RestoreTransactions(Action successCallback, Action<string> errorCallback)
    {
        var items = IAP.androidPurchasedItems;
        foreach (var item in items)
        {
            // Only items in the Purchased state are replayed, and OnRestoreTransaction grants only
            // non-consumable products.
            if (item.purchaseState != GooglePurchase.GooglePurchaseState.Purchased)
                continue;
            OnRestoreTransaction(item.productId);
        }
        if (successCallback != null)
        {
            successCallback();
        }
    }

    protected override void _GetPurchasedItems(Action<List<StoreProduct>> successCallback,
        Action<string> errorCallback)
    {
        var list = new List<StoreProduct>();
        // Purchased items whose ID has no matching product are left out of the list passed to
        // successCallback.
        foreach (var item in IAP.androidPurchasedItems.Where(i => i.purchaseState == GooglePurchase.GooglePurchaseState.Purchased))
        {
            var product = GetProduct(item.productId);
            if (product != null)
            {
                list.Add(product);
            }
        }
        if (successCallback != null)
        {
            successCallback(list);
        }
    }

    protected override StoreProduct _GetProduct(string id)
    {
        if (!_isInitialized || string.IsNullOrEmpty(id))
            return null;
        // The ID is lowercased before the comparison, so "Gold" finds a product only if its stored
        // ID is "gold".
        id = id.ToLower();
        var result = _products.FirstOrDefault(p => p.ID == id);
        return result;
    }

    protected override StoreProduct _GetProduct(CreatureData creature)
    {
        if (!_isInitialized || creature == null)
            return null;
        var result = _products.FirstOrDefault(p => p.Type == StoreProduct.CategoryType.Creature
            && p.Value == creature.ID);
        return result;
    }

    protected override StoreProduct _GetProduct(CampaignData campaign)
    {
        if (!_isInitialized || campaign == null)
            return null;
        var result = _products.FirstOrDefault(p => p.Type == StoreProduct.CategoryType.Campaign
            && p.Value == campaign.ID);
        return result;
    }

    protected override void _RequestProductData(string id)
    {
        if (string.IsNullOrEmpty(id))
            return;

        var ids = new [] { id };
        IAP.requestProductData(ids, ids, OnProductListReceived);
    }

    private void OnProductPurchased(bool success, string error)
    {
        // A callback that arrives with no purchase in flight is ignored.
        if (_currentProduct == null)
            return;
        if (success)
        {
            // A comma decimal is changed to a point before parsing, so a price of "1,99" parses as
            // 1.99 and is sent as 199 minor units. If the price does not parse, only the analytics
            // event is skipped; the purchase is still granted.
            var amount = _currentProduct.Price.Replace(',', '.');
            var price = 0f;
            if (float.TryParse(amount, out price))
            {
                var currency = _currentProduct.CurrencyCode;
                var total = Mathf.RoundToInt(price * 100);
                var type = _currentProduct.Type.ToString();
                var sku = _currentProduct.ID;
                // Purchases made while a GameInstance is running are tagged "ingame", and all
                // others "frontend".
                var state = GameInstance.Current != null ? "ingame" : "frontend";
                GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(currency, total, type, sku, state);
            }
            _currentProduct.OnPurchaseSuccessfull();
            OnPurchaseSucceeded(_currentProduct);
        }
        else
        {
            OnPurchaseFailed(error, _currentProduct);
        }
        // Cleared after both success and failure, so the next purchase can start.
        _currentProduct = null;
    }

    private void OnRestoreTransaction(string productId)
    {
        var product = _products.FirstOrDefault(p => p.ID == productId);
        if (product != null && !product.IsConsumable)
        {
            product.OnPurchaseSuccessfull();
        }
    }

    private void _RequestProductData()
    {
        // Gathers the ID of every loaded product into one request.
        var ids = new string[_products.Count];
        for (int i = 0; i < ids.Length; i++)
        {
            ids[i] = _products[i].ID;
        }
        IAP.requestProductData(ids, ids, OnProductListReceived);
    }

    private void OnProductListReceived(List<IAPProduct> iapProducts)
    {
        if (iapProducts == null)
            return;
        foreach (var iapProduct in iapProducts)
        {
            // Products the store reports with an unknown ID are logged and skipped, and the rest
            // are still processed.
            var product = _products.FirstOrDefault(p => p.ID == iapProduct.productId);
            if (product == null)
            {
                Debug.LogWarning(string.Format("No product with id {0}", iapProduct.productId));
                continue;
            }
            var data = new StoreProductData(iapProduct);
            product.SetProductData(data);
        }
    }
}
