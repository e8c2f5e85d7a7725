/*
 * Wraps one platform store behind static methods: Init creates the single MobileStore instance and
 * starts it, and the static calls forward to it. Before Init they do nothing, return null or
 * false, or report through the error callback. Subclasses implement the abstract members and
 * report outcomes through OnPurchaseSucceeded and OnPurchaseFailed, which raise the static events
 * that other code subscribes to.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// In-app purchase store. The static methods forward to the platform's store (MobileStore).
/// </summary>
public abstract class Store
{
    private static Store _instance;

    /// <summary>
    /// Called when a purchase has been paid and its product granted.
    /// </summary>
    public static event Action<StoreProduct> PurchaseSucceeded;

    /// <summary>
    /// Called when a purchase failed or was cancelled (error, product).
    /// </summary>
    public static event Action<string, StoreProduct> PurchaseFailed;

    #region Static

    public static void Init()
    {
        // A second Init keeps the existing instance, so the platform store is only set up once.
        if (_instance != null)
            return;

        _instance = new MobileStore();
        _instance._Init();
    }

    /// <summary>
    /// Starts the purchase of the product. Returns false if it could not be started.
    /// </summary>
    public static bool Purchase(StoreProduct product)
    {
        // False when there is no instance, the product is null, the store is not ready, or the
        // platform refuses to start the purchase.
        return _instance != null && product != null && _instance.IsReady && _instance._Purchase(product);
    }

    /// <summary>
    /// Before Init, the error callback gets a fixed message instead of the platform being asked.
    /// </summary>
    public static void RestoreTransactions(Action successCallback, Action<string> errorCallback)
    {
        if (_instance == null)
        {
            // The error callback is optional; with null, the call returns silently.
            if (errorCallback != null)
                errorCallback("Store not initialized");
            return;
        }

        _instance._RestoreTransactions(successCallback, errorCallback);
    }

    public static void GetPurchasedItems(Action<List<StoreProduct>> successCallback, Action<string> errorCallback)
    {
        if (_instance == null)
        {
            if (errorCallback != null)
                errorCallback("Store not initialized");
            return;
        }

        _instance._GetPurchasedItems(successCallback, errorCallback);
    }

    public static StoreProduct GetProduct(string id)
    {
        return _instance != null ? _instance._GetProduct(id) : null;
    }

    public static StoreProduct GetProduct(CreatureData creature)
    {
        return _instance != null ? _instance._GetProduct(creature) : null;
    }

    public static StoreProduct GetProduct(CampaignData campaign)
    {
        return _instance != null ? _instance._GetProduct(campaign) : null;
    }

    public static void RequestProductData(string id)
    {
        if (_instance != null)
            _instance._RequestProductData(id);
    }

    #endregion

    #region Platform store

    /// <summary>
    /// Purchase checks this before calling _Purchase.
    /// </summary>
    protected abstract bool IsReady { get; }

    protected abstract void _Init();

    protected abstract bool _Purchase(string id);

    protected abstract bool _Purchase(StoreProduct product);

    protected abstract void _RestoreTransactions(Action successCallback, Action<string> errorCallback);

    protected abstract void _GetPurchasedItems(Action<List<StoreProduct>> successCallback, Action<string> errorCallback);

    protected abstract StoreProduct _GetProduct(string id);

    protected abstract StoreProduct _GetProduct(CreatureData creature);

    protected abstract StoreProduct _GetProduct(CampaignData campaign);

    protected abstract void _RequestProductData(string id);

    /// <summary>
    /// Platform subclasses call this when a purchase is paid; it raises PurchaseSucceeded, skipped
    /// when no handler is subscribed.
    /// </summary>
    protected void OnPurchaseSucceeded(StoreProduct product)
    {
        if (PurchaseSucceeded != null)
            PurchaseSucceeded(product);
    }

    /// <summary>
    /// Raises PurchaseFailed with the error text and product; nothing happens without subscribers.
    /// </summary>
    protected void OnPurchaseFailed(string error, StoreProduct product)
    {
        if (PurchaseFailed != null)
            PurchaseFailed(error, product);
    }

    #endregion
}
