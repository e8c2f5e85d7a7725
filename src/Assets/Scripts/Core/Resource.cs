/*
 * Wraps a Unity asset that is either assigned directly or loaded from a Resources path, and caches
 * whichever loaded object it gets.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class Resource
{
	[SerializeField]
	private Object _asset;

	[SerializeField]
	private string _guid;

	[SerializeField]
	private string _resourcePath;

	private Object _resourceAsset;

	public Resource()
	{
	}

	public Object Asset
	{
		get
		{
			if (_asset != null)
			{
				return _asset;
			}
			if (_resourceAsset != null)
			{
				return _resourceAsset;
			}
			if (string.IsNullOrEmpty(_resourcePath))
			{
				return null;
			}
			// Blocking fallback. The result is cached so later reads skip the load, but a null
			// result is tried again on the next read.
			_resourceAsset = Resources.Load(_resourcePath);
			return _resourceAsset;
		}
	}

	/// <summary>
	/// Coroutine that loads ahead of time, so Asset can later return the cached object without a
	/// blocking load.
	/// </summary>
	public IEnumerator LoadAsset()
	{
		if (_asset != null || string.IsNullOrEmpty(_resourcePath))
		{
			yield break;
		}
		ResourceRequest request = Resources.LoadAsync(_resourcePath);
		yield return request;
		_resourceAsset = request.asset;
	}
}
