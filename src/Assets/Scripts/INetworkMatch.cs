/// <summary>
/// An online match: the local player's ID is the ID of the PlayerInstance played on this device.
/// </summary>
public interface INetworkMatch
{
	int LocalPlayerID { get; }
}
