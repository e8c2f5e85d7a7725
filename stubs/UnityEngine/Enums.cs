// Stand-in for Unity's small enums (Unity engine).
namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1 }
	public enum Space { World, Self }
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum TextureWrapMode { Repeat, Clamp }
	/// <summary>
	/// Only four of Unity's key codes exist here.
	/// </summary>
	public enum KeyCode { None = 0, Escape = 27, F9 = 290, Mouse0 = 323 }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
}
