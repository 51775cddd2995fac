using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The 5-reel machine's rewards: each shows in the reward popup; while the win animation is
// rushed, won safes are queued and shown one by one afterwards.
public class SlotsRewardProvider5Reels : SlotsRewardProvider
{
    Queue<KeyValuePair<LineReward, Safe>> safesQueue = new Queue<KeyValuePair<LineReward, Safe>>();
    bool showingQueuedSafe;

    public bool isRushing { get; set; }

    public bool hasQueuedSafes { get { return safesQueue.Count > 0 || showingQueuedSafe; } }

    public override bool GiveReward(RewardType type, int amount, LineReward reward)
    {
        bool given = base.GiveReward(type, amount, reward);
        Safe safe = IsSafe(type) ? lastSafe : null;
        if (!isRushing && type != RewardType.None)
        {
            ShowPopup(reward, safe);
        }
        else if (safe != null)
        {
            safesQueue.Enqueue(new KeyValuePair<LineReward, Safe>(reward, safe));
        }
        return given;
    }

    // Shows the next queued safe (from the next frame); the rush ends when none is left.
    public void ProcessSafesQueue()
    {
        showingQueuedSafe = false;
        if (safesQueue.Count == 0)
        {
            isRushing = false;
            return;
        }
        showingQueuedSafe = true;
        StartCoroutine(ShowNextSafe(safesQueue.Dequeue()));
    }

    IEnumerator ShowNextSafe(KeyValuePair<LineReward, Safe> next)
    {
        yield return null;
        ShowPopup(next.Key, next.Value);
    }

    void ShowPopup(LineReward reward, Safe safe)
    {
        RewardPopup popup = transform.Find("Reward Popup").GetComponent<RewardPopup>();
        popup.reward = reward;
        popup.cards = reward.cards;
        popup.safe = safe;
        popup.gameObject.SetActive(true);
    }
}
