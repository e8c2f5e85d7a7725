// Stand-in for UnityEngine.Input (Unity engine): no device; keys pressed through the stand-in's own Input.Press.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// No keyboard, mouse or axes (GetAxis 0, GetButton false). The stand-in's own <c>Input.Press(key)</c> (not Unity's) presses a
	/// key (default Mouse0, a tap) for one frame: during the next <c>Engine.Step</c> it is held (anyKey, GetKeyDown), during the
	/// step after that it is released (GetKeyUp).
	/// </summary>
	public static class Input
	{
		static HashSet<KeyCode> _queued = new HashSet<KeyCode>(), _held = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();

		public static void Press(KeyCode key = KeyCode.Mouse0) { _queued.Add(key); }

		internal static void Clear() { _queued.Clear(); _held.Clear(); _up.Clear(); }

		internal static void NextFrame()
		{
			_up = _held;
			_held = _queued;
			_queued = new HashSet<KeyCode>();
		}

		public static bool anyKey { get { return _held.Count > 0; } }
		public static bool GetKeyDown(KeyCode key) { return _held.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
		public static bool GetButton(string buttonName) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
	}
}
