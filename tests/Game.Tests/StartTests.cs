using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	public class StartTests
	{
		[Fact]
		public void StartShowsTheLicenceRefusalAndQuitsOnOk()
		{
			Engine.Reset();
			var output = new StringWriter();
			var input = new StringReader("look\nGUI-InfoBox(Clone) BTN_Ok\nlook\n");

			Program.Run(new[] { Boot.FreshSaveFolder() }, input, output);

			var lines = output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
			Assert.Contains("label _titleLabel: " + Localization.Get("ANDROID_LVL_CHECK_FAIL_HEADER"), lines);
			Assert.Contains("object GUI-InfoBox(Clone): BTN_Ok BTN_Yes BTN_No BTN_Close", lines);
			Assert.Equal("quit", lines.Last(l => l.Length > 0));
			Assert.Equal(1, lines.Count(l => l.StartsWith("object ")));
			Assert.True(Engine.QuitRequested);
			Assert.False(GUIInfoBox.IsVisible);
			Assert.Equal(Scenes.First, Application.loadedLevelName);
			Assert.False(Tutorial.IsActive);
		}

		[Fact]
		public void NewSaveStartsTheTutorial()
		{
			Boot.BehindTheCheck();

			Game.Init(true);
			Game.Load(true, false);
			// The tutorial's first step waits for the player's tap once its battle is set up.
			// (Tutorial.IsInitialized is static: it is checked with the battle this test starts.)
			Engine.RunUntil(() => GameInstance.Current != null && Arena.IsActive && GameController.Current.Player2.Creatures.Count == 6 && Tutorial.IsInitialized, 3000);

			Assert.True(Game.IsInitialized);
			Assert.True(Tutorial.IsActive);
			Assert.False(Game.Inventory.HasCompletedTutorial);
			Assert.NotNull(Game.Inventory.GetWizard(133));
			Assert.Equal(GameMode.Tutorial, GameInstance.Current.GameMode);
			Assert.Equal(GameResources.GetLevel(197).SceneName, Application.loadedLevelName);
			Assert.Equal(197, LevelInstance.Current.Data.ID);
			Assert.Equal(GameState.Running, GameInstance.Current.State);
			Assert.Equal(Arena.ArenaState.Active, LevelInstance.Current.Arenas.Single(a => a.ID == 1).State);
			Assert.Equal(new[] { 43, 44 }, GameController.Current.Player1.Creatures.Select(c => c.SpawnID).OrderBy(id => id));
			Assert.Equal(new[] { 133, 191 }, GameController.Current.Player1.Creatures.Select(c => c.Data.ID).OrderBy(id => id));
			Assert.Equal(Enumerable.Range(45, 6), GameController.Current.Player2.Creatures.Select(c => c.SpawnID).OrderBy(id => id));
			Assert.NotNull(GameController.Current.GUI);
			Assert.True(IOFile.Exists(Game.SAVE_FILE));
		}

		[Fact]
		public void SaveWithTheTutorialDoneOpensTheMainMenu()
		{
			Boot.BehindTheCheck();
			var inventory = new PlayerInventory();
			inventory.LoadDefault();
			inventory.HasCompletedTutorial = true;
			Assert.True(Boot.WriteSave(inventory));

			Game.Init(true);
			Game.Load(true, false);
			Boot.RunUntilMainMenu();

			Assert.Equal("GUI-Frontend", Application.loadedLevelName);
			Assert.NotNull(Object.FindObjectOfType<GUIFrontend>());
			Assert.NotNull(Object.FindObjectOfType<GUIPlayView>());
			// The play view lists the scenarios of the owned campaigns.
			var listed = Object.FindObjectsOfType<GUIChapterListItem>().Where(c => c.gameObject.activeInHierarchy).Select(c => c.Scenario);
			Assert.Equal(Game.Campaigns.SelectMany(c => c.Scenarios), listed);
			Assert.False(Tutorial.IsActive);
			Assert.Null(GameInstance.Current);
			Assert.True(Game.Inventory.HasCompletedTutorial);
			Assert.Equal(new[] { 195, 196 }, Game.Campaigns.Select(c => c.Data.ID).OrderBy(id => id));
		}
	}
}
