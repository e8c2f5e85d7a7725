/*
 * Binds one callback name to a list of AnimationEventAction effects and plays them as a coroutine.
 * OnAnimationEvent stops at once unless the name matches. Execute then walks the effects in list
 * order, skipping any whose required animator state does not match. ExecuteEventEffect waits out
 * each effect's delay and then carries it out. The effects run one after another: each delay and
 * property animation finishes before the next effect starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class AnimationCallbackEvent
{
	//--------------------------------------------------------------------------
	#region Members

	public string CallbackName;

	public List<AnimationEventAction> EventEffects;

	#endregion // Members



	//--------------------------------------------------------------------------
	#region Public

	public IEnumerator OnAnimationEvent(string callbackName, Animator animator)
	{
		if (CallbackName.Equals(callbackName) == false)
			yield break;

		// Stepping the inner enumerator by hand and yielding each Current passes its
		// WaitForSeconds and null waits up to the running coroutine.
		var e = Execute(animator);
		while (e.MoveNext())
			yield return e.Current;
	}

	#endregion // Public



	//--------------------------------------------------------------------------
	#region Protected

	private IEnumerator Execute(Animator animator)
	{
		foreach (var eventEffect in EventEffects)
		{
			if (eventEffect.MustMatchStateName == true)
			{
				if (string.IsNullOrEmpty(eventEffect.StringValue) == true)
				{
					Debug.LogWarning("No StateName set");
					continue;
				}

				// The state is read when this effect is reached, which comes after the delays of
				// the earlier effects in the list.
				var stateInfo = animator.GetCurrentAnimatorStateInfo(eventEffect.LayerIndex);
				if (stateInfo.IsName(eventEffect.StringValue) == false)
					continue;
			}

			var e = ExecuteEventEffect(eventEffect);
			while (e.MoveNext())
				yield return e.Current;
		}
	}

	private IEnumerator ExecuteEventEffect(AnimationEventAction eventEffect)
	{
		// A delay of zero or less runs the effect in the same frame.
		if (eventEffect.Delay > 0f)
			yield return new WaitForSeconds(eventEffect.Delay);

		switch (eventEffect.EventType)
		{
			case AnimationEventAction.ActionType.Visibility:
				{
					if (eventEffect.EventGameObject == null)
					{
						Debug.LogWarning("No object to toggle visibility");
						// yield break ends only this effect, and Execute carries on with the next
						// one.
						yield break;
					}

					eventEffect.EventGameObject.SetActive(eventEffect.Toggle);
					break;
				}

			case AnimationEventAction.ActionType.Instantiation:
				{
					if (eventEffect.EventGameObject == null)
					{
						Debug.LogWarning("No object for instantiation");
						yield break;
					}

					if (eventEffect.Bone == null)
					{
						Debug.LogWarning("No Bone to attach object");
						yield break;
					}

					// The object spawns at the bone's world position with no rotation, then is
					// parented to the bone and shifted by VectorValue in the bone's local space.
					var eventObject = UnityEngine.Object.Instantiate(eventEffect.EventGameObject, eventEffect.Bone.position, Quaternion.identity) as GameObject;
					if (eventObject != null)
					{
						eventObject.transform.parent = eventEffect.Bone;
						eventObject.transform.localPosition += eventEffect.VectorValue;
					}

					break;
				}

			case AnimationEventAction.ActionType.MaterialPropertyChange:
				{
					var time = 0f;
					var startValue = eventEffect.EventMaterial.GetFloat(eventEffect.PropertyName);
					// The curve needs at least one key, and its last key sets the run time. With
					// start 1 and a curve value of 0.3, the property reads 1.3 that frame.
					var endTime = eventEffect.PropertyChangeCurve.keys[eventEffect.PropertyChangeCurve.length - 1].time;
					while (time < endTime)
					{
						var value = eventEffect.PropertyChangeCurve.Evaluate(time);

						eventEffect.EventMaterial.SetFloat(eventEffect.PropertyName, startValue + value);

						time += Time.deltaTime;
						yield return null;
					}

					// Reset back to the value before
					eventEffect.EventMaterial.SetFloat(eventEffect.PropertyName, startValue);

					break;
				}

			case AnimationEventAction.ActionType.SendMessage:
				{
					if (eventEffect.EventGameObject != null)
						eventEffect.EventGameObject.SendMessage(eventEffect.StringValue);
					else
						Debug.LogWarning("No object to send message to");

					break;
				}
		}
	}

	#endregion // Protected
}
