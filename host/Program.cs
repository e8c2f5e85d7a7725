using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start, as the engine runs the game: persistentDataPath, the scene builders, the first scene, then frames.
/// Input between frames: "OBJECT HANDLER" calls the public BTN_ handler of the active object OBJECT (a click on its
/// button); "look" prints the active labels and the active objects with BTN_ handlers. Nothing else reaches the game.
/// </summary>
public static class Program
{
	/// <summary>Frames run before each input line (5 simulated seconds) so the game settles.</summary>
	public const int SettleFrames = 150;

	public static int Main(string[] args)
	{
		return Run(args, Console.In, Console.Out);
	}

	public static int Run(string[] args, TextReader input, TextWriter output)
	{
		Application.persistentDataPath = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "save");
		Scenes.RegisterAll();
		Application.LoadLevel(Scenes.First);
		while (true)
		{
			for (int i = 0; i < SettleFrames && !Engine.QuitRequested; i++)
				Engine.Step();
			if (Engine.QuitRequested)
				break;
			string line = input.ReadLine();
			if (line == null)
				break;
			Handle(line.Trim(), output);
		}
		Engine.Step();
		output.WriteLine(Engine.QuitRequested ? "quit" : "end of input");
		return 0;
	}

	static void Handle(string line, TextWriter output)
	{
		if (line.Length == 0)
			return;
		if (line == "look")
		{
			Look(output);
			return;
		}
		int space = line.LastIndexOf(' ');
		string objectName = space > 0 ? line.Substring(0, space).Trim() : line;
		string handler = space > 0 ? line.Substring(space + 1) : string.Empty;
		if (!handler.StartsWith("BTN_"))
		{
			output.WriteLine("? expected 'look' or 'OBJECT BTN_Handler'");
			return;
		}
		foreach (var behaviour in Active<MonoBehaviour>().Where(b => b.gameObject.name == objectName))
		{
			var method = Handlers(behaviour).FirstOrDefault(m => m.Name == handler);
			if (method == null)
				continue;
			UIButton.current = behaviour.GetComponent<UIButton>();
			try { method.Invoke(behaviour, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			finally { UIButton.current = null; }
			return;
		}
		output.WriteLine("? no active object '" + objectName + "' with " + handler);
	}

	static void Look(TextWriter output)
	{
		foreach (var label in Active<UILabel>())
			if (!string.IsNullOrEmpty(label.text))
				output.WriteLine("label " + label.name + ": " + label.text);
		foreach (var go in Active<MonoBehaviour>().Select(b => b.gameObject).Distinct())
		{
			var names = go.GetComponents<MonoBehaviour>().SelectMany(Handlers).Select(m => m.Name).Distinct().ToArray();
			if (names.Length > 0)
				output.WriteLine("object " + go.name + ": " + string.Join(" ", names));
		}
	}

	static T[] Active<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy).ToArray();
	}

	static MethodInfo[] Handlers(MonoBehaviour behaviour)
	{
		return behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
			.Where(m => m.Name.StartsWith("BTN_") && m.GetParameters().Length == 0).ToArray();
	}
}
