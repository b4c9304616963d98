/// <summary>
/// Record of one rolled weapon modifier, with optional enemy or effect target.
/// </summary>
public class Affix
{
    public AffixType type;
    public float value;
    public string targetEnemy;
    public string targetEffect;
}
