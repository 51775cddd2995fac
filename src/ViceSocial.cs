using UnityEngine;

// The platform's game service (leaderboard, achievements). The service is not part of the game:
// the reports are written to the log.
public class ViceSocial : Singleton<ViceSocial>
{
    public bool isSignedIn { get; private set; }

    private int wins;
    private int spins;

    public void Init()
    {
        isSignedIn = true;
        wins = 0;
        spins = 0;
        Debug.Log("Social: signed in");
    }

    public void RecordHighestRating()
    {
        Report("leaderboard highest_rating", Singleton<GameContext>.Instance.Player.highestRep);
    }

    public void RecordWin()
    {
        Report("wins", ++wins);
    }

    public void RecordSpin()
    {
        Report("spins", ++spins);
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
