using UnityEngine;

/// <summary>
/// The battle camera rig: orbits a focus point at a distance and a rotation around Y, looking down at a fixed pitch.
/// The focus follows Target, or moves to a point given by LookAt; the player pans, rotates and zooms (KeyBinding).
/// Every value eases towards its wanted value in (simulated) time.
/// </summary>
public class CameraController : MonoBehaviour
{
	public float MinDistance = 8f;
	public float MaxDistance = 20f;
	public float Pitch = 50f;

	public float PanSpeed = 10f;
	public float RotateSpeed = 90f;
	public float ZoomSpeed = 10f;

	// Fraction of the remaining way done per second.
	public float Smoothing = 5f;

	public bool InputEnabled = true;

	public float WantedDistance = 14f;
	public float WantedRotationY;

	private Vector3 _focus;
	private Vector3 _wantedFocus;
	private float _distance;
	private float _rotationY;
	private CameraEffects _effects;

	/// <summary>
	/// The transform the focus follows (null: stay at the last focus).
	/// </summary>
	public Transform Target { get; set; }

	/// <summary>
	/// Whether the focus is still moving towards its wanted point.
	/// </summary>
	public bool IsPanning
	{
		get { return (WantedFocus - _focus).sqrMagnitude > 0.01f; }
	}

	/// <summary>
	/// The point the camera looks at now.
	/// </summary>
	public Vector3 Focus
	{
		get { return _focus; }
	}

	private Vector3 WantedFocus
	{
		get { return Target != null ? Target.position : _wantedFocus; }
	}

	/// <summary>
	/// Stops following the target and moves the focus to the position.
	/// </summary>
	public void LookAt(Vector3 position)
	{
		Target = null;
		_wantedFocus = position;
	}

	public void Pan(Vector2 direction)
	{
		if (!InputEnabled)
			return;

		_wantedFocus = WantedFocus;
		Target = null;

		Quaternion yaw = Quaternion.Euler(0f, _rotationY, 0f);
		_wantedFocus += yaw * new Vector3(direction.x, 0f, direction.y) * PanSpeed * Time.deltaTime;
	}

	public void Rotate(float amount)
	{
		if (!InputEnabled)
			return;

		WantedRotationY += amount * RotateSpeed * Time.deltaTime;
	}

	public void Zoom(float amount)
	{
		if (!InputEnabled)
			return;

		WantedDistance = Mathf.Clamp(WantedDistance - amount * ZoomSpeed * Time.deltaTime, MinDistance, MaxDistance);
	}

	public void Awake()
	{
		_effects = GetComponent<CameraEffects>();
		_rotationY = WantedRotationY = transform.eulerAngles.y;
		_distance = WantedDistance = Mathf.Clamp(WantedDistance, MinDistance, MaxDistance);
		_focus = _wantedFocus = transform.position + transform.forward * _distance;
	}

	public void LateUpdate()
	{
		float t = Mathf.Clamp01(Smoothing * Time.deltaTime);

		WantedDistance = Mathf.Clamp(WantedDistance, MinDistance, MaxDistance);
		_focus = Vector3.Lerp(_focus, WantedFocus, t);
		if (!IsPanning)
			_focus = WantedFocus;

		_distance = Mathf.Lerp(_distance, WantedDistance, t);
		_rotationY += (Mathf.Repeat(WantedRotationY - _rotationY + 180f, 360f) - 180f) * t;

		Quaternion rotation = Quaternion.Euler(Pitch, _rotationY, 0f);
		transform.rotation = rotation;
		transform.position = _focus - rotation * Vector3.forward * _distance + (_effects != null ? _effects.ShakeOffset : Vector3.zero);
	}
}
