/// <summary>
/// Whose creatures an AI condition counts.
/// </summary>
public enum AIPlayerCompare
{
    Player,
    Enemy,
    PlayerAndEnemy,
}
