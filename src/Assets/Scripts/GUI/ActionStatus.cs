/// <summary>
/// The status of an action as the GUI shows it (see GUIUtil.GetStatus).
/// </summary>
public enum ActionStatus
{
    Available,
    Ready,
    Cooldown,
}
