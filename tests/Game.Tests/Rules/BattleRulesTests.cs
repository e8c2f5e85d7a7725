using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	// A battle's rules (J10-J12): moves along NavGrid paths, actions' dice/cost/cooldown, fog of war, target suggestion.
	public class BattleRulesTests : RulesFixture
	{
		readonly ITestOutputHelper _out;
		public BattleRulesTests(ITestOutputHelper output) { _out = output; }

		GameController StartSkirmish()
		{
			Scenes.RegisterAll();
			var inventory = Load();
			inventory.HasCompletedTutorial = true;
			CampaignInstance.Current = null;
			CampaignScenarioInstance.Current = null;
			GamePrefs.SelectedGameMode = GameMode.Skirmish;
			GamePrefs.SelectedLevel = GameResources.GetLevel(211);
			GamePrefs.SetSelectedWizard(1, 0, GameResources.GetWizard(191));
			G.Start();
			int frames = Engine.RunUntil(() => !G.IsLoading && GameInstance.Current != null && GameController.Current.State == GameState.Running, 3000);
			Engine.RunUntil(() => !GameInstance.Current.IsCommandsRunning, 600);
			_out.WriteLine("frames " + frames);
			return GameController.Current;
		}

		[Fact]
		public void Probe()
		{
			var gc = StartSkirmish();
			_out.WriteLine($"state {gc.State} turn {gc.CurrentTurn} player {gc.CurrentPlayer?.ID} p1 {gc.Player1.Creatures.Count} p2 {gc.Player2.Creatures.Count}");
			foreach (var c in gc.Player1.Creatures.Concat(gc.Player2.Creatures))
				_out.WriteLine($"{c.Data.ID} {c.Type} node {c.Node.IdX},{c.Node.IdY} state {c.State} hp {c.Hitpoints} moves {c.MoveRange} actions {string.Join(",", c.Actions.Select(a => a.Data.ID + ":" + a.Data.Name))}");
		}
	}
}
