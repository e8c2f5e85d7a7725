/// <summary>
/// The kind of a vortex.
/// </summary>
public enum VortexType
{
	Harm,
	Augment,
	Hex,
}
