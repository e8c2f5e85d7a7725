/// <summary>
/// How an AI creature moves.
/// </summary>
public enum AICreatureMode
{
	Aggressive,
	Passive,
	Neutral,
}
