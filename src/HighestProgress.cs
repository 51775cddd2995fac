using UnityEngine;

// Progress that keeps the highest value recorded (a reputation, a card level) instead of adding.
public class HighestProgress : CountProgress
{
    public HighestProgress(int target) : base(target) {}

    public override void RecordProgress(IAchievementProgressValue value)
    {
        count = Mathf.Max(count, value.GetAmount());
    }
}
