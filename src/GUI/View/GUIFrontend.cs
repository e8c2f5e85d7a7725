/*
 * Makes the crafting tab pulse and shows first-time artefact help, driven by two PlayerPrefs flags
 * and the inventory's container count. Start hooks the tab toggle and inventory replacement; new
 * containers and the first press of the tab re-run MaybeHighlightArtefacts, which starts or stops
 * the pulse.
 */
using UnityEngine;

/// <summary>
/// The main view of Frontend.
/// </summary>
public class GUIFrontend : MonoBehaviour
{
    [SerializeField]
    private UIToggle _craftingTabButton;

    private TweenColor _craftingTabButtonTween;

    private void MaybeHighlightArtefacts()
    {
        // Highlight the tab button until it is pressed the first time.
        if (Game.Inventory.ContainerItems.Count > 0 && PlayerPrefs.GetInt("CRAFT_BTN_FLASH", 0) == 0)
        {
            // A grey ping-pong colour tween on the tab runs while containers exist and
            // CRAFT_BTN_FLASH is still 0.
            _craftingTabButtonTween = TweenColor.Begin(_craftingTabButton.gameObject, 1f, Color.gray);
            _craftingTabButtonTween.style = TweenColor.Style.PingPong;
        }
        else
        {
            if (_craftingTabButtonTween != null)
            {
                // Stopping the tween also restores its starting colour, so the tab does not stay
                // grey mid-pulse.
                _craftingTabButtonTween.enabled = false;
                _craftingTabButtonTween.value = _craftingTabButtonTween.from;
            }
        }
            

        // First time artefact message.
        if (Game.Inventory.ContainerItems.Count > 0 && PlayerPrefs.GetInt("ARTEFACTS_INFO_SHOWN", 0) == 0)
        {
            // The flag is saved before the dialog opens, so the help appears only once even if it
            // is dismissed.
            PlayerPrefs.SetInt("ARTEFACTS_INFO_SHOWN", 1);
            GUIInfoBox.Show(Localization.Get("ARTEFACTS_INFO_HEADER"), Localization.Get("ARTEFACTS_INFO_BODY_0") + Localization.Get("ARTEFACTS_INFO_BODY_1"), Localization.Get("LABEL_NEXT"), () =>
            {
                GUIInfoBox.Show(Localization.Get("ARTEFACTS_INFO_HEADER"), Localization.Get("ARTEFACTS_INFO_BODY_2"), Localization.Get("LABEL_CRAFT"),
                Localization.Get("LABEL_CLOSE"), () =>
                {
                    // The Craft button of the second help box switches the crafting tab on, which
                    // in turn stops the pulse through OnCraftingTabToggled.
                    _craftingTabButton.value = true;
                });
            });
        }
    }

    private void OnInventoryChanged(PlayerInventory inventory)
    {
        Game.Inventory.ContainerItemAdded += OnContainerItemAdded;
        MaybeHighlightArtefacts();
    }

    private void OnContainerItemAdded(PlayerInventory inventory, ContainerItem item)
    {
        MaybeHighlightArtefacts();
    }

    private void OnCraftingTabToggled()
    {
        if (_craftingTabButton.value == true)
        {
            // Only turning the tab on records the first press; turning it off changes nothing.
            PlayerPrefs.SetInt("CRAFT_BTN_FLASH", 1);
            MaybeHighlightArtefacts();
        }
    }

    #region Mono
    public void Start()
    {
        EventDelegate.Add(_craftingTabButton.onChange, OnCraftingTabToggled);

        Game.InventoryChanged += OnInventoryChanged;
        // Called directly so the current inventory is hooked and checked at startup.
        OnInventoryChanged(Game.Inventory);
    }

    public void OnDestroy()
    {
        Game.InventoryChanged -= OnInventoryChanged;
        Game.Inventory.ContainerItemAdded -= OnContainerItemAdded;
    }
    #endregion
}
