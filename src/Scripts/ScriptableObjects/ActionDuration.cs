/// <summary>
/// How long the effects of an action last.
/// </summary>
public enum ActionDuration
{
	Instant,
	Permanent,
	Turns,
	Rounds,
}
