// Stand-in for UnityEngine.Random (Unity engine): System.Random with a settable seed.
namespace UnityEngine
{
	public static class Random
	{
		static int _seed = System.Environment.TickCount;
		static System.Random _rng = new System.Random(_seed);

		public static int seed { get { return _seed; } set { _seed = value; _rng = new System.Random(value); } }

		/// <summary>An int in [min, max); max itself when max &lt;= min.</summary>
		public static int Range(int min, int max) { return max <= min ? min : _rng.Next(min, max); }
		/// <summary>A float in [min, max], both ends included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * (float)(_rng.Next(0, 16777217) / 16777216.0); }
		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					float m = v.sqrMagnitude;
					if (m > 1e-6f && m <= 1f) return v / (float)System.Math.Sqrt(m);
				}
			}
		}
	}
}
