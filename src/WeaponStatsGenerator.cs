/*
 * Rolls a weapon's level, quality and affixes from its dungeon depth, then derives damage and shop
 * prices from them. Initialize picks a level and a quality and then runs UpgradeQuality(0), which
 * fills the affix list up to the count the quality allows. ReRollAffixes replaces every affix but
 * keeps the count. Affix rolls also write the shared crit, damage and evade fields. Every path
 * ends in InitializeDamage, which computes true damage and then the prices and the reforge price,
 * in that order, and finally initializes the attached WeaponDamage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeaponStatsGenerator : MonoBehaviour
{
    public enum DamageType
    {
        Scimitar,
        Sai,
        Mace,
        Dagger
    }

    /// <summary>
    /// Key into damageTypeSynergy; Scimitar has no entry there and so never earns a synergy bonus.
    /// </summary>
    public DamageType type; // Dagger, Scimitar, Sai, Mace
    [SerializeField] private WeaponDamage weaponDamage;

    [Header("Damage Stats")]
    public float baseDamage = 0f;
    /// <summary>
    /// Damage per second before level, quality and affix scaling, derived in InitializeDamage.
    /// </summary>
    public float baseDPS;
    /// <summary>
    /// Final scaled damage figure; CalculatePrice starts from it.
    /// </summary>
    public float trueDamage;
    public float criticalHitChance;
    public float criticalHitChanceBase = 5f;
    /// <summary>
    /// Sum of crit values rolled in the current affix pass; the caller adds it to criticalHitChance
    /// afterwards.
    /// </summary>
    float criticalHitChanceIncrease;
    /// <summary>
    /// Fraction from a BaseDamageBoost affix, assigned rather than added, so at most one boost
    /// counts.
    /// </summary>
    float affixDamageIncrease;

    [Header("Cooldown Time")]
    public float attackFrames;

    [Header("Added Effects")]
    public int level;
    public int quality;
    /// <summary>
    /// Target affix list length; ReRollAffixes reuses it unchanged.
    /// </summary>
    public int affixCount;
    public float evadeChance;
    public List<Affix> affixes = new List<Affix>();

    [Header("Shops")]
    public int price;
    // Shop purposes
    public int depth;
    public bool purchased;
    /// <summary>
    /// Total quality levels bought; raises the next quality price.
    /// </summary>
    public int qualityIncreaseCount = 0;
    public int qualityPrice;
    /// <summary>
    /// Raises the reforge price; 0 gives the lowest tax.
    /// </summary>
    public int reforgeCount = 0;
    public int reforgePrice;

    public void Initialize()
    {
        // Crit is reset only here and in ReRollAffixes; UpgradeQuality adds to the current value.
        criticalHitChance = criticalHitChanceBase;
        var unlockedLevels = GetUnlockedLevels();
        level = ChooseWeightedLevel(unlockedLevels);
        quality = ChooseQuality();
        // Upgrading by 0 rolls the first affixes and computes damage and prices without changing
        // quality.
        UpgradeQuality(0);
    }

    public void UpgradeQuality(int upgradeValue)
    {
        // Cleared so that only affixes added in this pass add crit; earlier affixes already count
        // in criticalHitChance.
        criticalHitChanceIncrease = 0f;
        quality += upgradeValue;
        qualityIncreaseCount += upgradeValue;

        // Affixes are only appended from the current count up to the new count, so a lower roll
        // never removes any.
        affixCount = ChooseAffixCount();
        for (int i = affixes.Count; i < affixCount; i++)
        {
            affixes.Add(ChooseAffix());
        }
        criticalHitChance += criticalHitChanceIncrease;
        InitializeDamage();
    }
    public void ReRollAffixes()
    {
        // Clear new affixes
        affixes.Clear();
        criticalHitChanceIncrease = 0f;
        affixDamageIncrease = 0f;
        evadeChance = 0f;
        criticalHitChance = criticalHitChanceBase;

        // Add same number of new Affixes
        for (int i = 0; i < affixCount; i++)
        {
            affixes.Add(ChooseAffix());
        }
        criticalHitChance += criticalHitChanceIncrease;
        reforgeCount++;
        // InitializeDamage below recomputes price and then this reforge price again from the new
        // price.
        CalculateReforgePrice();

        InitializeDamage();
    }
    void InitializeDamage()
    {
        // Example: baseDamage 30 and attackFrames 30 give 0.5 s per attack and 60 DPS.
        baseDPS = baseDamage / (attackFrames / 60f);
        // Level 1 adds nothing; level 3 adds 1.22^2 - 1 ≈ 0.488.
        float levelIncrease = Mathf.Pow(1.22f, level - 1) - 1f;
        float qualityIncrease = Mathf.Exp(0.12f * quality) - 1f; // Exponential damage increase per quality

        // Level and quality bonuses add together, and the affix boost multiplies the total;
        // quality 5 alone adds e^0.6 - 1 ≈ 0.822.
        trueDamage = baseDPS * (1f + levelIncrease + qualityIncrease) * (1f + affixDamageIncrease);

        // CalculatePrice has to run first, because both later prices scale the new price.
        CalculatePrice();
        CalculateQualityPrice();
        CalculateReforgePrice();

        weaponDamage.Initialize();
    }

    #region Generating variables
    /// <summary>
    /// Returns the unlocked level and up to two levels either side, clipped to 1..15. Depth 0 gives
    /// {1, 2}; depth 9 gives {5..9}.
    /// </summary>
    List<int> GetUnlockedLevels()
    {
        var unlockedLevel = GetUnlockedLevelAtDepth(depth);
        List<int> unlockedLevels = new List<int>();

        for (int i = unlockedLevel - 2; i <= unlockedLevel + 2; i++)
        {
            if (i >= 1 && i <= 15)
                unlockedLevels.Add(i);
        }

        return unlockedLevels;
    }

    /// <summary>
    /// Depth 0..5 maps one to one, depth 6..15 adds a level per two depths (depth 15 gives 10), and
    /// further depths add one per three until the cap of 15 at depth 30. Integer division rounds
    /// down, so depth 6 still gives 5.
    /// </summary>
    int GetUnlockedLevelAtDepth(int depth)
    {
        if (depth <= 5)
        {
            return depth;
        }
        else if (depth <= 15)
        {
            int levelsUnlockedPastDepth5 = (depth - 5) / 2; // Begins upgrading every 2 levels past depth 5
            return 5 + levelsUnlockedPastDepth5;
        }
        else
        {
            int levelsUnlockedPastDepth15 = (depth - 15) / 3; // Begins upgrading every 3 levels past depth 15
            return Math.Min(10 + levelsUnlockedPastDepth15, 15);
        }
    }

    int ChooseWeightedLevel(List<int> levels)
    {
        // The centre comes from RoomManager.currentDepth, while the candidate list comes from this
        // weapon's depth field.
        var unlockLevel = GetUnlockedLevelAtDepth(RoomManager.currentDepth);
        List<float> weights = new List<float>();
        foreach (var level in levels)
        {
            var difference = Mathf.Abs(level - unlockLevel);
            float weight;

            // Example: window {5..9} around 7 weighs 2.5+15+65+15+2.5 = 100, so level 7 has a 65%
            // chance.
            if (difference == 0)
                weight = 65f;        // +/- 0 levels
            else if (difference == 1)
                weight = 15f;       // +/- 1 level
            else if (difference == 2)
                weight = 2.5f;      // +/- 2 levels
            else
                weight = 0f;

            weights.Add(weight);
        }

        float totalWeight = 0f;
        foreach (var w in weights)
            totalWeight += w;

        // If no candidate is within two levels of the centre, the total is 0, every weight becomes
        // NaN, no roll matches and the fallback returns the last level.
        for (int i = 0; i < weights.Count; i++)
            weights[i] /= totalWeight;

        float roll = UnityEngine.Random.value;
        float cumulative = 0f;
        for (int i = 0; i < levels.Count; i++)
        {
            cumulative += weights[i];
            if (roll <= cumulative)
                return levels[i];
        }

        // Also covers a roll of 1 when float rounding leaves the running sum just under 1.
        return levels[levels.Count - 1]; // Fallback
    }

    int ChooseQuality()
    {
        // qualityIndex ends as the last index whose threshold depth reaches; depth 10 reaches 1, 4
        // and 8, giving 2.
        int[] thresholds = { 1, 4, 8, 13, 19, 28 };
        int qualityIndex = 0;
        for (int i = 0; i < thresholds.Length; i++)
        {
            if (depth < thresholds[i])
                break; // Stop once the depth no longer reaches the threshold
            qualityIndex = i;
        }

        qualityIndex = Mathf.Clamp(qualityIndex, 0, 5);

        List<int> possibleQualities = new List<int>();
        List<float> qualityWeights = new List<float>();

        // Early game: quality 0 (65%), quality 1 (35%)
        if (depth <= 4)
        {
            possibleQualities.Add(0);
            qualityWeights.Add(65f);
            possibleQualities.Add(1);
            qualityWeights.Add(35f);
        }
        // Late game: Higher qualities
        else if (depth >= 28)
        {
            possibleQualities.Add(4);
            qualityWeights.Add(35f);
            // Generation can reach quality 5 only at depth 28 or more; UpgradeQuality can raise it
            // further.
            possibleQualities.Add(5); // Quality 5 is the best one
            qualityWeights.Add(65f);
        }
        else
        {
            //Weighting for regular qualities
            if (qualityIndex > 0)
            {
                possibleQualities.Add(qualityIndex - 1);
                qualityWeights.Add(35f);
            }
            possibleQualities.Add(qualityIndex);
            qualityWeights.Add(60f);
            if (qualityIndex < 4)
            {
                possibleQualities.Add(qualityIndex + 1);
                qualityWeights.Add(5f);
            }
        }

        // Weights are normalised because the tables need not sum to 100.
        float totalWeight = qualityWeights.Sum();
        for (int i = 0; i < qualityWeights.Count; i++)
            qualityWeights[i] /= totalWeight;

        float randomValue = UnityEngine.Random.value;
        float cumulativeWeight = 0f;
        for (int i = 0; i < possibleQualities.Count; i++)
        {
            cumulativeWeight += qualityWeights[i];
            if (randomValue <= cumulativeWeight)
                return possibleQualities[i];
        }

        return possibleQualities[possibleQualities.Count - 1]; // Fallback
    }

    private void CalculatePrice()
    {
        float value = trueDamage;
        // Example: trueDamage 60 at level 3 and quality 2 gives 60 × 1.66 = 99.6.
        value *= 1f + (level * 0.12f + quality * 0.15f);

        float affixPriceModifier = 0f;
        foreach (var affix in affixes)
        {
            float affixValue;

            // Value tiers earn 3, 2, 1 or 0.5 points, and each point adds 5% to the price. An
            // OnKillSpeedBoost affix has no value set in GenerateAffix, so it stays at 0 and earns
            // nothing here.
            if (affix.value >= 30f)
                affixValue = 3f;
            else if (affix.value >= 20f)
                affixValue = 2f;
            else if (affix.value >= 10f)
                affixValue = 1f;
            else if (affix.value > 0f)
                affixValue = 0.5f;
            else
                affixValue = 0f;

            // LifeSteal's 0.5 or 1 lands in the 0.5 tier, so it earns 8.5 points in total.
            if (affix.type == AffixType.LifeSteal) 
                affixValue += 8;
                else if (affix.type == AffixType.ChainLightning || affix.type == AffixType.EmpowerAttack) 
                    affixValue += 4;

            affixPriceModifier += affixValue;
        }
        // Continuing the example, one affix of value 20 earns 2 points: 99.6 × 1.1 = 109.56.
        value *= (1f + (affixPriceModifier * 0.05f));

        int synergyCount = 0;
        if (damageTypeSynergy.TryGetValue(type, out var synergyDefs))
        {
            foreach (var (synergyType, synergyEffect) in synergyDefs)
            {
                // An empty effect string matches any targetEffect, so each ApplyEffect affix
                // counts for a Mace. Every match adds 12%.
                synergyCount += affixes.Count(affix =>
                    affix.type == synergyType &&
                    (string.IsNullOrEmpty(synergyEffect) || affix.targetEffect == synergyEffect));
            }
        }
        value *= (1f + synergyCount * 0.12f);

        value *= (1f + depth * 0.03f); // Depth scaling

        // Example at depth 5 with no synergy: 109.56 × 1.15 ≈ 125.99, so the price is ceil(225.99)
        // = 226.
        price = Mathf.CeilToInt(100 + value);
    }
    private void CalculateQualityPrice()
    {
        // The exponent base starts at 1: with no upgrades the tax is 1.5, so a price of 226 gives
        // 339; after one upgrade it is about 2.96.
        float qualityTaxNumber = 0.5f + (float)Math.Pow(qualityIncreaseCount + 1, 1.3f);
        qualityPrice = Mathf.CeilToInt(price * qualityTaxNumber);
        if (qualityPrice < 100) qualityPrice = 100;
    }
    private void CalculateReforgePrice()
    {
        // 0^1.1 is 0, so the first reforge costs 0.3 × price, which for 226 is 68 and is raised to
        // the 80 floor; after one reforge the tax is 1.3, giving 294.
        float reforgeTaxNumber = 0.3f + (float)Math.Pow(reforgeCount, 1.1f);
        reforgePrice = Mathf.CeilToInt(price * reforgeTaxNumber);
        if (reforgePrice < 80) reforgePrice = 80;
    }
    /// <summary>
    /// The integer Random.Range excludes its upper bound, so quality 2 gives 1 or 2 and quality 4
    /// gives 2 or 3. Negative quality gives 1, and anything above 4 gives 3.
    /// </summary>
    int ChooseAffixCount()
    {
        // Case to handle quality 0 and 1 weapons
        if (quality <= 1)
            return 1;

        // Has a chance to roll the high and the low end as well
        if (quality == 2)
            return UnityEngine.Random.Range(1, 3);
        if (quality == 3)
            return 2;
        if (quality == 4)
            return UnityEngine.Random.Range(2, 4);

        return 3;
    }
    #endregion
    private Affix GenerateAffix(AffixType type)
    {
        Affix affix = new Affix { type = type };

        switch (type)
        {
            case AffixType.BaseDamageBoost:
                float boostRoll = UnityEngine.Random.value;
                // Quality 3 or more gives 45 (10%), 20 (60%) or 10 (30%); lower quality gives 20
                // (15%) or 10.
                affix.value =
                    quality >= 3
                        ? (boostRoll <= 0.1f) ? 45 :
                            (boostRoll <= 0.7f) ? 20 : 10
                        : (boostRoll <= 0.15f) ? 20 : 10;
                // Quality 5 adds 20, so a top roll of 45 becomes 65, which is a 0.65 damage
                // multiplier.
                if (quality >= 4) affix.value += (10 * (quality - 3));
                affixDamageIncrease = affix.value / 100f;
                break;
            case AffixType.DamageVsEnemyType:
                // Ensure target enemy is unused if selected
                List<string> availableEnemies = new List<string> { "Rats", "Slimes", "Goblins", "Vampires", "Skeletons", "Mummies" }
                                                .Where(enemy => !affixes.Any(affix => affix.targetEnemy == enemy))
                                                .ToList();

                affix.targetEnemy = availableEnemies[UnityEngine.Random.Range(0, availableEnemies.Count)];
                float enemyTypeRoll = UnityEngine.Random.value;
                affix.value = (enemyTypeRoll <= 0.1f) ? 40 : 20;
                break;
            case AffixType.DamageVsEffect:
                // The filter checks targetEffect on every affix, but these names differ from
                // ApplyEffect's, so the two kinds do not block each other.
                List<string> availableEffects = new List<string> { "bleeding", "chilled", "burning", "poisoned" }
                                                .Where(effect => !affixes.Any(affix => affix.targetEffect == effect))
                                                .ToList();

                affix.targetEffect = availableEffects[UnityEngine.Random.Range(0, availableEffects.Count)];
                float effectRoll = UnityEngine.Random.value;
                if (effectRoll <= 0.05f)
                    affix.value = 35; // 5% chance for +35%
                else if (effectRoll <= 0.15f)
                    affix.value = 25; // 10% chance for +25%
                else if (effectRoll <= 0.40f)
                    affix.value = 15; // 25% chance for +15%
                else
                    affix.value = 10; // 60% chance for +10%
                break;
            case AffixType.ApplyEffect:
                List<string> availableEffectsToApply = new List<string> { "bleed", "chill", "burn", "poison" }
                                                .Where(effect => !affixes.Any(affix => affix.targetEffect == effect))
                                                .ToList();

                affix.targetEffect = availableEffectsToApply[UnityEngine.Random.Range(0, availableEffectsToApply.Count)];
                float applyEffectRoll = UnityEngine.Random.value;
                if (applyEffectRoll <= 0.1)
                    affix.value = 30; // 10% chance for Apply Effect +30%
                else if (applyEffectRoll <= 0.40)
                    affix.value = 20; // 30% chance for Apply Effect +20%
                else
                    affix.value = 10; // 60% chance for Apply Effect +10%
                break;
            case AffixType.CritialHitChance:
                float critRoll = UnityEngine.Random.value;
                if (critRoll <= 0.055f)
                    affix.value = quality >= 3 ? 35 : 25; // 5.5% chance for critical +25% or +35%
                else if (critRoll <= 0.255f)
                    affix.value = 10; // 20% chance for crit chance +10%
                else
                    affix.value = 5; // 74.5% chance for crit chance +5%

                // Collected here and added to criticalHitChance by UpgradeQuality or ReRollAffixes
                // after the loop.
                criticalHitChanceIncrease += affix.value;
                break;
            case AffixType.BelowHalfHealthBoost:
                float lowHealthRoll = UnityEngine.Random.value;
                if (quality >= 3)
                {
                    affix.value = (lowHealthRoll <= 0.1f) ? 20 : 10;
                }
                else
                {
                    affix.value = 10;
                }
                break;
            case AffixType.EvadeAttack:
                // Sets the weapon-wide evadeChance directly; ReRollAffixes resets it to 0 before
                // rolling.
                if (quality <= 3)
                {
                    affix.value = 20; // Chance to negate a single attack: 20%
                    // Overwrites evadeChance.
                    evadeChance = 20;
                }
                else
                {
                    affix.value = 40; // Chance to negate a single attack: 40%
                    evadeChance = 40;
                }
                break;
            case AffixType.EmpowerAttack:
                float empowerRoll = UnityEngine.Random.value;
                affix.value = (empowerRoll <= 0.1f) ? 8 : 4;
                break;
            case AffixType.ChainLightning:
                // Mirrors ChooseAffixCount: integer ranges give 1 or 2 at quality 2 and 2 or 3 at
                // quality 4, and other qualities outside 0..5 fall back to 1.
                switch (quality)
                {
                    case 0:
                    case 1:
                        affix.value = 1;
                        break;
                    case 2:
                        affix.value = UnityEngine.Random.Range(1, 3);
                        break;
                    case 3:
                        affix.value = 2;
                        break;
                    case 4:
                        affix.value = UnityEngine.Random.Range(2, 4);
                        break;
                    case 5:
                        affix.value = 3;
                        break;
                    default:
                        affix.value = 1;
                        break;
                }
                break;
            case AffixType.LifeSteal:
                if (quality >= 4)
                {
                    affix.value = 1;
                }
                else
                {
                    affix.value = 0.5f;
                }
                break;
        }
        return affix;
    }
    /// <summary>
    /// Per damage type, the affix types that earn the synergy price bonus; an empty effect string
    /// matches any target effect.
    /// </summary>
    readonly Dictionary<DamageType, (AffixType, string)[]> damageTypeSynergy = new Dictionary<DamageType, (AffixType, string)[]>
    {
        { DamageType.Sai, new[] { (AffixType.DamageVsEffect, "bleeding"), (AffixType.ApplyEffect, "bleed") } },
        { DamageType.Mace, new[] { (AffixType.ApplyEffect, "") } },
        { DamageType.Dagger, new[] { (AffixType.OnKillSpeedBoost, "") } }
    };
    private Affix ChooseAffix()
    {
        // The weights sum to 100, so before any affix is held each number is a percent chance.
        var affixWeights = new Dictionary<AffixType, float>
        {
            { AffixType.BaseDamageBoost, 19f },         // Common - flat damage boost
            { AffixType.DamageVsEnemyType, 18f },       // Common
            { AffixType.DamageVsEffect, 16f },          // Common - synergy with Sai
            { AffixType.ApplyEffect, 16f },             // Common - synergy with Sai and Mace
            { AffixType.OnKillSpeedBoost, 8f },         // Common - synergy with Dagger
            { AffixType.CritialHitChance, 7f },         // Uncommon
            { AffixType.BelowHalfHealthBoost, 6f },     // Uncommon
            { AffixType.EvadeAttack, 4.5f },            // Rare
            { AffixType.EmpowerAttack, 3f },            // Rare
            { AffixType.ChainLightning, 2f },           // Rare
            { AffixType.LifeSteal, 0.5f },              // Epic
        };
        // These types can appear at most once; the three types left out may repeat.
        var exclusiveAffixes = new HashSet<AffixType>
        {
            AffixType.BaseDamageBoost,
            AffixType.OnKillSpeedBoost,
            AffixType.CritialHitChance,
            AffixType.BelowHalfHealthBoost,
            AffixType.EvadeAttack,
            AffixType.EmpowerAttack,
            AffixType.ChainLightning,
            AffixType.LifeSteal
        };

        // Modify weights of chosen items (prevent duplicates for unique affixes & slightly reduce for regular)
        foreach (var affix in affixes)
        {
            // A held exclusive type gets weight 0; each held copy of a repeatable type cuts its
            // weight by a quarter, so two copies leave 0.5625.
            if (exclusiveAffixes.Contains(affix.type))
            {
                affixWeights[affix.type] = 0;
            }
            else if (affixWeights.ContainsKey(affix.type))
            {
                affixWeights[affix.type] *= 0.75f;
            }
        }

        // Get random number from possible and weighted affixes
        float totalWeight = affixWeights.Values.Sum();
        // Picks a point in the combined weight and walks the entries until the running sum reaches
        // it; zero-weight entries leave the running sum unchanged.
        float roll = UnityEngine.Random.Range(0f, totalWeight);
        float cumulativeWeight = 0f;

        foreach (var affixEntry in affixWeights)
        {
            cumulativeWeight += affixEntry.Value;
            if (roll <= cumulativeWeight)
            {
                return GenerateAffix(affixEntry.Key);
            }
        }

        return GenerateAffix(AffixType.BaseDamageBoost);
    }
}
