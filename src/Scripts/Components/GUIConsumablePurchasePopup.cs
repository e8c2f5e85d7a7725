using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Offers several consumable purchases (currency packs, plunder packs): one GUIPurchaseOption per offer; the buy
/// button of an offer hides the popup and runs the buy callback with that offer.
/// </summary>
public class GUIConsumablePurchasePopup : MonoBehaviour
{
    /// <summary>
    /// One offer shown by the popup and its buy button.
    /// </summary>
    public class PurchaseItem
    {
        public PurchaseOption PurchaseOption;
        public UIButton BuyButton;
    }

    private const string RESOURCE_PATH = "Prefabs/GUI/GUI-ConsumablePurchasePopup";

    [SerializeField]
    private TUIList _optionsList;

    private Action<PurchaseOption> _onBuy;

    public static GUIConsumablePurchasePopup Instance { get; private set; }
    public static bool IsVisible { get { return Instance != null && Instance.gameObject.activeInHierarchy; } }

    public static void Show(List<PurchaseOption> options, Action<PurchaseOption> onBuy)
    {
        if (Instance == null)
        {
            var prefab = Resources.Load(RESOURCE_PATH, typeof(GUIConsumablePurchasePopup));
            if (prefab == null)
            {
                Debug.LogError("Missing prefab for GUIConsumablePurchasePopup!");
                return;
            }

            Instance = Instantiate(prefab) as GUIConsumablePurchasePopup;
            if (Instance == null)
            {
                Debug.LogError("Failed instantiating GUIConsumablePurchasePopup!");
                return;
            }
        }

        Instance._onBuy = onBuy;
        Instance.gameObject.SetActive(true);
        Instance._optionsList.UpdateList(options);
    }

    /// <summary>
    /// The offers shown, with their buy buttons.
    /// </summary>
    public List<PurchaseItem> GetPurcahseItems()
    {
        List<PurchaseItem> items = new List<PurchaseItem>();
        foreach (TUIListItem listItem in _optionsList.Items)
        {
            GUIPurchaseOption option = listItem as GUIPurchaseOption;
            if (option == null || option.Option == null)
                continue;

            items.Add(new PurchaseItem
            {
                PurchaseOption = option.Option,
                BuyButton = option.BuyButton != null ? option.BuyButton.GetComponent<UIButton>() : null
            });
        }
        return items;
    }

    /// <summary>
    /// Buys the offer of the pressed buy button.
    /// </summary>
    public void Buy(PurchaseOption option)
    {
        if (option == null)
            return;

        Action<PurchaseOption> onBuy = _onBuy;
        _onBuy = null;
        gameObject.SetActive(false);

        if (onBuy != null)
            onBuy(option);
    }

    #region NGUI Buttons

    public void BTN_Buy()
    {
        GUIPurchaseOption option = UIButton.current != null ? UIButton.current.GetComponentInParent<GUIPurchaseOption>() : null;
        if (option != null)
            Buy(option.Option);
    }

    public void BTN_Close()
    {
        _onBuy = null;
        gameObject.SetActive(false);
    }

    #endregion

    public void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
