/// <summary>
/// The pattern of nodes an action hits around its target.
/// </summary>
public enum ActionPattern
{
	Single,
	Adjacent,
	Linear,
	Diagonal,
	LinearAndDiagonal,
	Arena,
	Cone,
}
