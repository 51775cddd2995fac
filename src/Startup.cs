using System;
using System.Collections;
using SocketIO;
using TapjoyUnity.Internal;
using UnityEngine;
using UnityEngine.SceneManagement;

// The start of the program: keeps the parts that live through every scene (the connection to the
// server, the loading screens, the ad service), logs in, and makes the menu with the player.
public class Startup : MonoBehaviour
{
    // The game servers to choose from and their last measured round trips (ms).
    [Serializable]
    public class Pinger
    {
        public float[] pings = { 0f };

        public int GetBestHostIndex()
        {
            int best = 0;
            for (int i = 1; i < pings.Length; i++)
            {
                if (pings[i] < pings[best]) best = i;
            }
            return best;
        }
    }

    private const float LoginDelay = 0.5f;
    private const float RestartDelay = 1f;
    private const string StoreUrl = "market://details?id=com.example.game";

    // Counts the starts of the program; Singleton instances belong to one start.
    internal static int starts;

    public bool enableTutorial = true;
    public Pinger pinger = new Pinger();

    private void Awake()
    {
        starts++;
        DontDestroyOnLoad(gameObject);
        GameContext context = Singleton<GameContext>.Instance;
        context.Startup = this;

        var socket = new GameObject("SocketIO");
        socket.transform.SetParent(transform, false);
        socket.AddComponent<SocketIOComponent>();
        gameObject.AddComponent<TapjoyUnityInit>();
        context.tapjoyManager = gameObject.AddComponent<TapjoyManager>();

        var loading = new GameObject("GameLoader");
        loading.SetActive(false);
        loading.transform.SetParent(transform, false);
        GameLoader loader = context.GameLoader = loading.AddComponent<GameLoader>();
        loader.loadingGameScreen = new GameObject("LoadingPanel");
        loader.loadingGameScreen.transform.SetParent(loading.transform, false);
        loader.loadingMatchScreen = new GameObject("LoadingMatch");
        loader.loadingMatchScreen.transform.SetParent(loading.transform, false);
        loader.loadingMatchScreen.SetActive(false);
        loading.SetActive(true);

        context.Network.Initialize();
        Singleton<NotificationCenter>.Instance.Initialize();
        // The first scene's sound player, kept through every scene: the player's load may already sound.
        if (!AudioManager.Instance)
        {
            GoonSquadSceneManager.MakeAudioManager().SetActive(true);
        }
        // The first scene; its objects come with the player (LoadPlayer).
        SceneManager.LoadScene("menu");
    }

    private void Start()
    {
        Singleton<GameContext>.Instance.Network.Start();
    }

    // Registers for push messages once a token has arrived; a match status that never comes recovers to the menu.
    private void Update()
    {
        Singleton<GameContext>.Instance.Network.CheckMatchRecovery();
        NotificationCenter notifications = Singleton<NotificationCenter>.Instance;
        if (!notifications.registered && Singleton<GameContext>.Instance.Player.IsInitialized() && notifications.CheckForToken())
        {
            notifications.registered = true;
            Singleton<GameContext>.Instance.Network.RegisterRemoteNotification();
        }
    }

    // Back from the background: the server's clock ran on meanwhile.
    private void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            Singleton<GameContext>.Instance.Network.RequestServerTime();
        }
    }

    public void DelayedLogin()
    {
        Invoke("Login", LoginDelay);
    }

    public void DelayedRegister()
    {
        Invoke("Register", LoginDelay);
    }

    // Starts again shortly, unless this device was logged out by another one.
    public void DelayedRestart()
    {
        if (!Singleton<GameContext>.Instance.loggedOut)
        {
            CancelInvoke("Restart");
            Invoke("Restart", RestartDelay);
        }
    }

    public void LoadMenuScene()
    {
        GoonSquadSceneManager.active.LoadScene("menu", false);
        Singleton<FtueFlow>.Instance.Start();
    }

    // The player's state arrived after login: the player, then the menu and the tutorial, or first the status of the
    // player's match, which takes the player back into it, to its result, or to the menu.
    public IEnumerator LoadPlayer(JSONObject state)
    {
        Player player = Singleton<GameContext>.Instance.Player;
        player.InitializeData(state);
        if (player.activeMatchId.Length > 0)
        {
            Singleton<GameContext>.Instance.Network.GetMatchStatus(player.activeMatchId);
        }
        else
        {
            LoadMenuScene();
        }
        yield break;
    }

    // Fills a new menu with the player once the scene has started.
    public IEnumerator SetupMenu()
    {
        yield return null;
        GameContext context = Singleton<GameContext>.Instance;
        if (!context.ui)
        {
            yield break;
        }
        context.ui.Setup();
        context.GameLoader.loadingGameScreen.SetActive(false);
        AudioManager.Instance.PlayMusic(AudioManager.MusicTrack.MainMenu);
    }

    // The social account belongs to another player: ask whether to load that one.
    public void ReloginSocnet()
    {
        ShowEntryPopup("ReloginPopup").GetComponent<ReloginPopup>().Show(Singleton<GameContext>.Instance.Network.reloginState);
    }

    public void ForceLogin()
    {
        Singleton<GameContext>.Instance.Restart();
    }

    // The game's store page, to update.
    public void GoToShop()
    {
        Config config = Singleton<GameContext>.Instance.Config;
        Application.OpenURL(config.isInitialized && config.ContainsCustomKey("android_share_url") ? config.GetCustom("android_share_url") : StoreUrl);
    }

    // Shows a popup of the "EntryCanvas".
    public GameObject ShowEntryPopup(string name)
    {
        GameObject popup = GameObject.Find("EntryCanvas").transform.Find(name).gameObject;
        popup.SetActive(true);
        return popup;
    }

    private void Login()
    {
        Singleton<GameContext>.Instance.Network.Login();
    }

    private void Register()
    {
        Singleton<GameContext>.Instance.Network.Register();
    }

    private void Restart()
    {
        Singleton<GameContext>.Instance.Restart();
    }
}
