// Stand-in for SpringPosition (NGUI): springs the object to a local target position, then disables itself.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;
	public bool ignoreTimeScale;
	/// <summary>NGUI refreshes the scroll bars of the parent scroll view; this stand-in draws no scroll bars.</summary>
	public bool updateScrollView;

	float mThreshold;

	void Update()
	{
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		Vector3 pos = transform.localPosition;
		if (mThreshold == 0f) mThreshold = Vector3.Distance(pos, target) * 0.03f;
		pos = Vector3.Lerp(pos, target, SpringLerp(strength, delta));
		if (Vector3.Distance(pos, target) <= mThreshold)
		{
			transform.localPosition = target;
			enabled = false;
		}
		else transform.localPosition = pos;
	}

	/// <summary>Share of the remaining distance a spring of this strength covers in deltaTime seconds.</summary>
	public static float SpringLerp(float strength, float deltaTime)
	{
		deltaTime = Mathf.Min(deltaTime, 1f);
		return 1f - Mathf.Pow(1f - Mathf.Min(0.001f * strength, 1f), deltaTime * 1000f);
	}

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.mThreshold = 0f;
		sp.enabled = true;
		return sp;
	}
}
