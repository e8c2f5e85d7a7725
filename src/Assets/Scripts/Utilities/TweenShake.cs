/*
 * On Start, shakes this object's position with iTween by Amount on each axis for Time seconds,
 * after Delay.
 */
using UnityEngine;

public class TweenShake : MonoBehaviour
{
	public float Amount;
	public float Time;
	public float Delay;
	public bool IgnoreTimeScale;

	public void Start()
	{
		iTween.ShakePosition(gameObject, iTween.Hash(
			"amount", Vector3.one * Amount,
			"time", Time,
			"delay", Delay,
			"ignoretimescale", IgnoreTimeScale
		));
	}
}
