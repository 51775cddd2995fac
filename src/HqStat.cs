/// <summary>
/// Names one stat of a headquarters, such as hit points.
/// </summary>
public enum HqStat
{
    Hp,
    Range,
    AttackSpeed,
    Damage
}
