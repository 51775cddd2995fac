/*
 * A fixed lookup in which each of the nine Stats values has exactly one icon name, so indexing
 * icons with any defined value succeeds.
 */
using System.Collections.Generic;

// Icon names in the UI sheet for the rows of a card's stats panel.
public static class CardStatsHandler
{
    public enum Stats
    {
        Health,
        Damage,
        Dps,
        HQDamage,
        Radius,
        SummonSpeed,
        TokenGen,
        Buff,
        Debuff
    }

    /// <summary>
    /// A new Stats member needs a matching entry here, or lookups for it throw
    /// KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<Stats, string> icons = new Dictionary<Stats, string>()
    {
        { Stats.Health, "stat_health" },
        { Stats.Damage, "stat_damage" },
        { Stats.Dps, "stat_dps" },
        { Stats.HQDamage, "stat_hq_damage" },
        { Stats.Radius, "stat_radius" },
        { Stats.SummonSpeed, "stat_summon_speed" },
        { Stats.TokenGen, "stat_token_gen" },
        { Stats.Buff, "stat_buff" },
        { Stats.Debuff, "stat_debuff" }
    };
}
