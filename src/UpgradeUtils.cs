using System;
using System.Collections.Generic;

// Card upgrade costs by rarity and level, and the cash paid for each card beyond the last upgrade,
// from the config's "upgrades" section.
public static class UpgradeUtils
{
    public class Upgrade
    {
        public int reqCards;
        public int reqCash;
        public int xpReward;
    }

    // UpgradeTables[rarity][level] is what reaching that level costs; level 1 has no entry.
    public static Dictionary<Rarity, Dictionary<int, Upgrade>> UpgradeTables = new Dictionary<Rarity, Dictionary<int, Upgrade>>();
    public static Dictionary<Rarity, int> CardToCashConversion = new Dictionary<Rarity, int>();

    public static void ParseUpgradeTable()
    {
        JSONObject config = Singleton<GameContext>.Instance.Config.GetCardUpgradeConfig();

        UpgradeTables.Clear();
        CardToCashConversion.Clear();
        foreach (Rarity rarity in Enum.GetValues(typeof(Rarity)))
        {
            Dictionary<int, Upgrade> table = new Dictionary<int, Upgrade>();
            UpgradeTables[rarity] = table;
            CardToCashConversion[rarity] = 0;

            JSONObject r = config != null ? config[rarity.ToString().ToLower()] : null;
            if (r == null)
                continue;

            CardToCashConversion[rarity] = int.Parse(r["card_to_cash"].str);
            JSONObject levels = r["levels"];
            for (int i = 0; i < levels.keys.Count; ++i)
            {
                Upgrade upgrade = new Upgrade();
                upgrade.reqCards = int.Parse(levels.list[i]["cards"].str);
                upgrade.reqCash = int.Parse(levels.list[i]["cash"].str);
                upgrade.xpReward = int.Parse(levels.list[i]["xp"].str);
                table[int.Parse(levels.keys[i])] = upgrade;
            }
        }
    }
}
