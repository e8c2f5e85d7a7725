using System;

/// <summary>
/// What an action may target: one bit a kind of target, combined in ActionData.Targets.
/// </summary>
[Flags]
public enum ActionTargets
{
	Self = 1 << 0,
	EmptyTile = 1 << 1,
	KilledUnit = 1 << 2,
	EnemyMonster = 1 << 3,
	EnemyWizard = 1 << 4,
	EnemySpellcaster = 1 << 5,
	AlliedMonster = 1 << 6,
	AlliedWizard = 1 << 7,
	AlliedSpellcaster = 1 << 8,
	Vortex = 1 << 9,
	ArcaneFulcrum = 1 << 10,
}
