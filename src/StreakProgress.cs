/// <summary>
/// Tracks a streak: a report with value 0 resets the count to 0 unless the goal is already
/// completed, and any other value is counted by CountProgress.
/// </summary>
public class StreakProgress : CountProgress
{
    public StreakProgress(int targetStreak) : base(targetStreak) {}

    public override void RecordProgress(IAchievementProgressValue value)
    {
        if ((value as CountProgressValue).value == 0)
        {
            if (!IsCompleted())
            {
                count = 0;
            }
        }
        else
        {
            base.RecordProgress(value);
        }
    }
}
