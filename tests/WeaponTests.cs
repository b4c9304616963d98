/*
 * Checks the weapon's rolls, upgrades, reforges and prices from the outside. Roll goes through
 * Initialize for a given depth and currentDepth, and the randomized tests repeat it and assert
 * bounds every draw must meet. Fixed builds exact weapons whose stats and prices the price tests
 * trace by hand. The roll, upgrade and reforge tests also check that WeaponDamage holds the same
 * damage and crit chance as the stats after the last change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static WeaponStatsGenerator.DamageType;

/// <summary>
/// Weapons are made as the example makes them. RoomManager.currentDepth is static, so every test
/// stays in this one class, whose tests xunit runs one at a time.
/// </summary>
public class WeaponTests
{
    const int Rolls = 300;

    static (WeaponStatsGenerator stats, WeaponDamage damage) Roll(WeaponStatsGenerator.DamageType type, int depth, int currentDepth)
    {
        // Base damage 10 and 30 attack frames give the baseDPS of 20 the tests assert;
        // currentDepth is static, so it is written before each Initialize.
        var weapon = Program.MakeWeapon(type, 10f, 30f);
        weapon.stats.depth = depth;
        RoomManager.currentDepth = currentDepth;
        weapon.stats.Initialize();
        return weapon;
    }

    /// <summary>
    /// Sets level, quality and affixes directly; with at least as many affixes as the quality
    /// calls for, UpgradeQuality(0) rolls nothing.
    /// </summary>
    static WeaponStatsGenerator Fixed(WeaponStatsGenerator.DamageType type, int level, int quality, int depth, params Affix[] affixes)
    {
        var stats = Program.MakeWeapon(type, 10f, 30f).stats;
        stats.level = level;
        stats.quality = quality;
        stats.depth = depth;
        stats.affixes.AddRange(affixes);
        stats.UpgradeQuality(0);
        return stats;
    }

    static Affix A(AffixType type, float value, string target = null)
    {
        return new Affix { type = type, value = value, targetEffect = target };
    }

    static float Sum(IEnumerable<Affix> affixes, AffixType type)
    {
        // Yields 0 when no affix has the type, so a weapon without crit affixes expects just the
        // base crit of 5.
        return affixes.Where(a => a.type == type).Sum(a => a.value);
    }

    [Fact]
    public void RollsAWeaponForADepth()
    {
        var (stats, damage) = Roll(Sai, 10, 10);

        Assert.InRange(stats.level, 5, 9);
        Assert.InRange(stats.quality, 1, 3);
        Assert.Equal(stats.affixCount, stats.affixes.Count);
        Assert.Equal(20f, stats.baseDPS);
        Assert.True(stats.trueDamage > stats.baseDPS);
        Assert.Equal(5f + Sum(stats.affixes, AffixType.CritialHitChance), stats.criticalHitChance);
        Assert.True(stats.price > 100);
        Assert.True(stats.qualityPrice >= Math.Ceiling(stats.price * 1.5f));
        Assert.Equal(stats.trueDamage, damage.damage);
        Assert.Equal(stats.criticalHitChance, damage.criticalHitChance);
    }

    [Fact]
    public void UpgradeKeepsAffixesAndTopsThemUp()
    {
        for (int i = 0; i < Rolls; i++)
        {
            // Depth 1 keeps quality low: by the AffixCountFollowsQuality table, quality 0 has one
            // affix and quality 3 has two, so adding 3 quality must add affixes.
            var (stats, damage) = Roll(Mace, 1, 1);
            var before = stats.affixes.ToList();
            float critBefore = stats.criticalHitChance;
            float damageBefore = stats.trueDamage;
            int quality = stats.quality;

            stats.UpgradeQuality(3);

            Assert.Equal(quality + 3, stats.quality);
            Assert.Equal(3, stats.qualityIncreaseCount);
            Assert.Equal(stats.affixCount, stats.affixes.Count);
            Assert.True(stats.affixes.Count > before.Count);
            // The old affixes must stay in place as a prefix; upgrading only appends.
            Assert.Equal(before, stats.affixes.Take(before.Count));
            var added = stats.affixes.Skip(before.Count);
            Assert.Equal(critBefore + Sum(added, AffixType.CritialHitChance), stats.criticalHitChance);
            Assert.True(stats.trueDamage > damageBefore);
            // Across the tests the multiplier fits 0.5 plus (qualityIncreaseCount + 1)^1.3: count
            // 0 gives 1.5, count 1 gives 0.5 + 2^1.3 = 2.96, and count 3 here gives 4^1.3.
            Assert.Equal(Math.Ceiling(stats.price * (0.5f + (float)Math.Pow(4, 1.3f))), stats.qualityPrice);
            Assert.Equal(stats.trueDamage, damage.damage);
            Assert.Equal(stats.criticalHitChance, damage.criticalHitChance);
        }
    }

    [Fact]
    public void ReforgeRebuildsFromTheNewAffixesOnly()
    {
        for (int i = 0; i < 50; i++)
        {
            var (stats, damage) = Roll(Dagger, 30, 30);
            // Tampering with the first affix and the derived stats checks that reforge rebuilds
            // crit and evade from the new affixes, dropping the injected 40 evade and 25 crit.
            stats.affixes[0] = A(AffixType.EvadeAttack, 40);
            stats.evadeChance = 40;
            stats.criticalHitChance += 25;
            int count = stats.affixCount;

            stats.ReRollAffixes();

            Assert.Equal(count, stats.affixes.Count);
            Assert.Equal(1, stats.reforgeCount);
            Assert.Equal(5f + Sum(stats.affixes, AffixType.CritialHitChance), stats.criticalHitChance);
            Assert.Equal(Sum(stats.affixes, AffixType.EvadeAttack), stats.evadeChance);
            // At level 1 and quality 0 the scale is 1.22^0 + e^0 - 1 = 1; BaseDamageBoost values
            // are percentages, so 15 multiplies damage by 1.15.
            float scale = (float)(Math.Pow(1.22, stats.level - 1) + Math.Exp(0.12 * stats.quality) - 1);
            float boost = Sum(stats.affixes, AffixType.BaseDamageBoost) / 100f;
            Assert.Equal(20f * scale * (1f + boost), stats.trueDamage, 0.01f);
            // After one reforge the factor is 1.3, against 0.3 with a floor of 80 for the
            // unreforged weapon in the last test.
            Assert.Equal(Math.Ceiling(stats.price * 1.3f), stats.reforgePrice);
            Assert.Equal(stats.trueDamage, damage.damage);
            Assert.Equal(stats.criticalHitChance, damage.criticalHitChance);
        }
    }

    [Fact]
    public void LevelWindowAndWeightsFollowTheDepth()
    {
        // (depth, RoomManager.currentDepth, levels allowed)
        var cases = new (int, int, int[])[]
        {
            (1, 1, new[] { 1, 2, 3 }),
            (9, 9, new[] { 5, 6, 7, 8, 9 }),
            (60, 60, new[] { 13, 14, 15 }),
            (1, 4, new[] { 2, 3 }),  // level 1 is 3 away from level 4 and weighs 0
            (1, 30, new[] { 3 })     // every weight is 0, so the last level is taken
        };
        // Per the cases, depth sets which levels are possible and currentDepth sets their weights:
        // depth 1 alone allows 1 to 3, while currentDepth 4 or 30 removes the far levels.
        foreach (var (depth, currentDepth, allowed) in cases)
            for (int i = 0; i < Rolls; i++)
                Assert.Contains(Roll(Scimitar, depth, currentDepth).stats.level, allowed);
    }

    [Fact]
    public void QualityBandsFollowTheDepth()
    {
        // Roll passes the same value as depth and currentDepth; among these cases depth 5 first
        // allows quality 2 and depth 28 first allows 5.
        var cases = new (int, int[])[]
        {
            (4, new[] { 0, 1 }),
            (5, new[] { 0, 1, 2 }),
            (19, new[] { 3, 4 }),
            (28, new[] { 4, 5 })
        };
        foreach (var (depth, allowed) in cases)
            for (int i = 0; i < Rolls; i++)
                Assert.Contains(Roll(Scimitar, depth, depth).stats.quality, allowed);
    }

    [Fact]
    public void AffixCountFollowsQuality()
    {
        // Indexed by quality 0 to 6; qualities 2 and 4 may give either of two counts.
        var allowed = new[] { new[] { 1 }, new[] { 1 }, new[] { 1, 2 }, new[] { 2 }, new[] { 2, 3 }, new[] { 3 }, new[] { 3 } };
        for (int quality = 0; quality < allowed.Length; quality++)
            for (int i = 0; i < 50; i++)
            {
                // No affixes are passed, so UpgradeQuality(0) must roll the whole count.
                var stats = Fixed(Mace, 1, quality, 0);
                Assert.Contains(stats.affixCount, allowed[quality]);
                Assert.Equal(stats.affixCount, stats.affixes.Count);
            }
    }

    [Fact]
    public void ExclusiveAffixesComeOnceAndTargetsDiffer()
    {
        // Only these types may repeat, and even they must not share a target enemy or target
        // effect.
        var repeatable = new[] { AffixType.DamageVsEnemyType, AffixType.DamageVsEffect, AffixType.ApplyEffect };
        for (int i = 0; i < Rolls; i++)
        {
            var affixes = Roll(Sai, 30, 30).stats.affixes;
            Assert.All(affixes.Where(a => !repeatable.Contains(a.type)).GroupBy(a => a.type), g => Assert.Single(g));
            var enemies = affixes.Where(a => a.targetEnemy != null).Select(a => a.targetEnemy).ToList();
            var effects = affixes.Where(a => a.targetEffect != null).Select(a => a.targetEffect).ToList();
            Assert.Equal(enemies.Count, enemies.Distinct().Count());
            Assert.Equal(effects.Count, effects.Distinct().Count());
        }
    }

    /// <summary>
    /// Each expected price is the traced value plus 100, rounded up: 31.94 gives 132, 43.28 gives
    /// 144, 42.22 gives 143, 25.09 gives 126 and 113.39 gives 214.
    /// </summary>
    [Fact]
    public void PriceCountsAffixPointsSynergiesAndDepth()
    {
        // baseDPS 20 at level 1, quality 0: the value starts at 20 * 1.12 = 22.4.
        // Mace: points 2 + 1, two ApplyEffect synergies: 22.4 * 1.15 * 1.24 = 31.94.
        Assert.Equal(132, Fixed(Mace, 1, 0, 0, A(AffixType.ApplyEffect, 20, "burn"), A(AffixType.ApplyEffect, 10, "chill")).price);
        // Sai: points 3 + 3 + 8.5, only "bleeding" is a synergy: 22.4 * 1.725 * 1.12 = 43.28.
        Assert.Equal(144, Fixed(Sai, 1, 0, 0, A(AffixType.DamageVsEffect, 35, "bleeding"), A(AffixType.ApplyEffect, 30, "chill"), A(AffixType.LifeSteal, 0.5f)).price);
        // Scimitar: points 4.5 + 4.5, no synergy, depth 10: 22.4 * 1.45 * 1.3 = 42.22.
        Assert.Equal(143, Fixed(Scimitar, 1, 0, 10, A(AffixType.ChainLightning, 2), A(AffixType.EmpowerAttack, 8)).price);
        // Dagger: OnKillSpeedBoost scores 0 but is a synergy: 22.4 * 1.12 = 25.09.
        Assert.Equal(126, Fixed(Dagger, 1, 0, 0, A(AffixType.OnKillSpeedBoost, 0)).price);
        // Level 5, quality 2: trueDamage 20 * (1.22^4 + e^0.24 - 1) = 49.73; points 2 + 2:
        // 49.73 * 1.9 * 1.2 = 113.39.
        var stats = Fixed(Scimitar, 5, 2, 0, A(AffixType.DamageVsEnemyType, 20), A(AffixType.DamageVsEnemyType, 20));
        // The reforge test's scale with no boost: 1.22^4 = 2.215 and e^0.24 = 1.271, so 20 *
        // (2.215 + 1.271 - 1) = 49.73.
        Assert.Equal(49.73f, stats.trueDamage, 0.01f);
        Assert.Equal(214, stats.price);
    }

    [Fact]
    public void QualityAndReforgePricesScaleWithTheirCountsAndHaveFloors()
    {
        var stats = Fixed(Mace, 1, 0, 0, A(AffixType.ApplyEffect, 20, "burn"), A(AffixType.ApplyEffect, 10, "chill"));
        Assert.Equal(198, stats.qualityPrice);  // 132 * 1.5
        Assert.Equal(80, stats.reforgePrice);   // 132 * 0.3 is under the floor

        // One step changes both the price and the quality multiplier, while 141 * 0.3 = 42.3 keeps
        // the reforge price at its floor.
        stats.UpgradeQuality(1);
        // Quality 1: 22.55 * 1.27 * 1.15 * 1.24 = 40.85, then 141 * (0.5 + 2^1.3) = 417.7.
        Assert.Equal(141, stats.price);
        Assert.Equal(418, stats.qualityPrice);
        Assert.Equal(80, stats.reforgePrice);
    }
}
