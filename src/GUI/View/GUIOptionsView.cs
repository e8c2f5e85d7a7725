/*
 * Handles the Options tab buttons for credits, purchase restore, achievements and exit, and shows
 * the build version when the view wakes.
 */
using System;
using UnityEngine;

/// <summary>
/// The view of the Options tab.
/// </summary>
public class GUIOptionsView : MonoBehaviour
{
    [SerializeField]
    private UILabel _versionLabel;

    public void BTN_Credits()
    {
        GUICredits.Show();
    }

    public void BTN_RestorePurchases()
    {
        // The first callback reports success. The second shows the error text it receives as the
        // body of the failure box.
        Store.RestoreTransactions(() =>
        {
            GUIInfoBox.Show(Localization.Get("SHOP_RESTORE_TRANSACTIONS_SUCCESS_HEADER"), Localization.Get("SHOP_RESTORE_TRANSACTIONS_SUCCESS_BODY"));
        },
        (error) =>
        {
            GUIInfoBox.Show(Localization.Get("SHOP_RESTORE_TRANSACTIONS_FAILED_HEADER"), error);
        });
    }

    public void BTN_Achievements()
    {
        Social.ShowAchievementsUI();
    }

    public void BTN_Exit()
    {
        Game.Exit();
    }

    #region Mono
    public void Awake()
    {
        _versionLabel.text = BuildInfo.Version;
    }
    #endregion
}
