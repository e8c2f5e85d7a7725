using System;

/// <summary>
/// What triggers a passive action: one bit a trigger.
/// </summary>
[Flags]
public enum PassiveActionTriggers
{
	OnKilled = 1 << 0,
	OnAttackedNormal = 1 << 1,
	OnAttackedFumble = 1 << 2,
	OnAttackedUnstoppable = 1 << 3,
	OnDefendedNormal = 1 << 4,
	OnDefendedFumble = 1 << 5,
	OnDefendedUnstoppable = 1 << 6,
}
