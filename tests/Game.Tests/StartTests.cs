using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		// The game's static class Game, hidden here by this namespace Game.Tests.
		static readonly System.Type TheGame = typeof(Savegame).Assembly.GetType("Game");

		static object Get(string property) { return TheGame.GetProperty(property).GetValue(null); }
		static void Call(string method, params object[] args) { TheGame.GetMethod(method).Invoke(null, args); }
		static PlayerInventory Inventory { get { return (PlayerInventory)Get("Inventory"); } }

		static string FreshSaveFolder()
		{
			var path = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>Behind the licence check: a clean engine, a fresh save folder, the scenes of the host.</summary>
		static string BehindTheCheck()
		{
			Engine.Reset();
			var folder = FreshSaveFolder();
			Application.persistentDataPath = folder;
			Scenes.RegisterAll();
			return folder;
		}

		[Fact]
		public void StartShowsTheLicenceRefusalAndQuitsOnOk()
		{
			Engine.Reset();
			var output = new StringWriter();
			var input = new StringReader("look\nGUI-InfoBox(Clone) BTN_Ok\nlook\n");

			Program.Run(new[] { FreshSaveFolder() }, input, output);

			var lines = output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
			Assert.Contains("label _titleLabel: " + Localization.Get("ANDROID_LVL_CHECK_FAIL_HEADER"), lines);
			Assert.Contains("object GUI-InfoBox(Clone): BTN_Ok BTN_Yes BTN_No BTN_Close", lines);
			Assert.Equal("quit", lines.Last(l => l.Length > 0));
			Assert.Equal(1, lines.Count(l => l.StartsWith("object ")));
			Assert.True(Engine.QuitRequested);
			Assert.False(GUIInfoBox.IsVisible);
			Assert.Equal(Scenes.First, Application.loadedLevelName);
			Assert.NotEqual(AndroidCheckLVL.LVLResponse.Licensed, AndroidCheckLVL.Instance.Response);
			Assert.False(Tutorial.IsActive);
		}

		[Fact]
		public void StartWithoutOkRunsUntilTheEndOfInput()
		{
			Engine.Reset();
			var output = new StringWriter();

			Program.Run(new[] { FreshSaveFolder() }, new StringReader("Splash Start\nGUI-InfoBox(Clone) BTN_Nothing\n"), output);

			Assert.Contains("? expected 'look' or 'OBJECT BTN_Handler'", output.ToString());
			Assert.Contains("? no active object 'GUI-InfoBox(Clone)' with BTN_Nothing", output.ToString());
			Assert.EndsWith("end of input", output.ToString().TrimEnd());
			Assert.False(Engine.QuitRequested);
			Assert.True(GUIInfoBox.IsVisible);
		}

		[Fact]
		public void NewSaveStartsTheTutorial()
		{
			BehindTheCheck();

			Call("Init", true);
			Call("Load", true, false);
			Engine.RunUntil(() => Tutorial.IsActive && GameInstance.Current != null && GameController.Current != null, 3000);

			Assert.True((bool)Get("IsInitialized"));
			Assert.True(Tutorial.IsActive);
			Assert.False(Inventory.HasCompletedTutorial);
			Assert.NotNull(Inventory.GetWizard(133));
			Assert.Equal(GameMode.Tutorial, GameInstance.Current.GameMode);
			Assert.Equal(GameResources.GetLevel(197).SceneName, Application.loadedLevelName);
			Assert.Same(GameResources.GetLevel(197), LevelInstance.Current.Data);
			Assert.True(IOFile.Exists("game.save"));
		}

		[Fact]
		public void SaveWithTheTutorialDoneOpensTheMainMenu()
		{
			BehindTheCheck();
			var inventory = new PlayerInventory();
			inventory.LoadDefault();
			inventory.HasCompletedTutorial = true;
			var campaigns = inventory.Campaigns.Select(c => new CampaignInstance(c)).ToList();
			Assert.True(IOFile.Write("game.save", new IOSavegame(new Savegame(inventory, campaigns, null))));

			Call("Init", true);
			Call("Load", true, false);
			Engine.RunUntil(() => Object.FindObjectOfType<GUIFrontend>() != null && !(bool)Get("IsLoading"), 3000);
			Engine.RunFrames(30);

			Assert.Equal("GUI-Frontend", Application.loadedLevelName);
			Assert.NotNull(Object.FindObjectOfType<GUIFrontend>());
			Assert.NotNull(Object.FindObjectOfType<GUIPlayView>());
			Assert.False(Tutorial.IsActive);
			Assert.Null(GameInstance.Current);
			Assert.True(Inventory.HasCompletedTutorial);
			Assert.Equal(new[] { 195, 196 }, ((System.Collections.Generic.List<CampaignInstance>)Get("Campaigns")).Select(c => c.Data.ID).OrderBy(id => id));
		}
	}
}
