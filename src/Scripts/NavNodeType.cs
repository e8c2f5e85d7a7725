using System;

/// <summary>
/// The type of a node: one bit a type, combined in masks (MoveNodeType). Normal is the mask of plain walkable ground, the same bit as Walkable.
/// </summary>
[Flags]
public enum NavNodeType
{
	None = 0,
	Walkable = 1 << 0,
	Normal = Walkable,
	ArcaneFulcrum = 1 << 1,
	Obstacle = 1 << 2,
	Blocking = 1 << 3,
}
