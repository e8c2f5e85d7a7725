/// <summary>
/// A player signed in to the online multiplayer service.
/// </summary>
public interface INetworkPlayer
{
}
