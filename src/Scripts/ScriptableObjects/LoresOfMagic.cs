/// <summary>
/// The lores of magic, one a wind: a lore has the value of its WindsOfMagic (the code casts between them).
/// </summary>
public enum LoresOfMagic
{
	None,
	Light = (int)WindsOfMagic.Hysh,
	Metal = (int)WindsOfMagic.Chamon,
	Life = (int)WindsOfMagic.Ghyran,
	Heavens = (int)WindsOfMagic.Azur,
	Shadow = (int)WindsOfMagic.Ulgu,
	Death = (int)WindsOfMagic.Shyish,
	Fire = (int)WindsOfMagic.Aqshy,
	Beasts = (int)WindsOfMagic.Ghur,
}
