// What a game event adds to an achievement's progress.
public interface IAchievementProgressValue
{
    int GetAmount();
}
