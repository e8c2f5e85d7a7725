using System;

/// <summary>
/// What a link between two nodes allows: one bit a way.
/// </summary>
[Flags]
public enum NavLinkFlag
{
	None = 0,
	Walkable = 1 << 0,
	Flyable = 1 << 1,
	Attackable = 1 << 2,
}
