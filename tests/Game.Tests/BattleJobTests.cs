/*
 * Each test starts a fresh campaign battle through Boot.Battle (main menu, first scenario, Play)
 * and then drives it as a player would, with node taps, HUD buttons and engine frames, checking
 * the game, the controller and the HUD after each step. EnterTheArena, EndTurnAndWaitForTheAI and
 * WaitForTheAI share one rule: they run frames until the controller takes input again, so the next
 * tap is not dropped. Boot.Battle seeds Random with 1, so the dice and the AI's choices repeat
 * from run to run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>J9-J14: a campaign battle from the play view's Play button to the end of the AI's turn.</summary>
	public class BattleJobTests
	{
		/// <summary>
		/// These look up the current instances on every access instead of caching them, so they
		/// follow a new battle or a reload; Hud is null while no HUD is in the scene.
		/// </summary>
		static GameInstance TheGame { get { return GameInstance.Current; } }
		static GameController Controller { get { return GameController.Current; } }
		static GUIGameRoot Hud { get { return Object.FindObjectOfType<GUIGameRoot>(); } }

		/// <summary>The wizard walks (a group move) onto the first arena's trigger: the arena activates and its AI spawns.</summary>
		static CreatureInstance EnterTheArena()
		{
			var wizard = Boot.MyCreatures[0];
			// The trigger node must be one the wizard can reach this turn; First throws if the
			// level has none in range.
			Boot.Tap(TheGame.Arenas[0].TriggerNodes.First(n => wizard.MoveNodes.Contains(n)));
			// Waiting for InputEnabled as well as the active state lets the arena's spawn finish
			// before the test goes on.
			Engine.RunUntil(() => Arena.IsActive && Arena.Active.State == Arena.ArenaState.Active && Controller.InputEnabled, 3000);
			return wizard;
		}

		static void EndTurnAndWaitForTheAI()
		{
			Hud.BTN_EndTurn();
			WaitForTheAI();
		}

		/// <summary>Runs the AI's turn until player 1 is to move again.</summary>
		static void WaitForTheAI()
		{
			// Both conditions are needed: the turn can come back to player 1 before the controller
			// accepts input again. Settle then empties the command queue.
			Engine.RunUntil(() => TheGame.CurrentPlayerID == 1 && Controller.InputEnabled, 6000);
			Boot.Settle();
		}

		/// <summary>A tap on the action's card in the HUD.</summary>
		static void SelectAction(ActionInstance action)
		{
			// Single throws unless exactly one HUD card shows the action.
			Boot.Click(Object.FindObjectsOfType<GUICard>().Single(c => c.ActionInstance == action));
		}

		[Fact]
		public void J9_PlayStartsTheFirstScenarioOfTheFirstCampaign()
		{
			Boot.Battle();

			// This is the same pick Boot.Battle makes: the campaign with the lowest Data.ID, then
			// its first scenario.
			var scenario = global::Game.Campaigns.OrderBy(c => c.Data.ID).First().Scenarios.First();
			Assert.Equal(GameMode.Campaign, TheGame.GameMode);
			Assert.Same(scenario, CampaignScenarioInstance.Current);
			Assert.Equal(scenario.Data.ID, TheGame.Scenario.Data.ID);
			Assert.Equal(TheGame.Level.Data.SceneName, Application.loadedLevelName);
			Assert.NotNull(Hud);
			Assert.Equal(GameState.Running, TheGame.State);
			Assert.True(TheGame.Player1.IsLocalHuman);
			// The AI graph is loaded a second time from the level's data, and its behaviour count
			// is compared with the running AI's graph.
			Assert.Equal(AIGraph.Load(TheGame.Level.AISetup.AIGraphData).Behaviors.Count, TheGame.AIPlayer.AiGraph.Behaviors.Count);
			Assert.NotEmpty(TheGame.AIPlayer.AiGraph.Behaviors);
			// Single also checks that player 1 starts with just one creature.
			Assert.Equal(191, Boot.MyCreatures.Single().Data.ID);
			Assert.Same(Boot.MyCreatures[0], Controller.SelectedCreature);
			Assert.NotEmpty(TheGame.WinConditions);
			Assert.False(global::Game.IsLoading);
		}

		[Fact]
		public void J9_StartRefusedForACampaignWithoutScenarioAnUnknownModeAndAMissingLevel()
		{
			Boot.MainMenu();
			var campaign = global::Game.Campaigns.First();

			// First refusal: a campaign is current but has no scenario.
			CampaignInstance.Current = campaign;
			campaign.CurrentScenario = null;
			global::Game.Start();
			Engine.RunFrames(30);
			Assert.False(global::Game.IsLoading);
			Assert.Null(GameInstance.Current);

			// Clearing the campaign makes the game mode decide the second and third starts.
			CampaignInstance.Current = null;
			GamePrefs.SelectedGameMode = GameMode.OnlineMultiplayer;
			global::Game.Start();
			Engine.RunFrames(30);
			Assert.False(global::Game.IsLoading);
			Assert.Null(GameInstance.Current);

			GamePrefs.SelectedGameMode = GameMode.Skirmish;
			// The test treats level ID 0 as a level that does not exist; the start must also drop
			// its loading data and stay on the menu scene.
			GamePrefs.SelectedLevelID = 0;
			global::Game.Start();
			Engine.RunFrames(30);
			Assert.False(global::Game.IsLoading);
			Assert.Null(global::Game.CurrentLoadingGameData);
			Assert.Null(GameInstance.Current);
			Assert.Equal("GUI-Frontend", Application.loadedLevelName);
		}

		[Fact]
		public void J10_TapNextCreatureTargetIconAndLongPressOnACreature()
		{
			// Boot.MainMenu applies this setup before it writes the save, so the battle starts
			// with two wizards for player 1.
			Boot.Battle(inventory =>
			{
				inventory.AddWizard(72);
				GamePrefs.SetSelectedWizard(1, 1, GameResources.GetWizard(72));
			});
			var ea = Boot.MyCreatures.Single(c => c.Data.ID == 191);
			var celestine = Boot.MyCreatures.Single(c => c.Data.ID == 72);
			Assert.Same(ea, Controller.SelectedCreature);

			Boot.Tap(celestine.Node);
			Assert.Same(celestine, Controller.SelectedCreature);

			// With two creatures, Next moves the selection from celestine back to ea.
			Boot.Click(Hud.WizardWidget.NextButton);
			Assert.Same(ea, Controller.SelectedCreature);

			Assert.False(GUIInfoBox.IsVisible);
			// A long press opens the info box but does not change the selection, as the assert
			// after it shows.
			Controller.OnLongPress(new LongPressGesture { Selection = celestine.Node.gameObject, Position = Boot.Finger });
			Assert.True(GUIInfoBox.IsVisible);
			Assert.Contains(GUIInfoBox.Instance.GetComponentsInChildren<UILabel>(), l => l.text == celestine.Data.Name);
			Assert.Same(ea, Controller.SelectedCreature);
			Boot.Click(GUIInfoBox.Instance.OkButton);

			// In the arena, a tap on an enemy's target icon with no action selected inspects that enemy.
			EnterTheArena();
			// Hidden icons are skipped, because Boot.Click asserts that the object it taps is
			// shown.
			var icon = Hud.TargetList.Items.OfType<GUITarget>().First(t => t.gameObject.activeInHierarchy);
			Boot.Click(icon);
			Assert.Same(icon.Creature, Controller.SelectedCreature);
			Assert.Same(TheGame.Player2, icon.Creature.Player);
		}

		[Fact]
		public void J11_MoveByTapAndOkInAnArenaThenASecondMoveIsRefused()
		{
			Boot.Battle();
			var start = Boot.MyCreatures[0].Node;

			var wizard = EnterTheArena();
			Assert.NotSame(start, wizard.Node);
			Assert.False(wizard.HasMoved);

			// This list is built before the move, so the later pick checks n.Unit again, because
			// the wizard then stands on target.
			var moves = wizard.MoveNodes.Where(n => n.Unit == null).ToList();
			var target = moves.Last();
			Boot.Tap(target);
			// The tap only marks the move node; the wizard moves only on OK.
			Assert.Same(target, Controller.SelectedMoveNode);
			Assert.NotSame(target, wizard.Node);

			Hud.BTN_OnOkButtonClicked();
			Boot.Settle();
			Assert.Same(target, wizard.Node);
			Assert.True(wizard.HasMoved);

			var again = moves.First(n => n != target && n.Unit == null);
			Boot.Tap(again);
			Hud.BTN_OnOkButtonClicked();
			Boot.Settle();
			Assert.Same(target, wizard.Node);
			// The direct call to Controller.Move is refused too, so the refusal does not depend on
			// the HUD path alone.
			Assert.False(Controller.Move(wizard, again));
			Boot.Settle();
			Assert.Same(target, wizard.Node);
		}

		[Fact]
		public void J12_SelectTargetAndPerformAnAction()
		{
			Boot.Battle();
			var wizard = EnterTheArena();
			EndTurnAndWaitForTheAI();
			var fireball = wizard.Actions.Single(a => a.Data.ID == 26);
			// The test needs an enemy the fireball can target from the wizard's node; First throws
			// if there is none.
			var enemy = TheGame.GetCreatures(TheGame.Player2).First(c => fireball.CanTarget(c.Node, wizard.Node));
			var hitpoints = enemy.Hitpoints;
			var power = TheGame.Player1.Power;

			SelectAction(fireball);
			Assert.Same(fireball, Controller.SelectedAction);

			// Not affordable: the tap and OK are refused.
			TheGame.Player1.SetPower(fireball.Cost - 1);
			Boot.Tap(enemy.Node);
			Hud.BTN_OnOkButtonClicked();
			Boot.Settle();
			Assert.Equal(hitpoints, enemy.Hitpoints);
			Assert.Equal(fireball.Cost - 1, TheGame.Player1.Power);
			Assert.Equal(ActionState.Ready, fireball.State);

			// The enemy's target icon picks it as the target of the selected action.
			TheGame.Player1.SetPower(power);
			SelectAction(fireball);
			Boot.Click(Hud.TargetList.Items.OfType<GUITarget>().Single(t => t.Creature == enemy));
			Assert.Same(enemy.Node, Controller.SelectedActionNode);
			// Every D6 roll is forced to 6. The assert afterwards accepts either lost hitpoints or
			// a kill.
			Dice.NextD6Roll = () => 6;
			Hud.BTN_OnOkButtonClicked();
			Boot.Settle();

			Assert.True(enemy.Hitpoints < hitpoints || enemy.State == UnitState.Killed);
			Assert.Equal(power - fireball.Cost, TheGame.Player1.Power);
			// A spell has no cooldown in its data: ready again (the AI's abilities cool down, see J13_J14).
			Assert.Equal(0, fireball.Data.CooldownTime);
			Assert.Equal(ActionState.Ready, fireball.State);
		}

		[Fact]
		public void J13_J14_EndTurnThenTheAIsTurnUntilItEnds()
		{
			Boot.Battle();
			var wizard = EnterTheArena();
			var ai = TheGame.AIPlayer;
			var wind = TheGame.CurrentWindDirection;
			var lowestAIPower = ai.Power;
			// PowerChanged keeps the lowest AI power seen during its turn, which shows that the AI
			// spent power before it was refilled.
			ai.PowerChanged += (player, value) => lowestAIPower = Mathf.Min(lowestAIPower, player.Power);
			var enemies = TheGame.GetCreatures(ai);
			var places = enemies.Select(c => c.Node).ToList();
			var performed = new System.Collections.Generic.List<ActionInstance>();
			TheGame.CreaturePerformingAction += (game, creature, data) => performed.Add(data.Action);
			// Deleting the save means the read at the end can only find a save written during this
			// turn change.
			IOFile.Delete("game.save");

			Hud.BTN_EndTurn();
			// Two frames are enough for the hand-over: the AI is the current player, the turn
			// number is 2 and the wind has changed.
			Engine.RunFrames(2);
			Assert.Same(ai, TheGame.CurrentPlayer);
			Assert.Equal(2, TheGame.CurrentTurn);
			Assert.NotEqual(wind, TheGame.CurrentWindDirection);
			Assert.Same(AIGraph.Active, ai.AiGraph);

			WaitForTheAI();
			Assert.Same(TheGame.Player1, TheGame.CurrentPlayer);
			Assert.Equal(3, TheGame.CurrentTurn);
			// places holds the start nodes in the same order as enemies, so each creature's node
			// is compared with its own start.
			Assert.Contains(enemies, c => c.Data.ID == 64 && c.Node != places[enemies.IndexOf(c)]); // a Bloodthirster moved
			Assert.True(lowestAIPower < ai.MaxPower);
			Assert.Equal(ai.MaxPower, ai.Power);
			Assert.NotEmpty(performed);
			Assert.All(performed, a => Assert.Same(ai, a.Owner.Player));
			// At least one of the AI's actions has a cooldown in its data and is now cooling down.
			Assert.Contains(performed, a => a.Data.CooldownTime > 0 && a.State == ActionState.Cooldown && a.ReadyInTurns > 0);
			Assert.Same(wizard, Controller.SelectedCreature);

			// A few more frames pass before the save is read, and it must record turn 3 with
			// player 1 to move.
			Engine.RunFrames(5);
			var saved = IOFile.Read<IOSavegame>("game.save");
			Assert.Equal(3, saved.GameInstance.CurrentTurn);
			Assert.Equal(1, saved.GameInstance.CurrentPlayerID);
		}
	}
}
