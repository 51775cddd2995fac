using UnityEngine;

// Progress of one achievement tier: the amounts recorded are added up until the target.
public class CountProgress
{
    public int target;
    public int count;

    public CountProgress(int target)
    {
        this.target = target;
    }

    public virtual void RecordProgress(IAchievementProgressValue value)
    {
        count += value.GetAmount();
    }

    public bool IsCompleted()
    {
        return count >= target;
    }

    // 0 to 1.
    public float GetProgress()
    {
        return target > 0 ? Mathf.Clamp01((float)count / target) : 1f;
    }
}
