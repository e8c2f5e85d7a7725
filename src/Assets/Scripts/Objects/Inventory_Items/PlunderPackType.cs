/// <summary>
/// The kinds of plunder packs.
/// </summary>
public enum PlunderPackType
{
    Normal,
    Gold,
}
