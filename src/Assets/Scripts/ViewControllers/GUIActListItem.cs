using UnityEngine;

/// <summary>
/// A campaign (act) not owned yet in the play view's list; a toggle picks it to show its offer.
/// </summary>
public class GUIActListItem : TUIListItem
{
    public UILabel NameLabel;
    public UITexture PreviewTexture;

    public CampaignData Campaign { get; private set; }

    protected override void OnDataChanged(object data)
    {
        base.OnDataChanged(data);

        Campaign = data as CampaignData;
        if (Campaign == null)
            return;

        if (NameLabel != null)
            NameLabel.text = Campaign.Name;
        if (PreviewTexture != null)
            PreviewTexture.mainTexture = Campaign.PreviewImage;
    }
}
