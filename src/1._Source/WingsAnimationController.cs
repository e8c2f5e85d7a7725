using UnityEngine;

/// <summary>
/// Simple wings animation controller, passes the creature's current speed to the animator when it starts or stops moving.
/// </summary>
[RequireComponent(typeof(Animator))]
public class WingsAnimationController : MonoBehaviour
{
	private CreatureInstance _creature;
	private Animator _animator;
	/// <summary>
	/// Set by the movement events and cleared once the speed is passed on. The animator is updated
	/// only on frames after a start or stop.
	/// </summary>
	private bool _update;

	public void Start()
	{
		_animator = GetComponent<Animator>();
		_creature = GetComponentInParent<CreatureInstance>();

		if (_creature == null)
		{
			// Removes only this component when no CreatureInstance is in the parents.
			Destroy(this);
			return;
		}

		_creature.MovementStarted += unitInstance => _update = true;
		_creature.MovementStopped += unitInstance => _update = true;
		// After the creature is killed, the animator stays disabled.
		_creature.Killed += unitInstance => _animator.enabled = false;

		_update = false;
	}

	public void Update()
	{
		if (!_update)
		{
			return;
		}

		_animator.SetFloat("CurrentSpeed", _creature.CurrentSpeed);
		_update = false;
	}
}
