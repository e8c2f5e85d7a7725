/// <summary>
/// Attributes of an action that an ability can raise.
/// </summary>
public enum ActionAttribute
{
    Range,
    Strength,
    SplashRange,
}
