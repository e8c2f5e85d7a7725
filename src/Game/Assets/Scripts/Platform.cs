/// <summary>
/// The platforms the game runs on (see Platforms.platform).
/// </summary>
public enum Platform
{
    Urban,
    Android,
}
