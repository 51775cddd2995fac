/// <summary>
/// A fixed amount, which CountProgress.RecordProgress adds to its count.
/// </summary>
public class CountProgressValue : IAchievementProgressValue
{
    public int value;

    public CountProgressValue(int value)
    {
        this.value = value;
    }

    public int GetAmount()
    {
        return value;
    }
}
