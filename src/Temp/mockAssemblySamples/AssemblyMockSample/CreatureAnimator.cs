using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Animation state of a creature's model (on the model prefab, driven by its CreatureInstance). States are played
// by name ("Move/Idle.Idle", "Die", "Spawn", an action's AnimationStateName); one-shot states run for their
// length in simulated time and then return to idle.
public class CreatureAnimator : MonoBehaviour
{
	public const string IDLE_STATE = "Move/Idle.Idle";
	public const string SPAWN_STATE = "Spawn";
	public const string DIE_STATE = "Die";
	public const string HEAL_STATE = "Heal";
	public const string HIT_STATE = "Hit";
	public const string BIND_STATE = "Bind";
	public const string DEFAULT_ACTION_STATE = "Attack";

	// Length of a one-shot animation, and the moment of an action animation at which the action takes effect.
	public const float ONE_SHOT_TIME = 1f;
	public const float ACTION_IMPACT_TIME = 0.5f;

	// Flight height above the ground and how fast the model climbs or sinks to it.
	public float FlyHeight = 1.5f;
	public float FlySpeed = 2f;

	// Movement speed over a move (0 = start, 0.5 = cruising, 1 = end).
	public AnimationCurve MovementSpeedCurve;

	private static readonly Dictionary<int, string> _stateNames = new Dictionary<int, string>();

	private CreatureInstance _creature;
	private string _stateName;
	private float _transitionEnd;
	private float _stateEnd;
	private float _targetFlyHeight;
	private float _flyHeight;

	// Values of CreatureAnimatorState by the name used in the nested form (CreatureAnimator.AnimationState.Idle).
	public static class AnimationState
	{
		public const CreatureAnimatorState Idle = CreatureAnimatorState.Idle;
	}

	public static int SpawnStateHash
	{
		get { return GetStateHash(SPAWN_STATE); }
	}

	public CreatureAnimatorState State
	{
		get; private set;
	}

	public bool IsInTransition
	{
		get { return Time.time < _transitionEnd; }
	}

	public float LookAtWeight
	{
		get; set;
	}

	public bool TriggerSoundFX
	{
		get; set;
	}

	public static int GetStateHash(string stateName)
	{
		// FNV-1a: a stable hash, remembered so the state can be played by its hash.
		int hash = unchecked((int)2166136261);
		foreach (char c in stateName)
		{
			hash = unchecked((hash ^ c) * 16777619);
		}
		_stateNames[hash] = stateName;
		return hash;
	}

	public void Play(string stateName)
	{
		_transitionEnd = 0f;
		SetState(stateName);
	}

	public void CrossFade(string stateName, float transitionDuration)
	{
		_transitionEnd = Time.time + Mathf.Max(0f, transitionDuration);
		SetState(stateName);
	}

	public void CrossFade(int stateHash, float transitionDuration)
	{
		string stateName;
		if (_stateNames.TryGetValue(stateHash, out stateName))
		{
			CrossFade(stateName, transitionDuration);
		}
	}

	public void SetFlyHeight(float height)
	{
		_targetFlyHeight = Mathf.Max(0f, height);
	}

	// Plays the action's animation; callback runs at its moment of impact.
	public IEnumerator AnimateAction(ActionPerformData performData, Action callback)
	{
		ActionData data = performData != null && performData.Action != null ? performData.Action.Data : null;
		string stateName = data != null && !string.IsNullOrEmpty(data.AnimationStateName) ? data.AnimationStateName : DEFAULT_ACTION_STATE;
		CrossFade(stateName, 0.1f);
		if (TriggerSoundFX && data != null && !string.IsNullOrEmpty(data.SFXId))
		{
			Audio.TriggerEvent(string.Format("sfx_spell_{0}", data.SFXId));
		}
		yield return new WaitForSeconds(ACTION_IMPACT_TIME);
		if (callback != null)
		{
			callback();
		}
		while (State == CreatureAnimatorState.Action && _stateName == stateName)
		{
			yield return null;
		}
	}

	public IEnumerator PlayBindAnimation(float transitionDuration)
	{
		CrossFade(BIND_STATE, transitionDuration);
		while (IsInTransition || (State == CreatureAnimatorState.Action && _stateName == BIND_STATE))
		{
			yield return null;
		}
	}

	private void SetState(string stateName)
	{
		_stateName = stateName;
		State = GetState(stateName);
		// One-shot states end after their length, the looping ones (idle/move, dead) stay.
		_stateEnd = (State == CreatureAnimatorState.Idle || State == CreatureAnimatorState.Die) ? 0f : Time.time + Mathf.Max(ONE_SHOT_TIME, _transitionEnd - Time.time);
	}

	private static CreatureAnimatorState GetState(string stateName)
	{
		if (stateName == DIE_STATE)
			return CreatureAnimatorState.Die;
		if (stateName == SPAWN_STATE)
			return CreatureAnimatorState.Spawn;
		if (stateName == HEAL_STATE)
			return CreatureAnimatorState.Heal;
		if (stateName.StartsWith("Move", StringComparison.Ordinal) || stateName.EndsWith("Idle", StringComparison.Ordinal))
			return CreatureAnimatorState.Idle;
		return CreatureAnimatorState.Action;
	}

	private void OnCreatureKilled(UnitInstance unit)
	{
		CrossFade(DIE_STATE, 0.1f);
	}

	private void OnCreatureHealed(CreatureInstance creature, int amount)
	{
		CrossFade(HEAL_STATE, 0.1f);
	}

	private void OnCreatureDamaged(CreatureInstance creature, int damage)
	{
		if (creature.Hitpoints > 0)
		{
			CrossFade(HIT_STATE, 0.1f);
		}
	}

	public void Awake()
	{
		TriggerSoundFX = true;
		_stateName = IDLE_STATE;
		State = CreatureAnimatorState.Idle;
		if (MovementSpeedCurve == null || MovementSpeedCurve.length == 0)
		{
			float speed = CreatureInstance.CHARACTER_MOVE_SPEED;
			MovementSpeedCurve = new AnimationCurve(new Keyframe(0f, speed * 0.5f), new Keyframe(0.5f, speed), new Keyframe(1f, speed * 0.5f));
		}
	}

	public void Start()
	{
		_creature = GetComponentInParent<CreatureInstance>();
		if (_creature != null)
		{
			_creature.Killed += OnCreatureKilled;
			_creature.Healed += OnCreatureHealed;
			_creature.Damaged += OnCreatureDamaged;
		}
	}

	public void Update()
	{
		if (_stateEnd > 0f && Time.time >= _stateEnd)
		{
			CrossFade(IDLE_STATE, 0.1f);
		}
		if (!Mathf.Approximately(_flyHeight, _targetFlyHeight))
		{
			float step = FlySpeed * Time.deltaTime;
			_flyHeight = Mathf.Abs(_targetFlyHeight - _flyHeight) <= step ? _targetFlyHeight : _flyHeight + Mathf.Sign(_targetFlyHeight - _flyHeight) * step;
			Vector3 position = transform.localPosition;
			position.y = _flyHeight;
			transform.localPosition = position;
		}
	}

	public void OnDestroy()
	{
		if (_creature != null)
		{
			_creature.Killed -= OnCreatureKilled;
			_creature.Healed -= OnCreatureHealed;
			_creature.Damaged -= OnCreatureDamaged;
		}
	}
}
