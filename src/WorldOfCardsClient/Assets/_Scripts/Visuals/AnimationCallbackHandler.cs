/*
 * Receives animation event callbacks on an Animator object and starts every AnimationCallbackEvent
 * whose name matches as a coroutine on this component. Several entries with the same name each
 * start their own coroutine, and these run side by side.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationCallbackHandler : MonoBehaviour
{
    //--------------------------------------------------------------------------
    #region Members

    public List<AnimationCallbackEvent> AnimationEvents;

    public bool LogEvents = true;

    private Animator _animator;

    #endregion // Members

    

    //--------------------------------------------------------------------------
    #region Public

    public void OnAnimationEvent(string callbackName)
    {
        // Null or empty names are dropped before any logging.
        if (string.IsNullOrEmpty(callbackName) == true)
            return;

        if (LogEvents == true)
            Debug.Log(string.Format("Event:{0} called at {1}", callbackName, Time.time));

        foreach (var animationEvent in AnimationEvents)
        {
            if (animationEvent.CallbackName != callbackName)
                continue;

			StartCoroutine(animationEvent.OnAnimationEvent(callbackName, _animator));
        }
    }

    #endregion // Public


	//--------------------------------------------------------------------------
	#region Unity Messages

	public void Start()
	{
		// The Animator is cached here, so entries receive it only for events arriving after Start.
		_animator = GetComponent<Animator>();
	}

	#endregion // Unity Messages
}
