/*
 * Describes one paying line of a slot spin and works out what it pays. The constructor maps the
 * reward key to a RewardType. GetTotalAmount multiplies amount by the bet multiplier, and
 * DoubleRewards doubles amount. For card rewards, GenerateCards picks actual cards from the
 * player's collection. The cards keep amount as it was when GenerateCards ran, so a later
 * DoubleRewards does not change them.
 */
using System.Collections.Generic;
using UnityEngine;

// One reward of a won slot line: the server's reward key and amount, times the bet multiplier.
public class LineReward
{
    /// <summary>
    /// A key not listed here maps to None, and an error is logged.
    /// </summary>
    static readonly Dictionary<string, SlotsRewardProvider.RewardType> Types = new Dictionary<string, SlotsRewardProvider.RewardType>()
    {
        { "cash", SlotsRewardProvider.RewardType.Cash },
        { "rchips", SlotsRewardProvider.RewardType.Chips },
        { "gchips", SlotsRewardProvider.RewardType.GoldenChips },
        { "card_common", SlotsRewardProvider.RewardType.CommonCard },
        { "card_rare", SlotsRewardProvider.RewardType.RareCard },
        { "card_epic", SlotsRewardProvider.RewardType.EpicCard },
        { "card_legendary", SlotsRewardProvider.RewardType.LegendaryCard },
        { "card_unique", SlotsRewardProvider.RewardType.UniqueCard },
        { "safe_regular", SlotsRewardProvider.RewardType.RegularSafe },
        { "safe_reinforced", SlotsRewardProvider.RewardType.ReinforcedSafe },
        { "safe_titanium", SlotsRewardProvider.RewardType.TitaniumSafe },
        { "safe_golden", SlotsRewardProvider.RewardType.GoldenSafe },
    };

    public int line;
    public int symbolId;
    public string reward;
    public int amount;
    public int multiplier;
    public SlotsRewardProvider.RewardType rewardType;
    // Card id -> count (before the multiplier), made by GenerateCards.
    public Dictionary<string, int> cards = new Dictionary<string, int>();

    /// <summary>
    /// Zero for non-card rewards or when no card fits; otherwise one or two after GenerateCards.
    /// </summary>
    public int numUniqueCards { get { return cards.Count; } }

    public LineReward(int line, int symbolId, string reward, int amount, int multiplier)
    {
        this.line = line;
        this.symbolId = symbolId;
        this.reward = reward;
        this.amount = amount;
        // A multiplier of zero or less becomes 1, so it can never wipe out the total.
        this.multiplier = Mathf.Max(1, multiplier);
        rewardType = GetRewardType(reward);
    }

    public static SlotsRewardProvider.RewardType GetRewardType(string reward)
    {
        SlotsRewardProvider.RewardType type;
        if (reward == null || !Types.TryGetValue(reward, out type))
        {
            Debug.LogError("Unknown slots reward: " + reward);
            return SlotsRewardProvider.RewardType.None;
        }
        return type;
    }

    public int GetTotalAmount()
    {
        // For example, amount 3 with multiplier 2 gives 6, and 12 after DoubleRewards.
        return amount * multiplier;
    }

    public void DoubleRewards()
    {
        // Only the base amount doubles; the multiplier stays as it is.
        amount *= 2;
    }

    public bool IsCardReward()
    {
        return GetCardRarity() != null;
    }

    public bool IsGoldenChipsReward()
    {
        return rewardType == SlotsRewardProvider.RewardType.GoldenChips;
    }

    // Splits the amount over one or two cards of the reward's rarity that the player's city offers.
    public void GenerateCards()
    {
        cards.Clear();
        Rarity? rarity = GetCardRarity();
        if (rarity == null || amount <= 0) return;

        Player player = Singleton<GameContext>.Instance.Player;
        // The city is raised to at least 1, so city-1 cards qualify even when GetCurrentCity
        // returns 0 or less.
        int city = Mathf.Max(1, player.GetCurrentCity());
        List<string> ids = new List<string>();
        foreach (KeyValuePair<string, Card> kv in player.cards)
        {
            // Only enabled cards of exactly this rarity, from the current city or an earlier one,
            // qualify.
            if (kv.Value.enabled && kv.Value.data.rarity == rarity.Value && kv.Value.data.city <= city) ids.Add(kv.Key);
        }
        // With no eligible card, cards stays empty.
        if (ids.Count == 0) return;

        string first = ids[Random.Range(0, ids.Count)];
        // The first pick is removed so the second card differs from it.
        ids.Remove(first);
        // A split is tried half the time, and only when there are at least two cards to give and
        // another card qualifies.
        if (amount > 1 && ids.Count > 0 && Random.Range(0, 2) == 1)
        {
            // The int overload of Random.Range excludes its maximum, so split is between 1 and
            // amount - 1. For amount 5 with split 3, the two cards get 3 and 2.
            int split = Random.Range(1, amount);
            cards[first] = split;
            cards[ids[Random.Range(0, ids.Count)]] = amount - split;
        }
        else
        {
            cards[first] = amount;
        }
    }

    Rarity? GetCardRarity()
    {
        // Types that are not cards fall through to null.
        switch (rewardType)
        {
            case SlotsRewardProvider.RewardType.CommonCard: return Rarity.Common;
            case SlotsRewardProvider.RewardType.RareCard: return Rarity.Rare;
            case SlotsRewardProvider.RewardType.EpicCard: return Rarity.Epic;
            case SlotsRewardProvider.RewardType.LegendaryCard: return Rarity.Legendary;
            case SlotsRewardProvider.RewardType.UniqueCard: return Rarity.Unique;
        }
        return null;
    }
}
