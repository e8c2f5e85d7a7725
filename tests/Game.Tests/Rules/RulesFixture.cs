using System;
using System.IO;
using UnityEngine;

namespace GameTests
{
	/// <summary>Each rules test starts on a fresh engine and save folder, behind the licence check (Game.Init done).</summary>
	public abstract class RulesFixture : IDisposable
	{
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));

		protected RulesFixture()
		{
			Engine.Reset();
			GameResources.UnloadUnusedAssets(); // the reset drops the loaded assets: the game's lists of them go too
			Application.persistentDataPath = Folder;
			Scenes.RegisterAll();
			Application.LoadLevel("GUI-Blank"); // Engine.Reset keeps loadedLevelName: nothing of the last test's level is loaded
			CampaignScenarioInstance.Current = null; // as at a start: no scenario picked yet
			Game.Init(true);
			Engine.RunFrames(2);
		}

		/// <summary>Game.Load as SplashScreen calls it, without starting the menu or tutorial; runs frames until it is done.</summary>
		protected static PlayerInventory Load()
		{
			Game.Load(false);
			Engine.RunUntil(() => !Game.IsLoading, 300);
			Engine.RunFrames(3);
			return Game.Inventory;
		}

		/// <summary>Game.Save, run until the file is written.</summary>
		protected static void Save()
		{
			bool done = false;
			Game.Save(e => done = true);
			Engine.RunUntil(() => done, 300);
		}

		public void Dispose()
		{
			Dice.NextD6Roll = null;
			Engine.Reset();
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}
}
