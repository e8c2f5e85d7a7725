using System;

/// <summary>
/// A platform's online multiplayer service behind the static Network facade.
/// </summary>
public interface INetworkImpl
{
	event Action<INetworkImpl, INetworkMatch> CurrentMatchUpdated;

	bool IsSignedIn { get; }

	INetworkPlayer LocalPlayer { get; }

	INetworkMatch CurrentMatch { get; }

	bool Init();

	void SignIn();

	void FindMatch();

	void ClearCurrentMatch();
}
