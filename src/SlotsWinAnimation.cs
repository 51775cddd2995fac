/*
 * Launch copies the rewards and starts Play. For each reward Play raises OnStartRewardAnimation,
 * lights the line unless a handler returned false, waits lineTime, gives the reward through Show,
 * hides the line and waits rewardTime. Rush gives every remaining reward at once and marks a
 * 5-reel provider as rushing. Bumping run makes the waiting coroutine quit. Both paths share next
 * and currentStarted, so Rush does not start again a reward that Play has already started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Plays the won lines one after another: the line and its symbols light up, then the reward is
// shown; Rush gives the remaining rewards at once.
public class SlotsWinAnimation : MonoBehaviour
{
    /// <summary>
    /// The start handler's false skips lighting the line; the shown handler's false only logs a
    /// warning.
    /// </summary>
    public delegate bool RewardEvent(LineReward reward);

    public event RewardEvent OnStartRewardAnimation;
    public event RewardEvent OnRewardAnimationShown;
    public event Action OnAnimationFinished;

    public float lineTime = 0.6f;
    // Longer than the reward popup stays, so each popup is gone before the next reward.
    public float rewardTime = 1f;

    List<LineReward> rewards = new List<LineReward>();
    int next;
    /// <summary>
    /// Generation counter: each Play keeps the value it started with and stops after a wait once
    /// Launch or Rush has changed it.
    /// </summary>
    int run;
    bool running;
    /// <summary>
    /// True between a reward's start event and its Show, so Rush raises no second start event for
    /// the reward in progress.
    /// </summary>
    bool currentStarted;
    SlotLine shownLine;

    public void Launch(List<LineReward> rewards)
    {
        this.rewards = new List<LineReward>(rewards);
        next = 0;
        running = true;
        StartCoroutine(Play(++run));
    }

    public void Rush()
    {
        if (!running) return;
        run++;
        SlotsRewardProvider5Reels provider;
        if (TryGetComponent(out provider)) provider.isRushing = true;
        HideLine();
        while (next < rewards.Count)
        {
            LineReward reward = rewards[next++];
            if (!currentStarted && OnStartRewardAnimation != null) OnStartRewardAnimation(reward);
            currentStarted = false;
            Show(reward);
        }
        Finish();
    }

    IEnumerator Play(int id)
    {
        while (next < rewards.Count)
        {
            LineReward reward = rewards[next];
            currentStarted = true;
            if (OnStartRewardAnimation == null || OnStartRewardAnimation(reward))
            {
                ShowLine(reward);
            }
            yield return new WaitForSeconds(lineTime);
            // If Rush ran during this wait, it has already shown this reward and finished, so the
            // coroutine must not show it again.
            if (id != run) yield break;

            // Advanced before Show, so a Rush during the rewardTime wait begins at the following
            // reward.
            next++;
            currentStarted = false;
            Show(reward);
            HideLine();
            yield return new WaitForSeconds(rewardTime);
            if (id != run) yield break;
        }
        Finish();
    }

    void Show(LineReward reward)
    {
        if (OnRewardAnimationShown != null && !OnRewardAnimationShown(reward))
        {
            Debug.LogWarning("Slots reward not given: " + reward.reward + " x" + reward.GetTotalAmount());
        }
    }

    void Finish()
    {
        running = false;
        if (OnAnimationFinished != null) OnAnimationFinished();
    }

    // Lights the line and, from the first reel on, the reels' visible rows holding the symbol.
    void ShowLine(LineReward reward)
    {
        Transform lines = transform.FindDeepChild("Lines");
        // Line numbers are 1-based; an out-of-range line lights no line but still highlights the
        // reels.
        if (reward.line >= 1 && reward.line <= lines.childCount)
        {
            shownLine = lines.GetChild(reward.line - 1).GetComponent<SlotLine>();
            shownLine.Show();
            shownLine.SetTransparent(false);
        }
        foreach (SlotReel reel in transform.FindDeepChild("Reels").GetComponentsInChildren<SlotReel>())
        {
            bool found = false;
            // Rows 1 to 3 are the rows checked on each reel.
            for (int row = 1; row <= 3; row++)
            {
                if (reel.IsItem(reward.symbolId, row))
                {
                    reel.HighlightItem(row);
                    found = true;
                }
            }
            // Stops at the first reel, in child order, without the symbol, e.g. the symbol on
            // reels 1, 2 and 4 lights reels 1 and 2 only.
            if (!found) break;
        }
    }

    void HideLine()
    {
        if (shownLine != null) shownLine.Hide();
        shownLine = null;
    }
}
