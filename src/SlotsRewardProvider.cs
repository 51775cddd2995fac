/*
 * Turns a reward type and amount into changes to the player's state. Cash and chips go to the
 * Player, golden chips to a Slots5Reels on the same object, and safes to the safe controller. The
 * card types are given as the LineReward's cards. GiveReward reports whether anything reached the
 * player and refreshes the top HUD and crew when a UI exists; subclasses read lastSafe after
 * calling it.
 */
using System.Collections.Generic;
using UnityEngine;

// Gives a slot machine's rewards to the player.
public class SlotsRewardProvider : MonoBehaviour
{
    public enum RewardType
    {
        None,
        Cash,
        Chips,
        GoldenChips,
        CommonCard,
        RareCard,
        EpicCard,
        LegendaryCard,
        UniqueCard,
        RegularSafe,
        ReinforcedSafe,
        TitaniumSafe,
        GoldenSafe
    }

    /// <summary>
    /// Only these four types count for IsSafe; the card types fall through to the card branch of
    /// GiveReward.
    /// </summary>
    static readonly Dictionary<RewardType, Safe.Type> SafeTypes = new Dictionary<RewardType, Safe.Type>()
    {
        { RewardType.RegularSafe, Safe.Type.Regular },
        { RewardType.ReinforcedSafe, Safe.Type.Reinforced },
        { RewardType.TitaniumSafe, Safe.Type.Titanium },
        { RewardType.GoldenSafe, Safe.Type.Golden },
    };

    // The safe given by the last safe reward, null when it found no free slot.
    protected Safe lastSafe;

    public static bool IsSafe(RewardType type)
    {
        return SafeTypes.ContainsKey(type);
    }

    // Returns whether the reward reached the player (a safe needs a free slot).
    public virtual bool GiveReward(RewardType type, int amount, LineReward reward)
    {
        Player player = Singleton<GameContext>.Instance.Player;
        bool given = true;
        switch (type)
        {
            case RewardType.Cash:
                player.AddCash(amount);
                break;
            case RewardType.Chips:
                player.AddChips(amount);
                break;
            case RewardType.GoldenChips:
                Slots5Reels slots;
                // Without a Slots5Reels on this object golden chips are not given and the result
                // is false.
                given = TryGetComponent(out slots);
                // Passes the new total, not the increment: e.g. 40 held plus 10 won passes 50.
                if (given) slots.OnGetGoldenChips(slots.goldenChips + amount);
                break;
            case RewardType.None:
                given = false;
                break;
            default:
                if (IsSafe(type))
                {
                    given = GiveSafes(SafeTypes[type], amount);
                }
                else
                {
                    // Cards are generated here only when the caller has not, judged by a zero
                    // unique count.
                    if (reward.numUniqueCards == 0) reward.GenerateCards();
                    foreach (KeyValuePair<string, int> card in reward.cards)
                    {
                        // Each card count is scaled by the spin multiplier, e.g. 3 cards at
                        // multiplier 2 add 6.
                        player.cards[card.Key].AddCards(card.Value * reward.multiplier);
                    }
                    // A card reward that produced no unique card counts as not given.
                    given = reward.numUniqueCards > 0;
                }
                break;
        }

        if (Singleton<GameContext>.Instance.ui != null)
        {
            Singleton<GameContext>.Instance.ui.Refresh(UI.RefreshTypes.TopHud | UI.RefreshTypes.Crew);
        }
        return given;
    }

    bool GiveSafes(Safe.Type type, int count)
    {
        // Clamped to at least 1, so a current city of 0 still yields city-1 safes.
        int city = Mathf.Max(1, Singleton<GameContext>.Instance.Player.GetCurrentCity());
        lastSafe = null;
        for (int i = 0; i < count; i++)
        {
            Safe safe = new Safe(type, city, Safe.Status.Locked);
            // Stops at the first safe AddSafe rejects; e.g. 3 safes with room for 2 adds 2,
            // lastSafe holds the second and the result is true.
            if (!Singleton<GameContext>.Instance.Player.safeController.AddSafe(safe)) break;
            lastSafe = safe;
        }
        return lastSafe != null;
    }
}
