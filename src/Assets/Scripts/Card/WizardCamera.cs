/*
 * Moves the camera in front of the carousel model that matches player 1's selected wizard for this
 * Slot, and aims it at a point above that model. UpdateSlot works out the destination and the
 * look-at point, then two iTween value tweens send the in-between values back through
 * UpdateWantedPosition and UpdateWantedLookAt. LateUpdate applies those values every frame. Start
 * calls UpdateSlot once, and it can be called again to retarget.
 */
using UnityEngine;

/// <summary>
/// WizardCamera is a script attached to the wizard select panel to position the camera over one of the wizard creature models.
/// </summary>
[RequireComponent(typeof(Camera))]
public class WizardCamera : MonoBehaviour
{
	// SLOT
	public int Slot;

	public float Distance;
	public float CameraHeight;
	public float LookAtOffset;

	public float TweenTime = 0.5f;
	public iTween.EaseType EaseType;

	public Transform Target;

	public ObjectCarousel Carousel;


	// TWEEN TARGETS
	private Vector3 _wantedPosition;
	private Vector3 _wantedLookAt;

	public void UpdateWantedPosition(Vector3 value)
	{
		_wantedPosition = value;
	}

	public void UpdateWantedLookAt(Vector3 value)
	{
		_wantedLookAt = value;
	}

	public void UpdateSlot()
	{
		CreatureData wizard = GamePrefs.GetSelectedWizard(1, Slot);
		
		Target = Carousel.GetTransformByCreatureData(wizard);

		// Disabling the component when no model matches stops LateUpdate, and only a later
		// UpdateSlot that finds a target turns it back on.
		enabled = Target != null;

		if (Target == null)
		{
			return;
		}

		Vector3 forward = Target.forward.normalized;

		Vector3 cameraTargetPosition = Target.position + (forward * Distance) + (Vector3.up * CameraHeight);
		Vector3 cameraLookAtTarget = Target.position + (Vector3.up * LookAtOffset);

		// Each tween starts from the last wanted value, so retargeting glides from the current
		// pose; the first call starts from Vector3.zero.
		iTween.ValueTo(gameObject, iTween.Hash("from", _wantedPosition, "to", cameraTargetPosition, "time", TweenTime, "easetype", EaseType, "onupdate", "UpdateWantedPosition"));
		iTween.ValueTo(gameObject, iTween.Hash("from", _wantedLookAt, "to", cameraLookAtTarget, "time", TweenTime, "easetype", EaseType, "onupdate", "UpdateWantedLookAt"));
	}

	public void Start()
	{
		UpdateSlot();
	}

	public void LateUpdate()
	{
		if (Target == null)
		{
			return;
		}

		transform.position = _wantedPosition;
		transform.LookAt(_wantedLookAt);
	}
}
