/// <summary>
/// Modifiers of an action (ActionData and abilities give them values).
/// </summary>
public enum ActionModifier
{
	PowerGainOnKill,
	RegenerateOnKill,
	IgnoreDefense,
	Pierce,
	SpellcasterDamageMod,
	Flaming,
	Banish,
	Return,
}
