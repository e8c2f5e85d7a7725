using UnityEngine;

/// <summary>
/// A cubic Hermite spline through points. The tangent at a point is the chord of its neighbours scaled by the
/// smoothness (0: straight segments, 1: Catmull-Rom); Segments holds the length of the spline up to each point after
/// the first, so a position can be looked up by distance along it.
/// </summary>
public class HermiteSpline
{
	// Samples per segment used to measure its length.
	private const int LENGTH_SAMPLES = 16;

	public HermiteSpline(Vector3[] points, float smoothness)
	{
		Points = points;
		Tangents = new Vector3[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			Vector3 previous = points[Mathf.Max(i - 1, 0)];
			Vector3 next = points[Mathf.Min(i + 1, points.Length - 1)];
			float scale = (i == 0 || i == points.Length - 1) ? 1f : 0.5f;
			Tangents[i] = (next - previous) * scale * smoothness;
		}

		Segments = new float[Mathf.Max(points.Length - 1, 0)];
		float length = 0f;
		for (int i = 0; i < Segments.Length; i++)
		{
			Vector3 last = points[i];
			for (int s = 1; s <= LENGTH_SAMPLES; s++)
			{
				Vector3 p = Evaluate(points[i], Tangents[i], points[i + 1], Tangents[i + 1], (float)s / LENGTH_SAMPLES);
				length += Vector3.Distance(last, p);
				last = p;
			}
			Segments[i] = length;
		}
	}

	public Vector3[] Points { get; private set; }

	public Vector3[] Tangents { get; private set; }

	/// <summary>
	/// Segments[i] is the length of the spline from the first point to point i + 1.
	/// </summary>
	public float[] Segments { get; private set; }

	/// <summary>
	/// The point at t (0..1) of the segment from p1 (tangent t1) to p2 (tangent t2).
	/// </summary>
	public static Vector3 Evaluate(Vector3 p1, Vector3 t1, Vector3 p2, Vector3 t2, float t)
	{
		float t2p = t * t;
		float t3p = t2p * t;
		float h1 = 2f * t3p - 3f * t2p + 1f;
		float h2 = -2f * t3p + 3f * t2p;
		float h3 = t3p - 2f * t2p + t;
		float h4 = t3p - t2p;
		return h1 * p1 + h2 * p2 + h3 * t1 + h4 * t2;
	}

	/// <summary>
	/// The position at the distance along the spline (clamped to its ends) and the upright rotation facing along it.
	/// </summary>
	public void EvaluateDistance(float distance, out Vector3 position, out Quaternion rotation)
	{
		if (Segments.Length == 0)
		{
			position = Points.Length > 0 ? Points[0] : Vector3.zero;
			rotation = Quaternion.identity;
			return;
		}

		distance = Mathf.Clamp(distance, 0f, Segments[Segments.Length - 1]);
		int i = 0;
		while (i < Segments.Length - 1 && distance > Segments[i])
			i++;

		float start = i > 0 ? Segments[i - 1] : 0f;
		float length = Segments[i] - start;
		float t = length > 0f ? (distance - start) / length : 1f;

		position = Evaluate(Points[i], Tangents[i], Points[i + 1], Tangents[i + 1], t);

		Vector3 ahead = Evaluate(Points[i], Tangents[i], Points[i + 1], Tangents[i + 1], Mathf.Min(t + 0.01f, 1f)) - Evaluate(Points[i], Tangents[i], Points[i + 1], Tangents[i + 1], Mathf.Max(t - 0.01f, 0f));
		ahead = ahead.XZ();
		if (ahead.sqrMagnitude < 0.000001f)
			ahead = (Points[i + 1] - Points[i]).XZ();

		rotation = ahead.sqrMagnitude > 0.000001f ? Quaternion.LookRotation(ahead) : Quaternion.identity;
	}
}
