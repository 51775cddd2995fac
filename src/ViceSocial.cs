using UnityEngine;

// The platform's game service (leaderboard, achievements). The service is not part of the game:
// the reports are written to the log.
public class ViceSocial : Singleton<ViceSocial>
{
    private bool isSignedIn;

    public void Init()
    {
        isSignedIn = true;
        Debug.Log("Social: signed in");
    }

    public void RecordHighestRating()
    {
        Report("leaderboard highest_rating", Singleton<GameContext>.Instance.Player.highestRep);
    }

    public void RecordWin()
    {
        Report("win", 1);
    }

    public void RecordSpin()
    {
        Report("spin", 1);
    }

    public void RecordProgress(ViceAchievements.Type type, double progress)
    {
        Report("achievement " + type, progress);
    }

    public void Disconnect()
    {
        isSignedIn = false;
        Debug.Log("Social: signed out");
    }

    private void Report(string what, double value)
    {
        if (isSignedIn)
        {
            Debug.Log("Social: " + what + " = " + value);
        }
    }
}
