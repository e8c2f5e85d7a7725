/*
 * Shows a campaign's name and fills a nested list with its scenarios. When no CampaignInstance is
 * bound, Campaign is null and the old title and list stay as they were.
 */
using UnityEngine;

public class GUICampaignListItem : TUIListItem
{
	public TUIList ScenariosList;
	public UILabel TitleHeader;
	
	private CampaignInstance _campaignInstance;

	public CampaignData Campaign
	{
		get { return _campaignInstance == null ? null : _campaignInstance.Data; }
	}

	protected override void OnDataChanged(object data)
	{
		base.OnDataChanged(data);
		
		_campaignInstance = data as CampaignInstance;
		Refresh();
	}
	
	private void Refresh()
	{
		if(Campaign == null)
		{
			return;
		}
		
		TitleHeader.text = Campaign.Name;
		ScenariosList.UpdateList(_campaignInstance.Scenarios);
	}
}
