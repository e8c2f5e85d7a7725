/// <summary>
/// Who a passive action targets.
/// </summary>
public enum PassiveActionTarget
{
	Self,
}
