/*
 * Shows one wizard slot's status icon plus two badges for the current campaign scenario,
 * completion and first-kill bonus. Refresh runs from Start, from OnEnable once Start has run, and
 * from LateUpdate whenever the current scenario instance changes.
 */
using UnityEngine;

/// <summary>
/// The slot under which characters are stored.
/// </summary>
public class GUICharacterSlot : MonoBehaviour
{
    [SerializeField]
    private int _slot;

    [SerializeField]
    private UI2DSprite _characterImage;

    [SerializeField]
    private UI2DSprite _completedSprite;

    [SerializeField]
    private UI2DSprite _killBonusSprite;

    /// <summary>
    /// Set by Start, so that OnEnable, which Unity calls before Start, does not refresh before the
    /// first Start.
    /// </summary>
    private bool _isStarted = false;

    /// <summary>
    /// The scenario instance seen at the last Refresh, which LateUpdate compares against.
    /// </summary>
    private CampaignScenarioInstance _scenario;

    /// <summary>
    /// Refreshes state and display of the slot.
    /// </summary>
    public void Refresh()
    {
        // The scenario is cached first, so LateUpdate stops refreshing until
        // CampaignScenarioInstance.Current changes again.
        _scenario = CampaignScenarioInstance.Current;

        var character = GamePrefs.GetSelectedWizard(1, _slot);
        if (character != null)
        {
            _characterImage.sprite2D = character.StatusIcon;
            _characterImage.enabled = true;

            if (_scenario != null)
            {
                _completedSprite.enabled = _scenario.HasCompletedScenario(character);
                _killBonusSprite.enabled = _scenario.HasCompletedFirstKillBonus(character);
            }
            else
            {
                // With no active scenario, both badges stay hidden even though a character is
                // shown.
                _completedSprite.enabled = false;
                _killBonusSprite.enabled = false;
            }
        }
        else
        {
            // An empty slot hides the icon and both badges.
            _characterImage.enabled = false;
            _completedSprite.enabled = false;
            _killBonusSprite.enabled = false;
        }
    }

    public void OnEnable()
    {
        if (!_isStarted)
            return;

        Refresh();
    }

    public void Start()
    {
        _isStarted = true;
        Refresh();
    }

    public void LateUpdate()
    {
        // Compares by reference, so a different instance triggers a refresh even if it would
        // compare equal by value.
        if (!ReferenceEquals(_scenario, CampaignScenarioInstance.Current))
            Refresh();
    }
}
