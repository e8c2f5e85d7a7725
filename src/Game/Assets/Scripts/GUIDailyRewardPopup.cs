/*
 * Pays the reward for a day into the inventory, then shows it in one popup that is created from a
 * Resources prefab on first use and kept across scene loads. Each Show call refills the day and
 * reward labels. Collecting only hides the popup, and OnDestroy clears the static reference so the
 * next Show builds a new one.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// The daily reward popup: Show(day) pays the reward of that day (GameVars' daily reward table) into the inventory
/// and shows it until the player collects it.
/// </summary>
public class GUIDailyRewardPopup : MonoBehaviour
{
    private const string RESOURCE_PATH = "Prefabs/GUI/GUI-DailyRewardPopup";

    [SerializeField]
    private UILabel _dayLabel;
    [SerializeField]
    private UILabel _rewardLabel;

    public static GUIDailyRewardPopup Instance { get; private set; }
    public static bool IsVisible { get { return Instance != null && Instance.gameObject.activeInHierarchy; } }

    public static void Show(int day)
    {
        Reward reward = GameVars.GetDailyReward(day);
        // The reward is paid before the popup is loaded, so it is still granted when the prefab is
        // missing or fails to instantiate.
        Game.Inventory.AddReward(reward);

        if (Instance == null)
        {
            var prefab = Resources.Load(RESOURCE_PATH, typeof(GUIDailyRewardPopup));
            if (prefab == null)
            {
                Debug.LogError("Missing prefab for GUIDailyRewardPopup!");
                return;
            }

            Instance = Instantiate(prefab) as GUIDailyRewardPopup;
            if (Instance == null)
            {
                Debug.LogError("Failed instantiating GUIDailyRewardPopup!");
                return;
            }
            // The popup survives scene loads, so later Show calls reuse this same object.
            DontDestroyOnLoad(Instance.gameObject);
        }

        if (Instance._dayLabel != null)
            Instance._dayLabel.text = string.Format("{0} {1}", Localization.Get("LABEL_DAY"), day);
        if (Instance._rewardLabel != null)
            Instance._rewardLabel.text = GetText(reward);
        Instance.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        if (IsVisible)
            Instance.gameObject.SetActive(false);
    }

    private static string GetText(Reward reward)
    {
        StringBuilder text = new StringBuilder();
        if (reward != null)
        {
            foreach (RewardItem item in reward.Items)
            {
                if (text.Length > 0)
                    text.Append("\n");
                // Each item goes on its own line, and the separator comes before every item but
                // the first, so two items give "amount name\namount name" with no trailing
                // newline. The name is the asset's name, or else the localized key built from the
                // upper-cased item type.
                text.AppendFormat("{0} {1}", item.Amount, item.Asset != null ? item.Asset.Name : Localization.Get(item.Type.ToString().ToUpper()));
            }
        }
        return text.ToString();
    }

    #region NGUI Buttons

    public void BTN_Collect()
    {
        Hide();
    }

    #endregion

    public void OnDestroy()
    {
        // Only the registered instance clears the static reference, so destroying another copy
        // leaves the live popup in place.
        if (Instance == this)
            Instance = null;
    }
}
