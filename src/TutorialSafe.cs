/*
 * Nothing from the config is stored: each call to GetRemainingUnlockTime or Open looks up the
 * entry again through GetContent, chosen by tutorialBattle, and Serialize and Deserialize add only
 * tutorialBattle to the base safe's fields.
 */
using System.Collections.Generic;
using UnityEngine;

// The safe a tutorial battle gives: its unlock time, cash and cards are the entry for that battle
// in the config's "contents_safes" -> "tutorial" list.
public class TutorialSafe : Safe
{
    public int tutorialBattle;

    public TutorialSafe(JSONObject data) : base(data) {}

    public TutorialSafe(Safe.Status status, int tutorialBattle) : base(Safe.Type.Regular, 0, status)
    {
        this.tutorialBattle = tutorialBattle;
    }

    private JSONObject GetContent()
    {
        JSONObject list = Singleton<GameContext>.Instance.Config.GetSafeContentConfig()["tutorial"];
        // Out-of-range battles are clamped: with three entries, battle 5 reads the last entry
        // (index 2) and a negative battle reads the first.
        return list.list[Mathf.Clamp(tutorialBattle, 0, list.Count - 1)];
    }

    public override int GetRemainingUnlockTime()
    {
        int time = int.Parse(GetContent()["unlock_time"].str);
        // A locked safe reports its full time; once started, the time left is counted from
        // startTime, e.g. started at 1000 with 600 gives 300 at 1300, and it goes negative after
        // 1600, since nothing clamps it.
        if (status == Status.Locked)
            return time;
        return startTime + time - Singleton<GameContext>.Instance.Time;
    }

    public override Dictionary<string, int> Open(int multiplier = 1)
    {
        Player player = Singleton<GameContext>.Instance.Player;
        JSONObject content = GetContent();
        Dictionary<string, int> rewards = new Dictionary<string, int>();

        JSONObject cards = content["cards"];
        // keys[i] is a card id and list[i] its count as a string; multiplier scales the cards
        // only, while cash below is paid unscaled.
        for (int i = 0; i < cards.keys.Count; ++i)
        {
            int amount = int.Parse(cards.list[i].str) * multiplier;
            rewards[cards.keys[i]] = amount;
            player.cards[cards.keys[i]].AddCards(amount);
        }

        int cash = int.Parse(content["cash"].str);
        rewards[SafeReward.Cash.Value] = cash;
        player.AddCash(cash);

        player.infoStats.numSafesOpened.Increment(type);
        Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.SafeOpening, new CountProgressValue(1));
        return rewards;
    }

    public override JSONObject Serialize()
    {
        JSONObject root = base.Serialize();
        root.AddField("tutorialBattle", tutorialBattle);
        return root;
    }

    public override void Deserialize(JSONObject data)
    {
        base.Deserialize(data);
        // With null data the base still deserializes and tutorialBattle keeps its value.
        if (data != null)
            data.GetField(ref tutorialBattle, "tutorialBattle");
    }
}
