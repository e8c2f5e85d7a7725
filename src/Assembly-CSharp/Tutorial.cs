/*
 * Runs a scripted two-part tutorial as one persistent MonoBehaviour whose coroutines drive the
 * game and menus step by step. Init replaces any running instance, Awake records the new one in
 * Current, and Start picks part 1 or part 2 from the saved tutorial step. Part 1 sets up a fixed
 * inventory, wizard setups and level. Each step disables the GUI, enables one control, shows a
 * notifier message and a finger animation, then polls every frame until the player does the
 * expected thing, with dice rolls, drops and enemy moves scripted in between. Part 1 saves step 2
 * and starts part 2, which walks the menus the same way, saves completion, clears Current, raises
 * Completed and destroys the object.
 */
using Fabric;
using GameAnalyticsSDK;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Component = UnityEngine.Component;

/// <summary>
/// Interactive tutorial for first time players.
/// </summary>
public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// Set only when part 1 runs to its end and starts part 2 on the same instance. Part 2 then
	/// keeps the inventory part 1 left and only sets gold and saves. When Start launches part 2
	/// directly on a fresh instance the flag is false, so part 2 loads its own preset inventory
	/// instead.
	/// </summary>
	private bool _isContinueFromPart1;

	/// <summary>
	/// Fires when tutorial is completed.
	/// </summary>
	public static event Action<Tutorial> Completed;

	/// <summary>
	/// Gets current tutorial.
	/// </summary>
	public static Tutorial Current
	{
		// Set by Awake of the newest instance. Cleared by OnDestroy only if it still refers to
		// that instance, and cleared by part 2 just before Completed is raised.
		get;
		private set;
	}

	/// <summary>
	/// Gets value indicating if a tutorial is currently active.
	/// </summary>
	public static bool IsActive
	{
		get
		{
			// True from Awake until part 2 finishes or the instance is destroyed, since both paths
			// set Current to null.
			return Current != null;
		}
	}

	/// <summary>
	/// Set true only while the fireball card's cost, range, effects, target and duration are being
	/// explained. It is set false again before the player is asked to tap the card; this class only
	/// writes it.
	/// </summary>
	public static bool BlockInput
	{
		get;
		private set;
	}

	/// <summary>
	/// False while a part builds its scene or menu, true once setup is done: in part 1 after
	/// camera, hitpoints and selections are arranged, in part 2 just before the first info box.
	/// Finishing a part does not reset it.
	/// </summary>
	public static bool IsInitialized
	{
		get;
		private set;
	}

	/// <summary>
	/// True only during the loop that waits for the player to close the creature info box opened by
	/// a long press on the inspected creature's image, and cleared as soon as that box closes.
	/// </summary>
	public static bool AlowToolTip
	{
		get;
		private set;
	}

	/// <summary>
	/// Destroy is deferred by Unity to the end of the frame, while the new component's Awake runs
	/// inside AddComponent, so Current already points at the new instance when the old one's
	/// OnDestroy runs. Its identity check then leaves Current alone. Start on the new object
	/// chooses which part to run.
	/// </summary>
	public static void Init()
	{
		if (Current != null)
		{
			Destroy(Current.gameObject);
		}

		var tutorialGo = new GameObject("Tutorial");
		tutorialGo.AddComponent<Tutorial>();
	}

	/// <summary>
	/// Tutorial part 1.
	/// </summary>
	IEnumerator TutorialPart1()
	{
		// Every wait below is a polling loop that yields one frame at a time, so a step's
		// condition must eventually become true or the coroutine waits indefinitely. If the arena
		// or teclis/bright lookups fail, it logs and ends with yield break, leaving the object
		// alive with the GUI already disabled.
		Tutorial.IsInitialized = false;

		// Setup inventory.
		Game.Inventory.LoadTutorialPart1();

		// Save the inventory.
		Game.Save();

		// Setup mode and level.
		GamePrefs.SelectedGameMode = GameMode.Tutorial;
		GamePrefs.SelectedLevel = GameResources.GetLevel(197);
		CampaignScenarioInstance.Current = null;

		// Setup wizards
		var teclisData = Game.Inventory.GetWizard(133);
		var brightData = Game.Inventory.GetWizard(191);

		// Wizard 133 gets five spell cards and two scroll items, and wizard 191 gets one of each;
		// each setup is saved before it is put into a slot. Later steps find cards on the GUI card
		// list by these IDs (177, 155, 26, 49, 189, 34), so a card changed here needs its lookup
		// changed too.
		var teclisSetup = new WizardSetup(teclisData);
		teclisSetup.SpellCards[0] = Game.Inventory.GetSpell(142);
		teclisSetup.SpellCards[1] = Game.Inventory.GetSpell(155);
		teclisSetup.SpellCards[2] = Game.Inventory.GetSpell(174);
		teclisSetup.SpellCards[3] = Game.Inventory.GetSpell(175);
		teclisSetup.SpellCards[4] = Game.Inventory.GetSpell(177);
		teclisSetup.ItemCards[1] = Game.Inventory.GetScroll(49);
		teclisSetup.ItemCards[0] = Game.Inventory.GetScroll(189);
		teclisSetup.Save();

		var brightSetup = new WizardSetup(brightData);
		brightSetup.SpellCards[0] = Game.Inventory.GetSpell(26);
		brightSetup.ItemCards[0] = Game.Inventory.GetScroll(34);
		brightSetup.Save();

		// Start the game
		GamePrefs.SetSelectedWizard(1, 0, teclisSetup);
		// Slots 0 and 1 receive the two setups and slot 2 is cleared, matching the wait below for
		// at least two player-1 creatures.
		GamePrefs.SetSelectedWizard(1, 1, brightSetup);
		GamePrefs.SetSelectedWizard(1, 2, (WizardSetup)null);

		// Game.Start is followed by polling Game.IsLoading each frame. GameController.Current,
		// GameInstance.Current and LevelInstance.Current are read only after loading ends.
		Game.Start();
		while (Game.IsLoading)
		{
			yield return null;
		}

		// Setup game controller.
		var gameController = GameController.Current;
		gameController.StartGame(false);
		// Wind starts at None; step 21 sets it to Aqshy while the wheel of magic is shown
		// enlarged.
		gameController.CurrentWindDirection = WindsOfMagic.None;

		var game = GameInstance.Current;

		// Wait for UI to load and diable most of the UI.
		while (gameController.GUI == null)
		{
			yield return null;
		}

		var gui = gameController.GUI;
		if (gui.Currencies != null)
		{
			gui.Currencies.SetActive(false);
		}

		// Turns off every box collider and UIButton under the GUI and then turns the settings
		// button back on. From here each step enables only the control its finger animation points
		// at and disables it again once the wait for that control ends.
		SetUIEnabled(gui, false);
		SetUIEnabled(gui.SettingsButton, true);

		var level = LevelInstance.Current;
		var grid = level.NavGrid;
		// Every grid node collider is turned off so taps on the board select nothing. Later steps
		// enable a single node collider while a move or target is wanted and turn it off
		// afterwards.
		foreach (var n in grid.Nodes)
		{
			if (n.collider != null)
			{
				n.collider.enabled = false;
			}
		}

		var gameCamera = gameController.Camera;

		// Disable game and camera input.
		gameController.InputEnabled = false;
		gameCamera.InputEnabled = false;

		// Activate first arena.
		var arena = game.Arenas.FirstOrDefault(a => a.ID == 1);
		if (arena == null)
		{
			Debug.LogError("No arena with id 1");
			yield break;
		}

		game.RunCommand(delegate()
		{
			arena.Activate();
		});

		while (arena.State != Arena.ArenaState.Active || gameController.Player1.Creatures.Count < 2 || gameController.Player2.Creatures.Count < 6)
		{
			yield return null;
		}

		while (gameController.Player1.Creatures.Any(c => c.State != UnitState.Idle) || 
		       gameController.Player2.Creatures.Any(c => c.State != UnitState.Idle))
		{
			yield return null;
		}

		while (GameInstance.Current.IsCommandsRunning)
		{
			yield return null;
		}

		// Find player 1 creatures.
		var teclis = gameController.Player1.Creatures.FirstOrDefault(c => c.SpawnID == 43);
		if (teclis == null)
		{
			Debug.LogError("No creatrue with spawn id 43");
			yield break;
		}

		var bright = gameController.Player1.Creatures.FirstOrDefault(c => c.SpawnID == 44);
		if (bright == null)
		{
			Debug.LogError("No creatrue with spawn id 44");
			yield break;
		}

		while (gameCamera.CameraController.IsPanning)
		{
			yield return null;
		}
		yield return new WaitForSeconds(1.0f);

		// Player 1's power is set to 7 and bright is left at 1 hitpoint before the first step. The
		// heal step in step 22 waits for bright's hitpoints to differ from their value before the
		// heal button is tapped.
		game.Player1.SetPower(7);
		bright.SetHitpoints(1);

		// Zoom is the midpoint of the controller's distance range; with MinDistance 10 and
		// MaxDistance 30 it is 20. Phones use the full MaxDistance instead.
		var distance = (gameCamera.CameraController.MaxDistance + gameCamera.CameraController.MinDistance) * 0.5f;

		if (Platforms.IsPhone)
		{
			distance = gameCamera.CameraController.MaxDistance;
		}

		gameCamera.CameraController.WantedDistance = distance;
		gameCamera.CameraController.WantedRotationY = -90;
		var node = grid.GetNode(13, 21);

		gameCamera.LookAt(node.transform);

		while (gameCamera.CameraController.IsPanning)
		{
			yield return null;
		}

		// Setup enemeis
		var bloodThirster0 = game.Player2.Creatures.First(c => c.SpawnID == 45);
		var bloodThirster1 = game.Player2.Creatures.First(c => c.SpawnID == 46);
		// Both creatures with spawn IDs 45 and 46 get 4 hitpoints. The selection is then set to
		// four creatures in turn, which leaves teclis selected when step 1 begins.
		bloodThirster0.SetHitpoints(4);
		bloodThirster1.SetHitpoints(4);
		gameController.SelectedCreature = bright;
		gameController.SelectedCreature = bloodThirster0;
		gameController.SelectedCreature = bloodThirster1;
		gameController.SelectedCreature = teclis;
		bright.RotateToNearestEnemy();
		teclis.RotateToNearestEnemy();

		GUINotifier.Hide();

		// Setup is marked finished here. The loop that follows waits until GUILoaderRoot.Current
		// is gone before camera controller input is turned off.
		Tutorial.IsInitialized = true;

		// Wait for zoom animations to disapear, so camera wont move when player try to tap screen.
		while (GUILoaderRoot.Current != null)
		{
			yield return null;
		}

		gameCamera.CameraController.InputEnabled = false;

		// Step 1
		var cygor0 = gameController.Player2.Creatures.First(c => c.SpawnID == 47);
		// GUI cards are found by the ID of their action data; First throws if no card matches.
		// This card is the only GUI control enabled besides the settings button.
		var arcaneUnforgingCard = gui.CardList.Items.OfType<GUICard>().First(guiCard => guiCard.ActionData.ID == 177);
		SetUIEnabled(arcaneUnforgingCard, true);

		GUINotifier.ShowPersistent(GetTextPart1(0), true);
		// WaitForAnyInput returns only after a press and its release, so one press cannot also end
		// the next wait.
		yield return StartCoroutine(WaitForAnyInput());
		GUINotifier.Hide();

		GUINotifier.ShowPersistent(GetTextPart1(1), true);
		GUIFingerAnimation.Tap(arcaneUnforgingCard, GetCardTapOffset(arcaneUnforgingCard), 0f);
		gameCamera.CameraController.enabled = true;

		// Wait for arcane unforging card to be selected.
		while (gameController.SelectedAction != arcaneUnforgingCard.ActionInstance)
		{
			// Inspecting the card instead of selecting it is undone each frame, so the loop ends
			// only when the controller's selected action is this card's action instance.
			if (arcaneUnforgingCard.IsInspected)
			{
				arcaneUnforgingCard.Return(true, true);
			}
			yield return null;
		}

		// Wait for cygor to be selected.
		while (gameController.SelectedActionNode != cygor0.Node)
		{
			// Unlike most waits, this loop sets the target itself each frame until the controller
			// reports it, instead of waiting for a tap.
			gameController.SelectedActionNode = cygor0.Node;
			yield return null;
		}

		// Phones confirm with the general OK button, other platforms with the separate action OK
		// button. Every later action confirmation in part 1 uses this same choice.
		var actionOK = Platforms.IsPhone ? gui.OKButton : gui.ActionOKButton;

		SetUIEnabled(arcaneUnforgingCard, false);
		SetUIEnabled(actionOK, true);
		GUIFingerAnimation.Tap(actionOK, 3.0f);
		// Dice.NextD6Roll is given a delegate that returns a fixed value just before the action is
		// confirmed, so the roll that action uses is the same each run. Each later scripted action
		// sets its own value the same way.
		Dice.NextD6Roll = () => 3;

		// Wait for Teclis to start preforming action.
		while (teclis.State != UnitState.PerformingAction)
		{
			yield return null;
		}

		GUINotifier.Hide();
		GUIFingerAnimation.Hide();
		SetUIEnabled(actionOK, false);

		// Continues only once teclis has left PerformingAction and no game command is running, so
		// the next message does not appear over the action.
		while (teclis.State == UnitState.PerformingAction || GameInstance.Current.IsCommandsRunning)
		{
			yield return null;
		}

		GUINotifier.ShowPersistent(GetTextPart1(2), true);

		// Let damage indicator animation to finish.
		while (GameInstance.Current.IsCommandsRunning)
		{
			yield return null;
		}

		yield return StartCoroutine(WaitForAnyInput());
		// Camera input is switched off after waits like this one, and many later steps repeat it
		// so the camera stays fixed while the next control is shown.
		gameCamera.InputEnabled = false;

		// Step 2
		gameCamera.LookAt(bright);

		SetUIEnabled(gui.WizardWidget.NextButton, true);
		GUIFingerAnimation.Tap(gui.WizardWidget.NextButton, 3f);

		// Wait for bright to be selected via next button.
		GUINotifier.ShowPersistent(GetTextPart1(200), true);
		// Progress is detected only by the controller's selected creature becoming bright. The
		// wizard widget's next button is the control enabled for it.
		while (gameController.SelectedCreature != bright)
		{
			yield return null;
		}

		GUIFingerAnimation.Hide();
		SetUIEnabled(gui.WizardWidget.NextButton, false);

		gameCamera.LookAt(bright);
		yield return new WaitForSeconds(1.0f);
		gameCamera.CameraController.WantedRotationY = 0f;
		node = game.ArcaneFulcrums[0].Node;
		// The move target is the node of the first arcane fulcrum, and only its collider is
		// enabled. The loop below re-selects bright every frame, so the move can only be made with
		// bright.
		node.collider.enabled = true;

		// Move bright.
		gameController.InputEnabled = true;
		gameController.NextWarpstoneReward = 2;
		gameCamera.LookAt(node.transform);
		GUIFingerAnimation.Tap(node, 0f, false);

		while (gameController.SelectedMoveNode != node)
		{
			gameController.SelectedCreature = bright;
			yield return null;
		}
		gameController.InputEnabled = false;

		node.collider.enabled = false;
		SetUIEnabled(gui.OKButton, true);
		GUIFingerAnimation.Tap(gui.OKButton, 0f, false);
		// After the OK tap, this loop keeps bright and the move node selected every frame until
		// bright enters Moving.
		while (bright.State != UnitState.Moving)
		{
			gameController.SelectedCreature = bright;
			gameController.SelectedMoveNode =node;
			yield return null;
		}

		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(4), true);

		GUIFingerAnimation.Hide();
		SetUIEnabled(gui.OKButton, false);
		gameController.InputEnabled = false;

		// Wait for mighty fireball to finish and power to increase.
		while (bright.State != UnitState.Idle)
		{
			yield return null;
		}

		// Waits until bright's player has nonzero power. Together with the idle wait above, this
		// holds the next message until the move has finished.
		while (bright.Player.Power == 0)
		{
			yield return null;
		}

		GUINotifier.Hide();

		// Step 3
		GUINotifier.ShowPersistent(GetTextPart1(201), true);

		// Spawn plunder pack.
		var plunderPack = GameResources.GetDropItem(20);
		// The drop with resource ID 20 is created on node (12, 24). Teclis is moved onto this same
		// node in step 17, after the next plunder pack has been replaced with the fixed part-1
		// one.
		node = grid.GetNode(12, 24);
		var plunderPackInstance = plunderPack.Create(node);
		game.Add(plunderPackInstance);

		// Look at plunderpack
		gameCamera.LookAtAndReturn(node.transform.position);

		// Wait for panning animation to complete.
		yield return new WaitForSeconds(2.0f);
		
		gameCamera.InputEnabled = false;
		gui.Currencies.SetActive(true);

		foreach (Transform currency in gui.Currencies.transform)
		{
			// Only currency entries not named "Gold" stay active, so gold is hidden during part 1.
			currency.gameObject.SetActive(currency.name != "Gold");
		}

		yield return StartCoroutine(WaitForAnyInput());

		// Step 4
		gameCamera.CameraController.WantedRotationY = -90;
		GUINotifier.ShowPersistent(GetTextPart1(5), true);

		var fireballCard = gui.CardList.Items.OfType<GUICard>().First(guiCard => guiCard.ActionData.ID == 26);
		SetUIEnabled(fireballCard, true);
		// This step wants an inspection, not a selection, so the loop below reverses the usual
		// rule. A tap that selects the card is returned and the selected action cleared, and only
		// IsInspected ends the wait.
		GUIFingerAnimation.LongPress(fireballCard,GetCardTapOffset(fireballCard));

		while (!fireballCard.IsInspected)
		{
			if (fireballCard.IsSelected)
			{
				fireballCard.Return(false);
				gameController.SelectedAction = null;
			}
			yield return null;
		}

		SetUIEnabled(fireballCard, false);
		// BlockInput stays true for the whole walkthrough of the card's parts. It is cleared just
		// before the player is asked to close the card.
		BlockInput = true;

		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		// Waits for the long press to be released; otherwise the held input would end the next
		// WaitForAnyInput at once.
		while (Input.anyKey)
		{
			yield return null;
		}

		// Highlight costs.
		GUINotifier.ShowPersistent(GetTextPart1(6), false);
		// Dimming the whole GUI by 0.5 and then doubling the parts being explained makes them
		// stand out. A cost label at brightness 1 becomes 0.5, then 1. The removal below drops it
		// back to 0.5, and the Highlight of the whole GUI before the card is tapped returns it to
		// 1.
		RemoveHighlight(gui);
		Highlight(fireballCard.CostSprite);
		Highlight(fireballCard.CostLabel);
		Highlight(gui.PowerList);

		yield return StartCoroutine(WaitForAnyInput());

		RemoveHighlight(fireballCard.CostSprite);
		RemoveHighlight(fireballCard.CostLabel);
		RemoveHighlight(gui.PowerList);
		GUINotifier.Hide();

		// Hide may take several frames, so each new message in the walkthrough waits until the
		// notifier reports it is no longer visible.
		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Highlight range.
		GUINotifier.ShowPersistent(GetTextPart1(7), false);
		Highlight(fireballCard.RangeLabel);
		Highlight(fireballCard.RangeSprite);

		yield return StartCoroutine(WaitForAnyInput());

		RemoveHighlight(fireballCard.RangeLabel);
		RemoveHighlight(fireballCard.RangeSprite);
		GUINotifier.Hide();

		while(GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Highlight effects.
		GUINotifier.ShowPersistent(GetTextPart1(8), false);
		Highlight(fireballCard.StrengthLabel);
		Highlight(fireballCard.TypeSprite);
		Highlight(fireballCard.EffectsList);

		// Backup initial color and set new one instead.
		var labels = fireballCard.EffectsList.GetComponentsInChildren<UILabel>();
		// The effect labels' colors are saved before they are turned white and are restored from
		// this array after the next two messages.
		var colors = new Color[labels.Length];
		for (var i = 0 ; i < labels.Length; ++i)
		{
			colors[i] = labels[i].color;
			labels[i].color = Color.white;
		}

		yield return StartCoroutine(WaitForAnyInput());

		// Highlight Block effect message.
		GUINotifier.ShowPersistent(GetTextPart1(9), false);

		yield return StartCoroutine(WaitForAnyInput());

		// Highlight Effect damage message.
		GUINotifier.ShowPersistent(GetTextPart1(10), false);

		// Restore default color for labels.
		for (var i = 0; i < labels.Length; ++i)
		{
			labels[i].color = colors[i];
		}

		RemoveHighlight(fireballCard.StrengthLabel);
		RemoveHighlight(fireballCard.TypeSprite);
		RemoveHighlight(fireballCard.EffectsList);
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		GUINotifier.ShowPersistent(GetTextPart1(11), false);
		Highlight(fireballCard.TargetLabel);
		Highlight(fireballCard.TargetSprite);

		yield return StartCoroutine(WaitForAnyInput());

		GUINotifier.ShowPersistent(GetTextPart1(202), false);

		yield return StartCoroutine(WaitForAnyInput());

		RemoveHighlight(fireballCard.TargetLabel);
		RemoveHighlight(fireballCard.TargetSprite);
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		GUINotifier.ShowPersistent(GetTextPart1(12), false);
		Highlight(fireballCard.EffectsList);

		// Highlight text part.
		for (var i = 0; i < labels.Length; ++i)
		{
			// The labels are turned white again and later restored from the same saved array, so
			// that array must still line up with labels by index.
			labels[i].color = Color.white;
		}

		yield return StartCoroutine(WaitForAnyInput());

		// Restore default color.
		for (var i = 0; i < labels.Length; ++i)
		{
			labels[i].color = colors[i];
		}

		RemoveHighlight(fireballCard.EffectsList);
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		GUINotifier.ShowPersistent(GetTextPart1(203), true);
		Highlight(fireballCard.DurationSprite);
		Highlight(fireballCard.DurationLabel);

		yield return StartCoroutine(WaitForAnyInput());

		RemoveHighlight(fireballCard.DurationSprite);
		RemoveHighlight(fireballCard.DurationLabel);
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Brings the whole GUI back up after the RemoveHighlight of the GUI that began the
		// walkthrough. Every part highlighted in between has already had its highlight removed, so
		// each widget has been halved and doubled the same number of times.
		Highlight(gui);
		BlockInput = false;

		SetUIEnabled(fireballCard, true);
		GUIFingerAnimation.Tap(fireballCard);

		GUINotifier.ShowPersistent(GetTextPart1(14), true);
		// Waits for the player to close the inspected card; BlockInput was cleared just above so
		// the close can be made.
		while (fireballCard.IsInspected)
		{
			yield return null;
		}

		SetUIEnabled(fireballCard, false);
		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		GUINotifier.ShowPersistent(GetTextPart1(15), true);
		GUIFingerAnimation.Tap(fireballCard, GetCardTapOffset(fireballCard));

		SetUIEnabled(fireballCard, true);

		// Wait for mighty fireball card to be selected.
		while (gameController.SelectedAction != fireballCard.ActionInstance)
		{
			if(fireballCard.IsInspected)
			{
				fireballCard.Return(true, true);
			}
			gameController.SelectedCreature = bright;
			yield return null;
		}

		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(16), true);

		// The action target starts on the first bloodthirster. The player must move it to cygor
		// with the inspected creature widget's next button, while the loop keeps bright and the
		// fireball selected.
		gameController.SelectedActionNode = bloodThirster0.Node;
		SetUIEnabled(fireballCard, false);

		SetUIEnabled(gui.InspectedCreatureWidget.NextButton, true);
		GUIFingerAnimation.Tap(gui.InspectedCreatureWidget.NextButton, 3f, true);

		// Wait for cygor to be selected.
		while (gameController.SelectedActionNode != cygor0.Node)
		{
			gameController.SelectedCreature = bright;
			gameController.SelectedAction = fireballCard.ActionInstance;
			yield return null;
		}

		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(17), true);

		SetUIEnabled(gui.InspectedCreatureWidget.NextButton, false);
		SetUIEnabled(actionOK, true);
		GUIFingerAnimation.Tap(actionOK, 0f, false);

		Dice.NextD6Roll = () => 6;

		// Wait for bright to start preforming action.
		while (bright.State != UnitState.PerformingAction)
		{
			yield return null;
		}

		SetUIEnabled(actionOK, false);
		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		while (bright.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		GUINotifier.ShowPersistent(GetTextPart1(18), true);

		// A drop with resource ID 37 is placed at (6, 20); step 12 moves bright onto this node.
		var warpstoneItem = GameResources.GetDropItem(37);
		node = grid.GetNode(6, 20);
		var warpstoneInstance = warpstoneItem.Create(node);
		game.Add(warpstoneInstance);

		// A manual timer against Time.time waits 2.5 seconds before the next message is shown.
		var currentTime = Time.time;
		while (Time.time - currentTime < 2.5f)
		{
			yield return null;
		}

		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(204), true);
		gameCamera.LookAtAndReturn(node.transform.position);

		// Wait for panning animation to complete.
		yield return new WaitForSeconds(2.0f);

		// Wait for commands
		while (GameInstance.Current.IsCommandsRunning)
		{
			yield return null;
		}

		gameCamera.InputEnabled = false;
		gameCamera.SetTarget(bright);
		yield return StartCoroutine(WaitForAnyInput());

		// Step 5
		SetUIEnabled(gui.WizardWidget.NextButton, true);
		GUINotifier.ShowPersistent(GetTextPart1(19), true);
		GUIFingerAnimation.Tap(gui.WizardWidget.NextButton, 3f, false);

		// Wait for next button to be pressed.
		while (gameController.SelectedCreature != teclis)
		{
			yield return null;
		}

		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		// Hax to make sure summoning card is upside down.
		gameCamera.CameraController.WantedRotationY = 90;
		GUINotifier.ShowPersistent(GetTextPart1(20), true);

		// Move teclis.
		node = grid.GetNode(12, 22);
		// The move node for teclis is (12, 22). Only its collider and the controller's input are
		// enabled, and the loop keeps teclis selected until that node becomes the selected move
		// node.
		node.collider.enabled = true;
		gameController.InputEnabled = true;
		GUIFingerAnimation.Tap(node);
		gameCamera.LookAt(node.transform);
		
		while (gameController.SelectedMoveNode != node)
		{
			gameController.SelectedCreature = teclis;
			yield return null;
		}

		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(21), true);
		gameController.InputEnabled = false;

		var apotheosisCard = gui.CardList.Items.OfType<GUICard>().First(guiCard => guiCard.ActionData.ID == 155);
		SetUIEnabled(apotheosisCard, true);
		GUIFingerAnimation.Tap(apotheosisCard, GetCardTapOffset(apotheosisCard));

		// Wait for apotheosis card to be selected.
		while (gameController.SelectedAction != apotheosisCard.ActionInstance)
		{
			if(apotheosisCard.IsInspected)
			{
				apotheosisCard.Return(true);
			}
			gameController.SelectedCreature = teclis;
			gameController.SelectedMoveNode = node;
			yield return null;
		}

		gameCamera.SetTarget(bright);
		SetUIEnabled(apotheosisCard, false);
		// The apotheosis target is bright's own node, whose collider is enabled only until that
		// node is picked.
		GUIFingerAnimation.Tap(bright.Node);
		bright.Node.collider.enabled = true;
		gameController.InputEnabled = true;

		while (gameController.SelectedActionNode != bright.Node)
		{
			gameController.SelectedCreature = teclis;
			gameController.SelectedAction = apotheosisCard.ActionInstance;
			yield return null;
		}

		bright.Node.collider.enabled = false;
		gameController.InputEnabled = false;
		SetUIEnabled(actionOK, true);
		GUIFingerAnimation.Tap(actionOK);
		Dice.NextD6Roll = () => 5;

		// Wait for teclis to leave idle state.
		while (teclis.State == UnitState.Idle)
		{
			// Teclis may pass through other states before PerformingAction, so the OK button and
			// finger are removed as soon as teclis leaves Idle. The message then waits for
			// PerformingAction.
			yield return null;
		}
		SetUIEnabled(actionOK, false);
		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		while (teclis.State != UnitState.PerformingAction)
		{
			yield return null;
		}

		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(22), true);

		while (teclis.State == UnitState.PerformingAction)
		{
			yield return null;
		}
		// Let animations finish
		gameCamera.InputEnabled = false;
		while (gameCamera.CameraController.IsPanning)
		{
			yield return null;
		}
		yield return new WaitForSeconds(1.0f);
		yield return StartCoroutine(WaitForAnyInput());
		GUINotifier.ShowPersistent(GetTextPart1(23), true);
		// Step 6:
		var keeper = gameController.Player2.Creatures.First(c => c.SpawnID == 50);
		// Scroll 49 is the one placed in teclis's item slot 1 during setup. The keeper it targets
		// is the player-2 creature with spawn ID 50.
		var searingDoom = gui.CardList.Items.OfType<GUICard>().First(guiCard => guiCard.ActionData.ID == 49);
		SetUIEnabled(searingDoom, true);
		GUIFingerAnimation.Tap(searingDoom, GetCardTapOffset(searingDoom));

		// Wait for searing doom card to be selected.
		while (gameController.SelectedAction != searingDoom.ActionInstance)
		{
			if (searingDoom.IsInspected)
			{
				searingDoom.Return(true);
			}
			gameController.SelectedCreature = teclis;
			yield return null;
		}

		SetUIEnabled(searingDoom, false);
		// The keeper is picked by stepping back through targets with the inspected creature
		// widget's previous button. The loop pins teclis and the card so only the target can
		// change.
		SetUIEnabled(gui.InspectedCreatureWidget.PreviousButton, true);
		GUIFingerAnimation.Tap(gui.InspectedCreatureWidget.PreviousButton, 3f, false);

		// Wait for keeper to be selected.
		while (gameController.SelectedActionNode != keeper.Node)
		{
			gameController.SelectedCreature = teclis;
			gameController.SelectedAction = searingDoom.ActionInstance;
			yield return null;
		}

		GUIFingerAnimation.Hide();
		SetUIEnabled(gui.InspectedCreatureWidget.PreviousButton, false);
		SetUIEnabled(actionOK, true);
		// The OK button is enabled half a second before its finger animation appears.
		yield return new WaitForSeconds(0.5f);

		GUIFingerAnimation.Tap(actionOK, 3f, false);
		Dice.NextD6Roll = () => 4;

		// Wait for teclis to start preforming action.
		while (teclis.State != UnitState.PerformingAction)
		{
			gameController.SelectedCreature = teclis;
			gameController.SelectedAction = searingDoom.ActionInstance;
			gameController.SelectedActionNode = keeper.Node;
			yield return null;
		}

		SetUIEnabled(actionOK, false);
		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		while (teclis.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1.5f);
		gameCamera.InputEnabled = false;

		GUINotifier.ShowPersistent(GetTextPart1(24), true);
		yield return StartCoroutine(WaitForAnyInput());
		GUINotifier.Hide();

		// Step 7
		GUINotifier.ShowPersistent(GetTextPart1(25), true);

		var ghorgon = gameController.Player2.Creatures.First(c => c.SpawnID == 48);
		// Scroll 189 is the one in teclis's item slot 0. Its target is set directly to the
		// ghorgon's node after selection, so the player only confirms.
		var binding = gui.CardList.Items.OfType<GUICard>().First(guiCard => guiCard.ActionData.ID == 189);
		SetUIEnabled(binding, true);

		// Wait for binding card to be selected.
		GUIFingerAnimation.Tap(binding,GetCardTapOffset(binding));
		while (gameController.SelectedAction != binding.ActionInstance)
		{
			if (binding.IsInspected)
			{
				binding.Return(true);
			}
			gameController.SelectedCreature = teclis;
			yield return null;
		}

		SetUIEnabled(binding, false);
		SetUIEnabled(actionOK, true);
		gameController.SelectedActionNode = ghorgon.Node;
		GUIFingerAnimation.Tap(actionOK, 3f, false);

		// Wait for teclis to start preforming action.
		while (teclis.State != UnitState.PerformingAction)
		{
			gameController.SelectedCreature = teclis;
			gameController.SelectedAction = binding.ActionInstance;
			gameController.SelectedActionNode = ghorgon.Node;
			yield return null;
		}

		SetUIEnabled(actionOK, false);
		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		while (teclis.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		gameCamera.InputEnabled = false;

		// Step 8
		SetUIEnabled(gui.EndTurnButton, true);
		GUINotifier.ShowPersistent(GetTextPart1(26), true);
		GUIFingerAnimation.Tap(gui.EndTurnButton);
		// Controller input is opened so the end turn button can be used. The loop waits until the
		// current player is no longer the local human.
		gameController.InputEnabled = true;

		// Wait for player to press "End Turn"
		while (gameController.CurrentPlayer.IsLocalHuman)
		{
			yield return null;
		}

		gameController.InputEnabled = false;
		gameCamera.InputEnabled = false;
		SetUIEnabled(gui.EndTurnButton, false);
		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		// Move cygor.
		Dice.NextD6Roll = () => 3;
		var cygor1 = gameController.Player2.Creatures.First(c => c.SpawnID == 49);
		node = grid.GetNode(9, 20);
		// Cygor is moved to (8, 17) with the roll fixed at 3, then the roll is set to 4 for what
		// follows the move. node already holds (9, 20), which is used below as the origin of
		// cygor's hurl at bright.
		gameController.Move(cygor1, grid.GetNode(8, 17));

		// Set dice to 4 so we land on node that will redirect cygor to attack brighs.
		Dice.NextD6Roll = () => 4;

		// Wait for cygor to start moving.
		while (cygor1.State != UnitState.Moving)
		{
			yield return null;
		}

		// Wait for cygor to stop moving.
		while (cygor1.State == UnitState.Moving)
		{
			yield return null;
		}

		gameCamera.InputEnabled = false;

		// Attack bright.
		var hurl = cygor1.Actions.First(a => a.Data.ID == 122);
		// hurl is cygor's action with data ID 122. The controller performs it from node (9, 20)
		// onto bright's node with no player input; the two loops wait for it to start and finish.
		gameController.PerformAction(cygor1, hurl, node, bright.Node);

		// Wait for cygor to start preforming action.
		while (cygor1.State != UnitState.PerformingAction)
		{
			yield return null;
		}

		// Wait for cygor to stop preforming action.
		while (cygor1.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		// Step 9
		GUINotifier.ShowPersistent(GetTextPart1(27), true);

		// Wait for damage animation.
		while (GameInstance.Current.IsCommandsRunning)
		{
			yield return null;
		}

		yield return StartCoroutine(WaitForAnyInput());
		gameCamera.InputEnabled = false;
		// game.EndTurn passes the turn on; the loop waits until the local human is the current
		// player again.
		game.EndTurn();
		while (!gameController.CurrentPlayer.IsLocalHuman)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1.5f);
		gameCamera.CameraController.WantedRotationY = -180;
		SetUIEnabled(gui.WizardWidget.PreviousButton, true);
		GUINotifier.ShowPersistent(GetTextPart1(28), true);
		GUIFingerAnimation.Tap(gui.WizardWidget.PreviousButton, 3f, false);

		// Wait for prev button pressed.
		while (gameController.SelectedCreature != ghorgon)
		{
			yield return null;
		}

		SetUIEnabled(gui.WizardWidget.PreviousButton, false);

		// Move ghorgon.
		node = grid.GetNode(9, 16);
		// The ghorgon's move node is (9, 16), with the same pattern as the earlier moves: enable
		// one collider, pin the selection, then confirm with OK.
		node.collider.enabled = true;
		gameController.InputEnabled = true;
		GUIFingerAnimation.Tap(node);
		GUINotifier.ShowPersistent(GetTextPart1(29), true);
		while (gameController.SelectedMoveNode != node)
		{
			gameController.SelectedCreature = ghorgon;
			yield return null;
		}
		gameController.InputEnabled = false;

		node.collider.enabled = false;
		SetUIEnabled(gui.OKButton, true);
		GUIFingerAnimation.Tap(gui.OKButton);
		while (ghorgon.State != UnitState.Moving)
		{
			gameController.SelectedCreature = ghorgon;
			yield return null;
		}
		SetUIEnabled(gui.OKButton, false);
		node.collider.enabled = false;

		GUIFingerAnimation.Hide();
		while(ghorgon.State == UnitState.Moving)
		{
			yield return null;
		}

		// Step 10
		gameCamera.InputEnabled = false;

		var bloodgreed = gui.CardList.Items.OfType<GUICard>().First(guiCard => guiCard.ActionData.ID == 4);
		SetUIEnabled(bloodgreed, true);
		GUIFingerAnimation.Tap(bloodgreed, GetCardTapOffset(bloodgreed));

		// Wait for bloodgreed card to be selected.
		while (gameController.SelectedAction != ghorgon.DefaultAction)
		{
			if (bloodgreed.IsInspected)
			{
				bloodgreed.Return(true);
			}
			gameController.SelectedCreature = ghorgon;
			yield return null;
		}

		SetUIEnabled(bloodgreed, false);
		SetUIEnabled(actionOK, true);
		GUIFingerAnimation.Tap(actionOK);

		// Attack cygor.
		gameController.SelectedActionNode = cygor1.Node;

		// The roll for the ghorgon's attack on cygor is fixed at 3. The loop keeps the ghorgon and
		// its default action selected until the attack starts.
		Dice.NextD6Roll = () => 3;

		// Wait for ghorgon to start preforming action.
		while (ghorgon.State != UnitState.PerformingAction)
		{
			gameController.SelectedCreature = ghorgon;
			gameController.SelectedAction = ghorgon.DefaultAction;
			yield return null;
		}

		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		while (ghorgon.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		// Step 11
		gameCamera.InputEnabled = false;

		GUINotifier.ShowPersistent(GetTextPart1(30), true);
		yield return StartCoroutine(WaitForAnyInput());

		SetUIEnabled(gui.WizardWidget.PreviousButton, true);
		GUINotifier.ShowPersistent(GetTextPart1(31), true);
		GUIFingerAnimation.Tap(gui.WizardWidget.PreviousButton, 3f, false);

		// Wait for prev button pressed.
		while (gameController.SelectedCreature != bright)
		{
			yield return null;
		}

		SetUIEnabled(gui.WizardWidget.PreviousButton, false);

		SetUIEnabled(fireballCard, true);
		GUIFingerAnimation.Tap(fireballCard, GetCardTapOffset(fireballCard));

		// Wait for fireball card to be selected.
		while (gameController.SelectedAction != fireballCard.ActionInstance)
		{
			if(fireballCard.IsInspected)
			{
				fireballCard.Return(true);
			}
			gameController.SelectedCreature = bright;
			yield return null;
		}

		SetUIEnabled(fireballCard, false);
		SetUIEnabled(actionOK, true);
		GUIFingerAnimation.Tap(actionOK);

		Dice.NextD6Roll = () => 5;

		// Wait for bright to start preforming action.
		while (bright.State != UnitState.PerformingAction)
		{
			gameController.SelectedCreature = bright;
			gameController.SelectedAction = fireballCard.ActionInstance;
			yield return null;
		}

		SetUIEnabled(actionOK, false);

		GUIFingerAnimation.Hide();
		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(32), true);

		while (bright.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		gameCamera.InputEnabled = false;
		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(33), true);

		// Wait for damage animation.
		while (GameInstance.Current.IsCommandsRunning)
		{
			yield return null;
		}

		yield return StartCoroutine(WaitForAnyInput());
		GUINotifier.ShowPersistent(GetTextPart1(205), true);

		// Step 12
		// Move bright to pick up the warpstone.
		node = grid.GetNode(6, 20);
		// This is the node where the warpstone was placed in step 4; the camera is sent there
		// before the player taps it.
		gameCamera.LookAt(node.transform);
		node.collider.enabled = true;
		gameController.InputEnabled = true;
		GUIFingerAnimation.Tap(node);

		// Wait for bright to select move note.
		while (gameController.SelectedMoveNode != node)
		{
			gameController.SelectedCreature = bright;
			yield return null;
		}

		// Move to rift.
		gameController.InputEnabled = false;
		node.collider.enabled = false;
		SetUIEnabled(gui.OKButton, true);
		GUIFingerAnimation.Tap(gui.OKButton);
		// NextWarpstoneAmount is set before bright reaches the drop at (6, 20); the last warpstone
		// move sets it to 3.
		DropItem.NextWarpstoneAmount = 2;

		while (bright.State != UnitState.Moving)
		{
			gameController.SelectedCreature = bright;
			gameController.SelectedMoveNode = node;
			yield return null;
		}

		SetUIEnabled(gui.OKButton, false);
		GUIFingerAnimation.Hide();
		while (bright.State == UnitState.Moving)
		{
			yield return null;
		}

		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(206), true);

		yield return StartCoroutine(WaitForAnyInput());
		GUINotifier.Hide();

		// Step 13
		GUINotifier.ShowPersistent(GetTextPart1(35), true);
		gameCamera.InputEnabled = false;
		gameCamera.CameraController.WantedRotationY = 90;

		// Wait for panning animation to finish before showing card.
		while (gameCamera.CameraController.IsPanning)
		{
			yield return null;
		}

		var urannons = gui.CardList.Items.OfType<GUICard>().First(guiCard => guiCard.ActionData.ID == 34);
		SetUIEnabled(urannons, true);
		GUIFingerAnimation.Tap(urannons, GetCardTapOffset(urannons));

		// Wait for urannons to be selected.
		while (gameController.SelectedAction != urannons.ActionInstance)
		{
			if(urannons.IsInspected)
			{
				urannons.Return(true);
			}
			gameController.SelectedCreature = bright;
			yield return null;
		}

		SetUIEnabled(urannons, false);
		// Only the keeper's node collider is enabled while the urannons scroll is aimed, and it is
		// disabled once the keeper's node is the selected action node.
		keeper.Node.collider.enabled = true;
		GUIFingerAnimation.Tap(keeper.Node);

		// Wait for keeper
		while (gameController.SelectedActionNode != keeper.Node)
		{
			gameController.SelectedCreature = bright;
			gameController.SelectedAction = urannons.ActionInstance;
			yield return null;
		}

		keeper.Node.collider.enabled = false;
		SetUIEnabled(actionOK, true);
		GUIFingerAnimation.Tap(actionOK);
		Dice.NextD6Roll = () => 1;

		// Wait for bright to start preforming
		while (bright.State != UnitState.PerformingAction)
		{
			gameController.SelectedCreature = bright;
			gameController.SelectedAction = urannons.ActionInstance;
			gameController.SelectedActionNode = keeper.Node;
			yield return null;
		}

		GUINotifier.Hide();
		GUIFingerAnimation.Hide();
		SetUIEnabled(actionOK, false);

		// Wait for action to finish.
		while (bright.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		GUINotifier.ShowPersistent(GetTextPart1(36), true);

		// Wait for panning animation to finish.
		while (gameCamera.CameraController.IsPanning)
		{
			yield return null;
		}

		gameCamera.InputEnabled = false;
		yield return StartCoroutine(WaitForAnyInput());

		// Step 14
		// Select keeper.
		node = keeper.Node;
		node.collider.enabled = true;
		gameController.InputEnabled = true;
		// The selected move node is cleared and only the keeper's node is enabled, so tapping it
		// ends the wait by making the keeper the selected creature.
		gameController.SelectedMoveNode = null;
		GUINotifier.ShowPersistent(GetTextPart1(37), true);
		GUIFingerAnimation.Tap(node);

		while (gameController.SelectedCreature != keeper)
		{
			yield return null;
		}
		gameController.InputEnabled = false;
		node.collider.enabled = false;

		// Step 15
		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		GUINotifier.ShowPersistent(GetTextPart1(38), true);

		// ShowPersistent does not report visible at once, so the wait for input starts only after
		// the message is on screen.
		while (!GUINotifier.IsVisible)
		{
			yield return null;
		}

		yield return StartCoroutine(WaitForAnyInput());
		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(39), true);

		while(!GUINotifier.IsVisible)
		{
			yield return null;
		}

		yield return StartCoroutine(WaitForAnyInput());
		GUINotifier.Hide();
		GUINotifier.ShowPersistent(GetTextPart1(40), true);

		GUIFingerAnimation.LongPress(gui.InspectedCreatureWidget.ImageTexture);

		// The whole inspected creature widget is enabled so the long press on its image can open
		// the info box. The loop ends only when GUIInfoBox reports visible.
		SetUIEnabled(gui.InspectedCreatureWidget, true);
		while (!GUIInfoBox.IsVisible)
		{
			yield return null;
		}
		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		Tutorial.AlowToolTip = true;

		// While the info box stays open, the loop re-shows message 41 whenever the notifier is
		// hidden, after a 0.25 second pause. After 5 seconds it also shows the finger on the box's
		// close button if no finger is visible.
		var time = Time.time;
		while (GUIInfoBox.IsVisible)
		{
			if (!GUINotifier.IsVisible)
			{
				// Wait for tooltip to hide.
				yield return new WaitForSeconds(0.25f);

				GUINotifier.ShowPersistent(GetTextPart1(41), true);

				while (!GUINotifier.IsVisible)
				{
					yield return null;
				}
			}

			// time is taken once before the loop and never reset, so after the first 5 seconds the
			// finger is re-shown on any frame where it is not visible.
			if (!GUIFingerAnimation.IsVisible && Time.time - time >= 5.0f)
			{
				GUIFingerAnimation.Tap(GUIInfoBox.Instance.CloseXButton, 3f, false);

				// Wait for finger animation to show.
				while (!GUIFingerAnimation.IsVisible)
				{
					yield return null;
				}
			}

			// If the finger's target is no longer active in the hierarchy, the finger switches
			// between the close button and the OK button of the info box.
			if (GUIFingerAnimation.IsVisible && !GUIFingerAnimation.Instance.Target.gameObject.activeInHierarchy)
			{
				if (GUIFingerAnimation.Instance.Target == GUIInfoBox.Instance.CloseXButton)
				{
					GUIFingerAnimation.Tap(GUIInfoBox.Instance.OkButton, 3f, false);
				}
				else if (GUIFingerAnimation.Instance.Target == GUIInfoBox.Instance.OkButton)
				{
					GUIFingerAnimation.Tap(GUIInfoBox.Instance.CloseXButton, 3f, false);
				}
			}

			yield return null;
		}

		Tutorial.AlowToolTip = false;

		gameCamera.SetTarget(teclis);

		// Step 17
		PlunderPack.NextPlunderPack = TutorialPart1PlunderPack;

		GUINotifier.ShowPersistent(GetTextPart1(207), true);

		SetUIEnabled(gui.WizardWidget.NextButton, true);
		GUIFingerAnimation.Tap(gui.WizardWidget.NextButton, 3f, false);

		// Wait for next button to be pressed.
		while(gameController.SelectedCreature != teclis)
		{
			yield return null;
		}

		SetUIEnabled(gui.WizardWidget.NextButton, false);

		// Move teclis.
		node = grid.GetNode(12, 24);
		node.collider.enabled = true;
		gameController.InputEnabled = true;
		GUIFingerAnimation.Tap(node);

		while (gameController.SelectedMoveNode != node)
		{
			gameController.SelectedCreature = teclis;
			yield return null;
		}

		gameController.InputEnabled = false;

		SetUIEnabled(gui.OKButton, true);
		GUIFingerAnimation.Tap(gui.OKButton);
		while(teclis.State != UnitState.Moving)
		{
			gameController.SelectedCreature = teclis;
			gameController.SelectedMoveNode = node;
			yield return null;
		}

		SetUIEnabled(gui.OKButton, false);
		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		while (teclis.State == UnitState.Moving)
		{
			yield return null;
		}
		gameCamera.InputEnabled = false;

		// Wait for plunder pack popup.
		while(!GUIPlunderPopup.IsVisible)
		{
			yield return null;
		}

		// The popup's controls are disabled, then the first scroll slot, the second card and the
		// accept button are enabled one after another.
		SetUIEnabled(GUIPlunderPopup.Instance, false);

		GUINotifier.ShowPersistent(GetTextPart1(208), true);
		yield return StartCoroutine(WaitForAnyInput());
		GUINotifier.Hide();

		while(!GUIPlunderPopup.IsScrollsVisible)
		{
			yield return null;
		}

		GUINotifier.ShowPersistent(GetTextPart1(209), true);
		SetUIEnabled(GUIPlunderPopup.Scrolls[0], true);
		GUIFingerAnimation.Tap(GUIPlunderPopup.Scrolls[0]);

		while(GUIPlunderPopup.SelectedScrollSlot != 0)
		{
			yield return null;
		}

		SetUIEnabled(GUIPlunderPopup.Scrolls[0], false);
		SetUIEnabled(GUIPlunderPopup.Cards[1], true);
		GUIFingerAnimation.Tap(GUIPlunderPopup.Cards[1]);

		// Scroll 87 is one of the three scrolls TutorialPart1PlunderPack puts in the pack. The
		// wait ends only when slot 0 holds action data with that ID, and tolerates the slot being
		// empty meanwhile.
		while(GUIPlunderPopup.Scrolls[0].ActionData == null || GUIPlunderPopup.Scrolls[0].ActionData.ID != 87)
		{
			yield return null;
		}

		GUINotifier.Hide();
		SetUIEnabled(GUIPlunderPopup.Cards[1], false);
		SetUIEnabled(GUIPlunderPopup.AcceptButtonIngame, true);
		GUIFingerAnimation.Tap(GUIPlunderPopup.AcceptButtonIngame);

		while(GUIPlunderPopup.IsVisible)
		{
			yield return null;
		}

		// Step 18
		GUIFingerAnimation.Hide();

		// Wait for popup to disapear.
		yield return new WaitForSeconds(0.25f);

		SetUIEnabled(gui.EndTurnButton, true);
		GUINotifier.ShowPersistent(GetTextPart1(43), true);
		// The end turn button is enabled again with controller input. The loop below waits until
		// the turn has passed from the local human.
		GUIFingerAnimation.Tap(gui.EndTurnButton, 3f, true);
		gameController.InputEnabled = true;

		// Wait for player to press "End Turn".
		while (gameController.CurrentPlayer.IsLocalHuman)
		{
			yield return null;
		}

		gameController.InputEnabled = false;
		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		// Step 19
		// Lower dice roll, so keeper doesnt move out of bright's range.
		Dice.NextD6Roll = () => 1;

		// Attack bright.
		var action = keeper.Actions.First(a => a.Data.ID == 169);
		// The keeper performs its action with data ID 169 from its own node onto bright, with the
		// roll fixed at 1 just above.
		gameController.PerformAction(keeper, action, keeper.Node, bright.Node);

		// Wait for keeper to start preforming action.
		while (keeper.State != UnitState.PerformingAction)
		{
			yield return null;
		}

		// Wait for keeper to stop preforming action.
		while (keeper.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		GUINotifier.ShowPersistent(GetTextPart1(44), true);
		gameCamera.InputEnabled = false;
		yield return StartCoroutine(WaitForAnyInput());

		// Step 20
		node = grid.GetNode(6, 19);

		// Move keeper torwads bright and end turn.
		gameController.Move(keeper, node);

		// Wait for keeper to start moving.
		while (keeper.State != UnitState.Moving)
		{
			yield return null;
		}

		// Wait for keeper to stop moving.
		while (keeper.State == UnitState.Moving)
		{
			yield return null;
		}

		// Set dice roll value, so that ward will trigger.
		Dice.NextD6Roll = () => 5;
		// The keeper's default action is performed from its new node at (6, 19) onto bright, with
		// the roll fixed at 5.
		gameController.PerformDefaultAction(keeper, keeper.Node, bright.Node);

		// Wait for keeper to attack bright.
		while (keeper.State != UnitState.PerformingAction)
		{
			yield return null;
		}

		// Wait for keeper to stop preforming action.
		while (keeper.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		// End turn
		GameInstance.Current.EndTurn();
		// After the turn ends, bright is selected and the camera looks at it, so step 21 starts on
		// bright.
		gameCamera.InputEnabled = false;
		gameController.SelectedCreature = bright;
		gameCamera.LookAt(bright);

		// Step 21
		GUINotifier.ShowPersistent(GetTextPart1(45), true);
		yield return StartCoroutine(WaitForAnyInput());

		// Show wind direction message
		var opacity = GUINotifier.BackgroundOpacity;
		// The notifier background opacity is saved, raised to 0.95 for the wind message, and
		// restored once that message closes.
		GUINotifier.BackgroundOpacity = 0.95f;
		GUINotifier.ShowPersistent(GetTextPart1(46), false);

		// Highlight wind direction.
		var guiWheenOfMagic = gui.TopPanel.GetComponentInChildren<GUIWheelOfMagic>();
		// The wheel of magic is enlarged over 0.5 seconds while the wind is set, and shrunk again
		// over 0.5 seconds after the next input.
		guiWheenOfMagic.Maximize(0.5F);

		gameController.CurrentWindDirection = WindsOfMagic.Aqshy;

		yield return StartCoroutine(WaitForAnyInput());
		GUINotifier.Hide();
		GUINotifier.BackgroundOpacity = opacity;
		guiWheenOfMagic.Minimize(0.5F);

		// Step 22
		// Select bright so heal button appear.
		gameController.SelectedCreature = bright;

		// Heal bright.
		var hp = bright.Hitpoints;
		SetUIEnabled(gui.HealCreatureButton, true);
		GUINotifier.ShowPersistent(GetTextPart1(47), true);
		GUIFingerAnimation.Tap(gui.HealCreatureButton, 3f, false);

		// hp was read before the heal button was enabled, so the loop ends on the first frame
		// bright's hitpoints differ from that value.
		while (hp == bright.Hitpoints)
		{
			yield return null;
		}

		SetUIEnabled(gui.HealCreatureButton, false);
		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		node = grid.GetNode(6, 21);
		node.collider.enabled = true;
		gameController.InputEnabled = true;
		gameCamera.LookAt(node.transform);
		GUINotifier.ShowPersistent(GetTextPart1(48), true);
		GUIFingerAnimation.Tap(node, 3f, false);

		while (gameController.SelectedMoveNode != node)
		{
			gameController.SelectedCreature = bright;
			yield return null;
		}

		node.collider.enabled = false;
		gameController.InputEnabled = false;
		// Card 12 is selected while bright keeps (6, 21) as its move node. Its target is pinned to
		// the keeper every frame until bright first moves and then performs the action.
		var cataclysmCard = gui.CardList.Items.OfType<GUICard>().First(guiCard => guiCard.ActionData.ID == 12);

		SetUIEnabled(cataclysmCard, true);
		GUIFingerAnimation.Tap(cataclysmCard, GetCardTapOffset(cataclysmCard), 3f, Space.Self, false);

		while (gameController.SelectedAction != cataclysmCard.ActionInstance)
		{
			if (cataclysmCard.IsInspected)
			{
				cataclysmCard.Return(true);
			}
			gameController.SelectedCreature = bright;
			gameController.SelectedMoveNode = node;
			yield return null;
		}

		SetUIEnabled(cataclysmCard, false);
		SetUIEnabled(actionOK, true);
		GUIFingerAnimation.Tap(actionOK, 3f, false);
		Dice.NextD6Roll = () => 5;

		while (bright.State != UnitState.Moving)
		{
			gameController.SelectedCreature = bright;
			gameController.SelectedMoveNode = node;
			gameController.SelectedAction = cataclysmCard.ActionInstance;
			gameController.SelectedActionNode = keeper.Node;
			yield return null;
		}

		while (bright.State != UnitState.PerformingAction)
		{
			gameController.SelectedCreature = bright;
			gameController.SelectedAction = cataclysmCard.ActionInstance;
			gameController.SelectedActionNode = keeper.Node;
			yield return null;
		}

		SetUIEnabled(actionOK, false);
		GUINotifier.Hide();
		GUIFingerAnimation.Hide();

		while (bright.State == UnitState.PerformingAction)
		{
			yield return null;
		}

		gameCamera.InputEnabled = false;

		// Let animations and other commands finish.
		while (GameInstance.Current.IsCommandsRunning)
		{
			yield return null;
		}

		// A second drop with resource ID 37 is placed at (4, 20) after all commands finish. Bright
		// is then moved onto it with NextWarpstoneAmount set to 3.
		warpstoneItem = GameResources.GetDropItem(37);
		node = grid.GetNode(4, 20);
		warpstoneInstance = warpstoneItem.Create(node);
		game.Add(warpstoneInstance);
		GUINotifier.ShowPersistent(GetTextPart1(49), true);

		yield return StartCoroutine(WaitForAnyInput());

		node = grid.GetNode(4, 20);
		node.collider.enabled = true;
		GUIFingerAnimation.Tap(node, 3f, false);
		gameCamera.LookAt(node.transform);

		// Move bright.
		GUINotifier.ShowPersistent(GetTextPart1(210), true);
		gameController.InputEnabled = true;
		gameCamera.InputEnabled = false;
		DropItem.NextWarpstoneAmount = 3;

		while (bright.State != UnitState.Moving)
		{
			yield return null;
		}

		node.collider.enabled = false;

		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		gameController.InputEnabled = false;

		// Wait for bright to stop moving.
		while (gameController.Player1.Creatures.Any(c => c.State != UnitState.Idle))
		{
			yield return null;
		}

		gameCamera.InputEnabled = false;

		// Move bright toward another sideboard.
		node = grid.GetNode(2, 20);
		// The last move goes to (2, 20). After it the coroutine only waits for the game-ended root
		// to appear.
		node.collider.enabled = true;
		GUIFingerAnimation.Tap(node, 3f, false);
		gameCamera.LookAt(node.transform);
		GUINotifier.ShowPersistent(GetTextPart1(51), true);

		// Move bright.
		gameController.InputEnabled = true;
		gameCamera.InputEnabled = false;

		while (bright.State != UnitState.Moving)
		{
			yield return null;
		}

		node.collider.enabled = false;

		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		gameController.InputEnabled = false;

		// Wait for bright to stop moving.
		while (gameController.Player1.Creatures.Any(c => c.State != UnitState.Idle))
		{
			yield return null;
		}

		gameCamera.InputEnabled = false;

		// Wait for victory message.
		GUIGameEndedRoot gameEnd = null;
		// FindObjectOfType is polled each frame until the game-ended root exists; it is destroyed
		// so the outro info box is shown in its place.
		while(gameEnd == null)
		{
			gameEnd = FindObjectOfType<GUIGameEndedRoot>();
			yield return null;
		}

		Destroy(gameEnd.gameObject);

		// The outro voice is started before the info box opens and stopped once the box closes.
		Audio.TriggerEvent("sfx_voice_tutorial_outro", EventAction.PlaySound);

		GUIInfoBox.Show(Localization.Get("TUTORIAL_OUTRO_HEADER"), Localization.Get("TUTORIAL_OUTRO"));
		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		Audio.TriggerEvent("sfx_voice_tutorial_outro", EventAction.StopSound);

		GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.Complete, "TUTORIAL", "PART_1");

		// Remove teclis card.
		foreach (var actionInstance in teclis.Actions)
		{
			// Every card behind teclis's actions is removed from the inventory before wizard 133
			// itself is removed. TutorialStep 2 is then saved, so a later Start clamps to part 2
			// rather than repeating part 1.
			Game.Inventory.RemoveCard((Card)actionInstance.Card);
		}

		// Remove teclis
		Game.Inventory.RemoveWizard(133);
		GamePrefs.SelectedGameMode = GameMode.Campaign;
		Game.Inventory.TutorialStep = 2;
		Game.Inventory.ValidateLoot();
		Game.Save();

		// Change flag so the button "Continue" will take right path.
		_isContinueFromPart1 = true;

		// Start making part 2.
		StartCoroutine(TutorialPart2());
	}

	/// <summary>
	/// Second tutorial part.
	/// </summary>
	IEnumerator TutorialPart2()
	{
		// Part 2 runs in the main menu. It either follows part 1 on the same instance or is
		// started directly by Start when the saved step is 2 or more.
		IsInitialized = false;
		// Setup Invetory
		if (!_isContinueFromPart1)
		{
			Game.Inventory.LoadTutorialPart2();
		}
		else
		{
			// When continuing from part 1, the inventory is kept and gold is set to 400 and saved;
			// otherwise LoadTutorialPart2 supplies the inventory.
			Game.Inventory.Gold = 400;
			Game.Save();
		}

		// Pick bright, and make sure he dont have any other spells.
		var wizardData0 = Game.Inventory.GetWizard(191);
		// Bright's setup keeps only spell 26 in slot 0, and slots 1 and 2 are cleared, so the team
		// holds just this wizard.
		var wizardSetup0 = new WizardSetup(wizardData0);
		wizardSetup0.SpellCards[0] = Game.Inventory.GetSpell(26);
		wizardSetup0.Save();

		GamePrefs.SetSelectedWizard(1, 0, wizardSetup0);
		GamePrefs.SetSelectedWizard(1, 1, (WizardSetup)null);
		GamePrefs.SetSelectedWizard(1, 2, (WizardSetup)null);

		// Setup mode to campaign
		GamePrefs.SelectedGameMode = GameMode.Campaign;

		// Setup campaigns
		CampaignInstance.Current = Game.GetCampaign(195);
		// Campaign 195 becomes current, with its first scenario selected and unlocked before the
		// main menu opens.
		CampaignInstance.Current.CurrentScenario = CampaignInstance.Current.Scenarios[0];
		CampaignInstance.Current.CurrentScenario.IsUnlocked = true;

		Game.OpenMainMenu();

		GUIPlayView playView = null;
		// The loop yields before searching, so FindObjectOfType runs no earlier than the frame
		// after OpenMainMenu. The root of the play view's hierarchy then serves as the menu root.
		while (playView == null)
		{
			yield return null;
			playView = FindObjectOfType<GUIPlayView>();
		}
		GameObject root = playView.transform.root.gameObject;

		GUIButtonShopPurchase currencyButton = null;
		while (currencyButton == null)
		{
			yield return null;
			// Waits for a shop purchase button of type Currencies to exist, since the first info
			// box highlights it.
			currencyButton = FindObjectsOfType<GUIButtonShopPurchase>().FirstOrDefault(btn => btn.Type == ShopPurchaseType.Currencies);
		}

		// Wait for ui to get setup.
		SetUIEnabled(root, false);
		// The menu root's controls are disabled, and the half-second pause gives its UI time to
		// get set up.
		yield return new WaitForSeconds(0.5f);

		GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.Start, "TUTORIAL", "PART_2");

		// Step 1
		Tutorial.IsInitialized = true;
		// Dimming the whole root and doubling the currency button picks it out while the info box
		// is open. The two calls are reversed in the opposite order once the box closes.
		RemoveHighlight(root.transform);
		Highlight(currencyButton);

		// Show currency info.
		GUIInfoBox.Show(GetHeaderPart2(51), GetTextPart2(51));
		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		RemoveHighlight(currencyButton);
		Highlight(root.transform);
		// Toggles are found by GameObject name among all children, including inactive ones. First
		// throws if the name is absent, so renaming the toggle breaks this step.
		var currentToggle = (UIToggle)root.GetComponentsInChildren(typeof(UIToggle), true).First(t => t.name == "Toggle - My Collection");
		SetUIEnabled(currentToggle, true);
		GUINotifier.ShowPersistent(GetTextPart2(52), true);
		GUIFingerAnimation.Tap(currentToggle, new Vector3(0, -40));

		var wizardsAndSpellsView = (GUIWizardsAndSpellsView)root.GetComponentsInChildren(typeof(GUIWizardsAndSpellsView), true).First();

		// Wait for view to appear.
		while (!wizardsAndSpellsView.gameObject.activeInHierarchy)
		{
			yield return null;
		}

		GUINotifier.Hide();
		GUIFingerAnimation.Hide();
		SetUIEnabled(currentToggle, false);

		// GetCard is polled until card 30 appears in the collection view.
		var card = wizardsAndSpellsView.GetCard(30);

		// Wait for cards to appear.
		while (card == null)
		{
			yield return null;
			card = wizardsAndSpellsView.GetCard(30);
		}

		SetUIEnabled(card, true);
		GUINotifier.ShowPersistent(GetTextPart2(53), true);
		GUIFingerAnimation.Tap(card, GetCardTapOffset(card));

		// Step 2: Wait for "Confirm Purhcase" popup.
		while (!GUIConfirmPurhcasePopup.IsVisible)
		{
			yield return null;
		}

		GUIFingerAnimation.Hide();
		SetUIEnabled(card, false);
		// The whole confirm popup is disabled, then only its buy button is re-enabled. The popup's
		// controls are enabled again at the end of part 2.
		SetUIEnabled(GUIConfirmPurhcasePopup.Current, false);

		SetUIEnabled(GUIConfirmPurhcasePopup.BuyButton, true);
		GUIFingerAnimation.Tap(GUIConfirmPurhcasePopup.BuyButton, 0f, false);
		while (GUIConfirmPurhcasePopup.IsVisible)
		{
			yield return null;
		}

		// Step 3: Plunder pack.
		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		// Wait for info popup to close.
		GUIInfoBox.Show(GetHeaderPart2(55), GetTextPart2(55));
		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.2f);

		// Replace plunder pack loot table.
		PlunderPack.NextPlunderPack = TutorialPart2PlunderPack;

		// Header and text keys come from separate key families, so a part-2 header can pair with a
		// part-1 text such as 211.
		GUIInfoBox.Show(GetHeaderPart2(49), GetTextPart1(211));
		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		// FirstOrDefault can return null here. SetUIEnabled ignores null, so in that case nothing
		// is enabled.
		var plunderPackButton = FindObjectsOfType<GUIButtonShopPurchase>().FirstOrDefault(btn => btn.Type == ShopPurchaseType.PlunderPack);
		SetUIEnabled(plunderPackButton, true);
		GUINotifier.ShowPersistent(GetTextPart2(57), true);
		GUIFingerAnimation.Tap(plunderPackButton, new Vector3(100, 15, 0));
		while (!GUIConsumablePurchasePopup.IsVisible)
		{
			yield return null;
		}

		SetUIEnabled(GUIConsumablePurchasePopup.Instance, false);

		// Find the right purchase button.
		var consumables = GUIConsumablePurchasePopup.Instance.GetPurcahseItems();
		// Of the consumable purchase options, the one with Amount 1 is the only buy button
		// enabled.
		var ppItem = consumables.First(pi => pi.PurchaseOption.Amount == 1);
		SetUIEnabled(ppItem.BuyButton, true);
		GUIFingerAnimation.Tap(ppItem.BuyButton, 0f, false);
		while (GUIConsumablePurchasePopup.IsVisible)
		{
			yield return null;
		}
		SetUIEnabled(GUIConsumablePurchasePopup.Instance, true);

		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		// Wait for plunder pack popup.
		while (!GUIPlunderPopup.IsVisible)
		{
			yield return null;
		}

		// Wait for plunder pack popup to dissapear.
		while (GUIPlunderPopup.IsVisible)
		{
			yield return null;
		}

		// Step 4: Mail.
		GUIInfoBox.Show(GetHeaderPart2(212), GetTextPart1(212));

		while (!GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		// Scrolls 189 and 21 are added if missing, since the scroll selection steps below look
		// both up with GetScroll.
		if (!Game.Inventory.HasScroll(189))
		{
			Game.Inventory.AddScroll(189);
		}

		if (!Game.Inventory.HasScroll(21))
		{
			Game.Inventory.AddScroll(21);
		}

		// Step 5: Scrolls
		GUIInfoBox.Show(GetHeaderPart2(59), GetTextPart2(59));
		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		// The scroll picker is found by name: an inactive-inclusive search for the "Overlay - Item
		// Selection" panel and its "Tab - Scrolls" view.
		var scrollsPannel = (UIPanel)root.GetComponentsInChildren(typeof(UIPanel), true).First(p => p.name == "Overlay - Item Selection");
		var scrollsView = (GUIScrollsView)scrollsPannel.GetComponentsInChildren(typeof(GUIScrollsView), true).First(sv => sv.name == "Tab - Scrolls");

		// scrolls holds the wizard view's scroll slots. Slot 0 is filled with scroll 189 and slot
		// 1 with scroll 21, each by opening the picker and waiting for it to close.
		var scrolls = wizardsAndSpellsView.GetScrolls();
		SetUIEnabled(scrolls[0], true);
		GUINotifier.ShowPersistent(GetTextPart2(60), true);
		GUIFingerAnimation.Tap(scrolls[0], GetCardTapOffset(scrolls[0]));

		// Step 6
		while (!scrollsView.gameObject.activeInHierarchy)
		{
			yield return null;
		}

		SetUIEnabled(scrolls[0], false);
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		var scroll = scrollsView.GetScroll(189);
		SetUIEnabled(scroll.Card, true);
		GUINotifier.ShowPersistent(GetTextPart2(61), true);
		GUIFingerAnimation.Tap(scroll);

		while (scrollsView.gameObject.activeInHierarchy)
		{
			yield return null;
		}

		SetUIEnabled(scroll.Card, false);
		GUINotifier.Hide();

		while(GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Step 7
		SetUIEnabled(scrolls[1], true);
		GUINotifier.ShowPersistent(GetTextPart2(62), true);
		GUIFingerAnimation.Tap(scrolls[1], GetCardTapOffset(scrolls[1]));

		while (!scrollsView.gameObject.activeInHierarchy)
		{
			yield return null;
		}

		SetUIEnabled(scrolls[1], false);
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Step 8
		scroll = scrollsView.GetScroll(21);
		SetUIEnabled(scroll.Card, true);
		GUINotifier.ShowPersistent(GetTextPart2(63), true);
		GUIFingerAnimation.Tap(scroll);

		while (scrollsView.gameObject.activeInHierarchy)
		{
			yield return null;
		}

		SetUIEnabled(scrolls[1], false);
		SetUIEnabled(scroll.Card, false);

		GUINotifier.Hide();
		GUIFingerAnimation.Hide();
		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Step 9
		GUIInfoBox.Show(GetHeaderPart2(64), GetTextPart2(64));
		while (!GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.2f);

		// Step 10
		GUIInfoBox.Show(GetHeaderPart2(65), GetTextPart2(65));
		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		GUINotifier.ShowPersistent(GetTextPart2(66), true);

		// The character list item for wizard 72 is enabled. The loop ends when the view's selected
		// setup is for that item's creature.
		var item = wizardsAndSpellsView.GetCharacterListItem(72);
		GUIFingerAnimation.Tap(item);
		SetUIEnabled(item, true);

		// Wait for prestor to be selected
		while (wizardsAndSpellsView.SelectedWizardSetup == null || wizardsAndSpellsView.SelectedWizardSetup.Wizard != item.Creature)
		{
			yield return null;
		}

		SetUIEnabled(item, false);
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Step 11
		GUINotifier.ShowPersistent(GetTextPart2(67), true);

		// The "Button - Buy" is found by name under the wizards view. Completion is checked by
		// wizard 72 appearing in the inventory, not by the popup closing.
		var button = wizardsAndSpellsView.GetComponentsInChildren<UIButton>().First(b => b.name == "Button - Buy");
		GUIFingerAnimation.Tap(button, new Vector3(0, -25));
		SetUIEnabled(button, true);

		while (!GUIConfirmPurhcasePopup.IsVisible)
		{
			yield return null;
		}

		GUIFingerAnimation.Tap(GUIConfirmPurhcasePopup.BuyButton, 0f, false);
		SetUIEnabled(button, false);

		while (GUIConfirmPurhcasePopup.IsVisible)
		{
			yield return null;
		}

		GUIFingerAnimation.Hide();

		// Wait for prestor wizard to exist in inventory.
		while (!Game.Inventory.HasWizard(72))
		{
			yield return null;
		}

		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Step 13
		GUIInfoBox.Show(GetHeaderPart2(68), GetTextPart2(68));
		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		// Wait for popup to dissapear.
		yield return new WaitForSeconds(0.2f);

		// Step 14
		GUIInfoBox.Show(GetHeaderPart2(68), GetTextPart1(213));
		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		// Step 15
		currentToggle = (UIToggle)root.GetComponentsInChildren(typeof(UIToggle), true).First(t => t.name == "Toggle - Team Setup");
		SetUIEnabled(currentToggle, true);
		GUINotifier.ShowPersistent(GetTextPart2(70), true);
		GUIFingerAnimation.Tap(currentToggle, new Vector3(0, -40));

		// Waits on activeSelf of the team setup view rather than activeInHierarchy, as the other
		// view waits do.
		var teamSetupView = (GUITeamSetupView)root.GetComponentsInChildren(typeof(GUITeamSetupView), true).First();

		// Wait for view to appear
		while (!teamSetupView.gameObject.activeSelf)
		{
			yield return null;
		}

		// Step 16
		SetUIEnabled(currentToggle, false);
		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		button = teamSetupView.GetComponentsInChildren<UIButton>().First(btn => btn.name == "Slot 1");
		SetUIEnabled(button, true);
		GUINotifier.ShowPersistent(GetTextPart2(71), true);
		GUIFingerAnimation.Tap(button);

		// The team slot named "Slot 1" is tapped and the wait ends when the view's selected slot
		// index is 1.
		while (teamSetupView.SelectedCharacterSlot != 1)
		{
			yield return null;
		}

		SetUIEnabled(button, false);

		GUINotifier.Hide();
		while(GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Step 17
		GUINotifier.ShowPersistent(GetTextPart2(72), true);

		item = teamSetupView.GetCharacterItem(72);
		SetUIEnabled(item, true);
		GUIFingerAnimation.Tap(item);

		// Wizard 72, bought two steps earlier, is assigned to that slot. The loop ends when the
		// view's selected wizard has that ID.
		while(teamSetupView.SelectedWizard == null || teamSetupView.SelectedWizard.ID != 72)
		{
			yield return null;
		}

		SetUIEnabled(item, false);
		GUIFingerAnimation.Hide();
		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Step 18
		GUINotifier.ShowPersistent(GetTextPart2(73), true);
		yield return StartCoroutine(WaitForAnyInput());

		GUINotifier.Hide();

		while (GUINotifier.IsVisible)
		{
			yield return null;
		}

		// Step 19
		currentToggle = (UIToggle)root.GetComponentsInChildren(typeof(UIToggle), true).First(t => t.name == "Toggle - Play");
		var offset = new Vector3(0, -40);
		SetUIEnabled(currentToggle, true);
		GUIFingerAnimation.Tap(currentToggle, offset);

		// Wait for play view to show.
		while (!playView.gameObject.activeInHierarchy)
		{
			yield return null;
		}

		SetUIEnabled(currentToggle, false);
		GUIFingerAnimation.Hide();

		// Wait for outro message.
		GUIInfoBox.Show(string.Empty, GetTextPart1(214));
		// The outro box has an empty header and part-1 text 214. The two loops wait for it to
		// appear and then to close.
		while (!GUIInfoBox.IsVisible)
		{
			yield return null;
		}
		while (GUIInfoBox.IsVisible)
		{
			yield return null;
		}

		// Wait for ui to show.
		SetUIEnabled(root, true);
		GUINotifier.Hide();

		GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.Complete, "TUTORIAL", "PART_2");

		GamePrefs.SelectedGameMode = GameMode.Campaign;
		// TutorialStep 3 and the completed flag are saved together. Start would clamp step 3 to
		// part 2 if a new tutorial were created anyway.
		Game.Inventory.TutorialStep = 3;
		Game.Inventory.HasCompletedTutorial = true;
		Game.Save();

		SetUIEnabled(GUIConfirmPurhcasePopup.Current, true);

		SetUIEnabled(root, true);

		// Current is cleared before Completed is raised, so handlers already see IsActive as
		// false. The object is destroyed last, and its OnDestroy then finds Current no longer
		// equal to itself.
		Current = null;
		if (Completed != null)
		{
			Completed(this);
		}

		Destroy(gameObject);
	}

	/// <summary>
	/// Returns plunder pack with fixed loot table.
	/// </summary>
	PlunderPack TutorialPart1PlunderPack()
	{
		// Builds a pack holding scrolls 189, 87 and 21, in that order. It is set as
		// PlunderPack.NextPlunderPack in step 17, and that step's wait ends only when scroll 87 is
		// in slot 0.
		var pp = new PlunderPack(3);
		var card = Card.Create(189, CardType.Scroll);
		pp.Items.Add(card);
		card = Card.Create(87, CardType.Scroll);
		pp.Items.Add(card);
		card = Card.Create(21, CardType.Scroll);
		pp.Items.Add(card);
		return pp;
	}

	/// <summary>
	/// Returns plunder pack with fixed loot table.
	/// </summary>
	PlunderPack TutorialPart2PlunderPack()
	{
		// Builds a pack holding scrolls 189, 21 and 35, in that order. Part 2 sets it as
		// PlunderPack.NextPlunderPack before the player buys one pack from the shop.
		var pp = new PlunderPack(3);
		var card = Card.Create(189, CardType.Scroll);
		pp.Items.Add(card);
		card = Card.Create(21, CardType.Scroll);
		pp.Items.Add(card);
		card = Card.Create(35, CardType.Scroll);
		pp.Items.Add(card);
		return pp;
	}

	/// <summary>
	/// Enables/Disabled all UI buttons in given game object.
	/// </summary>
	void SetUIEnabled(GameObject go, bool enable)
	{
		// A null object is ignored. Otherwise every BoxCollider and UIButton on the object and all
		// its descendants, inactive ones included, is set to the same state, so enabling a card
		// enables every control inside it.
		if (go == null)
		{
			return;
		}
		var colliders = go.GetComponentsInChildren<BoxCollider>(true);
		foreach (var collider in colliders)
		{
			collider.enabled = enable;
		}
		var buttons = go.GetComponentsInChildren<UIButton>(true);
		foreach (var button in buttons)
		{
			button.enabled = enable;
		}
	}

	/// <summary>
	/// Enables/Disabled all UI buttons in given component;
	/// </summary>
	void SetUIEnabled(Component component, bool enable)
	{
		if (component == null)
		{
			return;
		}
		// Forwards the component's GameObject, so the toggle covers that whole object and its
		// children, not just the component.
		SetUIEnabled(component.gameObject, enable);
	}

	/// <summary>
	/// Highlights all the widgets inside given componment.
	/// </summary>
	void Highlight(Component component)
	{
		// Doubles the brightness of every widget under the component. It is balanced by
		// RemoveHighlight, which halves it, and callers pair the two so each widget ends at its
		// starting brightness.
		MultiplyBrightness(component, 2);
	}

	/// <summary>
	/// Removes highlight from all widgets inside given component.
	/// </summary>
	void RemoveHighlight(Component component)
	{
		MultiplyBrightness(component, 0.5f);
	}

	/// <summary>
	/// Multiplies all widgets inside given component by given brightness.
	/// </summary>
	void MultiplyBrightness(Component component, float brightness)
	{
		// Includes inactive children, so widgets that appear later are scaled too. Labels also
		// have their effect color scaled, keeping outlines and shadows in step with the text.
		foreach (var widget in component.GetComponentsInChildren<UIWidget>(true))
		{
			widget.color = widget.color.ToBrightnessMultiply(brightness);
			var label = widget as UILabel;
			if (label != null)
			{
				label.effectColor = label.effectColor.ToBrightnessMultiply(brightness);
			}
		}
	}

	/// <summary>
	/// Get localized text part 1 by index.
	/// </summary>
	string GetTextPart1(int index)
	{
		// Index 5 reads the localization key "TUTORIAL_5"; GetTextPart2 and GetHeaderPart2 use the
		// "TUTORIAL_TEXT_" and "TUTORIAL_HEADER_" families.
		return Localization.Get(string.Format("TUTORIAL_{0}", index));
	}

	/// <summary>
	/// Get localized text part 2 by index.
	/// </summary>
	string GetTextPart2(int index)
	{
		return Localization.Get(string.Format("TUTORIAL_TEXT_{0}", index));
	}

	/// <summary>
	/// Get localized header part 2 by index.
	/// </summary>
	string GetHeaderPart2(int index)
	{
		return Localization.Get(string.Format("TUTORIAL_HEADER_{0}", index));
	}

	/// <summary>
	/// Returns card tap offset.
	/// </summary>
	Vector3 GetCardTapOffset(GUICard card)
	{
		// A null card gives a zero offset. Otherwise the point starts midway between the cost and
		// type sprites' local positions and moves a quarter of the border sprite height along the
		// world down direction taken into the card's local space. With cost at (0, 100), type at
		// (0, -20), height 200 and an unrotated card, the result is (0, -10).
		if (card == null)
		{
			return Vector3.zero;
		}

		var length = card.BorderSprite.height;
		var cardCenter = (card.CostSprite.transform.localPosition + card.TypeSprite.transform.localPosition) * 0.5f;
		var offset = card.transform.InverseTransformDirection(Vector3.down) * length * 0.25f;
		return cardCenter + offset;
	}

	/// <summary>
	/// Waits for player to press any key.
	/// </summary>
	IEnumerator WaitForAnyInput()
	{
		// Input.anyKey covers keys and mouse buttons. Presses while the pause menu is visible are
		// ignored, and the second loop waits for release so one press ends only one wait.
		while (!Input.anyKey || GUIPauseMenu.IsVisible)
		{
			yield return null;
		}

		while (Input.anyKey)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Unity's Awake method.
	/// </summary>
	public void Awake()
	{
		// DontDestroyOnLoad keeps the tutorial and its running coroutines alive across the scene
		// loads of the game start and the main menu.
		Current = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Unity's Start method.
	/// </summary>
	public void Start()
	{
		// Start either first or second part of tutorial.
		var tutorialStep = Mathf.Clamp(Game.Inventory.TutorialStep, 1, 2);
		// Clamping sends 0 or less to part 1 and 3 or more to part 2. Part 1 saves step 2 when it
		// finishes, and part 2 saves step 3.
		switch(tutorialStep)
		{
			case 1:
			{
				StartCoroutine(TutorialPart1());
				break;
			}
			case 2:
			{
				StartCoroutine(TutorialPart2());
				break;
			}
		}
	}

	/// <summary>
	/// Unity's OnDestroy method.
	/// </summary>
	public void OnDestroy()
	{
		// Clear current tutorial.
		if (Current == this)
		{
			// Only the instance still registered clears Current, so destroying a replaced tutorial
			// does not unset its successor.
			Current = null;
		}
	}
}
