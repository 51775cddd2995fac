/*
 * Turns the config's safe sections into static lookup tables and answers price, drop and time
 * questions from them. FillPrices and ParseDropTable must run before the getters, which index the
 * dictionaries directly by type and then by city. Opening a safe rolls one content list by weight
 * with RollContentList, then each of its slots with RollSafeContent. GetMinimumCards and
 * GetNumCardsInContentList add up slot minimums instead of rolling. The formatters turn second
 * counts into short time strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Safe rules from the config: "safes" gives each type's unlock time, drop chance and chip price by
// city; "contents_safes" gives each type's drop table by city (cash range and weighted card lists).
public static class SafeUtils
{
    // One slot of a content list: a random card of the rarity, min to max copies.
    public class SafeContent
    {
        public Rarity rarity;
        public int min;
        public int max;
    }

    public class SafeContentList
    {
        /// <summary>
        /// Weight of this list against the others in RollContentList, not a percentage.
        /// </summary>
        public int chance;
        public List<SafeContent> list = new List<SafeContent>();
    }

    public class DropTable
    {
        /// <summary>
        /// The safe's cash bounds for one city; GetMinMaxGoldInSafe returns them as they are,
        /// without rolling.
        /// </summary>
        public int goldMin;
        public int goldMax;
        public List<SafeContentList> content = new List<SafeContentList>();
    }

    /// <summary>
    /// The config tables are not keyed by these ids but by Key's lowercased enum names.
    /// </summary>
    public static readonly Dictionary<string, Safe.Type> IdMap = new Dictionary<string, Safe.Type>()
    {
        { "safe_regular", Safe.Type.Regular },
        { "safe_reinforced", Safe.Type.Reinforced },
        { "safe_titanium", Safe.Type.Titanium },
        { "safe_golden", Safe.Type.Golden },
        { "safe_skull", Safe.Type.Skull },
        { "safe_emerald", Safe.Type.Emerald }
    };

    /// <summary>
    /// Filled by FillPrices; a type has an entry only if the prices config listed it or, for Skull,
    /// the custom cracktime key is present.
    /// </summary>
    public static Dictionary<Safe.Type, int> UnlockTimes = new Dictionary<Safe.Type, int>();
    /// <summary>
    /// One DropTable per city in config order, so the list index is the city number that
    /// GetCityCheck clamps into.
    /// </summary>
    public static Dictionary<Safe.Type, List<DropTable>> DropTables = new Dictionary<Safe.Type, List<DropTable>>();

    /// <summary>
    /// Per type, one price per city in config order.
    /// </summary>
    private static Dictionary<Safe.Type, List<int>> prices = new Dictionary<Safe.Type, List<int>>();
    private static Dictionary<Safe.Type, int> dropChances = new Dictionary<Safe.Type, int>();

    private static string Key(Safe.Type type)
    {
        // Regular becomes "regular": the section keys in both configs are the lowercased enum
        // names.
        return type.ToString().ToLower();
    }

    private static Config Config
    {
        get { return Singleton<GameContext>.Instance.Config; }
    }

    public static void ParseDropTable()
    {
        JSONObject config = Config.GetSafeContentConfig();
        // With no content config the existing tables are kept, since this return comes before the
        // Clear.
        if (config == null)
            return;

        // Rebuilt from scratch, so a type missing from the new config loses its tables and later
        // DropTables lookups for it throw.
        DropTables.Clear();
        foreach (Safe.Type type in Enum.GetValues(typeof(Safe.Type)))
        {
            JSONObject cities = config[Key(type)];
            if (cities == null)
                continue;

            List<DropTable> tables = new List<DropTable>();
            foreach (JSONObject c in cities.list)
            {
                DropTable table = new DropTable();
                // Numbers arrive as JSON strings and go through int.Parse, so a missing or
                // non-numeric field throws and stops the parse midway.
                table.goldMin = int.Parse(c["gold_min"].str);
                table.goldMax = int.Parse(c["gold_max"].str);
                foreach (JSONObject l in c["content"].list)
                {
                    SafeContentList contentList = new SafeContentList();
                    contentList.chance = int.Parse(l["chance"].str);
                    foreach (JSONObject s in l["cards"].list)
                    {
                        SafeContent content = new SafeContent();
                        // Case-insensitive, so "epic" and "EPIC" both give Rarity.Epic.
                        content.rarity = (Rarity)Enum.Parse(typeof(Rarity), s["rarity"].str, true);
                        content.min = int.Parse(s["min"].str);
                        content.max = int.Parse(s["max"].str);
                        contentList.list.Add(content);
                    }
                    table.content.Add(contentList);
                }
                tables.Add(table);
            }
            DropTables[type] = tables;
        }
    }

    public static void FillPrices()
    {
        JSONObject config = Config.GetSafePricesConfig();
        if (config != null)
        {
            // Entries are overwritten but never cleared, so a type absent from this config keeps
            // its earlier values.
            foreach (Safe.Type type in Enum.GetValues(typeof(Safe.Type)))
            {
                JSONObject s = config[Key(type)];
                if (s == null)
                    continue;

                UnlockTimes[type] = int.Parse(s["unlock_time"].str);
                dropChances[type] = int.Parse(s["drop_chance"].str);
                List<int> cityPrices = new List<int>();
                foreach (JSONObject p in s["prices"].list)
                    cityPrices.Add(int.Parse(p.str));
                prices[type] = cityPrices;
            }
        }

        // The skull safe's cooldown is the one NotificationCenter reminds of.
        if (Config.ContainsCustomKey("skull_safe_cracktime"))
            UnlockTimes[Safe.Type.Skull] = Config.GetCustomInt("skull_safe_cracktime");
    }

    public static int GetSafePrice(Safe.Type type, int city)
    {
        // Throws if FillPrices stored no prices for the type. Out-of-range cities clamp: with
        // three prices, city 7 reads index 2 and city -1 reads index 0.
        List<int> cityPrices = prices[type];
        return cityPrices[Mathf.Clamp(city, 0, cityPrices.Count - 1)];
    }

    // The nearest city the type has a drop table for.
    public static int GetCityCheck(Safe.Type type, int city)
    {
        // With four tables, city 9 gives 3 and city -2 gives 0.
        return Mathf.Clamp(city, 0, DropTables[type].Count - 1);
    }

    public static SafeContentList RollContentList(List<SafeContentList> lists)
    {
        // Weighted pick: chances 60, 30 and 10 give a total of 100; a roll of 75 passes the first
        // list (75 - 60 = 15), and 15 < 30 selects the second.
        int total = 0;
        foreach (SafeContentList l in lists)
            total += l.chance;

        int roll = UnityEngine.Random.Range(0, total);
        foreach (SafeContentList l in lists)
        {
            if (roll < l.chance)
                return l;
            roll -= l.chance;
        }
        // Reached only when no list catches the roll, as when every chance is zero and the roll is
        // 0.
        return lists[0];
    }

    // A card of the content's rarity that the player can get in the city, and how many; a count of
    // 0 when no such card is enabled.
    public static KeyValuePair<string, int> RollSafeContent(SafeContent content, int city)
    {
        List<string> ids = new List<string>();
        foreach (KeyValuePair<string, Card> kv in Singleton<GameContext>.Instance.Player.cards)
        {
            // Only enabled cards of the slot's rarity from this city or an earlier one qualify.
            if (kv.Value.enabled && kv.Value.data.rarity == content.rarity && kv.Value.data.city <= city)
                ids.Add(kv.Key);
        }

        // The +1 makes max inclusive: min 2 and max 4 give 2, 3 or 4 copies.
        int amount = UnityEngine.Random.Range(content.min, content.max + 1);
        if (ids.Count == 0 || amount <= 0)
            return new KeyValuePair<string, int>(string.Empty, 0);

        return new KeyValuePair<string, int>(ids[UnityEngine.Random.Range(0, ids.Count)], amount);
    }

    public static KeyValuePair<int, int> GetMinMaxGoldInSafe(Safe.Type type, int city)
    {
        // Key holds the minimum and Value the maximum cash of the clamped city's table.
        DropTable table = DropTables[type][GetCityCheck(type, city)];
        return new KeyValuePair<int, int>(table.goldMin, table.goldMax);
    }

    public static string GetGoldMinString(Safe.Type type, int city)
    {
        return GetMinMaxGoldInSafe(type, city).Key.ToString();
    }

    public static int RollSkullChips()
    {
        // The +1 makes the configured maximum reachable, since Random.Range excludes its upper int
        // bound.
        return UnityEngine.Random.Range(Config.GetCustomInt("skull_safe_chips_min"), Config.GetCustomInt("skull_safe_chips_max") + 1);
    }

    // Player.AddSkulls keeps at most 10 skulls, so a larger value could never be reached.
    public static int GetNumSkullsToUnlock()
    {
        return Mathf.Min(Config.GetCustomInt("skull_safe_skulls", 10), 10);
    }

    // A safe won in a match, by the types' drop chances.
    public static Safe.Type GetRandomSafeType()
    {
        // The same weighted roll as RollContentList, over the parsed drop chances in the
        // dictionary's enumeration order.
        int total = 0;
        foreach (KeyValuePair<Safe.Type, int> kv in dropChances)
            total += kv.Value;

        int roll = UnityEngine.Random.Range(0, total);
        foreach (KeyValuePair<Safe.Type, int> kv in dropChances)
        {
            if (roll < kv.Value)
                return kv.Key;
            roll -= kv.Value;
        }
        // Returned when no chance catches the roll, as when no chances were parsed at all.
        return Safe.Type.Regular;
    }

    // The cards of each rarity that every content list of the safe holds at least.
    public static Dictionary<Rarity, int> GetMinimumCards(Safe.Type type, int city)
    {
        List<SafeContentList> lists = DropTables[type][GetCityCheck(type, city)].content;
        Dictionary<Rarity, int> minimum = new Dictionary<Rarity, int>();
        foreach (Rarity rarity in Enum.GetValues(typeof(Rarity)))
        {
            int least = int.MaxValue;
            foreach (SafeContentList l in lists)
            {
                int sum = 0;
                foreach (SafeContent content in l.list)
                {
                    if (content.rarity == rarity)
                        sum += content.min;
                }
                // Minimum across lists of each list's summed slot mins: lists whose Rare slots sum
                // to 3 and 1 give Rare 1, and a list without Rare slots gives 0.
                least = Mathf.Min(least, sum);
            }
            // Without any list, least would stay int.MaxValue, so 0 is stored instead.
            minimum[rarity] = lists.Count > 0 ? least : 0;
        }
        return minimum;
    }

    public static int GetNumCardsInContentList(SafeContentList contentList)
    {
        // Counts only guaranteed copies: slots with mins 2 and 1 give 3, whatever their maxima.
        int num = 0;
        foreach (SafeContent content in contentList.list)
            num += content.min;
        return num;
    }

    // A countdown: "2h 05m", "4m 09s", "12s".
    public static string GetPrettyTime(int seconds)
    {
        seconds = Mathf.Max(seconds, 0);
        int h = seconds / 3600;
        int m = seconds % 3600 / 60;
        int s = seconds % 60;
        // 7509 seconds gives h 2, m 5, s 9 and reads "2h 05m"; seconds are dropped once hours
        // show, and negative input reads "0s".
        if (h > 0)
            return string.Format("{0}h {1:00}m", h, m);
        if (m > 0)
            return string.Format("{0}m {1:00}s", m, s);
        return string.Format("{0}s", s);
    }

    // A duration without zero parts: "3h", "1h 30m", "45m", "20s".
    public static string GetFormattedTime(int seconds)
    {
        seconds = Mathf.Max(seconds, 0);
        int h = seconds / 3600;
        int m = seconds % 3600 / 60;
        // 3605 seconds reads "1h" because the 5 seconds are dropped, and 90 seconds reads "1m".
        if (h > 0)
            return m > 0 ? string.Format("{0}h {1}m", h, m) : string.Format("{0}h", h);
        if (m > 0)
            return string.Format("{0}m", m);
        return string.Format("{0}s", seconds);
    }

    // Only the largest unit: "3d", "5h", "12m", "40s".
    public static string GetHighestFormattedTime(int seconds)
    {
        seconds = Mathf.Max(seconds, 0);
        // Each unit truncates: 86399 seconds reads "23h" and 119 reads "1m".
        if (seconds >= 86400)
            return string.Format("{0}d", seconds / 86400);
        if (seconds >= 3600)
            return string.Format("{0}h", seconds / 3600);
        if (seconds >= 60)
            return string.Format("{0}m", seconds / 60);
        return string.Format("{0}s", seconds);
    }
}
