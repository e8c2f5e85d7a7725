/// <summary>
/// The weights of the AI (read by name from the AI graphs).
/// </summary>
public enum AIWeightType
{
    CostWeight,
    ArcaneFulcrumWeight,
    MoveWeight,
    EnemyWizardDamageWeight,
    FriendlyWizardDamageWeight,
    EnemySpellcasterDamageWeight,
    FriendlySpellcasterDamageWeight,
    EnemyMonsterDamageWeight,
    FriendlyMonsterDamageWeight,
    AIWizardAugmentWeight,
    AISpellcasterAugmentWeight,
    AIMonsterAugmentWeight,
    PlayerWizardHexWeight,
    PlayerSpellcasterHexWeight,
    PlayerMonsterHexWeight,
    AIWizardDamageWeight,
    AISpellcasterDamageWeight,
    AIMonsterDamageWeight,
    PlayerWizardDamageWeight,
}
