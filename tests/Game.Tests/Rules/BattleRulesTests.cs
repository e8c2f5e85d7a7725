using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// A battle's rules (J10-J12): moves along NavGrid paths, actions' dice/cost/cooldown, effects, fog of war, target suggestion.
	public class BattleRulesTests : RulesFixture
	{
		// A skirmish on the host's level with Tarien (his spells and his magic item Doombolt), run until it is running (player 1 to move).
		GameController StartSkirmish()
		{
			var inventory = Load();
			inventory.HasCompletedTutorial = true;
			inventory.AddWizard(133);
			var setup = new WizardSetup(inventory.GetWizard(133));
			inventory.SpellCards.Where(c => setup.Wizard.Actions.Contains(c.Action)).ToArray().CopyTo(setup.SpellCards, 0);
			setup.ItemCards[0] = inventory.MagicItemCards.First();
			setup.Save();
			CampaignInstance.Current = null;
			GamePrefs.SelectedGameMode = GameMode.Skirmish;
			GamePrefs.SelectedLevel = GameResources.GetLevel(211);
			GamePrefs.SetSelectedWizard(1, 0, setup);
			Game.Start();
			Engine.RunUntil(() => !Game.IsLoading && GameController.Current != null && GameController.Current.State == GameState.Running, 3000);
			Settle();
			return GameController.Current;
		}

		static void Settle() { Engine.RunUntil(() => !GameInstance.Current.IsCommandsRunning, 900); Engine.RunFrames(2); }

		static NavNode Node(int x, int y) { return LevelInstance.Current.NavGrid.GetNode(x, y); }

		// Player 1's wizard steps onto a trigger node of arena 1: the arena activates and its AI creatures spawn.
		static CreatureInstance EnterArena(GameController gc)
		{
			var wizard = gc.Player1.Creatures.Single();
			Assert.True(gc.Move(wizard, Node(1, 17)));
			Engine.RunUntil(() => Arena.IsActive && gc.Player2.Creatures.Count > 0, 900);
			Settle();
			return wizard;
		}

		// Walks the wizard to the node as a move order does; returns the nodes it reached, in order.
		static List<NavNode> Walk(GameController gc, CreatureInstance creature, NavNode node)
		{
			var reached = new List<NavNode>();
			System.Action<UnitInstance, NavNode, NavNode> onMoved = (u, from, to) => reached.Add(to);
			creature.MovedToNode += onMoved;
			Assert.True(gc.Move(creature, node));
			Settle();
			creature.MovedToNode -= onMoved;
			return reached;
		}

		static void AssertStepsAlong(NavNode start, List<NavNode> path, NavNode end, NavNode avoided)
		{
			Assert.Same(end, path.Last());
			Assert.DoesNotContain(avoided, path);
			for (int i = 0; i < path.Count; i++)
				Assert.Equal(1, path[i].DistanceTo(i == 0 ? start : path[i - 1]));
		}

		[Fact]
		public void MovesWalkTheGridPathAndTheFogFollowsTheViewersAndTheArena()
		{
			var gc = StartSkirmish();
			var wizard = gc.Player1.Creatures.Single();
			Assert.Same(Node(0, 17), wizard.Node);
			Assert.True(Node(0, 20).IsVisible(1) && Node(3, 17).IsVisible(1));
			Assert.False(Node(0, 21).IsExplored(1) || Node(0, 17).IsVisible(2));

			// Outside an arena: the walk goes around an obstacle node, step by step along the grid path.
			Node(0, 11).Type = NavNodeType.Obstacle;
			var path = wizard.GetMovePath(Node(0, 9));
			AssertStepsAlong(Node(0, 17), path, Node(0, 9), Node(0, 11));
			Assert.Equal(path, Walk(gc, wizard, Node(0, 9)));
			Assert.Same(Node(0, 9), wizard.Node);
			Assert.Equal(Node(0, 9).transform.position, wizard.transform.position);
			Assert.False(Arena.IsActive);
			// The sight went with the wizard; what it saw stays explored.
			Assert.True(Node(0, 6).IsVisible(1));
			Assert.True(Node(0, 20).IsExplored(1));
			Assert.False(Node(0, 20).IsVisible(1));

			// A trigger node activates the arena: only its nodes are seen now, by both players.
			Walk(gc, wizard, Node(1, 13));
			Engine.RunUntil(() => gc.Player2.Creatures.Count > 0 && !GameInstance.Current.IsCommandsRunning, 900);
			Assert.True(Arena.IsActive);
			Assert.True(Node(14, 24).IsVisible(1) && Node(14, 24).IsVisible(2));
			Assert.False(Node(0, 6).IsVisible(1));
			var enemy = gc.Player2.Creatures.First();

			// In the arena a move is refused onto a node outside it, onto an obstacle or an occupied node.
			Node(3, 13).Type = NavNodeType.Obstacle;
			foreach (var refused in new[] { Node(0, 13), Node(3, 13), enemy.Node })
				Assert.False(gc.Move(wizard, refused));
			Assert.False(wizard.HasMoved);
			path = wizard.GetMovePath(Node(4, 13));
			AssertStepsAlong(Node(1, 13), path, Node(4, 13), Node(3, 13));
			Assert.Equal(path, Walk(gc, wizard, Node(4, 13)));
			Assert.True(wizard.HasMoved);
		}

		[Fact]
		public void DoubledOrHalvedAttributeIsItsOwnAgainWhenTheEffectIsRemoved()
		{
			var gc = StartSkirmish();
			var wizard = gc.Player1.Creatures.Single();
			var effect = Object.Instantiate(Resources.Load<EffectActionAttribute>("Effects/ToughnessDown"));
			var args = new EffectActionArgs { Player = gc.Player2, Target = wizard.Node, ActionData = wizard.Actions.Single(a => a.Data.ID == 142).Data };
			int toughness = wizard.Toughness;
			foreach (var mod in new[] { EffectActionMod.Double, EffectActionMod.Half })
			{
				typeof(EffectActionAttribute).GetField("_mod", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(effect, mod);
				Assert.True(effect.Apply(args));
				Assert.NotEqual(toughness, wizard.Toughness);
				effect.Remove(args);
				Assert.Equal(toughness, wizard.Toughness);
			}
		}

		[Fact]
		public void ReplenishRefillsThePowerOnlyOfATargetItsActionMayHave()
		{
			var gc = StartSkirmish();
			var wizard = gc.Player1.Creatures.Single();
			var effect = ScriptableObject.CreateInstance<EffectActionReplenish>();
			var quench = wizard.Actions.Single(a => a.Data.ID == 142).Data; // targets enemies
			gc.Player1.SetPower(0);
			Assert.False(effect.Apply(new EffectActionArgs { Player = gc.Player1, Target = wizard.Node, ActionData = quench }));
			Assert.Equal(0, gc.Player1.Power);
			Assert.True(effect.Apply(new EffectActionArgs { Player = gc.Player2, Target = wizard.Node, ActionData = quench }));
			Assert.Equal(gc.Player1.MaxPower, gc.Player1.Power);
		}

		[Fact]
		public void SaveFromBeforeTheStatsIsSavedAgainAndASaveWithAnArenaLessLoadsWithoutIt()
		{
			var gc = StartSkirmish();
			var io = new IOGameInstance(GameInstance.Current);
			// Format 2, of this battle's data with nothing on the board: no stats after the header, empty lists.
			var old = new IOGameInstance(new BinaryReader(new MemoryStream(Bytes(w =>
			{
				w.Write((ushort)2);
				io.Data.Write(w);
				w.Write(io.State); w.Write(io.NextInstanceID); w.Write(io.CurrentTurn); w.Write(io.CurrentPlayerID); w.Write(io.CurrentWindDirection);
				w.Write(0);
				w.Write(new byte[12]);
			}))));
			Assert.Empty(new IOGameInstance(new BinaryReader(new MemoryStream(Bytes(new IOGameInstance(old).Write)))).Stats.PlayersStats);

			io.Arenas.RemoveAt(0);
			Assert.True(gc.Init(io));
			Assert.Equal(io.Arenas.Select(a => a.ID), GameInstance.Current.Arenas.Select(a => (byte)a.ID));
		}

		static byte[] Bytes(System.Action<BinaryWriter> write)
		{
			var stream = new MemoryStream();
			write(new BinaryWriter(stream));
			return stream.ToArray();
		}

		[Fact]
		public void SuggestedTargetIsTheNearestWeakestAndActionsPayRollAndCoolDown()
		{
			var gc = StartSkirmish();
			var wizard = EnterArena(gc);
			wizard.MoveInstant(Node(9, 17)); // within reach of the arena's creatures
			var quench = wizard.Actions.Single(a => a.Data.ID == 142);
			gc.SelectedCreature = wizard;
			gc.SelectedAction = quench;

			// The nearest creature it can target, the weakest of those at the same distance.
			var targets = quench.GetTargetNodes().Where(n => n.Creature != null).ToList();
			int nearest = targets.Min(n => n.DistanceTo(wizard.Node));
			var expected = targets.Where(n => n.DistanceTo(wizard.Node) == nearest).OrderBy(n => n.Creature.Hitpoints).First();
			Assert.Same(expected, gc.SelectedActionNode);
			var other = targets.First(n => n != expected);
			gc.SuggestTarget(other);
			Assert.Same(other, gc.SelectedActionNode);
			gc.SuggestTarget(Node(1, 24)); // out of reach: the target stays
			Assert.Same(other, gc.SelectedActionNode);

			// A roll of 1 fumbles: the cost (the magic item's cost mod included) is paid, nothing is hit, the cooldown runs.
			var target = expected.Creature;
			int power = gc.Player1.Power, hitpoints = target.Hitpoints;
			var doombolt = wizard.MagicItems.Single();
			Dice.NextD6Roll = () => 1;
			Assert.True(gc.PerformAction(wizard, doombolt, wizard.Node, target.Node));
			Settle();
			Assert.Equal(power - doombolt.Data.Cost - ((MagicItemCard)doombolt.Card).CostMod, gc.Player1.Power);
			Assert.Equal(hitpoints, target.Hitpoints);
			Assert.Equal(ActionState.Cooldown, doombolt.State);
			Assert.Equal(2 * doombolt.Data.CooldownTime, doombolt.ReadyInTurns);
			Assert.False(gc.PerformAction(wizard, doombolt, wizard.Node, target.Node));
		}
	}
}
