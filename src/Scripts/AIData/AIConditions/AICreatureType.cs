/// <summary>
/// The kind of creature an AI condition looks at.
/// </summary>
public enum AICreatureType
{
	Wizard,
	Monster,
	SpellCaster,
}
