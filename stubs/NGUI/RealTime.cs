// Stand-in for RealTime (NGUI): time and frame delta that keep running while Time.timeScale is 0.
using UnityEngine;

public static class RealTime
{
	public static float time { get { return Time.realtimeSinceStartup; } }
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
