/// <summary>
/// The kinds of level objects.
/// </summary>
public enum LevelObjectType
{
    PlunderPack,
}
