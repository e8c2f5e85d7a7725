/// <summary>
/// The eight winds of magic, clockwise from north as they move vortexes (GameController.MoveVortexes); None is no wind.
/// </summary>
public enum WindsOfMagic
{
	None,
	Hysh,
	Chamon,
	Ghyran,
	Azur,
	Ulgu,
	Shyish,
	Aqshy,
	Ghur,
}
