/*
 * Sums one spin's rewards in totals by group name, counting each LineReward object once, and keeps
 * card ids in first-seen order for their positions. ShowTotals writes the sums into children named
 * after the groups, under WinSummary or RushSummary. The godfather bonus is paid at most once
 * until Clear starts a new spin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The totals won by one spin, by kind (cash, chips, golden chips, cards, safes), where the reward
// popups fly to; after the win the godfather's cash bonus is added.
public class WinSummary : MonoBehaviour
{
    /// <summary>
    /// Each name must exist as a descendant of both summaries with an Amount child holding a Text,
    /// since ShowTotals uses the found objects without a null check.
    /// </summary>
    static readonly string[] Groups = { "Cash", "Chips", "GoldenChips", "Cards", "Safes" };

    public float rushTime = 1.5f;
    public float bonusTime = 1.5f;
    public float cardSpacing = 60f;

    List<LineReward> added = new List<LineReward>();
    Dictionary<string, int> totals = new Dictionary<string, int>();
    List<string> cardIds = new List<string>();
    bool bonusGiven;

    /// <summary>
    /// Looked up again on each use: the first match, breadth first.
    /// </summary>
    Transform Summary { get { return transform.FindDeepChild("WinSummary"); } }

    public void AddReward(LineReward reward)
    {
        // The same reward object given twice, or a reward of type None, changes nothing.
        if (added.Contains(reward) || reward.rewardType == SlotsRewardProvider.RewardType.None) return;
        added.Add(reward);
        string group = GroupOf(reward.rewardType);
        totals.Increment(group, reward.GetTotalAmount());
        foreach (string id in reward.cards.Keys)
        {
            if (!cardIds.Contains(id)) cardIds.Add(id);
        }
        // Activated before ShowTotals, which then hides each group whose total is zero.
        Summary.gameObject.SetActive(true);
        ShowTotals(Summary);
    }

    public void Clear()
    {
        added.Clear();
        totals.Clear();
        cardIds.Clear();
        bonusGiven = false;
        // With the totals cleared, every group shows 0 and is hidden.
        ShowTotals(Summary);
        Summary.gameObject.SetActive(false);
        transform.FindDeepChild("RushSummary").gameObject.SetActive(false);
    }

    public Vector3 GetRewardPosition(LineReward reward)
    {
        return Summary.FindDeepChild(GroupOf(reward.rewardType)).position;
    }

    public Vector3 GetCardRewardPosition(SlotsRewardProvider.RewardType type, string cardId)
    {
        int index = cardIds.IndexOf(cardId);
        // A card not yet recorded lands one slot past the last: with two known cards and
        // cardSpacing 60, it is offset 120 to the right.
        return Summary.FindDeepChild(GroupOf(type)).position + new Vector3((index < 0 ? cardIds.Count : index) * cardSpacing, 0f, 0f);
    }

    // After a rush: the totals of everything given at once, then the godfather bonus.
    public void LaunchRushAnimation()
    {
        GameObject rush = transform.FindDeepChild("RushSummary").gameObject;
        ShowTotals(rush.transform);
        rush.SetActive(true);
        StartCoroutine(HideLater(rush, rushTime));
        LaunchGodfatherBonus();
    }

    // A godfather adds his reputation's cash bonus to the cash won, once a spin.
    public void LaunchGodfatherBonus()
    {
        int cash;
        GodfatherUtil gf = Singleton<GameContext>.Instance.Player.gf;
        // These early returns leave bonusGiven false, so a later call in the same spin can still
        // pay.
        if (bonusGiven || !totals.TryGetValue("Cash", out cash) || cash <= 0 || !gf.HasGodfather()) return;
        JSONObject state;
        if (!Singleton<GameContext>.Instance.Network.playerStates.TryGetValue(gf.GetGodfatherId(), out state) || state == null || state["reputation"] == null) return;

        // Only the part of the multiplier above 1 is added: cash 1000 with a multiplier of 1.25
        // gives 250.
        int bonus = Mathf.RoundToInt(cash * (GodfatherUtil.GetCashMultiplierFromRep((int)state["reputation"].n) - 1f));
        // Marked before the check below, so a bonus that rounds to zero still ends the attempts
        // for this spin.
        bonusGiven = true;
        if (bonus <= 0) return;
        Singleton<GameContext>.Instance.Player.AddCash(bonus);
        if (Singleton<GameContext>.Instance.ui != null) Singleton<GameContext>.Instance.ui.Refresh(UI.RefreshTypes.TopHud);

        GameObject bonusObject = Summary.FindDeepChild("GodfatherBonus").gameObject;
        bonusObject.transform.FindDeepChild("Amount").GetComponent<Text>().text = "+" + bonus;
        bonusObject.SetActive(true);
        StartCoroutine(HideLater(bonusObject, bonusTime));
    }

    void ShowTotals(Transform parent)
    {
        foreach (string group in Groups)
        {
            int total;
            totals.TryGetValue(group, out total);
            Transform item = parent.FindDeepChild(group);
            // A hidden group still gets its text, so it shows the right number when shown again.
            item.gameObject.SetActive(total > 0);
            item.FindDeepChild("Amount").GetComponent<Text>().text = total.ToString();
        }
    }

    IEnumerator HideLater(GameObject target, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The object may have been destroyed during the wait.
        if (target) target.SetActive(false);
    }

    static string GroupOf(SlotsRewardProvider.RewardType type)
    {
        switch (type)
        {
            case SlotsRewardProvider.RewardType.Cash: return "Cash";
            case SlotsRewardProvider.RewardType.Chips: return "Chips";
            case SlotsRewardProvider.RewardType.GoldenChips: return "GoldenChips";
        }
        // Types other than the three above count as Safes when IsSafe says so, and as Cards
        // otherwise.
        return SlotsRewardProvider.IsSafe(type) ? "Safes" : "Cards";
    }
}
