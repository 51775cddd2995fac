/*
 * Turns the player's chips, cards and safes into green chips. The constructor reads every rate
 * once from the config. Each Exchange method takes away what is given up, credits the rate times
 * the amount, and saves the player's state. When there is nothing to give up, the method returns
 * early and changes nothing.
 */
using UnityEngine;

// Exchanges chips, cards and safes for green chips at the config's rates: "green_chips_per_chip",
// "green_chips_card_rates" (by rarity) and "green_chips_safe_rates" (by safe type, per city step).
public class GreenChipsBank
{
    /// <summary>
    /// Read once when the bank is built, so config changes made later are not seen by this
    /// instance.
    /// </summary>
    private int greenChipsPerChip;
    private JSONObject cardRates;
    private JSONObject safeRates;

    public GreenChipsBank()
    {
        Config config = Singleton<GameContext>.Instance.Config;
        greenChipsPerChip = config.GetCustomInt("green_chips_per_chip");
        cardRates = new JSONObject(config.GetCustom("green_chips_card_rates"));
        safeRates = new JSONObject(config.GetCustom("green_chips_safe_rates"));
    }

    public int GetCardExchangeRate(Card card)
    {
        // The key is the lowercase rarity name, so Rarity.Epic looks up "epic".
        return (int)cardRates[card.data.rarity.ToString().ToLower()].n;
    }

    // Safes from later cities are worth more: the type's rate times (city + 1).
    public int GetSafeExchangeRate(Safe safe)
    {
        return (int)safeRates[safe.type.ToString().ToLower()].n * (safe.city + 1);
    }

    public void ExchangeChips(int chips)
    {
        Player player = Singleton<GameContext>.Instance.Player;
        // If the player lacks the chips, nothing is paid or credited; for example, 10 chips at a
        // rate of 5 give 50 green chips.
        if (!player.HaveChips(chips, true))
            return;

        player.PayChips(chips);
        player.AddGreenChips(chips * greenChipsPerChip);
        player.SaveState();
    }

    public void ExchangeCard(Card card, int numCards)
    {
        // Capped at the cards owned: asking for 5 with 3 owned exchanges 3, and a request of zero
        // or less does nothing.
        int num = Mathf.Min(numCards, card.count);
        if (num <= 0)
            return;

        Player player = Singleton<GameContext>.Instance.Player;
        card.count -= num;
        player.AddGreenChips(num * GetCardExchangeRate(card));
        Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.CardExchange, new CountProgressValue(num));
        player.SaveState();
    }

    public void ExchangeSafe(Safe safe, int multiplier)
    {
        Player player = Singleton<GameContext>.Instance.Player;
        // Remove returns false for a safe not in the player's list, so each safe pays at most
        // once; a safe of rate 100 from city 2 with multiplier 2 pays 100 * 3 * 2 = 600.
        if (!player.safeController.safes.Remove(safe))
            return;

        player.AddGreenChips(GetSafeExchangeRate(safe) * multiplier);
        player.SaveState();
    }
}
