/*
 * Keeps one confirm popup, created from a Resources prefab on the first Show and reused for each
 * purchase by replacing the stored callback and option data. Both buttons clear the callback
 * before hiding, so one Show runs its callback at most once.
 */
using System;
using UnityEngine;

/// <summary>
/// Asks to confirm one purchase (a PurchaseOption); Buy hides it and runs the buy callback, Cancel only hides it.
/// </summary>
public class GUIConfirmPurhcasePopup : MonoBehaviour
{
    private const string RESOURCE_PATH = "Prefabs/GUI/GUI-ConfirmPurchasePopup";

    [SerializeField]
    private GUIPurchaseOption _option;
    [SerializeField]
    private UIButton _buyButton;

    private Action _onBuy;

    public static GUIConfirmPurhcasePopup Current { get; private set; }
    public static bool IsVisible { get { return Current != null && Current.gameObject.activeInHierarchy; } }
    public static UIButton BuyButton { get { return Current != null ? Current._buyButton : null; } }

    public static void Show(PurchaseOption option, Action onBuy)
    {
        // A null option leaves any popup already showing unchanged.
        if (option == null)
            return;

        if (Current == null)
        {
            var prefab = Resources.Load(RESOURCE_PATH, typeof(GUIConfirmPurhcasePopup));
            if (prefab == null)
            {
                Debug.LogError("Missing prefab for GUIConfirmPurhcasePopup!");
                return;
            }

            Current = Instantiate(prefab) as GUIConfirmPurhcasePopup;
            if (Current == null)
            {
                Debug.LogError("Failed instantiating GUIConfirmPurhcasePopup!");
                return;
            }
        }

        // A newer Show replaces the callback of an earlier, unanswered one, so only the newest
        // callback can run.
        Current._onBuy = onBuy;
        Current.gameObject.SetActive(true);
        if (Current._option != null)
            Current._option.Data = option;
    }

    #region NGUI Buttons

    public void BTN_Buy()
    {
        // The callback is taken and cleared before hiding, so a callback that calls Show again
        // keeps the new callback it sets.
        Action onBuy = _onBuy;
        _onBuy = null;
        gameObject.SetActive(false);

        if (onBuy != null)
            onBuy();
    }

    public void BTN_Cancel()
    {
        _onBuy = null;
        gameObject.SetActive(false);
    }

    #endregion

    public void OnDestroy()
    {
        if (Current == this)
            Current = null;
    }
}
