// Stand-in for UnityEngine.Application, Time, Debug, Screen, SystemInfo, Handheld (Unity engine): the player's environment.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string _persistentDataPath = Path.Combine(AppContext.BaseDirectory, "save");

		/// <summary>A folder the host sets (created on first use).</summary>
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(_persistentDataPath); return _persistentDataPath; }
			set { _persistentDataPath = value; }
		}
		public static string dataPath { get; } = AppContext.BaseDirectory;
		/// <summary>
		/// Always true here; in Unity this is false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		/// <summary>The last scene loaded alone (not additively).</summary>
		public static string loadedLevelName { get; internal set; } = "";

		public static void LoadLevel(string name) { Engine.LoadLevel(name, false); }
		public static void LoadLevelAdditive(string name) { Engine.LoadLevel(name, true); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.Pending(new AsyncOperation { Completion = () => Engine.LoadLevel(name, false) }); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.Pending(new AsyncOperation { Completion = () => Engine.LoadLevel(name, true) }); }
		public static void Quit() { Engine.RequestQuit(); }
		/// <summary>Nothing is rendered, so no picture is written.</summary>
		public static void CaptureScreenshot(string filename, int superSize = 0) { }
	}

	public static class Time
	{
		/// <summary>Scaled game time at the start of this frame.</summary>
		public static float time { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get { return Engine.FrameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
		/// <summary>Simulated too: unscaled frames times FrameTime.</summary>
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance() { time += deltaTime; realtimeSinceStartup += Engine.FrameTime; frameCount++; }
		internal static void Reset() { time = 0f; timeScale = 1f; realtimeSinceStartup = 0f; frameCount = 0; }
	}

	public static class Debug
	{
		/// <summary>
		/// Always true here; in Unity it follows whether the build is a development build.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		/// <summary>
		/// The context object is ignored here, unlike Unity.
		/// </summary>
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + Line(exception)); }

		static string Line(Exception e)
		{
			var frames = new System.Diagnostics.StackTrace(e, true).GetFrames();
			var frame = Array.Find(frames, f => f.GetMethod()?.DeclaringType?.Assembly != typeof(object).Assembly) ?? (frames.Length > 0 ? frames[0] : null);
			var m = frame?.GetMethod();
			string at = m == null ? "" : " at " + m.DeclaringType?.Name + "." + m.Name + (frame.GetFileName() == null ? "" : " (" + Path.GetFileName(frame.GetFileName()) + ":" + frame.GetFileLineNumber() + ")");
			return e.GetType().Name + ": " + e.Message.Replace('\n', ' ') + at;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1280 by 720 here; Unity reports the real screen or window size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed name here, not the device's model as in Unity.
		/// </summary>
		public static string deviceModel { get { return "Stand-in PC"; } }
	}

	/// <summary>No spinner is drawn.</summary>
	public static class Handheld
	{
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
	}
}
