/// <summary>
/// Targets an action effect takes instead of the action's own.
/// </summary>
public enum EffectTargetOverride
{
    Owner,
    RandomAlliedMonster,
    AllEnemyMonsters,
    RandomEmptyTile,
    AllAlliedCreatures,
    SelfAndTarget,
}
