// Stand-in for UnityEngine.Animator and AnimationCurve (Unity engine): the animator keeps its parameters and state; curves evaluate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> _params = new Dictionary<string, object>();
		string _state = "";
		float _stateStart;

		public void SetFloat(string name, float value) { _params[name] = value; }
		public float GetFloat(string name) { return _params.TryGetValue(name, out var v) && v is float f ? f : 0f; }
		public void Play(string stateName) { _state = stateName; _stateStart = Time.time; }

		/// <summary>The state last played (no controller asset: nothing plays by itself); normalizedTime counts seconds since then.</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(_state, Time.time - _stateStart);
		}
	}

	public struct AnimatorStateInfo
	{
		readonly string _name;
		public float normalizedTime { get; }
		internal AnimatorStateInfo(string name, float time) { _name = name; normalizedTime = time; }
		public bool IsName(string name) { return _name == name || (_name != "" && name.EndsWith("." + _name)); }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public int length { get { return keys.Length; } }

		/// <summary>Piecewise cubic Hermite through the keys, clamped at the ends.</summary>
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			var last = keys[keys.Length - 1];
			if (time >= last.time) return last.value;
			int i = 1;
			while (keys[i].time < time) i++;
			Keyframe a = keys[i - 1], b = keys[i];
			float dt = b.time - a.time, t = dt > 0 ? (time - a.time) / dt : 0f;
			float t2 = t * t, t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}
	}
}
