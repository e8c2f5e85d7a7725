using System;

/// <summary>
/// How an action reaches its target: one bit a way, combined in ActionData.Targeting.
/// </summary>
[Flags]
public enum ActionTargeting
{
	Local = 1 << 0,
	Direct = 1 << 1,
	LOS = 1 << 2,
	Free = 1 << 3,
	Adjacent = 1 << 4,
}
