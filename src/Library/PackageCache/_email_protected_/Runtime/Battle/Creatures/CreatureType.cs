/// <summary>
/// The kind of a creature.
/// </summary>
public enum CreatureType
{
	Wizard,
	Spellcaster,
	Monster,
}
