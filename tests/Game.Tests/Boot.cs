using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace GameTests
{
	/// <summary>
	/// Behind the licence check: the host's scenes and the engine's frame loop, then what SplashScreen calls
	/// once the check has passed (Game.Init, Game.Load). The game's statics live for the whole test run, as
	/// they do for one run of the game; each test starts from a clean scene and a fresh save folder.
	/// </summary>
	static class Boot
	{
		/// <summary>
		/// Each call gives a new folder under the temp path, named with a GUID in its dash-free
		/// form, so one test never finds another's save; it is created here so the first write into
		/// it cannot fail for want of a directory.
		/// </summary>
		public static string FreshSaveFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>Behind the licence check: a clean engine, a fresh save folder, the scenes of the host.</summary>
		public static string BehindTheCheck()
		{
			// The reset comes first; the save path and scenes are then set on the clean engine.
			Engine.Reset();
			// The reset drops the loaded assets: the game's lists of them go too (what Game.Init does once per run).
			GameResources.UnloadUnusedAssets();
			var folder = FreshSaveFolder();
			// Pointing the data path at the new folder means every test starts with no save file
			// and no setup files.
			Application.persistentDataPath = folder;
			Scenes.RegisterAll();
			return folder;
		}

		/// <summary>
		/// Boot.BehindTheCheck, then Game.Init; fails if Game.IsInitialized is not set within the
		/// limit of 600 given to RunUntil.
		/// </summary>
		public static string Fresh()
		{
			var folder = BehindTheCheck();
			Game.Init(true);
			Engine.RunUntil(() => Game.IsInitialized, 600);
			return folder;
		}

		/// <summary>A new player: Game.Load creates the save and starts the tutorial.</summary>
		public static void NewGame()
		{
			Fresh();
			Game.Load(true, false);
			// All three must hold: the tutorial alone being active is not enough for a test to
			// touch GameInstance or GameController.
			Engine.RunUntil(() => Tutorial.IsActive && GameInstance.Current != null && GameController.Current != null, 3000);
		}

		/// <summary>A player past the tutorial: Game.Load opens the main menu ("GUI-Frontend").</summary>
		public static void MainMenu(Action<PlayerInventory> setup = null)
		{
			Fresh();
			var inventory = new PlayerInventory();
			inventory.LoadDefault();
			// Without this flag Game.Load would take the tutorial path of Boot.NewGame instead of
			// opening the main menu.
			inventory.HasCompletedTutorial = true;
			// The setup runs before the save is written, so Game.Load reads its changes as a
			// player's save.
			if (setup != null)
				setup(inventory);
			WriteSave(inventory);
			Game.Load(true, false);
			RunUntilMainMenu();
		}

		/// <summary>Runs until the main menu is open and its routine is done (loot removed, game saved).</summary>
		public static void RunUntilMainMenu()
		{
			Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<GUIFrontend>() != null && !Game.IsLoading, 3000);
			// The menu exists before its routine has run; these frames let the loot removal and
			// the save finish before a test asserts on either.
			Engine.RunFrames(30);
		}

		/// <summary>Writes the inventory and its campaigns as the save; false if the file could not be written.</summary>
		public static bool WriteSave(PlayerInventory inventory)
		{
			// Every campaign the inventory holds is written as a new CampaignInstance.
			var campaigns = inventory.Campaigns.Select(c => new CampaignInstance(c)).ToList();
			return IOFile.Write(Game.SAVE_FILE, new IOSavegame(new Savegame(inventory, campaigns, null)));
		}

		/// <summary>The inventory as the save file holds it.</summary>
		public static PlayerInventory Saved
		{
			// Each get reads and parses the file again, so it shows what the game last wrote, not
			// its in-memory inventory.
			get { return new PlayerInventory(IOFile.Read<IOSavegame>(Game.SAVE_FILE).Inventory); }
		}

		public static T View<T>() where T : MonoBehaviour { return UnityEngine.Object.FindObjectOfType<T>(); }

		/// <summary>A tap on a tab of the main menu; runs until the view shown has started.</summary>
		public static T OpenTab<T>(string tab) where T : MonoBehaviour
		{
			// First throws when no toggle named "Toggle - " plus the tab exists. The ten frames
			// give the view shown time to start before it is looked up.
			UnityEngine.Object.FindObjectsOfType<UIToggle>().First(t => t.name == "Toggle - " + tab).value = true;
			Engine.RunFrames(10);
			return View<T>();
		}

		/// <summary>
		/// A tap on an object as NGUI delivers it, only on one that is shown and whose collider is on: its toggle, when
		/// enabled, flips (a radio toggle only turns on) and runs its onChange; its button, when enabled, runs its onClick.
		/// </summary>
		public static void Click(Component tapped)
		{
			var go = tapped.gameObject;
			Assert.True(go.activeInHierarchy, go.name + " is not shown");
			var collider = go.GetComponent<Collider>();
			// A missing collider counts as tappable; only a disabled one refuses the tap.
			Assert.True(collider == null || collider.enabled, go.name + " is not tappable");
			var toggle = go.GetComponent<UIToggle>();
			var button = go.GetComponent<UIButton>();
			// Asserted before acting, so a tap that NGUI would not deliver fails the test instead
			// of quietly doing nothing.
			Assert.True(toggle != null && toggle.enabled || button != null && button.isEnabled, go.name + " has no enabled toggle or button");
			if (toggle != null && toggle.enabled)
				toggle.value = !toggle.value;
			if (button != null && button.isEnabled)
				button.OnClick();
			// The handlers' effects may run over the next frames; five are run before the caller
			// looks.
			Engine.RunFrames(5);
		}

		/// <summary>The shown button with the name under the object.</summary>
		public static UIButton Button(Component under, string name)
		{
			// Inactive buttons are not searched, so a hidden button with the name makes First
			// throw.
			return under.GetComponentsInChildren<UIButton>().First(b => b.name == name);
		}

		/// <summary>The text of the label with the name under the view.</summary>
		public static string Label(Component view, string field)
		{
			// Unlike Boot.Button, this includes inactive labels, so a label on a hidden panel can
			// still be read.
			return view.GetComponentsInChildren<UILabel>(true).First(l => l.name == field).text;
		}

		/// <summary>
		/// A campaign battle as a player starts it: the main menu, the first campaign's first scenario picked in
		/// the play view (its chapter toggle), BTN_Play; runs until the battle is running with player 1 to move
		/// (the win conditions shown, input enabled).
		/// </summary>
		public static void Battle(Action<PlayerInventory> setup = null)
		{
			MainMenu(setup);
			UnityEngine.Random.seed = 1; // the same dice and AI choices in every run
			if (GUIInfoBox.IsVisible)
			{
				// The menu's first-time artefacts message: Next, then Close, as the player would.
				GUIInfoBox.Instance.BTN_Ok();
				GUIInfoBox.Instance.BTN_No();
			}
			var playView = UnityEngine.Object.FindObjectOfType<GUIPlayView>();
			Engine.RunUntil(() => playView.IsStarted, 600);
			// The campaign with the lowest Data.ID, so the scenario picked does not depend on the
			// order of Game.Campaigns.
			var scenario = global::Game.Campaigns.OrderBy(c => c.Data.ID).First().Scenarios.First();
			Click(UnityEngine.Object.FindObjectsOfType<GUIChapterListItem>().First(i => i.Scenario == scenario));
			playView.BTN_Play();
			Engine.RunUntil(() => GameController.Current != null && GameController.Current.State == GameState.Running &&
				GameInstance.Current.CurrentPlayerID == 1 && GameController.Current.InputEnabled && !global::Game.IsLoading, 6000);
		}

		public static NavNode Node(int x, int y) { return NavGrid.Instance.GetNode(x, y); }

		/// <summary>The local player's one creature: the wizard.</summary>
		public static CreatureInstance Wizard { get { return MyCreatures.Single(); } }

		/// <summary>The creatures of the local player (player 1) in the running battle.</summary>
		public static System.Collections.Generic.List<CreatureInstance> MyCreatures
		{
			get { return GameInstance.Current.GetCreatures(GameInstance.Current.Player1); }
		}

		/// <summary>A tap on a node, as the tap recogniser hands it to GameController.OnTap; runs until the commands it started are done.</summary>
		public static void Tap(NavNode node)
		{
			// The position is the screen's middle, not the node's; the node comes only from
			// Selection.
			GameController.Current.OnTap(new TapGesture { Selection = node.gameObject, Position = Finger });
			Settle();
		}

		/// <summary>Where the finger is: the middle of the screen (the stand-in camera cannot project a node), clear of the HUD.</summary>
		public static Vector2 Finger
		{
			get { return new Vector2(Screen.width / 2f, Screen.height / 2f); }
		}

		/// <summary>Runs frames until the battle's command queue is empty.</summary>
		public static void Settle()
		{
			Engine.RunUntil(() => GameInstance.Current == null || !GameInstance.Current.IsCommandsRunning, 6000);
			// Two more frames after the queue empties, for work started by the last command's end.
			Engine.RunFrames(2);
		}
	}

	/// <summary>A test that fails when the game logged an exception on the way (the stand-in catches them in Update and coroutines).</summary>
	public abstract class LoggedTests : IDisposable
	{
		readonly StringWriter _console = new StringWriter();
		/// <summary>
		/// Kept so Dispose can put the real error stream back.
		/// </summary>
		readonly TextWriter _error = Console.Error;
		readonly ITestOutputHelper _out;

		protected LoggedTests(ITestOutputHelper output)
		{
			_out = output;
			// xUnit makes a new instance for each test and disposes it after, so the capture
			// covers exactly one test.
			Console.SetError(_console);
		}

		public void Dispose()
		{
			// Restored before the assertion, so a failing test does not leave the error stream
			// redirected for the next one.
			Console.SetError(_error);
			_out.WriteLine(_console.ToString());
			// Any line with "Exception: " in the captured output fails the test, whatever the test
			// itself asserted.
			Assert.DoesNotContain("Exception: ", _console.ToString());
		}
	}
}
