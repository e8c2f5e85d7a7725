using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>Slips: mistakes in the game's own code that a job's run showed, mended in src/; each test runs the path that shows one.</summary>
	public class SlipTests
	{
		/// <summary>
		/// Kill-bonus gold was added at the kill and again at game over. The wizard kills the arena's last creature with its
		/// Fireball, then reaches the exit. The gold the battle pays must be the end screen's total (kill, first-kill and
		/// level bonuses) and the scenario's reward, no more.
		/// </summary>
		[Fact]
		public void KillBonusGoldIsPaidOnceForAWonBattle()
		{
			Boot.Battle();
			Random.seed = 1;
			var game = GameInstance.Current;
			var controller = GameController.Current;
			int gold = Game.Inventory.Gold;
			Boot.Tap(Boot.Node(1, 17));
			Engine.RunUntil(() => Arena.IsActive && Arena.Active.State == Arena.ArenaState.Active && !game.IsCommandsRunning, 3000);
			var harpy = game.Player2.ActiveCreatures.First(c => c.Data.ID == 68);
			foreach (var other in game.Player2.ActiveCreatures.Where(c => c != harpy).ToList())
				other.ApplyDamage(other.Hitpoints, DamageType.Other, true, true);
			Boot.Settle();

			// Out of range this turn: step towards the harpy and let the AI (the harpy flies at the wizard) play.
			var fireball = Boot.Wizard.Actions.Single(a => a.Data.ID == 26);
			controller.Move(Boot.Wizard, Boot.Wizard.MoveNodes.OrderBy(n => n.DistanceTo(harpy.Node)).First());
			Boot.Settle();
			controller.EndTurn();
			Engine.RunUntil(() => game.CurrentPlayerID == 1 && controller.InputEnabled && !game.IsCommandsRunning, 6000);
			var from = Boot.Wizard.MoveNodes.Concat(new[] { Boot.Wizard.Node }).First(n => fireball.GetTargetNodes(n).Contains(harpy.Node));
			Dice.NextD6Roll = () => 6;
			Assert.True(controller.PerformAction(Boot.Wizard, fireball, from, harpy.Node));
			Boot.Settle();
			Engine.RunUntil(() => !Arena.IsActive && Boot.Wizard.State != UnitState.PerformingAction, 600);
			Assert.True(Boot.Wizard.Stats.TotalKillBonusGold > 0);

			Boot.Tap(Boot.Node(15, 4));
			Engine.RunUntil(() => Object.FindObjectOfType<GUIGameEndedRoot>() != null, 3000);

			var stats = game.Winner.Stats;
			int reward = CampaignScenarioInstance.Current.Data.Reward.Items.Where(i => i.Type == RewardItemType.Gold).Sum(i => i.Amount);
			Assert.Same(game.Player1, game.Winner);
			Assert.Equal(gold + reward + stats.TotalGoldBonus, Game.Inventory.Gold);
		}
	}
}
