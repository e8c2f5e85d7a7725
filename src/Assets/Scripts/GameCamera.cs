using System.Collections;
using UnityEngine;

/// <summary>
/// The camera of a battle (GameController.Camera): follows the selected creature, looks at points of interest and
/// frames performed actions through its CameraController; CameraEffects shakes it.
/// </summary>
[RequireComponent(typeof(Camera))]
public class GameCamera : MonoBehaviour
{
	public static GameCamera Current { get; private set; }

	public CameraController CameraController;

	public CameraEffects CameraEffects;

	private Coroutine _lookAtAndReturn;

	/// <summary>
	/// The creature the camera follows (null when it follows none).
	/// </summary>
	public CreatureInstance Target { get; private set; }

	public bool InputEnabled
	{
		get { return CameraController.InputEnabled; }
		set { CameraController.InputEnabled = value; }
	}

	public void SetTarget(CreatureInstance creature)
	{
		Target = creature;
		if (creature != null)
			CameraController.Target = creature.transform;
		else
			CameraController.LookAt(CameraController.Focus);
	}

	public void LookAt(Transform target)
	{
		Target = null;
		CameraController.LookAt(target.position);
	}

	public void LookAt(CreatureInstance creature)
	{
		LookAt(creature.transform);
	}

	public void LookAtAndReturn(Vector3 position)
	{
		LookAtAndReturn(position, 2f, 0f);
	}

	/// <summary>
	/// After delay seconds looks at the position for duration seconds, then returns to what the camera followed before.
	/// </summary>
	public void LookAtAndReturn(Vector3 position, float duration, float delay)
	{
		if (_lookAtAndReturn != null)
			StopCoroutine(_lookAtAndReturn);

		_lookAtAndReturn = StartCoroutine(LookAtAndReturnRoutine(position, duration, delay));
	}

	/// <summary>
	/// Frames an action being performed: the focus moves between the performer and the action's target.
	/// </summary>
	public void HandlePerformAction(ActionPerformData performData)
	{
		if (performData == null || performData.Creature == null)
			return;

		Vector3 from = performData.Creature.transform.position;
		Vector3 to = performData.OriginTarget != null ? performData.OriginTarget.transform.position : from;

		Target = null;
		CameraController.LookAt((from + to) * 0.5f);
	}

	public void Awake()
	{
		Current = this;

		if (CameraController == null)
			CameraController = this.GetOrAddComponent<CameraController>();

		if (CameraEffects == null)
			CameraEffects = this.GetOrAddComponent<CameraEffects>();
	}

	public void OnDestroy()
	{
		if (Current == this)
			Current = null;
	}

	private IEnumerator LookAtAndReturnRoutine(Vector3 position, float duration, float delay)
	{
		if (delay > 0f)
			yield return new WaitForSeconds(delay);

		CreatureInstance previousTarget = Target;
		Vector3 previousFocus = CameraController.Focus;

		Target = null;
		CameraController.LookAt(position);
		while (CameraController.IsPanning)
			yield return null;

		yield return new WaitForSeconds(duration);

		if (previousTarget != null)
			SetTarget(previousTarget);
		else
			CameraController.LookAt(previousFocus);

		_lookAtAndReturn = null;
	}
}
