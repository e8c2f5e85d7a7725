/*
 * Binds one list row to an ActionInstance and refreshes its card when the action's state changes,
 * its owner moves or the player's power changes. OnDataChanged removes the previous action's
 * handlers before adding the new ones, so a row listens only to the action it currently shows.
 * Start shrinks and hides the card and listens for selection changes, hiding the card a moment
 * after the selection is cleared.
 */
using UnityEngine;

public class GUIActionButton : TUIListItem
{
	public UILabel CostLabel;
	public UITexture Image;
	public GUICard Card;

	public ActionInstance Action { get; private set; }

	protected override void OnDataChanged(object data)
	{
		base.OnDataChanged(data);

		// The handlers must come off the old Action before it is replaced, or a reused row would
		// keep refreshing for an action it no longer shows.
		if(Action != null)
		{
			Action.StateChanged -= OnStateChanged;
			Action.Owner.MovedToNode -= OnMovedToNode;
			Action.Owner.Player.PowerChanged -= OnPowerChanged;
		}

		Action = data as ActionInstance;
		if(Action != null)
		{
			Card.Data = Action;

			Action.StateChanged += OnStateChanged;
			Action.Owner.MovedToNode += OnMovedToNode;
			Action.Owner.Player.PowerChanged += OnPowerChanged;

			CostLabel.text = string.Format("{0}", Action.Cost);
			Image.mainTexture = Action.Data.PreviewImage;
		}
	}

	private void OnMovedToNode(UnitInstance unitInstance, NavNode navNode, NavNode toNode)
	{
		Card.Refresh();
	}

	public void OnPowerChanged(PlayerInstance player, int power)
	{
		if(Action == null)
		{
			return;
		}

		Card.Refresh();
	}

	public void OnStateChanged(ActionInstance action, ActionState state)
	{
		Card.Refresh();
	}

	public void Start()
	{
		GameController.Current.SelectedActionChanged += OnSelectedActionChanged;

		Card.transform.localScale = Vector3.one * 0.01f;
		HideCard();
	}
	
	public void BTN_Select()
	{
		GameController.Current.GUI.SelectedCard = Card;
	}

	private void OnSelectedActionChanged(GameController controller, ActionInstance action)
	{
		if(action == null && Card.gameObject.activeSelf)
		{
			// HideCard is looked up by name, so renaming that method breaks this delayed call
			// without a compile error.
			Invoke("HideCard", 0.25f);
		}
	}

	private void HideCard()
	{
		Card.SetGameObjectActive(false);
	}
}
