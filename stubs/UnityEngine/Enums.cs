// Stand-in for Unity's small enums (Unity engine).
namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
	public enum Space { World, Self }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum KeyCode { None = 0, Escape = 27, F9 = 290, Mouse0 = 323 }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
}
