/*
 * Drives the battle HUD. It mirrors GameController, GameInstance, Arena and inventory events onto
 * these widgets: the card list, power orbs, creature and inspector widgets, target icons, the
 * confirmation dialog and the heal and revive buttons. It also turns button clicks back into
 * GameController calls. Start registers the component as GameController.Current.GUI and waits for
 * GameInstance.Current to exist. It then attaches listeners and replays the running-state,
 * arena-activated and selected-creature handlers, so a game already in progress is reflected at
 * once. The local creature whose own events are followed is kept in _selectedCreature, and Update
 * re-derives button enablement every frame from UIInputEnabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Fabric;
using GameAnalyticsSDK;
using Object = UnityEngine.Object;
/// <summary>
/// Most widget references are dereferenced without checks, while TargetList, TurnEndedScreen and
/// InspectedCreatureWidget are tested for null before most of their uses.
/// </summary>
public class GUIGameRoot : MonoBehaviour
{

    #region Fields

	public GUICardList  CardList;           // card list for the selected creature
	public TUIList      PowerList;          // list of power orb widgets
	public TUIList      PowerListEmpty;     // list of empty orb widgets
	public UILabel      PowerLabel;         // power label
	/// <summary>
	/// Spread across MaxPower-1 grid cells in OnPlayerPowerChanged, so with MaxPower 8 each cell is
	/// 360/7, about 51.4 units wide.
	/// </summary>
	public float        PowerListWidth      = 360;
    public GUICreatureWidget InspectedCreatureWidget; // for inspecting enemy creatures
	public GUICreatureWidget WizardWidget;             // wizard widget
	public TUIList      TargetList;         // target list (world space icons for target nodes)
	public GameObject	MainUI;				// main ui GameObject 
	public GUIConfirmationDialog Dialog;	// confirmation dialog GameObject
	public UIButton		EndTurnButton;		// end turn button

	public GameObject 	TurnEndedScreen;
	public GameObject	RevivePanel;

	public UIPanel		BottomPanel;	
	public UIPanel		BottomRightPanel;
	public UIPanel		TopPanel;
	public UIPanel		TopRightPanel;
	public UIPanel		CardPanel;

	public GUICard		CardPerforming;		// card that is being performed by opponent
	public UIButton		HealCreatureButton;	// heal creature button
	public UIButton		Revive1HPButton;	// revive 1 hp button
	public UIButton		ReviveHalfHPButton; // revive half hitpoints button
	public UIButton		ReviveFullHPButton; // revive full hitpoints button
	public GameObject	Currencies;			// currencies label		
	public UIButton		OKButton;
	public UIButton		CancelButton;
	public UIButton		SettingsButton;

	public UIButton		ActionOKButton;
	public UIButton		ActionCancelButton;

	/// <summary>
	/// Set only in OnSelectedCreatureChanged, when the chosen creature belongs to the local human
	/// on their own turn; enemy or off-turn selections leave it and its subscriptions untouched.
	/// The heal and revive buttons act on this creature.
	/// </summary>
	private CreatureInstance _selectedCreature;
	/// <summary>
	/// Grand magic actions already given the punch animation, so each is highlighted at most once
	/// until it is removed after being performed into cooldown.
	/// </summary>
	private readonly HashSet<ActionInstance> _cataclysmSpellsHighlighted = new HashSet<ActionInstance>(); 
    #endregion

    #region Properties

    /// <summary>
    /// Update reads this to disable the end turn button while a card is selected; assigning null
    /// clears the card selection.
    /// </summary>
    public GUICard SelectedCard
    {
        get { return CardList.SelectedCard; }
        set { CardList.SelectedCard = value; }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Sets the confirmation dialog to display the given action instance.
    /// </summary>
    /// <param name="actionInstance"></param>
    public void ShowDialog(ActionInstance actionInstance)
    {
		Dialog.Show(actionInstance);
        // Greys the orbs this action would spend; ResetPowerOrbs runs first inside
        // UpdatePowerOrbs, so earlier greying never accumulates.
        UpdatePowerOrbs(actionInstance);

		// On phones the end turn button is hidden while the dialog is up; HideDialog brings it
		// back only when an arena is active.
		if (Platforms.IsPhone)
		{
			EndTurnButton.SetGameObjectActive(false);
		}
    }

	/// <summary>
	/// Shows the move dialog.
	/// </summary>
	public void ShowMoveDialog()
	{
		// A null action is what this class passes when only a move needs confirming.
		Dialog.Show(null);

		if (Platforms.IsPhone)
		{
			EndTurnButton.SetGameObjectActive(false);
		}
	}

    /// <summary>
    /// Hides the confirmation dialog
    /// </summary>
    public void HideDialog()
    {
		Dialog.Hide();
        // A null action returns every filled orb to white.
        UpdatePowerOrbs(null);

		if (Platforms.IsPhone)
		{
			EndTurnButton.SetGameObjectActive(Arena.IsActive);
		}
    }

    private void UpdateCreatureWidget(PlayerInstance player)
    {
        // Falls back to the player's first active creature, and a transformed creature is shown in
        // its transformed form.
        var creature = GameController.Current.SelectedCreature ?? player.ActiveCreatures.FirstOrDefault();

        if (creature != null)
        {
			if (creature.TransformedForm != null)
				WizardWidget.Data = creature.TransformedForm;
			else
            	WizardWidget.Data = creature;

            UpdateTargets();
        }
    }

    public void AttachEventListeners()
    {
        // Detaching first makes repeated calls safe, since removing an unsubscribed handler is a
        // no-op and the handlers cannot end up attached twice.
        DetachEventListeners();

        GameController.Current.StateChanged += OnControllerStateChanged;
        GameController.Current.TurnStarted += OnTurnStarted;
        GameController.Current.SelectedCreatureChanged += OnSelectedCreatureChanged;
		GameController.Current.SelectedActionChanged += OnSelectedActionChanged;
		GameController.Current.SelectedActionNodeChanged += OnSelectedActionNodeChanged;
		GameController.Current.SelectedMoveNodeChanged += OnSelectedMoveNodeChanged;
		GameController.Current.CreatureCommandReceived += OnCreatureCommandReceived;

		// Players may not exist yet here; OnControllerStateChanged subscribes their power events
		// again once the game is Running.
		if (GameController.Current.Player1 != null)
		{
			GameController.Current.Player1.PowerChanged += OnPlayerPowerChanged;
		}

		if (GameController.Current.Player2 != null)
		{
			GameController.Current.Player2.PowerChanged += OnPlayerPowerChanged;
		}

		if (GameInstance.Current != null)
		{
			GameInstance.Current.UnitKilled += OnUnitKilled;
		}

		Arena.ArenaActivating += OnArenaActivating;
		Arena.ArenaActivated += OnArenaActivated;
		Arena.ArenaCompleted += OnArenaCompleted;

		Game.Inventory.WarpstonesChanged += OnInventoryWarpstonesChanged;
    }

    public void DetachEventListeners()
    {
        // Controller-owned events are guarded by a null check, but the static Arena events and
        // Game.Inventory are unsubscribed unconditionally.
        if (GameController.Current != null)
        {
            GameController.Current.StateChanged -= OnControllerStateChanged;
            GameController.Current.TurnStarted -= OnTurnStarted;
            GameController.Current.SelectedCreatureChanged -= OnSelectedCreatureChanged;
			GameController.Current.SelectedActionChanged -= OnSelectedActionChanged;
			GameController.Current.SelectedActionNodeChanged -= OnSelectedActionNodeChanged;
			GameController.Current.SelectedMoveNodeChanged -= OnSelectedMoveNodeChanged;
			GameController.Current.CreatureCommandReceived -= OnCreatureCommandReceived;

			if (GameInstance.Current != null)
			{
				GameInstance.Current.UnitKilled -= OnUnitKilled;
			}

			if (GameController.Current.Player1 != null)
			{
				GameController.Current.Player1.PowerChanged -= OnPlayerPowerChanged;
			}

			if (GameController.Current.Player2 != null)
			{
				GameController.Current.Player2.PowerChanged -= OnPlayerPowerChanged;
			}
        }

		Arena.ArenaActivating -= OnArenaActivating;
		Arena.ArenaActivated -= OnArenaActivated;
		Arena.ArenaCompleted -= OnArenaCompleted;

		Game.Inventory.WarpstonesChanged -= OnInventoryWarpstonesChanged;
    }

	private void OnSelectedMoveNodeChanged(GameController controller, NavNode navNode)
	{
		// Ignored unless the local human is acting inside an active arena.
		if (!controller.CurrentPlayer.IsLocalHuman || !Arena.IsActive)
			return;

		if (navNode != null)
		{
			ShowMoveDialog();
		}
		else if (controller.SelectedAction == null)
		{
			HideDialog();
		}
	}

    private void OnSelectedActionChanged(GameController controller, ActionInstance action)
    {
        if (action != null && action.Owner.Player.IsLocalHuman)
        {
            // A different action may come from a scrub or action button rather than a card, so a
            // card still selected for an old action is deselected.
            if (SelectedCard != null && SelectedCard.ActionInstance != action)
            {
                SelectedCard = null;
            }

            // Must run before ShowDialog: the power refresh resets orb colours through
            // UpdatePowerOrbs(null), and ShowDialog then greys the cost; in the reverse order the
            // greying would be wiped.
            OnPlayerPowerChanged(action.Owner.Player, action.Owner.Player.Power);
            ShowDialog(action);
        }
        else
        {
            // Clearing the action, or one owned by a non-local player, falls back to the move
            // dialog if a move node is still chosen.
            SelectedCard = null;
			if (controller.SelectedMoveNode == null)
			{
				HideDialog();
			}
			else
			{
				ShowMoveDialog();
			}
        }
    }

    private void OnSelectedActionNodeChanged(GameController controller, NavNode node)
    {
        UpdateTargets();

        if (node != null)
        {
            var c = node.Creature;
            if (c != null)
            {
                // AI creatures go to the inspector widget and own creatures to the wizard widget;
                // clearing the node restores the wizard widget to _selectedCreature.
                if (c.IsAIControlled)
                    InspectedCreatureWidget.Data = c;
                else
                    WizardWidget.Data = c;
            }
        }
        else
        {
            WizardWidget.Data = _selectedCreature;
        }

		HideOrShowScrubButtons();
    }

    /// <summary>
    /// Handles three cases: no creature hides the cards and revive panel; an enemy creature, or any
    /// creature off the local turn, is only shown in the inspector; a local creature on its turn
    /// becomes _selectedCreature with a rebuilt card list and fresh subscriptions.
    /// </summary>
    private void OnSelectedCreatureChanged(GameController controller, CreatureInstance creature)
    {
		if (creature == null)
		{
			CardList.SetGameObjectActive(false);
			RevivePanel.SetActive(false);
			return;
		}
		
		if (!creature.Player.IsLocalHuman || !creature.Player.IsCurrentTurn)
		{
			CardList.SetGameObjectActive(false);
			RevivePanel.SetActive(false);

			if (InspectedCreatureWidget != null)
			{
				InspectedCreatureWidget.Data = creature;
				InspectedCreatureWidget.SetGameObjectActive(true);
			}
			
            return;
		}

        // The old creature's handlers are removed before switching, so its later events cannot
        // drive this GUI; reselecting the same creature removes and re-adds them, so it is never
        // subscribed twice.
        if (_selectedCreature != null)
        {
            _selectedCreature.ActionPerformed -= OnSelectedCreaturePerformedAction;
            _selectedCreature.StateChanged -= OnSelectedCreatureStateChanged;
            _selectedCreature.ActionsChanged -= OnSelectedCreatureActionsChanged;
			_selectedCreature.MovedToNode -= OnSelectedCreatureMovedToNode;
			_selectedCreature.HitpointsChanged -= OnSelectedCreatureHitpointsChanged;
            _selectedCreature = null;
        }

        if (InspectedCreatureWidget != null)
        {
            InspectedCreatureWidget.SetGameObjectActive(Arena.IsActive);
        }

        // A creature at 0 hitpoints or below gets no cards, and only a dead wizard shows the
        // revive panel.
        CardList.SetGameObjectActive(creature.Hitpoints > 0);
        CardList.SelectionEnabled = creature.Hitpoints > 0;
		RevivePanel.SetActive(creature.Hitpoints <= 0 && creature.IsWizard);

        WizardWidget.Data = creature;

        UpdateCardList(creature);

        _selectedCreature = creature;

        if (_selectedCreature != null)
        {
            _selectedCreature.ActionPerformed += OnSelectedCreaturePerformedAction;
            _selectedCreature.StateChanged += OnSelectedCreatureStateChanged;
            _selectedCreature.ActionsChanged += OnSelectedCreatureActionsChanged;
			_selectedCreature.MovedToNode += OnSelectedCreatureMovedToNode;
			_selectedCreature.HitpointsChanged += OnSelectedCreatureHitpointsChanged;
        }

        UpdateTargets();
		UpdateHealCreatureButton();
    }

    /// <summary>
    /// The button is visible only on the local human's turn for a living but wounded creature, such
    /// as one at 3 of 5 hitpoints; it is enabled with at least one warpstone, and Update rewrites
    /// that flag every frame.
    /// </summary>
    private void UpdateHealCreatureButton()
    {
        var player = GameController.Current.CurrentPlayer;
		HealCreatureButton.SetGameObjectActive(player.IsLocalHuman && _selectedCreature != null && _selectedCreature.Hitpoints > 0 && _selectedCreature.Hitpoints < _selectedCreature.MaxHitpoints);
        HealCreatureButton.isEnabled = Game.Inventory.Warpstones >= 1;
    }

    /// <summary>
    /// Card order: default action first, then non-scroll actions by ascending tier, then scrolls in
    /// their existing order, then magic items by cost, and the grand magic action last, only when
    /// it is ready.
    /// </summary>
    private void UpdateCardList(CreatureInstance creature)
    {
        var abilities = new List<ActionInstance>();

        if (creature.DefaultAction != null)
            abilities.Add(creature.DefaultAction);

        abilities.AddRange(creature.Actions.Where(a => !a.IsScroll).OrderBy(a => a.Data.Tier));
        abilities.AddRange(creature.Actions.Where(a => a.IsScroll));
        abilities.AddRange(creature.MagicItems.OrderBy(a => a.Data.Cost));

        if (creature.GrandMagicAction != null && creature.GrandMagicAction.IsReady)
            abilities.Add(creature.GrandMagicAction);
            
        CardList.UpdateList(abilities);
    }

    private void ResetPowerOrbs()
    {
        foreach (var item in PowerList.Items)
        {
            // Items that are not GUIBitListItem or have no OnObject are skipped.
            var powerOrb = item as GUIBitListItem;
            if (powerOrb != null && powerOrb.OnObject != null)
                powerOrb.OnObject.GetComponent<UI2DSprite>().color = Color.white;
        }
    }

    private void UpdatePowerOrbs(ActionInstance action)
    {
        // Only actions paid in Power affect the orbs; anything else just leaves them all white.
        if (action == null || action.Data.CostCurrency != CurrencyType.Power)
        {
            ResetPowerOrbs();
            return;
        }

        ResetPowerOrbs();

        var cost = action.Cost;

        // Walks from the highest slot down, skipping empty slots, so the top filled orbs turn
        // grey. With 5 of 8 orbs filled and a cost of 2, slots 7 to 5 are skipped and slots 4 and
        // 3 turn grey; a cost above the filled count greys every filled orb.
        for (var i = PowerList.Items.Count - 1; i >= 0; i--)
        {
            var powerOrb = PowerList.Items[i] as GUIBitListItem;
            if (powerOrb == null || !(bool)powerOrb.Data)
                continue;

            if (powerOrb.OnObject != null)
                powerOrb.OnObject.GetComponent<UI2DSprite>().color = Color.gray;

            cost--;
            if (cost <= 0)
                break;
        }
    }

    /// <summary>
    /// Always from the local human's side, whoever's turn it is: the enemy's active creatures that
    /// are visible to the current player.
    /// </summary>
    private void UpdateTargets()
    {
        if (TargetList == null)
        {
            return;
        }

        var player = GameInstance.Current.LocalHumanPlayer;
        var enemyPlayer = player.EnemyPlayer;
        var targets = enemyPlayer.ActiveCreatures.Where(c => c.IsVisibleCurrentPlayer).ToList();
        TargetList.UpdateList(targets);
    }

    private void UpdateInspectedCreatureWidget()
    {
        if (InspectedCreatureWidget == null)
            return;

        var player = GameInstance.Current.LocalHumanPlayer.EnemyPlayer;

        // Shows the last active enemy creature, or null when none remain.
        if (player != null)
            InspectedCreatureWidget.Data = player.ActiveCreatures.LastOrDefault();
    }
	
	private void OnCreatureCommandReceived(GameController controller, CreatureInstance creature, GameCommand command)
	{
		// Only AI-controlled creatures' commands are shown, so the local player sees what the
		// opponent is doing.
		if (!creature.IsAIControlled)
			return;

		if (InspectedCreatureWidget != null)
		{
			InspectedCreatureWidget.Data = creature;
		}

		if (command.Type == GameCommandType.PerformAction)
		{
			PerformActionCommand performActionCommand = (PerformActionCommand)command;

			CardPerforming.SetGameObjectActive(true);
            CardPerforming.Data = performActionCommand.Action;

            // The handler removes itself in OnActionPerformComplete, so each performed action
            // hides the card once and keeps no subscription.
            performActionCommand.Action.PerformComplete +=
                OnActionPerformComplete;
		}
	}

    private void OnActionPerformComplete(ActionInstance action, ActionPerformData performData)
    {
        CardPerforming.SetGameObjectActive(false);
        action.PerformComplete -= OnActionPerformComplete;
    }

	private void OnSelectedCreatureMovedToNode(UnitInstance unitInstance, NavNode fromNode, NavNode toNode)
	{
		UpdateTargets();
	}

    private void OnSelectedCreatureStateChanged(UnitInstance unit, UnitState state)
    {
        // Guards against a creature that was selected earlier raising an event after the selection
        // moved on.
        if (unit != _selectedCreature)
        {
            return;
        }
       
		var creature = (CreatureInstance)unit;

        switch (state)
        {
            case UnitState.Idle:
                CardList.SelectionEnabled = creature.Hitpoints > 0;
				CardList.SetGameObjectActive(creature.Hitpoints > 0);
				RevivePanel.SetActive(creature.Hitpoints <= 0 && creature.IsWizard);

                // While game commands are running the list is not rebuilt here;
                // OnSelectedCreatureActionsChanged queues its rebuild through RunCommand instead.
                if (!GameInstance.Current.IsCommandsRunning)
                {
				    UpdateCardList(creature);
                }
                break;

            case UnitState.Moving:
            case UnitState.PerformingAction:
            case UnitState.Spent:
                HideDialog();
                break;

            // On death the selection and card list are cleared; the revive panel appears only for
            // a wizard during the local human's turn.
            case UnitState.Killed:
                HideDialog();

                CardList.SelectedCard = null;
                CardList.SelectionEnabled = false;
                CardList.SetGameObjectActive(false);

				if (GameController.Current.CurrentPlayer.IsLocalHuman &&
					(creature.IsWizard))
				{
					RevivePanel.SetActive(true);
				}

                break;
        }
    }

    private void OnSelectedCreaturePerformedAction(CreatureInstance creature, ActionPerformData performData)
    {
        if (creature.Player.IsLocalHuman)
        {
            UpdateCreatureWidget(creature.Player);
        }

        // Forgetting a grand magic action once it enters cooldown lets a later ActionsChanged
        // highlight it again.
        if (performData.Action.State == ActionState.Cooldown &&
            _cataclysmSpellsHighlighted.Contains(performData.Action))
        {
            _cataclysmSpellsHighlighted.Remove(performData.Action);
        }

        UpdateTargets();
		HideOrShowScrubButtons();
    }

    private void OnSelectedCreatureActionsChanged(CreatureInstance creature)
    {
		var game = GameInstance.Current;
		if (game != null)
		{
			// Queued through RunCommand so the rebuild runs in sequence with the game's other
			// commands rather than immediately.
			game.RunCommand(() => UpdateCardList(creature));
		}

        // The set is marked even when no game exists, so that action is not highlighted later;
        // HighlightCataclysmSpell itself gives up if no matching card is in the list.
        if (creature.GrandMagicAction != null &&
            !_cataclysmSpellsHighlighted.Contains(creature.GrandMagicAction))
        {
            _cataclysmSpellsHighlighted.Add(creature.GrandMagicAction);

			if (game != null)
			{
				game.RunCommand(HighlightCataclysmSpell());
			}
        }
    }

    private void OnUnitKilled(GameInstance game, UnitInstance unit)
    {
        UpdateTargets();
		HideOrShowScrubButtons();

        // If the inspector was showing the killed AI unit, it moves on to the last remaining
        // active enemy creature.
        if (unit != null &&
            unit.IsAIControlled &&
            InspectedCreatureWidget != null &&
            InspectedCreatureWidget.Creature == unit)
        {
            UpdateInspectedCreatureWidget();
        }
    }

    private IEnumerator HighlightCataclysmSpell()
    {
        if (!Arena.IsActive)
        {
            yield break;
        }

        // Wait before punching the card out, so the user can be aware of what
        // just happened - and so the animations don't all mesh together all at once.
        yield return new WaitForSeconds(0.25f);

        var cards = CardList.GetCards();
        var cataclysmCard = cards.FirstOrDefault(
            c => c.ActionInstance != null && c.ActionInstance.IsGrandMagicAction);

        if (cataclysmCard == null)
        {
            yield break;
        }

        // The card's transform is refreshed before the punch so the scale animation starts from
        // its settled layout.
        cataclysmCard.RefreshTransform(force: true);

        iTween.PunchScale(
            cataclysmCard.gameObject.gameObject,
            Vector3.one,
            1.4f);

        // Keeps the coroutine alive for the full 1.4 second punch.
        yield return new WaitForSeconds(1.4f);
    }

    private void OnTurnStarted(GameController controller)
    {
        // Power and selection are refreshed for the local human even on the opponent's turn.
        var player = controller.GameInstance.LocalHumanPlayer;

        OnPlayerPowerChanged(player, player.Power);
        OnSelectedCreatureChanged(controller, controller.SelectedCreature);
		HideOrShowScrubButtons();
        HideDialog();

        // The card panel fades in to alpha 1 over 0.4 s on the local human's turn, and out to 0
        // over 0.2 s otherwise.
        if (Arena.IsActive)
        {
            bool isHuman = controller.CurrentPlayer.IsLocalHuman;
            float val = isHuman ? 1.0f : 0.0f;
			float time = isHuman ? 0.4f : 0.2f;

			TweenAlpha.Begin(CardPanel.gameObject, time, val);
			}

		UpdateHealCreatureButton();
    }

	/// <summary>
	/// The creature arrows need more than one creature. With an action selected they appear only if
	/// more than one own active creature is targetable from the chosen move node, or from the
	/// creature's own node when no move is chosen.
	/// </summary>
	private void HideOrShowScrubButtons()
	{
		var gc = GameController.Current;

		if(gc == null)
			return;

		var player = gc.LocalHumanPlayer;

		if (player != null && player.Creatures.Count > 1)
		{
			if (gc.SelectedAction == null)
			{
				WizardWidget.PreviousButton.SetGameObjectActive(true);
				WizardWidget.NextButton.SetGameObjectActive(true);
			}
			else
			{
				var fromNode = gc.SelectedMoveNode ?? gc.SelectedCreature.Node;
				var creatures = player.ActiveCreatures.Where(c => gc.SelectedAction.CanTarget(c.Node, fromNode)).ToList();
				WizardWidget.PreviousButton.SetGameObjectActive(creatures.Count > 1);
				WizardWidget.NextButton.SetGameObjectActive(creatures.Count > 1);
			}
		}
		else
		{
			WizardWidget.PreviousButton.SetGameObjectActive(false);
			WizardWidget.NextButton.SetGameObjectActive(false);
		}

		HideOrShowTargetScrubbButtons();
	}

	private void HideOrShowTargetScrubbButtons()
	{
		if (InspectedCreatureWidget == null)
			return;
		
		var gc = GameController.Current;

		// The whole inspector is hidden outside an active arena. Inside it, the widget needs at
		// least one candidate and the arrows need at least two; with an action selected, only
		// enemies that action can target count as candidates.
		if (gc == null || !Arena.IsActive)
		{
			InspectedCreatureWidget.SetGameObjectActive(false);
			return;
		}

		var player = gc.LocalHumanPlayer.EnemyPlayer;

		if (player != null)
		{
			if (gc.SelectedAction == null)
			{
				InspectedCreatureWidget.SetGameObjectActive(player.ActiveCreatures.Count > 0);
				InspectedCreatureWidget.NextButton.SetGameObjectActive(player.ActiveCreatures.Count > 1);
				InspectedCreatureWidget.PreviousButton.SetGameObjectActive(player.ActiveCreatures.Count > 1);
			}
			else
			{
				var fromNode = gc.SelectedMoveNode ?? gc.SelectedCreature.Node;
				var creatures = player.ActiveCreatures.Where(c => gc.SelectedAction.CanTarget(c.Node, fromNode)).ToList();
				InspectedCreatureWidget.SetGameObjectActive(creatures.Count > 0);
				InspectedCreatureWidget.NextButton.SetGameObjectActive(creatures.Count > 1);
				InspectedCreatureWidget.PreviousButton.SetGameObjectActive(creatures.Count > 1);
			}
		}
	}

	private void OnControllerStateChanged(GameController controller, GameState state)
	{
		switch (state)
		{
			case GameState.PreGame:
				break;

			// Power handlers are removed and re-added so they are attached exactly once, covering
			// players that did not exist when AttachEventListeners ran; the state is then treated
			// as a turn start.
			case GameState.Running:
				if (controller.Player1 == null || controller.Player2 == null)
					return;

				controller.Player1.PowerChanged -= OnPlayerPowerChanged;
				controller.Player2.PowerChanged -= OnPlayerPowerChanged;
				controller.Player1.PowerChanged += OnPlayerPowerChanged;
				controller.Player2.PowerChanged += OnPlayerPowerChanged;
				OnTurnStarted(GameController.Current);
				break;

			// The main UI is always hidden at game over; a local win also fades the bottom and top
			// panels to alpha 0 over one second.
			case GameState.GameOver:
				MainUI.SetActive(false);
				if (controller.GameInstance.Winner.IsLocalHuman)
                {
					TweenAlphaUI(0, 1);
                }
				break;
		}
	}

	private void OnPlayerPowerChanged(PlayerInstance player, int power)
	{
		// Non-local players' power is never displayed.
		if (player.IsLocalHuman)
		{
			// One slot per point of MaxPower, filled for indices below power: MaxPower 8 with
			// power 3 gives three filled and five empty. The all-false empty list draws the
			// background orbs under them.
			bool[] powerBits = new bool[player.MaxPower];
			bool[] emptyBits = new bool[player.MaxPower];

			for(int i=0; i<powerBits.Length; i++)
			{
				powerBits[i] = i < power;
				emptyBits[i] = false;
			}

			// adjust grid cellWidth to paint consistent with label widths
			float cellWidth = PowerListWidth / (player.MaxPower-1);
			TUIGrid grid = PowerList.Table.GetComponent<TUIGrid>();
			TUIGrid grid2 = PowerListEmpty.Table.GetComponent<TUIGrid>();

			if (grid != null)
			{
				grid.cellWidth = cellWidth;
			}

			if (grid2 != null)
			{
				grid2.cellWidth = cellWidth;
			}

			PowerListEmpty.UpdateList(emptyBits);
			PowerList.UpdateList(powerBits);
			// Rebuilding the orbs resets their colours; callers such as OnSelectedActionChanged
			// grey the cost afterwards.
			UpdatePowerOrbs(null);

			PowerLabel.text = string.Format("{0}/{1}", power, player.MaxPower);
		}
	}

	/// <summary>
	/// With no action, steps through the enemy's active creatures and wraps: with 3 creatures,
	/// index 2 plus 1 becomes 0. A creature not in the list gives IndexOf -1, so +1 lands on index
	/// 0 and -1 wraps to the last. With an action, it cycles only through targetable enemies and
	/// suggests the new target.
	/// </summary>
	private void ScrubTargetSelection(int direction)
	{
		var controller = GameController.Current;
		if (controller == null || !controller.UIInputEnabled)
			return;

		var player = controller.LocalHumanPlayer.EnemyPlayer;

		if (player.ActiveCreatures.Count > 1)
		{
			if (controller.SelectedAction == null)
			{
				var creature = InspectedCreatureWidget.Creature ?? controller.SelectedCreature;
				int index = player.ActiveCreatures.IndexOf(creature);
				index += direction;

				if (index < 0)
				{
					index = player.ActiveCreatures.Count - 1;
				}
				else if (index >= player.ActiveCreatures.Count)
				{
					index = 0;
				}

				creature = player.ActiveCreatures[index];
				controller.SelectedCreature = creature;
				controller.Camera.SetTarget(creature);
			}
			else
			{
				// get the target list
				var fromNode = controller.SelectedMoveNode ?? controller.SelectedCreature.Node;
				var creatures = player.ActiveCreatures.Where(c => controller.SelectedAction.CanTarget(c.Node, fromNode)).ToList();

				// Scrubbing targets needs at least two candidates; with one there is nothing to
				// cycle to.
				if (creatures.Count > 1)
				{
					// find the current target
					int index = creatures.IndexOf(controller.SelectedActionNode.Creature);
					index += direction;

					if (index < 0)
					{
						index = creatures.Count-1;
					}
					else if (index >= creatures.Count)
					{
						index = 0;
					}

					var creature = creatures.ElementAt(index);
					controller.SuggestTarget(creature.Node);

                    if (InspectedCreatureWidget != null)
                    {
                        InspectedCreatureWidget.Data = creature;
                    }
				}
			}
		}
	}

	/// <summary>
	/// Without an action, walks the current local player's Creatures list, not ActiveCreatures,
	/// with the same wrap-around as target scrubbing. With an action, it cycles through own active
	/// creatures that action can target, even when there is only one, and shows the choice in the
	/// wizard widget.
	/// </summary>
	private void ScrubCreatureSelection(int direction)
	{
		var controller = GameController.Current;
		if (controller == null || !controller.UIInputEnabled)
			return;

		var player = controller.CurrentPlayer;

		if (player.IsLocalHuman && player.Creatures.Count > 1)
		{
			var action = controller.SelectedAction;

			if (action == null)
			{
				int index = player.Creatures.IndexOf(controller.SelectedCreature);
				index += direction;

				if (index < 0)
				{
					index = player.Creatures.Count - 1;
				}
				else if (index >= player.Creatures.Count)
				{
					index = 0;
				}

				var creature = player.Creatures[index];
				controller.SelectedCreature = creature;
				controller.Camera.SetTarget(creature);
			}
			else
			{
				// get the target list
				var fromNode = controller.SelectedMoveNode ?? controller.SelectedCreature.Node;
				var creatures = player.ActiveCreatures.Where(c => action.CanTarget(c.Node, fromNode)).ToList();

				if (creatures.Count >= 1)
				{
					// find the current target
					int index = creatures.IndexOf(controller.SelectedActionNode.Creature);
					index += direction;

					if (index < 0)
					{
						index = creatures.Count - 1;
					}
					else if (index >= creatures.Count)
					{
						index = 0;
					}

					var creature = creatures.ElementAt(index);
					controller.SuggestTarget(creature.Node);

					WizardWidget.Data = creature;
				}
			}
		}
	}

	private void OnArenaActivating(Arena arena)
	{
		// fade the HUD out
		var creature = GameController.Current.SelectedCreature;
		// Calls FadeOut(0) on the selected creature's HUD when one is found.
		var hud = HUD.GetHUD(creature);

		if (hud != null)
		{
			hud.FadeOut(0);
		}
	}

	private void OnArenaActivated(Arena arena)
	{
		UpdateTargets();
		HideOrShowScrubButtons();
		EndTurnButton.SetGameObjectActive(true);
		// Fades the bottom and top panels to full alpha over one second.
		TweenAlphaUI(1.0f, 1.0f);
		UpdateInspectedCreatureWidget();
	}

	private void OnArenaCompleted(Arena arena)
	{
		TweenAlphaUI(0.0f, 1.0f);
		EndTurnButton.SetGameObjectActive(false);

		if (InspectedCreatureWidget != null)
		{
			InspectedCreatureWidget.SetGameObjectActive(false);
		}
	}

	/// <summary>
	/// Arguments are alpha then time, and only the bottom and top panels are tweened.
	/// </summary>
	private void TweenAlphaUI(float alpha, float time = 1.0f)
	{
		TweenAlpha.Begin(BottomPanel.gameObject, time, alpha);
		TweenAlpha.Begin(TopPanel.gameObject, time, alpha);
	}

	/// <summary>
	/// Thresholds of 1, 2 and 3 warpstones match the amounts the three revive buttons spend.
	/// </summary>
	private void UpdateReviveButtons()
	{
		Revive1HPButton.isEnabled = Game.Inventory.Warpstones >= 1;
		ReviveHalfHPButton.isEnabled = Game.Inventory.Warpstones >= 2;
		ReviveFullHPButton.isEnabled = Game.Inventory.Warpstones >= 3;
	}

	private void OnInventoryWarpstonesChanged(PlayerInventory inventory, int change)
	{
		UpdateHealCreatureButton();
		UpdateReviveButtons();
	}

	private void OnSelectedCreatureHitpointsChanged(CreatureInstance creatureInstance, int hp)
	{
		UpdateHealCreatureButton();
	}

    #endregion
	
	#region User Events

	public void BNT_EndGame()
	{
		GameController.Current.EndGame();
	}

	public void BNT_ExitGame()
	{
		GameController.Current.ExitGame();
	}

    public void BTN_EndTurn()
    {
		GameController.Current.EndTurn();
    }

    /// <summary>
    /// UIButton.current is the button whose click is being handled; it must carry a
    /// GUICreatureWidget, whose creature is selected with any action cleared.
    /// </summary>
    public void BTN_SelectCreature()
    {
		if (!GameController.Current.CurrentPlayer.IsLocalHuman)
			return;

        var button = UIButton.current;

        if (button != null)
        {
            var wizardWidget = button.GetComponent<GUICreatureWidget>();

            if (wizardWidget != null)
            {
                GameController.Current.SelectedCreature = wizardWidget.Creature;
                GameController.Current.SelectedAction = null;
                GameController.Current.Camera.SetTarget(wizardWidget.Creature);
            }
        }
    }

    public void BTN_SelectAction()
    {
        if (!GameController.Current.UIInputEnabled)
            return;

        var button = UIButton.current;

        if (button != null)
        {
            // Cards and action buttons are both checked; if one object has both components, the
            // action button's action is the one assigned.
            var card = button.GetComponent<GUICard>();

            if (card != null)
            {
                GameController.Current.SelectedAction = card.ActionInstance;
            }

			// Special case for action button
			var actionButton = button.GetComponent<GUIActionButton>();
			if (actionButton != null)
			{
				GameController.Current.SelectedAction = actionButton.Action;
			}
        }
    }

    public void BTN_OnOkButtonClicked()
    {
		GameController.Current.ConfirmAction();
    }

    public void BTN_OnCancelButtonClicked()
    {
		GameController.Current.CancelAction();
    }

    public void BTN_OnTargetClicked()
    {
        var button = UIButton.current;

        if (button != null)
        {
            var target = button.GetComponent<GUITarget>();

            if (target != null && target.Creature != null)
            {
                var gc = GameController.Current;

                // SelectedMoveNode may be null here; if the selected action cannot reach the
                // clicked creature, the click instead selects that creature and points the camera
                // at it.
                if (gc.SelectedAction != null &&
                    gc.SelectedAction.CanTarget(target.Creature.Node, gc.SelectedMoveNode))
                {
					gc.SuggestTarget(target.Creature.Node);
                }
                else
                {
					gc.SelectedCreature = target.Creature;
					gc.Camera.SetTarget(target.Creature);
                }
            }
        }
    }
	
	public void BTN_OnSettingsClicked()
	{
		GUIPauseMenu.Show();
	}

    public void BTN_NextTarget()
    {
        ScrubTargetSelection(1);
    }

    public void BTN_NextCreature()
    {
        ScrubCreatureSelection(1);
    }

    public void BTN_PreviousTarget()
    {
        ScrubTargetSelection(-1);
    }

    public void BTN_PreviousCreature()
    {
        ScrubCreatureSelection(-1);
    }

    public void BTN_StartTurn()
    {
        if (TurnEndedScreen != null)
        {
            TurnEndedScreen.SetActive(false);
        }
    }

	public void BTN_Revive1HP()
	{
		// Warpstones are spent first; the revive and the analytics sink event happen only when
		// UseWarpstones reports success.
		if (Game.Inventory.UseWarpstones(1))
		{
			GameController.Current.Revive(_selectedCreature, ReviveOption.OneHitpoint);
            GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.Sink, "Warpstones", 1, "action", "REVIVE_1HP");
		}
	}

	public void BTN_ReviveHalfHP()
	{
		if (Game.Inventory.UseWarpstones(2))
		{
			GameController.Current.Revive(_selectedCreature, ReviveOption.HalfHitpoints);
            GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.Sink, "Warpstones", 2, "action", "REVIVE_HALF_HP");
		}
	}

	public void BTN_ReviveFullHP()
	{
		if (Game.Inventory.UseWarpstones(3))
		{
			GameController.Current.Revive(_selectedCreature, ReviveOption.FullHitpoints);
            GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.Sink, "Warpstones", 3, "action", "REVIVE_FULL_HP");
		}
	}

    public void BTN_HealSelectedCreature()
    {
        // One warpstone heals 2 hitpoints; without enough warpstones the shop's currency option
        // opens instead.
        if (Game.Inventory.UseWarpstones(1))
        {
			_selectedCreature.ApplyHealing(2);
            GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.Sink, "Warpstones", 1, "action", "HEAL_2HP");
        }
        else
        {
            Shop.OpenCurrencyOption();
        }
    }
	
	public void BTN_PurchaseWarpstones()
	{
	}
	
	public void BTN_PurchaseGold()
	{
		Shop.OpenCurrencyOption();
	}

    #endregion

	public IEnumerator Start()
	{
		// Registered first so GameController.Current.GUI is set even while the coroutine waits
		// below.
		GameController.Current.GUI = this;
		CardPerforming.RefreshTransform(force: true);
		CardPerforming.SetGameObjectActive(false);

		// The dialog, orbs, targets and panels start hidden, with the panels at alpha 0 at once,
		// until a game exists to fill them.
		HideDialog();

		if (TargetList != null)
		{
			TargetList.UpdateList(null);
		}

		TweenAlphaUI(0, 0);
		UpdateReviveButtons();

		// Yields one frame at a time until GameInstance.Current exists, because the listeners and
		// replayed handlers need it.
		while (GameInstance.Current == null)
			yield return null;

		AttachEventListeners();

		// Events raised before the listeners were attached are lost, so the running-state and
		// arena-activated handlers are replayed by hand.
		if (GameController.Current.State == GameState.Running)
		{
			OnControllerStateChanged(GameController.Current, GameState.Running);
		}

		if (Arena.IsActive)
		{
			OnArenaActivated(Arena.Active);
		}
		
		EndTurnButton.SetGameObjectActive(Arena.IsActive);
		
		// Refresh the selected creature so that:
		// 1. It selects the right card
		// 2. It updates the selection state of the cards if necessary
		// 3. It updates the list of target nodes
		OnSelectedCreatureChanged(GameController.Current, GameController.Current.SelectedCreature);
	}

	public void Update()
	{
		// Skipped entirely while a tutorial is active, leaving button states to it.
		if (Tutorial.IsActive || GameController.Current == null)
			return;
		
		var uiEnabled = GameController.Current.UIInputEnabled;

		// End turn is disabled while a card is selected; the heal flag set here overrides the one
		// from UpdateHealCreatureButton each frame.
		EndTurnButton.isEnabled = uiEnabled && SelectedCard == null;
		WizardWidget.PreviousButton.isEnabled = uiEnabled;
		WizardWidget.NextButton.isEnabled = uiEnabled;
    	HealCreatureButton.isEnabled = uiEnabled && Game.Inventory.Warpstones >= 1;

		if (InspectedCreatureWidget != null)
		{
			InspectedCreatureWidget.PreviousButton.isEnabled = uiEnabled;
			InspectedCreatureWidget.NextButton.isEnabled = uiEnabled;
		}		
	}

	public void OnDestroy()
	{
		// Leaves the _selectedCreature subscriptions in place, since DetachEventListeners does not
		// touch them.
		DetachEventListeners();
	}
}
