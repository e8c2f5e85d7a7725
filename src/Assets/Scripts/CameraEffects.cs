using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Effects on the battle camera: a shake, an offset the CameraController adds to the camera position.
/// </summary>
public class CameraEffects : MonoBehaviour
{
	private Coroutine _shake;

	public Vector3 ShakeOffset { get; private set; }

	/// <summary>
	/// Shakes the camera for duration seconds by up to strength units, fading out when fade is set; onDone runs at the end.
	/// </summary>
	public void Shake(float duration, float strength, Action onDone, bool fade)
	{
		if (_shake != null)
			StopCoroutine(_shake);

		_shake = StartCoroutine(ShakeRoutine(duration, strength, onDone, fade));
	}

	private IEnumerator ShakeRoutine(float duration, float strength, Action onDone, bool fade)
	{
		float start = Time.time;
		while (Time.time - start < duration)
		{
			float amount = fade ? strength * (1f - (Time.time - start) / duration) : strength;
			ShakeOffset = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * amount;
			yield return null;
		}

		ShakeOffset = Vector3.zero;
		_shake = null;

		if (onDone != null)
			onDone();
	}
}
