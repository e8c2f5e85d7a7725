/// <summary>
/// The main kind of an action, as the GUI and the game effects show it.
/// </summary>
public enum ActionPrimaryType
{
	Unknown,
	HarmPhysical,
	HarmRanged,
	HarmMagic,
	HarmOther,
	Augment,
	Hex,
}
