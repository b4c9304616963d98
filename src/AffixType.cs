/// <summary>
/// Lists eleven affix kinds numbered by position from zero, so reordering members changes their
/// values.
/// </summary>
public enum AffixType {
    BaseDamageBoost,
    DamageVsEnemyType,
    DamageVsEffect,
    ApplyEffect,
    OnKillSpeedBoost,
    CritialHitChance,
    BelowHalfHealthBoost,
    EvadeAttack,
    EmpowerAttack,
    ChainLightning,
    LifeSteal
}
