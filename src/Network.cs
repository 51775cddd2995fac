/*
 * Maintains a Socket.IO connection to the game server. Outgoing calls build JSONObject payloads
 * and emit named events, and SetupCallbacks registers the handlers that send replies on to
 * GameContext singletons, UI components and the game loader. Initialize must run before Start,
 * because Start registers callbacks on the socket that Initialize looks up. Login runs as a chain
 * of events: connect, then login or register, then "credentials", "loggedIn" and "state". Several
 * pieces of state are shared between requests and replies: playerStates and stateCallbacks for
 * other players' states, ActiveStatePushes for unacknowledged state pushes, and matchRecoveryTimer
 * for match recovery. NetworkUtils supplies the base64, checksum and deflate helpers used for
 * state payloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Facebook.MiniJSON;
using SocketIO;
using Unity.IO.Compression;

[System.Serializable]
public class Network
{
    /// <summary>
    /// Seconds that CheckMatchRecovery waits after the timer is armed before it abandons the match;
    /// a timer armed at realtime 100.0 triggers recovery on the first check after 107.0.
    /// </summary>
    public const float MATCH_RECOVERY_TIME = 7f;
    
    // Network types
    public enum MatchStatus
    {
        /// <summary>
        /// The handlers cast the server's numeric "status" field to this enum, so member order
        /// fixes the values Waiting=0, Started=1, Finished=2 and Closed=3; reordering the members
        /// would change how replies are read.
        /// </summary>
        Waiting,
        Started,
        Finished,
        Closed
    };
    
    public enum SocialNetwork
    {
        /// <summary>
        /// GetSocialNetwork turns these members into the lowercase type strings sent with
        /// connectSocnet.
        /// </summary>
        FB,
        GC,
        GP
    };
    
    // Social networks
    public GFNetwork gfNetwork;
    public TapjoyNetwork tapjoyNetwork;
    
    // Login credentials
    [SerializeField]
    private Credentials credentials = new Credentials();
    
    /// <summary>
    /// Holds the payload of the last "reloginSocnet" event; it is assigned before
    /// Startup.ReloginSocnet is called, so it is already in place when that call runs.
    /// </summary>
    public JSONObject reloginState;
    
    // Matches
    private MatchNetwork networking;
    
    /// <summary>
    /// Holds the realtime timestamp at which a match reply started being awaited, or -1 when
    /// nothing is pending; CheckMatchRecovery acts only while the value is positive.
    /// </summary>
    private float matchRecoveryTimer = -1f;
	
    /// <summary>
    /// Holds partial states of other players keyed by user id; each "states" reply merges into the
    /// entry already here instead of replacing it.
    /// </summary>
    public Dictionary<string, JSONObject> playerStates = new Dictionary<string, JSONObject>();
    /// <summary>
    /// Holds one-shot callbacks keyed by user id, run and removed when that user's state arrives;
    /// each id holds only one callback, so a later RequestPlayerState with an action replaces the
    /// earlier one.
    /// </summary>
    public Dictionary<string, Action> stateCallbacks = new Dictionary<string, Action>();
    
    public SocketIOComponent socket;

    /// <summary>
    /// Incremented by PushState and decremented by the "statePushed" handler, so the value counts
    /// pushes the server has not yet acknowledged.
    /// </summary>
    public int ActiveStatePushes { get; private set; }

    public Network()
    {
        // The helpers receive this instance now, but gfNetwork gets the socket only later, in
        // Initialize.
        gfNetwork = new GFNetwork(this);
        tapjoyNetwork = new TapjoyNetwork(this);
        ActiveStatePushes = 0;
    }

    public void Initialize()
    {
        // A SocketIOComponent must exist in the scene at this point, because every later method
        // uses socket without a null check.
        socket = GameObject.FindObjectOfType<SocketIOComponent>();

        gfNetwork.Initialize(socket);
    }
    
    public void Start()
    {
        // Credentials are loaded first so that OnConnected can choose between login and register.
        // Callbacks are registered before connecting so the connect handler is already in place.
        credentials.Load();
        SetupCallbacks();
        StartLoginProcedure();
    }
    
    public Credentials GetCredentials()
    {
        return credentials;
    }
    
    public void HandleSocialLogin (string id, string uname, Network.SocialNetwork network)
    {
        ConnectSocnet(id, uname, network);
    }

    public void SetMatchNetwork(MatchNetwork net)
    {
        this.networking = net;
    }
    
    private void StartLoginProcedure()
    {
        // Connect is requested only when the socket is not already connected.
        if (!socket.IsConnected)
        {
            socket.Connect();
        }
    }

    public void Register()
    {
        // Starts account creation; the server's "credentials" reply is saved by OnCredentials,
        // which then logs in.
        JSONObject data = new JSONObject();
        data.AddField("deviceid", SystemInfo.deviceUniqueIdentifier);
        // Any platform other than Android is reported as "ios".
        data.AddField("platform", Application.platform == RuntimePlatform.Android ? "android" : "ios");

        socket.Emit("register", data);
    }

    public void Login()
    {
        // When the server answers with an "err" of type InvalidCreds, or InvalidData for the login
        // call, the handler falls back to Register and creates a fresh account.
        JSONObject data = new JSONObject();
        data.AddField("userid", credentials.userid);
        data.AddField("secret", credentials.secret);

        socket.Emit("login", data);
    }

    public void PullState()
    {
        socket.Emit("pullState");
    }

    public void PushState(JSONObject data)
    {
        JSONObject wrapper = new JSONObject();
        // Encode data in base64 and add cheksum. It's neccessary to prevent corrupting data during jsonification on server.
        string str = NetworkUtils.EncodeBase64(data.ToString());
        
        wrapper.AddField("data", str);
        wrapper.AddField("checksum", NetworkUtils.CalcChecksum(str));

        socket.Emit("pushState", wrapper);
        // Counted only after the emit; the count drops again when "statePushed" arrives.
        ActiveStatePushes += 1;
    }

    public void ConnectSocnet(string uid, string uname, SocialNetwork network, bool force = false)
    {
        JSONObject data = new JSONObject();
        data.AddField("uid", uid);
        data.AddField("uname", uname);
        data.AddField("type", GetSocialNetwork(network));
        // The force flag is sent as given, defaulting to false.
        data.AddField("force", force);
        
        socket.Emit("connectSocnet", data);
    }
    
    //GAME API
    public void SpinSlots3Reel(int betId){
        // The reply arrives as "spinRoll3" and goes to the Slots3Reels component on the object
        // named Slots3Reel.
        JSONObject data = new JSONObject();
        data.AddField("betid", betId);
        
        socket.Emit("spinRoll3",data);
    }
    
    public void SpinSlots5Reel(int numLines,int multiplier){
        JSONObject data = new JSONObject();
        data.AddField("lines", numLines);
        data.AddField("multiplier", multiplier);

        int cityId = Singleton<GameContext>.Instance.Player.GetCurrentCity();
        // A current city of 0 is sent as city 1, so a player without a current city spins against
        // city 1.
        if (cityId == 0)
            cityId = 1;
        data.AddField("city", cityId);
        
        socket.Emit("spinRoll5",data);
    }
    
    public void SpinGoldenSlots(int numLines,int multiplier){
        JSONObject data = new JSONObject();
        data.AddField("lines", numLines);
        
        int cityId = Singleton<GameContext>.Instance.Player.GetCurrentCity();
        if (cityId == 0)
            cityId = 1;
        data.AddField("city", cityId);
        data.AddField("multiplier", multiplier);
        // Golden spins use the same spinRoll5 event as normal 5-reel spins, marked by this extra
        // flag, so their replies also go through OnSpinRoll5.
        data.AddField("golden", true);
        
        socket.Emit("spinRoll5",data);
    }

    public void GetJackpot(bool is5Reel)
    {
        JSONObject data = new JSONObject();
        // The "jackpot" reply is handled by OnGetJackpot, which updates the 5-reel UI when it
        // exists and the 3-reel UI otherwise.
        data.AddField("type", is5Reel ? "slot5" : "slot3");

        socket.Emit("getJP", data);
    }

    public void GetGoldenChips()
    {
        socket.Emit("getGChips");
    }

    public void VerifyIAP(string transactionId, string receipt, string productId)
    {
        JSONObject request = new JSONObject();
        JSONObject data = new JSONObject();

        data.AddField("transaction_id", transactionId);
        data.AddField("receipt", receipt);
        data.AddField("product_id", productId);

        // The platform name comes from InappController's table keyed by the running platform; the
        // transaction details are nested under "transaction", and the result comes back as
        // "iapVerified".
        request.AddField("platform", InappController.CONFIG_PLATFORM_NAME[Application.platform]);
        request.AddField("transaction", data);

        socket.Emit("iap", request);        
    }

    public void RegisterRemoteNotification()
    {
        JSONObject request = new JSONObject();

        request.AddField("deviceid", SystemInfo.deviceUniqueIdentifier);
        // The token is read from NotificationCenter at call time, so this call should come after
        // that component has a token.
        request.AddField("token", Singleton<NotificationCenter>.Instance.GetToken());
        request.AddField("platform", InappController.CONFIG_PLATFORM_NAME[Application.platform]);

        socket.Emit("registerRemoteNotification", request);
    }

    public void QueryLeaderboards(int position, int limit, int type)
    {
        JSONObject request = new JSONObject();

        request.AddField("position", position);
        request.AddField("limit", limit);
        request.AddField("type", type);

        socket.Emit("getLeaderboard", request);
    }
    
    public void QueryFriendsLeaderboards(int position, int limit, int type)
    {
        JSONObject request = new JSONObject();
        
        request.AddField("position", position);
        request.AddField("limit", limit);
        request.AddField("type", type);
        
        socket.Emit("getFriendsLeaderboard", request);
    }

    public void QueryLocalLeaderboards(int pos, int limit, float lat, float lng, string filter, int type)
    {
        JSONObject request = new JSONObject();

        request.AddField("position", pos);
        request.AddField("limit", limit);
        request.AddField("lat", lat);
        request.AddField("lng", lng);
        request.AddField("type", type);
        request.AddField("filter", filter);

        socket.Emit("getLocalLeaderboard", request);
    }

    public void QuerySquadLeaderboard(string type, int position, int limit)
    {
        JSONObject request = new JSONObject();

        request.AddField("type", type);
        request.AddField("position", position);
        request.AddField("limit", limit);

        socket.Emit("getSquadLeaderboard", request);
    }

    public void QueryGoonLeaderboard(string type, int position, int limit)
    {
        JSONObject request = new JSONObject();
        
        request.AddField("type", type);
        request.AddField("position", position);
        request.AddField("limit", limit);
        
        socket.Emit("getGoonLeaderboard", request);
    }
	
	public void RequestPlayerGangStates(JSONObject userids)
    {
        JSONObject request = new JSONObject();
        request.AddField("userids", userids);

        // The filter names which state fields to return. Replies come through the shared "states"
        // handler and are merged into playerStates.
        JSONObject fields = new JSONObject(JSONObject.Type.ARRAY);
        fields.list.Add(JSONObject.CreateStringObject("name"));
        fields.list.Add(JSONObject.CreateStringObject("level"));
        fields.list.Add(JSONObject.CreateStringObject("reputation"));
        fields.list.Add(JSONObject.CreateStringObject("avatar_url"));
        fields.list.Add(JSONObject.CreateStringObject("godfather.sentTaxes"));
        fields.list.Add(JSONObject.CreateStringObject("cards"));
        request.AddField("filter", fields);
        socket.Emit("getStates", request);
    }
    
    public void RequestPlayerBasicStates(IEnumerable<string> userids)
    {
        JSONObject request = new JSONObject();
        // Each id becomes a JSON string element; empty input sends an empty array.
        JSONObject jids = new JSONObject(JSONObject.Type.ARRAY);
        foreach (string id in userids)
        {
            jids.list.Add(JSONObject.CreateStringObject(id));
        }
        request.AddField("userids", jids);

        JSONObject fields = new JSONObject(JSONObject.Type.ARRAY);
        fields.list.Add(JSONObject.CreateStringObject("name"));
        fields.list.Add(JSONObject.CreateStringObject("level"));
        request.AddField("filter", fields);
        socket.Emit("getStates", request);
    }
    
    public void RequestPlayerState(string id, Action action = null)
    {
        // The callback is stored before the emit so it is present when the reply is handled. A
        // null action leaves any earlier callback for this id in place.
        if (action != null)
        {
            stateCallbacks[id] = action;
        }
        JSONObject userids = new JSONObject(JSONObject.Type.ARRAY);
        // Replaces the array's list with a fresh, empty one before the single id is added.
        userids.list = new List<JSONObject>();
        userids.list.Add(JSONObject.CreateStringObject(id));

        JSONObject request = new JSONObject();
        request.AddField("userids", userids);
        
        JSONObject fields = new JSONObject(JSONObject.Type.ARRAY);
        fields.list.Add(JSONObject.CreateStringObject("name"));
        fields.list.Add(JSONObject.CreateStringObject("level"));
        fields.list.Add(JSONObject.CreateStringObject("userCode"));
        fields.list.Add(JSONObject.CreateStringObject("reputation"));
        fields.list.Add(JSONObject.CreateStringObject("currentCity"));
        fields.list.Add(JSONObject.CreateStringObject("wins"));
        fields.list.Add(JSONObject.CreateStringObject("highestRep"));
        fields.list.Add(JSONObject.CreateStringObject("favCard"));
        fields.list.Add(JSONObject.CreateStringObject("availableCards"));
        fields.list.Add(JSONObject.CreateStringObject("unlockedCards"));
        fields.list.Add(JSONObject.CreateStringObject("currentDeck"));
        request.AddField("filter", fields);
        socket.Emit("getStates", request);
    }

    public void GetUsersInfo(string searchText, int minRep = 0, int maxRep = 0, bool excludeGF = false)
    {
        JSONObject request = new JSONObject();
        
        // searchText must not be null; empty text leaves the phrase out of the request.
        if (searchText.Length > 0)
            request.AddField("phrase", searchText);
        
        // A reputation range is sent only when at least one bound is nonzero and min is below max;
        // (0,500) sends 0 to 500, while (0,0) and (100,50) send no range.
        if (minRep != 0 || maxRep != 0)
        {
            if (minRep < maxRep)
            {
                request.AddField("from_rep", minRep);
                request.AddField("to_rep", maxRep);
            } 
        }
        
        // ex_gf is added only when true; false is never sent explicitly.
        if (excludeGF)
            request.AddField("ex_gf", excludeGF);
        
        socket.Emit("getUsersInfo", request);
    }
    
    public void GetRandomUsers(int limit, int minRep = 0, int maxRep = 0, bool excludeGF = false)
    {
        JSONObject request = new JSONObject();
        
        request.AddField("limit", limit);
        
        if (minRep != 0 || maxRep != 0)
        {
            if (minRep < maxRep)
            {
                request.AddField("from_rep", minRep);
                request.AddField("to_rep", maxRep);
            } 
        }
        
        if (excludeGF)
            request.AddField("ex_gf", excludeGF);
        
        // Uses the same event as GetUsersInfo, but sends a limit and the rnd flag instead of a
        // phrase.
        request.AddField("rnd", true);
        
        socket.Emit("getUsersInfo", request);
    }

    public void OnSocnetConnected(JSONObject data)
    {
    }

    public void OnReloginSocnet(JSONObject data)
    {
        reloginState = data;
        Singleton<GameContext>.Instance.Startup.ReloginSocnet();
    }

    /// <summary>
    /// Server-issued credentials are saved before logging in, so after a restart OnConnected finds
    /// a user id and logs in instead of registering again.
    /// </summary>
    public void OnCredentials(string userid, string secret)
    {
        credentials.userid = userid;
        credentials.secret = secret;
        credentials.Save();
        Login();
    }

    public void OnState(JSONObject state)
    {
        //optimize, skip if other scene
        if (Singleton<GameContext>.Instance.matchType != MatchController.MatchType.Offline)
            return;
        // State is applied only outside a match. LoadPlayer runs as a coroutine on the Startup
        // component, so loading can span several frames.
        Singleton<GameContext>.Instance.Startup.StartCoroutine(Singleton<GameContext>.Instance.Startup.LoadPlayer(state));
    }
    
    private void OnConnected()
    {
        // A stored user id leads to a login; without one, the device registers.
        if (credentials.HaveUserId())
        {
            Singleton<GameContext>.Instance.Startup.DelayedLogin();
        }
        else
        {
            Singleton<GameContext>.Instance.Startup.DelayedRegister();
        }
    }

    public void OnSpinRoll5(JSONObject data)
    {
        Singleton<GameContext>.Instance.ui.slots5Reels.OnSpinResponse(data);
    }

    public void OnSpinRoll3(JSONObject data)
    {
        // Find locates only an active object named Slots3Reel, so that object must be active when
        // the reply arrives.
        GameObject.Find("Slots3Reel").GetComponent<Slots3Reels>().OnSpinResponse(data);
    }

    public void OnGetGoldenChips(JSONObject data)
    {
        int points = 0;
        // GetField leaves points at 0 when the "gchips" field is missing.
        data.GetField(ref points, "gchips");
        Singleton<GameContext>.Instance.ui.slots5Reels.OnGetGoldenChips(points);
    }

    public void OnLeaderboards(JSONObject data)
    {
        Transform leaderboards = GameObject.Find("Canvas").transform.FindDeepChild("Leaderboards");
        // The result is delivered only if a Leaderboards child exists under Canvas; otherwise it
        // is dropped.
        if (leaderboards != null)
        {
            LeaderboardsPopup leaderboardsPopup = leaderboards.GetComponent<LeaderboardsPopup>();
            leaderboardsPopup.OnLeaderboards(data);
        }
    }

    public void OnSquadLeaderboards(JSONObject data)
    {
        GameObject squadLeaderboards = GameObject.Find("Canvas").transform.FindDeepChild("SquadLeaderboards").gameObject;
        if (squadLeaderboards != null)
        {
            SquadLeaderboardPopup leaderboardsPopup = squadLeaderboards.GetComponent<SquadLeaderboardPopup>();
            leaderboardsPopup.OnLeaderboard(data);
        }
    }

    public void OnGoonLeaderboards(JSONObject data)
    {
        GameObject goonLeaderboards = GameObject.Find("Canvas").transform.FindDeepChild("GoonLeaderboards").gameObject;
        if (goonLeaderboards != null)
        {
            GoonLeaderboardPopup leaderboardsPopup = goonLeaderboards.GetComponent<GoonLeaderboardPopup>();
            leaderboardsPopup.OnLeaderboard(data);
        }
    }

    public void OnGetJackpot(JSONObject data)
    {
        int jackpotValue = 0;
        // jackpotValue stays 0 when "amount" is missing.
        data.GetField(ref jackpotValue, "amount");
        Slots5Reels reels = Singleton<GameContext>.Instance.ui.slots5Reels;
        // The 5-reel UI takes precedence; the 3-reel UI under Canvas is tried only when
        // ui.slots5Reels is null. If neither exists, the value is dropped.
        if (reels != null)
        {
            reels.UpdateJackpot(jackpotValue);
            return;
        }
        
        Transform slots3 = GameObject.Find("Canvas").transform.FindDeepChild("Slots3Reel");
        Slots3Reels reels3 = slots3 != null ? slots3.GetComponent<Slots3Reels>() : null;
        if (reels3 != null) {
            reels3.UpdateJackpot (jackpotValue);
            return;
        }
    }

    public void PostRemoteNotification(IEnumerable<string> userIds, int type, IEnumerable<string> replacements)
    {
        var req = new JSONObject();
        req.AddField("userids", JSONExtensions.FromEnumerable(userIds, null));
        req.AddField("type", type);
        req.AddField("replacements", JSONExtensions.FromEnumerable(replacements, null));

        socket.Emit("postRN", req);
    }

    public void OnIapVerification(JSONObject data)
    {
        // Success counts either as a JSON boolean true or as the string "true"; any other reply
        // returns without notifying InappController.
        if ( (data["success"].IsBool && data["success"].b) || data["success"].str == "true" )
        {
            Singleton<GameContext>.Instance.InappController.OnInappPurchased(data["product_id"].str);
        }
    }

    public void OnSearchResult(JSONObject data)
    {
        // The search result is delivered only while a SearchForUser popup is open.
        ExPanel popup = PopupController.main.GetFirstPopup(PopupType.SearchForUser);
        if (popup)
            popup.GetComponent<SearchUserPopup>().OnResult(data);
    }

    public void GetMatch(MatchController.GameType type)
    {
        var req = new JSONObject();
        // The game type is sent as its integer value, along with the balance version and the index
        // of the best host reported by the pinger.
        req.AddField("type", (int)type);
        req.AddField("version", MatchController.BALANCE_VERSION.ToString());
        req.AddField("hostid", GameObject.FindObjectOfType<Startup>().pinger.GetBestHostIndex());
        socket.Emit("getMatch", req);
    }

    public void GetMatchStatus(string matchId)
    {
        // Arms the recovery timer before the emit; a later "matchInfo" or "matchStatus" reply
        // disarms it.
        this.matchRecoveryTimer = Time.realtimeSinceStartup;

        var data = new JSONObject();
        data.AddField("matchid", matchId);
        Singleton<GameContext>.Instance.Network.socket.Emit("getMatchStatus", data);
    }

    public void CheckMatchRecovery()
    {
        // Acts only when the timer is armed and more than MATCH_RECOVERY_TIME has passed. It then
        // disarms the timer, clears and saves the active match, and returns to the menu, so a lost
        // reply cannot leave the player stuck.
        if (this.matchRecoveryTimer > 0f && Time.realtimeSinceStartup > this.matchRecoveryTimer + MATCH_RECOVERY_TIME)
        {
            Debug.LogError("Recovering from broken match state");
            this.matchRecoveryTimer = -1f;
            Singleton<GameContext>.Instance.Player.activeMatchId = string.Empty;
            Singleton<GameContext>.Instance.Player.activeGameType = MatchController.GameType.None;
            Singleton<GameContext>.Instance.Player.SaveState();
            Singleton<GameContext>.Instance.Startup.LoadMenuScene();
        }
    }
    
    private void SetupCallbacks()
    {
        // The helper objects register their own handlers on the same socket before the default
        // ones below.
        gfNetwork.SetupCallbacks();
        tapjoyNetwork.SetupCallbacks();

        // Default events

        socket.On("error", delegate(SocketIOEvent e)
        {
            Debug.LogError("Server error: " + e);
        });
        socket.On("err", delegate(SocketIOEvent e)
        {
            Debug.LogError("Server err: " + e);
            var type = e.data["type"].str;
            // Bad credentials, or invalid data on the login call, lead to a new registration;
            // InvalidAuth restarts instead. Other error types are only logged.
            if (type == "InvalidCreds" || (type == "InvalidData" && e.data.HasField("call") && e.data["call"].str == "login"))
            {
                Register();
            }
            else if (type == "InvalidAuth")
            {
                Singleton<GameContext>.Instance.Startup.DelayedRestart();
            }
        });
        socket.On("connect", delegate(SocketIOEvent e)
        {
            OnConnected();
        });
        socket.On("disconnect", delegate(SocketIOEvent e)
        {
            Debug.LogError("Received 'disconnect'");
            // During any online or fake match, the match controller handles the disconnect;
            // offline, the game restarts.
            if (Singleton<GameContext>.Instance.matchType != MatchController.MatchType.Offline)
                Singleton<GameContext>.Instance.mc.OnDisconnect();
            else
                Singleton<GameContext>.Instance.Startup.DelayedRestart();
        });

        // Netwrk messages
        socket.On("credentials", delegate(SocketIOEvent e)
        {
            this.OnCredentials(e.data["userid"].str, e.data["secret"].str);
        });
        socket.On("loggedIn", delegate(SocketIOEvent e)
        {
            // Config and state arrive base64-encoded like pushed state. int.Parse throws if
            // current_ts is not an integer string. PullState then requests the player's own state,
            // which arrives as "state".
            JSONObject config = JSONObject.Create(NetworkUtils.DecodeBase64(e.data["config"]["data"].str));
            Singleton<GameContext>.Instance.SetServerTime(int.Parse(e.data["current_ts"].str));
            var userCode = e.data["userData"]["code"].str;
            Singleton<GameContext>.Instance.SetUserCode(userCode);
            Singleton<GameContext>.Instance.SetConfig(config);
            PullState();
        });
        socket.On("socnetConnected", delegate(SocketIOEvent e)
        {
            this.OnSocnetConnected(e.data);
        });
        socket.On("reloginSocnet", delegate(SocketIOEvent e)
        {
            this.OnReloginSocnet(e.data);
        });
        socket.On("loggedInOtherDevice", delegate(SocketIOEvent e)
        {
            // Sends a disconnect event to the server and then logs out locally.
            socket.Emit("disconnect");
            Singleton<GameContext>.Instance.ForceLogout();
        });

        socket.On("state", delegate(SocketIOEvent e)
        {
            JSONObject state = JSONObject.Create(NetworkUtils.DecodeBase64(e.data["data"].str));
            this.OnState(state);
        });
        socket.On("start", delegate(SocketIOEvent e)
        {
            networking.OnStart(e.data);
        });
        socket.On("states", delegate(SocketIOEvent e)
        {
            // The list holds one entry per user; each entry's data is decoded and stamped with its
            // server ts as lastStateUpdate.
            foreach (JSONObject state in e.data.list)
            {
                JSONObject userState = JSONObject.Create(NetworkUtils.DecodeBase64(state["data"].str));
                userState.AddField("lastStateUpdate", state["ts"].str);
                string userId = state["userid"].str;

                if (playerStates.ContainsKey(userId))
                {
                    // When both the cached state and the new state carry godfather, the old one is
                    // removed first, so Merge installs the new godfather object whole instead of
                    // combining it with stale fields.
                    if (playerStates[userId].HasField("godfather") && userState.HasField("godfather"))
                    {
                        playerStates[userId].RemoveField("godfather");
                    }
                    playerStates[userId].Merge(userState);
                }
                else
                {
                    playerStates[userId] = userState;
                }
				
				// The callback runs after the cache is updated, so it can read
				// playerStates[userId], and it is then removed so it fires once.
				if (stateCallbacks.ContainsKey(userId))
                {
                    stateCallbacks[userId].Invoke();
                    stateCallbacks.Remove(userId);
                }
            }

            // Called once per reply, after every entry has been merged.
            gfNetwork.OnReceivedGangUserStates();
        });

        socket.On("usersInfo", delegate(SocketIOEvent e)
        {
            OnSearchResult(e.data);
        });
        socket.On("statePushed", delegate(SocketIOEvent e)
        {
            // Pairs with the increment in PushState.
            this.ActiveStatePushes--;
        });
        //On verify iap
        socket.On("iapVerified", delegate(SocketIOEvent e)
        {
            OnIapVerification(e.data);
        });
        socket.On("matchInfo", delegate(SocketIOEvent e)
        {
            MatchStatus status = (MatchStatus)(int)e.data["status"].n;
            Singleton<GameContext>.Instance.GameLoader.OnFoundMatch(status);
            // Any matchInfo reply disarms the recovery timer, whatever its status.
            matchRecoveryTimer = -1f;

            switch (status)
            {
                case MatchStatus.Waiting:
                case MatchStatus.Started:
                    string[] connectionAddress = e.data["udp"].str.Split(':');
                    string matchId = e.data["matchid"].str;

                    JSONObject match = new JSONObject();
                    match.AddField("host", connectionAddress[0]);
                    // The "udp" value is split at the colon: "h:6000" gives host "h" and port
                    // 6000, while a value without a port falls back to 54322.
                    int port = (connectionAddress.Length < 2 ? 54322 : Int32.Parse(connectionAddress[1]));

                    match.AddField("port", port);
                    match.AddField("token", credentials.userid);
                    match.AddField("matchId", matchId);
                    match.AddField("type", e.data["type"]);
                    match.AddField("players", e.data["players"]);
                    // FindIndex gives this user's position in the players list, or -1 if the user
                    // id is not in the list.
                    match.AddField("playerId", e.data["players"].list.FindIndex(x => x.str == credentials.userid) );
                    match.AddField("created_ts", e.data["created_ts"]);
                    match.AddField("initdata", e.data["initdata"]);
                    // Evaluated before activeMatchId is overwritten below, so it tells whether a
                    // match was already active when this reply came in.
                    match.AddField("isReconnecting", Singleton<GameContext>.Instance.Player.activeMatchId.Length > 0);

                    Singleton<GameContext>.Instance.SetMatch(match);
                    MatchController.GameType gameType = (MatchController.GameType)(int)Singleton<GameContext>.Instance.Match["type"].n;
                    Singleton<GameContext>.Instance.Player.activeMatchId = matchId;
                    Singleton<GameContext>.Instance.Player.activeGameType = gameType;
                    Singleton<GameContext>.Instance.Player.SaveState();
                    GameObject.FindObjectOfType<GameLoader>().StartGame(MatchController.MatchType.Online, gameType);
                    break;
                // Results are stored before the menu loads so the menu can show them. A Closed
                // status falls through the switch with no action.
                case MatchStatus.Finished:
                    Singleton<GameContext>.Instance.Player.pendingMatchResults = new PendingMatchResults(e.data);
                    Singleton<GameContext>.Instance.Startup.LoadMenuScene();
                    break;
            }
        });
        // Handled like "matchInfo", but without a UDP host, port or token. The game starts as
        // FakeOnline, and the recovery timer is not touched.
        socket.On("fakeMatchInfo", delegate(SocketIOEvent e)
        {
            MatchStatus status = (MatchStatus)(int)e.data["status"].n;
            Singleton<GameContext>.Instance.GameLoader.OnFoundMatch(status);

            switch (status)
            {
                case MatchStatus.Waiting:
                case MatchStatus.Started:
                    string matchId = e.data["matchid"].str;

                    JSONObject match = new JSONObject();
                    match.AddField("matchId", matchId);
                    match.AddField("type", e.data["type"]);
                    match.AddField("players", e.data["players"]);
                    match.AddField("playerId", e.data["players"].list.FindIndex(x => x.str == credentials.userid) );
                    match.AddField("created_ts", e.data["created_ts"]);

                    match.AddField("initdata", e.data["initdata"]);
                    match.AddField("isReconnecting", Singleton<GameContext>.Instance.Player.activeMatchId.Length > 0);

                    Singleton<GameContext>.Instance.SetMatch(match);
                    MatchController.GameType gameType = (MatchController.GameType)(int)Singleton<GameContext>.Instance.Match["type"].n;
                    Singleton<GameContext>.Instance.Player.SaveState();
                    GameObject.FindObjectOfType<GameLoader>().StartGame(MatchController.MatchType.FakeOnline, gameType);
                    break;
                case MatchStatus.Finished:
                    Singleton<GameContext>.Instance.Player.pendingMatchResults = new PendingMatchResults(e.data);
                    Singleton<GameContext>.Instance.Startup.LoadMenuScene();
                    break;
            }
        });
        socket.On("matchStatus", delegate(SocketIOEvent e)
        {
            // Disarms the timer first; only a Finished status re-arms it below.
            this.matchRecoveryTimer = -1f;

            MatchStatus status = (MatchStatus)(int)e.data["status"].n;
            switch (status)
            {
                case MatchStatus.Waiting:
                case MatchStatus.Started:
                case MatchStatus.Finished:
                    if (status == MatchStatus.Finished)
                    {
                        // Re-arming here means that if no matchInfo follows within
                        // MATCH_RECOVERY_TIME, CheckMatchRecovery returns the player to the menu.
                        this.matchRecoveryTimer = Time.realtimeSinceStartup;
                    }
                    // even if match is finished, player is still needed to update state
                    GetMatch(Singleton<GameContext>.Instance.Player.activeGameType);
                    break;
                case MatchStatus.Closed:
                    // Closed clears the active match and game type and returns to the menu without
                    // asking the server again.
                    Singleton<GameContext>.Instance.Player.activeMatchId = string.Empty;
                    Singleton<GameContext>.Instance.Player.activeGameType = MatchController.GameType.None;
                    Singleton<GameContext>.Instance.Startup.LoadMenuScene();
                    break;
            }
        });

        socket.On("spinRoll3", delegate(SocketIOEvent e)
        {
            OnSpinRoll3(e.data);
        });
        socket.On("spinRoll5", delegate(SocketIOEvent e)
        {
            OnSpinRoll5(e.data);
        });
        socket.On("jackpot", delegate(SocketIOEvent e)
        {
            OnGetJackpot(e.data);
        });
        socket.On("gChips", delegate(SocketIOEvent e)
        {
            OnGetGoldenChips(e.data);
        });

        socket.On("leaderboard", delegate(SocketIOEvent e)
        {
            OnLeaderboards(e.data);
        });
        socket.On("squadLeaderboard", delegate(SocketIOEvent e)
        {
            OnSquadLeaderboards(e.data);
        });
        socket.On("goonLeaderboard", delegate(SocketIOEvent e)
        {
            OnGoonLeaderboards(e.data);
        });

        socket.On("phrasePurified", delegate(SocketIOEvent e)
        {
            Singleton<GameContext>.Instance.Player.OnNewName(e.data["phrase"].str);
        });

        socket.On("ts", delegate(SocketIOEvent e)
        {
            // Answers RequestServerTime; Int32.Parse throws if ts is not an integer string.
            Singleton<GameContext>.Instance.SetServerTime(Int32.Parse(e.data["ts"].str));
        });
    }
    
    /// <summary>
    /// Requests deck-related fields for the given users, again answered through the shared "states"
    /// handler.
    /// </summary>
    private void RequestPlayerDecksStates(JSONObject userids)
    {
        JSONObject request = new JSONObject();
        request.AddField("userids", userids);
        
        JSONObject fields = new JSONObject(JSONObject.Type.ARRAY);
        fields.list.Add(JSONObject.CreateStringObject("decks"));
        fields.list.Add(JSONObject.CreateStringObject("activeDeck"));
        fields.list.Add(JSONObject.CreateStringObject("cards"));
        fields.list.Add(JSONObject.CreateStringObject("level"));
        fields.list.Add(JSONObject.CreateStringObject("name"));
        request.AddField("filter", fields);
        socket.Emit("getStates", request);
    }
    
    public void RequestServerTime()
    {
        socket.Emit("getTs");
    }

    public void PurifyPhrase(string phrase)
    {
        var req = new JSONObject();
        // Only the first 32 characters are sent, so a 40-character phrase is cut to 32; a null
        // phrase throws. The "phrasePurified" reply passes the result to Player.OnNewName.
        var purifiedPhrase = phrase.Substring(0, Math.Min(32, phrase.Length));
        req.AddField("phrase", purifiedPhrase);
        socket.Emit("purifyPhrase", req);
    }
    
    
    //SocialNetworks
    private string GetSocialNetwork (SocialNetwork network)
    {
        // Any value outside the three members falls back to "fb".
        switch(network) {
            case SocialNetwork.FB:
                return "fb";
            case SocialNetwork.GC:
                return "gc";
            case SocialNetwork.GP:
                return "gp";
        }
        return "fb";
    }
}

public static class NetworkUtils
{
    /// <summary>
    /// Decodes base64 into bytes and reads them as UTF-8, the inverse of EncodeBase64; input that
    /// is not valid base64 throws FormatException.
    /// </summary>
    public static string DecodeBase64(string str)
    {
        var bytes = Convert.FromBase64String(str);
        return System.Text.Encoding.UTF8.GetString(bytes);
    }
    
    public static string EncodeBase64(string str)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(str);
        return Convert.ToBase64String(bytes);
    }
    
    public static string CalcChecksum(string data)
    {
        // The fixed key is appended to the data before hashing, so the server must append the same
        // key to verify.
        string key = "BOO";

        Encoding utf8 = new UTF8Encoding();
        byte[] toMd5 = utf8.GetBytes (data + key);
        
        System.Security.Cryptography.HashAlgorithm provider = (System.Security.Cryptography.HashAlgorithm)System.Security.Cryptography.CryptoConfig.CreateFromName("MD5");
        
        byte[] hash = provider.ComputeHash(toMd5);
        // BitConverter writes the 16 hash bytes as dash-separated uppercase pairs; removing the
        // dashes and lowering the case gives 32 lowercase hex characters.
        string md5 = BitConverter.ToString (hash).Replace ("-", String.Empty).ToLower();
        return md5;
    }
    
    public static string Compress(string text)
    {
        byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
        MemoryStream ms = new MemoryStream();
        
        // leaveOpen is true so that disposing the deflate stream, which flushes the last
        // compressed block, leaves ms readable.
        using(DeflateStream deflateStream = new DeflateStream(ms, CompressionMode.Compress, true)) {
            deflateStream.Write(data, 0, data.Length);
        }
        // Rewinds to the start, since writing left the position at the end.
        ms.Position = 0;
        
        byte[] compressedData = new byte[ms.Length];
        ms.Read(compressedData, 0, compressedData.Length);
        return Convert.ToBase64String(compressedData);
    }

    public static string Decompress(string compressedText)
    {
        // Reverses Compress: decodes base64, inflates the bytes with the same deflate library, and
        // reads the result as UTF-8 text.
        byte[] compressedData = Convert.FromBase64String(compressedText);
        using (var memoryStream = new MemoryStream(compressedData))
        {
            using (var deflateStream = new Unity.IO.Compression.DeflateStream(memoryStream, Unity.IO.Compression.CompressionMode.Decompress))
            {
                using (var streamReader = new StreamReader(deflateStream, System.Text.Encoding.UTF8))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }
    }
}
