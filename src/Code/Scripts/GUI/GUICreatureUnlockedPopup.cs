/*
 * Shows a popup for a creature that has just become available. The first call loads the prefab
 * from Resources, and later calls reuse that one instance. Show fills in the name, description and
 * preview image and stores the creature. The buy button hides the popup and passes the stored
 * creature to the shop.
 */
using UnityEngine;

/// <summary>
/// Popup telling that a scenario reward has unlocked a creature; the player may buy it or close the popup.
/// </summary>
public class GUICreatureUnlockedPopup : MonoBehaviour
{
    private const string RESOURCE_PATH = "Prefabs/GUI/GUI-CreatureUnlockedPopup";

    [SerializeField]
    private UILabel _nameLabel;
    [SerializeField]
    private UILabel _descriptionLabel;
    [SerializeField]
    private UITexture _imageTexture;

    private static GUICreatureUnlockedPopup _instance;
    private CreatureData _creature;

    public static void Show(CreatureData creature)
    {
        // A null creature shows nothing and doesn't even load the prefab.
        if (creature == null)
            return;

        if (_instance == null)
        {
            var prefab = Resources.Load(RESOURCE_PATH, typeof(GUICreatureUnlockedPopup));
            if (prefab == null)
            {
                Debug.LogError("Missing prefab for GUICreatureUnlockedPopup!");
                return;
            }

            _instance = Instantiate(prefab) as GUICreatureUnlockedPopup;
            if (_instance == null)
            {
                Debug.LogError("Failed instantiating GUICreatureUnlockedPopup!");
                return;
            }
        }

        // Any label or texture not wired in the prefab is skipped, so a missing reference only
        // leaves that part unchanged.
        _instance._creature = creature;
        if (_instance._nameLabel != null)
            _instance._nameLabel.text = creature.Name;
        if (_instance._descriptionLabel != null)
            _instance._descriptionLabel.text = creature.ShortDescription;
        if (_instance._imageTexture != null)
            _instance._imageTexture.mainTexture = creature.PreviewImage;
        _instance.gameObject.SetActive(true);
    }

    #region NGUI Buttons

    public void BTN_Buy()
    {
        gameObject.SetActive(false);
        Shop.OpenCreaturePurchaseOption(_creature);
    }

    public void BTN_Close()
    {
        gameObject.SetActive(false);
    }

    #endregion
}
