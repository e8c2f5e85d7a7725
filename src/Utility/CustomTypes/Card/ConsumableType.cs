/// <summary>
/// What a consumable card gives.
/// </summary>
public enum ConsumableType
{
	Gold,
	Warpstone,
}
