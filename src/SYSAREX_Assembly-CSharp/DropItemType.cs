/// <summary>
/// The kinds of items dropped on the map.
/// </summary>
public enum DropItemType
{
	PlunderPack,
	GoldPack,
	Warpstone,
}
