/*
 * Drives a play screen with two lists: the scenarios of every campaign the player already has, and
 * the campaigns they do not have yet. Selecting a scenario shows its preview, the play button and
 * the character slots. Selecting an unowned campaign shows a buy or claim button and a scrolling
 * product description instead. Start subscribes to Game.CampaignsChanged, builds both lists one
 * after the other, selects CampaignScenarioInstance.Current and then sets _isStarted. After that,
 * OnEnable and the change event rebuild the lists through Refresh, and _selectedItem decides what
 * gets selected again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CM.Data;

public class GUIPlayView : MonoBehaviour
{
    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    TUIList _scenariosList;
    [SerializeField]
    TUIList _campaignsList;
    [SerializeField]
    UITable _scrollViewTable;
    [SerializeField]
    UITexture _chapterPreviewImage;
    [SerializeField]
    UIButton _playButton;
    [SerializeField]
    UIButton _buyButton;
    [SerializeField]
    UILabel _buyLabel;
    [SerializeField]
    UIWidget _characterSlots;
    [SerializeField]
    UILabel _productDescription;
    [SerializeField]
    float _productDescriptionScrollTime = 20;
    /// <summary>
    /// Stays false until Start has finished. Until then OnEnable does nothing, and the list
    /// routines keep the scroll panel hidden while they build.
    /// </summary>
    bool _isStarted;
    /// <summary>
    /// Holds either a CampaignScenarioInstance or a CampaignData, whichever SetScenario or
    /// SetCampaign stored last. BTN_Buy and Refresh check its type to decide what to do.
    /// </summary>
    object _selectedItem;

    public bool IsStarted
    {
        get
        {
            return _isStarted;
        }
    }

    /// <summary>
    /// A toggle callback is raised both when a toggle turns on and when it turns off. Only the
    /// toggle turning on selects anything, so the item being switched off is ignored.
    /// </summary>
    public void OnChapterToggled()
    {
        if (UIToggle.current.value)
        {
            CampaignScenarioInstance scenario = UIToggle.current.GetComponent<GUIChapterListItem>().Scenario;
            SetScenario(scenario);
        }
    }

    public void OnActToggled()
    {
        if (UIToggle.current.value)
        {
            CampaignData campaign = UIToggle.current.GetComponent<GUIActListItem>().Campaign;
            SetCampaign(campaign);
        }
    }

    /// <summary>
    /// Game.Start only runs if ValidateWizardSetup finds at least one wizard setup for player 1 in
    /// slots 0 to 2.
    /// </summary>
    public void BTN_Play()
    {
        if (CampaignScenarioInstance.Current == null)
        {
            Debug.LogError("No Campaign Scenario selected to play!");
            return;
        }

        if (ValidateWizardSetup())
            Game.Start();
    }

    /// <summary>
    /// Does nothing while the selection is a scenario, because the cast then yields null.
    /// </summary>
    public void BTN_Buy()
    {
        CampaignData campaign = _selectedItem as CampaignData;
        if (campaign == null)
            return;

        Shop.OpenCampaignPurchaseOption(campaign);
    }

    /// <summary>
    /// A null scenario returns before anything changes. So if Start finds no current scenario, the
    /// preview stays blank and the buttons keep the state set in the scene. The scenario is also
    /// written to the global Current, and that is what BTN_Play checks.
    /// </summary>
    void SetScenario(CampaignScenarioInstance scenario)
    {
        if (scenario == null)
            return;

        _selectedItem = scenario;
        _chapterPreviewImage.mainTexture = scenario.Data.PreviewImage;
        CampaignScenarioInstance.Current = scenario;

        GUIChapterListItem chapter = null;
        foreach (TUIListItem listItem in _scenariosList.Items)
        {
            GUIChapterListItem chapterListItem = listItem as GUIChapterListItem;
            if (chapterListItem != null && chapterListItem.Scenario == scenario)
            {
                UIToggle toggle = chapterListItem.GetComponent<UIToggle>();
                toggle.value = true;
                chapter = chapterListItem;
                break;
            }
        }

        if (chapter != null)
        {
            // UICenterOnChild is switched on only for this one centering. When it finishes, the
            // scroll view is clamped back inside its bounds and the component is switched off
            // again.
            UICenterOnChild centerOnChild = chapter.GetComponentInParent<UICenterOnChild>();
            if (centerOnChild != null)
            {
                centerOnChild.enabled = true;
                centerOnChild.onFinished = delegate()
                {
                    _scrollView.RestrictWithinBounds(true);
                    centerOnChild.enabled = false;
                };
                centerOnChild.CenterOn(chapter.transform);
            }
        }

        // Scenario mode: play button and character slots are shown, buy button and description are
        // hidden. SetCampaign does the opposite.
        _playButton.SetGameObjectActive(true);
        _buyButton.SetGameObjectActive(false);
        _characterSlots.SetGameObjectActive(true);
        _productDescription.SetGameObjectActive(false);
    }

    /// <summary>
    /// Both list coroutines run up to their first yield and then hand control back. The reselection
    /// below therefore runs in the same frame and searches whatever Items the lists hold at that
    /// moment.
    /// </summary>
    void Refresh()
    {
        RefreshScenariosList();
        RefreshCampaignsList();
        if (_selectedItem is CampaignScenarioInstance)
        {
            SetScenario((CampaignScenarioInstance)_selectedItem);
        }
        else if (_selectedItem is CampaignData)
        {
            CampaignData campaign = (CampaignData)_selectedItem;
            CampaignInstance campaignInstance = Game.GetCampaign(campaign);
            if (campaignInstance != null)
                SetScenario(campaignInstance.CurrentScenario);
            else
                SetCampaign(campaign);
        }
        else
        {
            SetScenario(CampaignScenarioInstance.Current);
        }
    }

    void RefreshScenariosList()
    {
        StartCoroutine(RefreshScenariosListRoutine());
    }

    IEnumerator RefreshScenariosListRoutine()
    {
        // The panel is hidden only during the first build. Later refreshes leave it visible while
        // the list updates.
        if (!_isStarted)
            _scrollView.panel.enabled = false;

        // Flattens the scenarios of all owned campaigns into one list, keeping the campaign order.
        List<CampaignInstance> campaigns = Game.Campaigns;
        List<CampaignScenarioInstance> scenarios = new List<CampaignScenarioInstance>();
        foreach (CampaignInstance campaign in campaigns)
            scenarios.AddRange(campaign.Scenarios);

        _scenariosList.UpdateList(scenarios);
        // Waits until the list has finished updating, then one more frame, before laying it out
        // and repositioning the table that holds both lists.
        while (_scenariosList.IsUpdatingItemList)
            yield return null;
        yield return null;
        _scenariosList.UpdateLayout();
        _scrollViewTable.Reposition();
        _scrollView.panel.enabled = true;
    }

    void SetCampaign(CampaignData campaign)
    {
        if (campaign == null)
            return;

        _selectedItem = campaign;
        _chapterPreviewImage.mainTexture = campaign.PreviewImage;

        GUIActListItem act = null;
        foreach (TUIListItem listItem in _campaignsList.Items)
        {
            GUIActListItem actListItem = listItem as GUIActListItem;
            if (actListItem != null && actListItem.Campaign == campaign)
            {
                UIToggle toggle = actListItem.GetComponent<UIToggle>();
                toggle.value = true;
                act = actListItem;
                break;
            }
        }

        if (act != null)
        {
            UICenterOnChild centerOnChild = act.GetComponentInParent<UICenterOnChild>();
            if (centerOnChild != null)
            {
                centerOnChild.enabled = true;
                centerOnChild.onFinished = delegate()
                {
                    _scrollView.RestrictWithinBounds(true);
                    centerOnChild.enabled = false;
                };
                centerOnChild.CenterOn(act.transform);
            }
        }

        // Three cases. With no store product, the label reads LABEL_CLAIM and the button is
        // enabled. With a product whose data has not loaded yet, the data is requested, the label
        // reads LABEL_BUY and the button is disabled. With loaded data, the label shows the
        // formatted price and the button is enabled.
        StoreProduct product = Store.GetProduct(campaign);
        if (product != null && !product.IsInitialized)
            product.RequestProductData();

        _buyLabel.text = product != null ? product.IsInitialized ? product.FormattedPricing : Localization.Get("LABEL_BUY") : Localization.Get("LABEL_CLAIM");
        _playButton.SetGameObjectActive(false);
        _buyButton.SetGameObjectActive(true);
        _characterSlots.SetGameObjectActive(false);
        _buyButton.isEnabled = product == null || product.IsInitialized;
        _productDescription.SetGameObjectActive(true);

        _productDescription.text = product != null ? product.Description : string.Empty;
        // The description starts at minus half the clip height (baseClipRegion.w) and moves up to
        // half that height plus the label height. For example, with a clip height of 200 and a
        // label height of 300, it goes from y = -100 to y = 400 over _productDescriptionScrollTime
        // seconds, which is 20 by default.
        UIPanel panel = _productDescription.GetComponentInParent<UIPanel>();
        Vector3 start = new Vector3(0, -(panel.baseClipRegion.w / 2));
        Vector3 end = new Vector3(0, panel.baseClipRegion.w / 2 + _productDescription.height);
        _productDescription.transform.localPosition = start;
        TweenPosition tween = TweenPosition.Begin(_productDescription.gameObject, _productDescriptionScrollTime, end);
        // Uses scaled time, so the scroll stops while Time.timeScale is 0.
        tween.ignoreTimeScale = false;
    }

    void RefreshCampaignsList()
    {
        StartCoroutine(RefreshCampaignsListRoutine());
    }

    IEnumerator RefreshCampaignsListRoutine()
    {
        if (!_isStarted)
            _scrollView.panel.enabled = false;

        List<CampaignData> campaigns = new List<CampaignData>();
        List<CampaignData> allCampaigns = GameResources.GetCampaigns();
        foreach (CampaignData campaign in allCampaigns)
        {
            // A campaign counts as unowned when Game.GetCampaign finds no instance for its ID.
            if (Game.GetCampaign(campaign.ID) == null)
                campaigns.Add(campaign);
        }

        _campaignsList.UpdateList(campaigns);
        while (_campaignsList.IsUpdatingItemList)
            yield return null;
        yield return null;
        _campaignsList.UpdateLayout();
        _scrollViewTable.Reposition();
        _scrollView.panel.enabled = true;
    }

    bool ValidateWizardSetup()
    {
        // Returns true as soon as any of the three slots has a setup. Every setup that exists is
        // refreshed and saved either way, including ones after the first.
        bool validated = false;

        for (int i = 0; i < 3; i++)
        {
            // Refresh the spell cards of every wizard setup before starting a game
            WizardSetup wizardSetup = GamePrefs.GetWizardSetup(1, i);
            if (wizardSetup != null)
            {
                wizardSetup.RefreshSpellCards();
                wizardSetup.Save();
                validated = true;
            }
        }

        return validated;
    }

    void OnCampaignsChanged(List<CampaignInstance> campaigns)
    {
        // Ignored while the view is hidden, because OnEnable calls Refresh when it is shown again.
        if (!isActiveAndEnabled)
            return;

        Refresh();
    }

    public IEnumerator Start()
    {
        // Subscribed before the lists are built, so a change that arrives during the build already
        // calls Refresh if the view is active.
        Game.CampaignsChanged += OnCampaignsChanged;
        _chapterPreviewImage.mainTexture = null;
        // The scenario list is built first, then the campaign list, and one more frame passes
        // before the first selection.
        yield return StartCoroutine(RefreshScenariosListRoutine());
        yield return StartCoroutine(RefreshCampaignsListRoutine());
        yield return null;
        SetScenario(CampaignScenarioInstance.Current);
        _isStarted = true;
    }

    /// <summary>
    /// On the first activation OnEnable runs before Start. The flag skips it there so that Start
    /// does the first build alone.
    /// </summary>
    public void OnEnable()
    {
        if (!_isStarted)
            return;
        Refresh();
    }

    public void OnDestroy()
    {
        // Removes the handler so Game.CampaignsChanged no longer calls into this destroyed view.
        Game.CampaignsChanged -= OnCampaignsChanged;
    }
}
