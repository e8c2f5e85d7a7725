using System;

/// <summary>
/// A point on the node grid (X = NavNode.IdX, Y = NavNode.IdY), e.g. the center of an arena.
/// </summary>
[Serializable]
public struct Point {
	public int X;

	public int Y;

	public Point(int x, int y) {
		X = x;
		Y = y;
	}
}
