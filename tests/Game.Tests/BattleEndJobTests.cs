using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// J15-J21 in a campaign battle started from the main menu (Boot.Battle): the host's level holds player 1's
	/// wizard at (0,17), arena 1 (x 1-14, y 13-24, trigger nodes on x = 1) with six AI spawns, an arcane fulcrum
	/// at (8,14), a plunder chest at (6,14), spawn trigger 100 on (15,0-3) and player 1's exit tile (15,4).
	/// </summary>
	public class BattleEndJobTests
	{
		static GUIGameRoot GameRoot { get { return Object.FindObjectOfType<GUIGameRoot>(); } }

		/// <summary>Taps the node and runs until the wizard has stopped (a group move outside an arena).</summary>
		static void Walk(int x, int y)
		{
			Boot.Tap(Boot.Node(x, y));
			// Both checks: a stopped wizard alone could return while the move's queued commands
			// still run.
			Engine.RunUntil(() => Boot.Wizard.State != UnitState.Moving && !GameInstance.Current.IsCommandsRunning, 3000);
			Boot.Settle();
		}

		/// <summary>From the start to (8,12) along x = 0, below arena 1 (its trigger nodes are on x = 1).</summary>
		static void WalkAroundTheArena()
		{
			// Down x = 0 first, then along y = 12, below the arena's rows 13-24, so no trigger
			// node on x = 1 is crossed.
			Walk(0, 12);
			Walk(8, 12);
			Assert.False(Arena.IsActive);
		}

		static void RunUntilGameEnd()
		{
			Engine.RunUntil(() => Object.FindObjectOfType<GUIGameEndedRoot>() != null, 3000);
			// Ten more frames after the end screen appears, before callers check the outcome.
			Engine.RunFrames(10);
		}

		[Fact]
		public void J15_ArenaTriggerSpawnsTheAIAndKillingItCompletesTheArena()
		{
			Boot.Battle();
			var arena = GameInstance.Current.Arenas.Single();
			int completed = 0;
			System.Action<Arena> onCompleted = a => completed++;
			// ArenaCompleted is static: the finally block takes the handler off so later tests'
			// arenas are not counted here.
			Arena.ArenaCompleted += onCompleted;
			try
			{
				// The trigger node on x = 1 beside the wizard's start at (0,17).
				Boot.Tap(Boot.Node(1, 17));
				Engine.RunUntil(() => arena.State == Arena.ArenaState.Active && !GameInstance.Current.IsCommandsRunning, 3000);

				var ai = GameInstance.Current.Player2.ActiveCreatures;
				Assert.Same(arena, Arena.Active);
				// Each Player2Creature spawn of the arena gives exactly one AI creature, all
				// inside the arena.
				Assert.Equal(arena.Spawns.Count(s => s.Type == SpawnInfo.SpawnInfoType.Player2Creature), ai.Count);
				Assert.All(ai, c => Assert.True(arena.IsInArena(c.Node)));
				Assert.True(arena.IsInArena(Boot.Wizard.Node));
				Assert.False(arena.Activate()); // already active

				// The AI's creatures fall (the actions that do it are J12's).
				foreach (var creature in ai)
					creature.ApplyDamage(creature.Hitpoints, DamageType.Other, true, true);
				Boot.Settle();

				Assert.Equal(Arena.ArenaState.Completed, arena.State);
				Assert.False(Arena.IsActive);
				Assert.Equal(1, completed);
				Assert.Empty(GameInstance.Current.Player2.ActiveCreatures);
				// Completing the arena does not end the turn: it stays player 1's and the game
				// keeps running.
				Assert.Equal(1, GameInstance.Current.CurrentPlayerID);
				Assert.Equal(GameState.Running, GameInstance.Current.State);
				// The trigger is used up, so walking over it again can't restart the completed
				// arena.
				Assert.False(Boot.Node(1, 17).IsArenaTrigger);
			}
			finally
			{
				Arena.ArenaCompleted -= onCompleted;
			}
		}

		[Fact]
		public void J16_WalkingOverASpawnTriggerBringsItsReinforcementsOnce()
		{
			Boot.Battle();
			var trigger = GameInstance.Current.SpawnTriggers.Single();
			WalkAroundTheArena();
			int whileWalking = 0; // reinforcements seen while the wizard walks
			// Counts reinforcements at every step of the walk; with 508 this shows they appear
			// only after the wizard has stopped.
			Boot.Wizard.MovedToNode += (unit, from, to) => whileWalking += GameInstance.Current.Player2.ActiveCreatures.Count(c => c.TriggerID == trigger.ID);

			// (15,2) is one of the trigger's tiles (15,0-3).
			Walk(15, 2);

			Assert.Equal(1, trigger.TriggerCount);
			Assert.Equal(0, whileWalking);
			Assert.False(trigger.IsTriggered); // applied: its reinforcements stand around where the wizard stopped
			var reinforcements = GameInstance.Current.Player2.ActiveCreatures.Where(c => c.TriggerID == trigger.ID).ToList();
			Assert.Equal(trigger.Groups.Count, reinforcements.Count);
			// Each lands between 1 and the wizard's Speed tiles from where it stopped.
			Assert.All(reinforcements, c => Assert.InRange(c.Node.DistanceTo(Boot.Node(15, 2)), 1, Boot.Wizard.Speed));

			Assert.False(trigger.Trigger(Boot.Wizard, trigger.Nodes)); // triggered once: not again
			Assert.Equal(1, trigger.TriggerCount);
		}

		/// <summary>The wizard enters the arcane fulcrum outside the arena; the fulcrum drop (its pity counter primed
		/// to pay out) is a plunder pack; the wizard walks onto it.</summary>
		static void PickUpAPlunderPackDrop()
		{
			WalkAroundTheArena();
			// Stops one short of MaxArcaneFulcrum, so the visit at (8,14) pays out the drop.
			while (DropItem.ArcaneFulcrumIndex != DropItem.MaxArcaneFulcrum - 1)
				DropItem.IncrementArcaneFulcrumDrop();
			// The fulcrum's power bonus comes just before the drop: seeded from there, the drop is a plunder pack.
			var player = GameInstance.Current.Player1;
			System.Action<PlayerInstance, int> seed = (p, power) => Random.seed = 2;
			player.PowerChanged += seed;
			Walk(8, 14);
			Engine.RunUntil(() => GameInstance.Current.DropItems.Count > 0 && !GameInstance.Current.IsCommandsRunning, 600);
			// Off again, or every later power change would reset the seed.
			player.PowerChanged -= seed;
			var drop = GameInstance.Current.DropItems.Single();
			Assert.Equal(DropItemType.PlunderPack, drop.Type);
			// The drop falls 1 to 3 tiles from the wizard.
			Assert.InRange(drop.Node.DistanceTo(Boot.Wizard.Node), 1, 3);

			Walk(drop.Node.IdX, drop.Node.IdY);
			Assert.Empty(GameInstance.Current.DropItems);
			Assert.True(GUIPlunderPopup.IsVisible);
			GUIPlunderPopup.Instance.BTN_Accept();
			// Found and collected both count it, once each.
			Assert.Equal(1, GameInstance.Current.Stats.LocalHumanPlayerStats.NrOfDropsFound);
			Assert.Equal(1, GameInstance.Current.Stats.LocalHumanPlayerStats.NrOfDropsCollected);
		}

		[Fact]
		public void J17_DropPickedUpIsLootUntilTheWin()
		{
			Boot.Battle();
			int cards = Game.Inventory.Cards.Count;

			PickUpAPlunderPackDrop();
			// The level's plunder chest (spawn 41 at (6,14)) gives its pack to the wizard walking onto it.
			int dropped = Game.Inventory.Cards.Count;
			Random.seed = 1; // the chest's pack then holds scrolls
			Walk(6, 14);
			Assert.True(GUIPlunderPopup.IsVisible);
			// A scroll of the pack picked for both of the wizard's scroll slots (a second tap on it lets it go) is given once.
			var scroll = GUIPlunderPopup.Cards.First(c => c.Card is ScrollCard);
			foreach (var card in new[] { GUIPlunderPopup.Scrolls[0], scroll, GUIPlunderPopup.Scrolls[1], scroll, scroll })
			{
				// Down, one frame, then up makes a tap for the popup; the five frames let it react
				// before the next card.
				card.OnPress(true);
				Engine.RunFrames(1);
				card.OnPress(false);
				Engine.RunFrames(5);
			}
			GUIPlunderPopup.Instance.BTN_Accept();
			Boot.Settle();
			// Picked for both slots, the scroll still ends up among the wizard's actions only
			// once.
			Assert.Single(Boot.Wizard.Actions, a => a.Card == scroll.Card);
			Assert.True(Game.Inventory.Cards.Count > dropped);

			var loot = Game.Inventory.Cards.Where(c => c.IsLoot).ToList();
			Assert.NotEmpty(loot);
			// Everything added since the start is loot: the count grew by exactly the number of
			// loot cards.
			Assert.Equal(cards + loot.Count, Game.Inventory.Cards.Count);

			// The exit tile: reaching it wins the battle.
			Walk(15, 4);
			RunUntilGameEnd();

			// After the win the cards stay in the inventory and are no longer marked as loot.
			Assert.All(loot, c => Assert.False(c.IsLoot));
			Assert.Subset(Game.Inventory.Cards.ToHashSet(), loot.ToHashSet());
		}

		[Fact]
		public void J17_LootIsDroppedWhenTheBattleIsLeft()
		{
			Boot.Battle();
			int cards = Game.Inventory.Cards.Count;
			PickUpAPlunderPackDrop();
			Assert.True(Game.Inventory.Cards.Count > cards);

			// Settings, Exit to menu, then Yes in the confirmation box.
			GameRoot.BTN_OnSettingsClicked();
			GUIPauseMenu.Instance.BTN_ExitToMenu();
			GUIInfoBox.Instance.BTN_Yes();
			Boot.RunUntilMainMenu();

			// The pack's cards are gone again, back to the count from before the battle.
			Assert.Equal(cards, Game.Inventory.Cards.Count);
			Assert.DoesNotContain(Game.Inventory.Cards, c => c.IsLoot);
		}

		[Fact]
		public void J18_WarpstonesHealAndReviveTheWizardAndWithoutThemTheShopOpens()
		{
			Boot.Battle(inventory => inventory.Warpstones = 2);
			var wizard = Boot.Wizard;
			int full = wizard.Hitpoints;
			// 3 damage, then one heal for one warpstone leaves full - 1: the heal gives back 2 of
			// the 3.
			wizard.ApplyDamage(3, DamageType.Other, true, true);

			GameRoot.BTN_HealSelectedCreature();
			Assert.Equal(full - 1, wizard.Hitpoints);
			Assert.Equal(1, Game.Inventory.Warpstones);

			// The wizard falls: the game is lost; back in the battle the wizard is revived with 1 hitpoint.
			wizard.ApplyDamage(wizard.Hitpoints, DamageType.Other, true, true);
			// The wizard at 0 hitpoints ends the game as lost.
			RunUntilGameEnd();
			Assert.Equal(GameState.GameOver, GameInstance.Current.State);
			Object.FindObjectOfType<GUIGameEndedRoot>().BTN_ReturnToGame();
			Engine.RunFrames(5);
			// The revive spends the last warpstone.
			GameRoot.BTN_Revive1HP();
			Boot.Settle();

			Assert.Equal(UnitState.Idle, wizard.State);
			Assert.Equal(1, wizard.Hitpoints);
			Assert.Equal(0, Game.Inventory.Warpstones);
			Assert.Equal(GameState.Running, GameInstance.Current.State);
			Assert.Equal(1, GameInstance.Current.CurrentPlayerID);

			// No warpstones left: healing is refused and the shop offers currency.
			GameRoot.BTN_HealSelectedCreature();
			// With no warpstones the heal changes nothing and the purchase popup opens instead.
			Assert.Equal(1, wizard.Hitpoints);
			Assert.NotNull(Object.FindObjectOfType<GUIConsumablePurchasePopup>());
		}

		[Fact]
		public void J19_ReachingTheExitWinsRewardsAndUnlocksTheNextScenario()
		{
			Boot.Battle();
			var scenario = CampaignScenarioInstance.Current;
			var next = scenario.GetNextScenario();
			int gold = Game.Inventory.Gold;
			WalkAroundTheArena();

			Walk(15, 4);
			RunUntilGameEnd();

			Assert.Same(GameInstance.Current.Player1, GameInstance.Current.Winner);
			Assert.True(scenario.IsCompleted);
			Assert.True(scenario.HasCompletedScenario(191));
			int bonus = Boot.Wizard.Stats.LevelCompletedBonusGold;
			// The level bonus is between 40 and 80 gold.
			Assert.InRange(bonus, 40, 80);
			Assert.True(Game.Inventory.HasReceivedReward(scenario));
			// Gold grows by the scenario's gold reward plus the bonus: 100 before, a reward of 50
			// and a bonus of 60 give 210.
			Assert.Equal(gold + scenario.Data.Reward.Items.Single(i => i.Type == RewardItemType.Gold).Amount + bonus, Game.Inventory.Gold);
			var root = Object.FindObjectOfType<GUIGameEndedRoot>();
			Assert.Equal(Localization.Get("LABEL_VICTORY_HEADER"), root.VictoryOrDefeatLabel.text);
			// The win is saved: the file already holds the new gold.
			var saved = IOFile.Read<IOSavegame>("game.save");
			Assert.Equal(Game.Inventory.Gold, saved.Inventory.Gold);

			root.BTN_Continue();
			Boot.RunUntilMainMenu();
			// Continue makes the next scenario the current one.
			Assert.Same(next, CampaignScenarioInstance.Current);
		}

		[Fact]
		public void J19_LosingTheWizardIsADefeatWithoutRewards()
		{
			Boot.Battle();
			var scenario = CampaignScenarioInstance.Current;
			int gold = Game.Inventory.Gold;

			Boot.Wizard.ApplyDamage(Boot.Wizard.Hitpoints, DamageType.Other, true, true);
			RunUntilGameEnd();

			Assert.Same(GameInstance.Current.Player2, GameInstance.Current.Winner);
			Assert.False(scenario.IsCompleted);
			Assert.Equal(gold, Game.Inventory.Gold);
			var root = Object.FindObjectOfType<GUIGameEndedRoot>();
			Assert.Equal(Localization.Get("LABEL_DEFEATED_HEADER"), root.VictoryOrDefeatLabel.text);
			root.BTN_Continue();
			Boot.RunUntilMainMenu();
			Assert.Equal("GUI-Frontend", Application.loadedLevelName);
		}

		[Fact]
		public void J20_SaveAndQuitThenLoadResumesTheBattleAsItWas()
		{
			Boot.Battle();
			Boot.Tap(Boot.Node(1, 17));
			Engine.RunUntil(() => Arena.IsActive && Arena.Active.State == Arena.ArenaState.Active && !GameInstance.Current.IsCommandsRunning, 3000);
			var harpy = GameInstance.Current.Player2.ActiveCreatures.First();
			// One point of damage, so the check after loading shows hitpoints come from the save,
			// not the creature's data.
			harpy.ApplyDamage(1, DamageType.Other, true, true);
			var game = GameInstance.Current;
			// Sorted tuples, so the order of the creature list does not matter in the comparison.
			var before = game.Creatures.Select(c => (c.Player.ID, c.Data.ID, c.Hitpoints, c.Node.IdX, c.Node.IdY)).OrderBy(c => c).ToList();
			var turn = (game.CurrentTurn, game.CurrentPlayerID);

			GameRoot.BTN_OnSettingsClicked();
			GUIPauseMenu.Instance.BTN_SaveAndQuit();
			Engine.RunUntil(() => Engine.QuitRequested, 600);
			Assert.True(Engine.QuitRequested);

			// The next start, behind the licence check, with the same save folder.
			string folder = Application.persistentDataPath;
			Engine.Reset();
			// Kept across Reset so the next start reads the save just written.
			Application.persistentDataPath = folder;
			Scenes.RegisterAll();
			Game.Init(true);
			Game.Load(true, false);
			// A new GameInstance, not the old one left over from before the quit.
			Engine.RunUntil(() => GameInstance.Current != null && GameInstance.Current != game && GameController.Current != null &&
				GameController.Current.State == GameState.Running && !Game.IsLoading && !GameInstance.Current.IsCommandsRunning, 6000);

			var resumed = GameInstance.Current;
			Assert.Equal(before, resumed.Creatures.Select(c => (c.Player.ID, c.Data.ID, c.Hitpoints, c.Node.IdX, c.Node.IdY)).OrderBy(c => c));
			Assert.Equal(turn, (resumed.CurrentTurn, resumed.CurrentPlayerID));
			Assert.Equal(Arena.ArenaState.Active, resumed.Arenas.Single().State);
			Assert.Equal(GameMode.Campaign, resumed.GameMode);
		}

		[Fact]
		public void J21_PauseMenuOpensFromTheButtonAndEscapeAndExitsToTheMenu()
		{
			Boot.Battle();

			GameRoot.BTN_OnSettingsClicked();
			Assert.True(GUIPauseMenu.IsVisible);
			// The pause menu stops time; closing it sets the scale back to 1.
			Assert.Equal(0f, Time.timeScale);
			Assert.True(GUIPauseMenu.Instance.ExitToMenuButton.isEnabled);
			GUIPauseMenu.Instance.BTN_ReturnToGame();
			Assert.False(GUIPauseMenu.IsVisible);
			Assert.Equal(1f, Time.timeScale);

			// A few frames for Escape to be read and the menu to open.
			Input.Press(KeyCode.Escape);
			Engine.RunFrames(3);
			Assert.True(GUIPauseMenu.IsVisible);

			GUIPauseMenu.Instance.BTN_ExitToMenu();
			Assert.True(GUIInfoBox.IsVisible);
			GUIInfoBox.Instance.BTN_Yes();
			Boot.RunUntilMainMenu();

			Assert.Equal("GUI-Frontend", Application.loadedLevelName);
			// Leaving ends the game; time runs again even though it was left from the paused menu.
			Assert.Null(GameInstance.Current);
			Assert.False(GUIPauseMenu.IsVisible);
			Assert.Equal(1f, Time.timeScale);
		}
	}
}
