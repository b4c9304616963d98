using UnityEngine;

/// <summary>
/// The weapon's damage component. WeaponStatsGenerator calls Initialize after every stat change, so
/// the damage the weapon deals follows every roll, upgrade and reforge.
/// </summary>
public class WeaponDamage : MonoBehaviour
{
    [SerializeField] private WeaponStatsGenerator weaponStats;

    public float damage;
    public float criticalHitChance;

    public void Initialize()
    {
        damage = weaponStats.trueDamage;
        criticalHitChance = weaponStats.criticalHitChance;
    }
}
