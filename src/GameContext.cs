using System;
using UnityEngine;

// What the game shares: the player, the network, the config and the services, the current scene's
// UI and match, and the server's clock.
public class GameContext : Singleton<GameContext>
{
    public Player Player = new Player();
    public Network Network = new Network();
    public Config Config = new Config();
    public GAWrapper GA = new GAWrapper();
    public ViceFacebook FB = new ViceFacebook();
    public InappController InappController = new InappController();
    public TapjoyManager tapjoyManager;
    public Startup Startup;
    public GameLoader GameLoader;
    public UI ui;
    public MatchController mc;
    public SimStepManager ssm;
    // Offline outside a match.
    public MatchController.MatchType matchType = MatchController.MatchType.Offline;
    // Set by ForceLogout: this device was logged out, so a dropped connection does not restart.
    public bool loggedOut;

    public JSONObject Match { get; private set; }

    private int serverTime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    private float serverTimeSetAt;
    private string userCode = string.Empty;

    // The server's unix time now, in seconds.
    public int Time
    {
        get { return serverTime + (int)(UnityEngine.Time.realtimeSinceStartup - serverTimeSetAt); }
    }

    public void SetServerTime(int timestamp)
    {
        serverTime = timestamp;
        serverTimeSetAt = UnityEngine.Time.realtimeSinceStartup;
    }

    public void SetUserCode(string code)
    {
        userCode = code ?? string.Empty;
    }

    public string GetUserCode()
    {
        return userCode;
    }

    public void SetConfig(JSONObject config)
    {
        Config.Set(config);
        Localization.LoadLanguage(Localization.Language ?? Localization.DefaultLanguage);
        InappController.Initialize();
    }

    public void SetUI(UI ui)
    {
        this.ui = ui;
    }

    public void SetMatch(JSONObject match)
    {
        Match = match;
    }

    // Starts the program again: every object goes and a new Startup logs in afresh.
    public void Restart()
    {
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            if (t && t.parent == null)
            {
                UnityEngine.Object.DestroyImmediate(t.gameObject);
            }
        }
        new GameObject("Startup").AddComponent<Startup>();
    }

    // The account logged in on another device: this one stays off until the player logs in again.
    public void ForceLogout()
    {
        loggedOut = true;
        if (Startup)
        {
            Startup.ShowEntryPopup("ForceReloginPopup");
        }
    }
}
