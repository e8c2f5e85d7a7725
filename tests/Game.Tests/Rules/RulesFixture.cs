using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>Each rules test starts on a fresh engine and save folder, behind the licence check (Game.Init done).</summary>
	public abstract class RulesFixture : IDisposable
	{
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));

		protected RulesFixture()
		{
			Engine.Reset();
			Application.persistentDataPath = Folder;
			G.Init(true);
			Engine.RunFrames(2);
		}

		/// <summary>Game.Load as SplashScreen calls it, without starting the menu or tutorial; runs frames until it is done.</summary>
		protected static PlayerInventory Load()
		{
			G.Load(false);
			Engine.RunUntil(() => !G.IsLoading, 300);
			Engine.RunFrames(3);
			return G.Inventory;
		}

		/// <summary>Game.Save, run until the file is written.</summary>
		protected static void Save()
		{
			bool done = false;
			G.Save(e => done = true);
			Engine.RunUntil(() => done, 300);
		}

		public virtual void Dispose()
		{
			Engine.Reset();
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}

	/// <summary>The game's static Game class: the test namespace Game.Tests hides its name, so it is reached by reflection.</summary>
	public static class G
	{
		static readonly Type T = typeof(PlayerInventory).Assembly.GetType("Game", true);

		static object Call(string name, params object[] args)
		{
			var m = T.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Array.ConvertAll(args, a => a.GetType()), null);
			try { return m.Invoke(null, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		static object Get(string name) { return T.GetProperty(name, BindingFlags.Public | BindingFlags.Static).GetValue(null); }

		public static void Init(bool immediate) { Call("Init", immediate); }
		public static void Load(bool startGame) { Call("Load", startGame, false); }
		public static void Save(Action<CloudDocumentError> callback) { Call("Save", callback); }
		public static void Start() { Call("Start"); }
		public static bool IsLoading { get { return (bool)Get("IsLoading"); } }
		public static PlayerInventory Inventory { get { return (PlayerInventory)Get("Inventory"); } }
		public static System.Collections.Generic.List<CampaignInstance> Campaigns { get { return (System.Collections.Generic.List<CampaignInstance>)Get("Campaigns"); } }
	}
}
