using System;

/// <summary>
/// The eight directions from a node. Bit i is NavNode.Links[i] (see NavNode.GetLink); combined into direction masks.
/// </summary>
[Flags]
public enum NavLocalDirection
{
	None = 0,
	ZPluss = 1 << 0,
	ZMinus = 1 << 1,
	XPluss = 1 << 2,
	XMinus = 1 << 3,
	ZPlussXPluss = 1 << 4,
	ZPlussXMinus = 1 << 5,
	ZMinusXPluss = 1 << 6,
	ZMinusXMinus = 1 << 7,
}
