/*
 * Static front for networking that passes sign-in, matchmaking and match queries to one
 * INetworkImpl held in _impl. While no implementation is set, the queries return false or null.
 * Init succeeds at most once: it subscribes to the implementation's match event and raises it
 * again through the static CurrentMatchUpdated event, so callers never hold the implementation's
 * event themselves.
 */
using System;
using UnityEngine;

public static class Network
{
	private static INetworkImpl _impl;
	private static bool _isInitialized;

	public static event Action<INetworkImpl, INetworkMatch> CurrentMatchUpdated;

	public static bool IsInitialized
	{
		get { return _isInitialized; }
	}

	public static bool IsSignedIn
	{
		get { return _impl != null && _impl.IsSignedIn; }
	}

	public static INetworkPlayer LocalPlayer
	{
		get { return _impl != null ? _impl.LocalPlayer : null; }
	}

	public static INetworkMatch CurrentMatch
	{
		get { return _impl != null ? _impl.CurrentMatch : null; }
	}

	public static bool Init()
	{
		if(IsInitialized)
		{
			Debug.LogWarning("Network already initialized!");
			return false;
		}

		if(_impl == null)
		{
			Debug.LogError("Network not supported on this platform!");
			return false;
		}

		// Subscribed before _impl.Init runs, so a match update raised from inside Init already
		// reaches static listeners.
		_impl.CurrentMatchUpdated += OnCurrentMatchUpdated;

		_isInitialized = _impl.Init();
		return _isInitialized;
	}

	public static void SignIn()
	{
		_impl.SignIn();
	}

	public static void FindMatch()
	{
		if(_impl != null)
		{
			_impl.FindMatch();
		}
	}

	public static void ClearCurrentMatch()
	{
		if(_impl != null)
		{
			_impl.ClearCurrentMatch();
		}
	}

	private static void OnCurrentMatchUpdated(INetworkImpl sender, INetworkMatch match)
	{
		if(CurrentMatchUpdated != null)
			CurrentMatchUpdated(sender, match);
	}
}
