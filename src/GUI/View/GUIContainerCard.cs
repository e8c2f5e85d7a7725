using UnityEngine;

/// <summary>
/// A container item (magic item to craft) of the crafting view's list, shown with a GUICard.
/// </summary>
public class GUIContainerCard : TUIListItem
{
	public GUICard GUICard;

	public ContainerItem Item { get; private set; }

	protected override void OnDataChanged(object data)
	{
		base.OnDataChanged(data);

		Item = data as ContainerItem;
		if (GUICard != null)
			GUICard.Data = Item;
	}

	public void BTN_Select()
	{
		GUICraftingView view = GetComponentInParent<GUICraftingView>();
		if (view != null && GUICard != null)
			view.BTN_Accept(GUICard);
	}
}
