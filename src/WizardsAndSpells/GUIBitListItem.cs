/*
 * Shows a boolean as one of two objects. After the first value, a change with Animate on is handed
 * to GUITweenChange instead of being swapped directly. Both objects get their scale set back to
 * one before every change and on enable and disable.
 */
using UnityEngine;

public class GUIBitListItem : TUIListItem 
{
	public GameObject OnObject;
	public GameObject OffObject;
	public bool Animate = true;

	private bool _lastValue;
	private bool _initialized;

	protected override void OnDataChanged(object data)
	{
		base.OnDataChanged(data);
		
		if(data == null)
		{
			return;
		}

		Reset();

		// Null data returns early, but any other data that is not a bool throws on this cast.
		bool enabled = (bool)data;

		// The first value is always applied directly because _initialized starts false; only a
		// later real change animates, e.g. going from true to false calls Go(OffObject, OnObject).
		if(Animate && _lastValue != enabled && _initialized)
		{
			GUITweenChange tweenChange = this.GetOrAddComponent<GUITweenChange>();
			if(enabled)
			{
				tweenChange.Go(OnObject, OffObject);
			}
			else
			{
				tweenChange.Go(OffObject, OnObject);
			}
		}
		else
		{
			OnObject.SetActive(enabled);
			OffObject.SetActive(!enabled);
			_initialized = true;
		}
		_lastValue = enabled;
	}

	private void Reset()
	{
		if(OnObject != null)
		{
			OnObject.transform.localScale = Vector3.one;
		}
		if(OffObject != null)
		{
			OffObject.transform.localScale = Vector3.one;
		}
	}

	public void OnEnable()
	{
		Reset();
	}

	public void OnDisable()
	{
		Reset();
	}
}
