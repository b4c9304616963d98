/*
 * Builds one weapon from the command line and replays shop actions on it. MakeWeapon creates the
 * two components and links their private references by reflection. Main writes the depth to the
 * weapon and to the static RoomManager.currentDepth, calls Initialize once, then applies each
 * upgrade or reforge in argument order. Print runs after the roll and after every action, listing
 * the WeaponDamage copy last.
 */
using System;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Does the engine's part: makes a weapon as its prefab would, sets the depth, calls Initialize and
/// then the shop's actions given on the command line, printing the weapon after each.
/// </summary>
public class Program
{
    const string Usage = "usage: dotnet run --project example -- <Scimitar|Sai|Mace|Dagger> <baseDamage> <attackFrames> <depth> [upgrade <n> | reforge]...";

    /// <summary>
    /// Creates both components, sets what the prefab's inspector sets, and joins their
    /// [SerializeField] references as the engine's serialization would.
    /// </summary>
    public static (WeaponStatsGenerator stats, WeaponDamage damage) MakeWeapon(WeaponStatsGenerator.DamageType type, float baseDamage, float attackFrames)
    {
        var stats = new WeaponStatsGenerator { type = type, baseDamage = baseDamage, attackFrames = attackFrames };
        var damage = new WeaponDamage();
        // GetField returns null when no field of that name and binding exists, so renaming either
        // field makes SetValue throw here instead of leaving the link unset.
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(WeaponStatsGenerator).GetField("weaponDamage", flags).SetValue(stats, damage);
        typeof(WeaponDamage).GetField("weaponStats", flags).SetValue(damage, stats);
        return (stats, damage);
    }

    public static void Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.WriteLine(Usage);
            return;
        }
        var type = Enum.Parse<WeaponStatsGenerator.DamageType>(args[0]);
        var (stats, damage) = MakeWeapon(type, float.Parse(args[1], CultureInfo.InvariantCulture), float.Parse(args[2], CultureInfo.InvariantCulture));
        // Both are set before Initialize, and the tests show the rolled level depends on each, so
        // the two are kept equal here.
        RoomManager.currentDepth = stats.depth = int.Parse(args[3]);
        stats.Initialize();
        Print("rolled", stats, damage);

        for (int i = 4; i < args.Length; i++)
        {
            // An "upgrade" with no number after it fails this check and falls through to the usage
            // message; ++i consumes the number so the loop resumes after it.
            if (args[i] == "upgrade" && i + 1 < args.Length)
            {
                int n = int.Parse(args[++i]);
                stats.UpgradeQuality(n);
                Print("upgrade " + n, stats, damage);
            }
            else if (args[i] == "reforge")
            {
                stats.ReRollAffixes();
                Print("reforge", stats, damage);
            }
            else
            {
                // Any actions before the unknown word have already been applied and printed.
                Console.WriteLine(Usage);
                return;
            }
        }
    }

    static void Print(string title, WeaponStatsGenerator stats, WeaponDamage damage)
    {
        Console.WriteLine($"== {title}: {stats.type}, level {stats.level}, quality {stats.quality}, affixCount {stats.affixCount}");
        foreach (var affix in stats.affixes)
            Console.WriteLine($"   affix {affix.type} {affix.value} {affix.targetEnemy ?? affix.targetEffect}".TrimEnd());
        Console.WriteLine($"   baseDPS {stats.baseDPS}, trueDamage {stats.trueDamage}, criticalHitChance {stats.criticalHitChance}, evadeChance {stats.evadeChance}");
        Console.WriteLine($"   price {stats.price}, qualityPrice {stats.qualityPrice} (qualityIncreaseCount {stats.qualityIncreaseCount}), reforgePrice {stats.reforgePrice} (reforgeCount {stats.reforgeCount})");
        Console.WriteLine($"   WeaponDamage: damage {damage.damage}, criticalHitChance {damage.criticalHitChance}");
    }
}
