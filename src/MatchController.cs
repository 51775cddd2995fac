using DG.Tweening;
using EasyButtons;
using Lockstep;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MatchController : MonoBehaviour
{
    public bool AI_CONTROLS_MY_PLAYER;
    public bool AI_IN_OFFLINE;

    public Simulator simulator = new Simulator();
    public CommandManager commandManager = new CommandManager();

    public const int OFFLINE_PLAYER_ID = 0;
    [ReadOnly]
    public int myPlayer;

    public HandController      player1Controller;
    public HandController      player2Controller;
    public MatchProcessor[]    players;

    public List<GameObject>    defaultBuildings = new List<GameObject>();
    private List<GameObject>   colliders = new List<GameObject>();

    private List<HashSet<int>> playersDestroyed = new List<HashSet<int>>();
    private List<HashSet<int>> playersSurvived = new List<HashSet<int>>();
    private List<HashSet<int>> deathmatchPlacement = new List<HashSet<int>>();

    public string gameNotificationResult = LocalizedString.StringExtension.T("Fight is over!", "MATCH_FIGHT_IS_OVER");
    
    public SimStepManager stepManager;
    public MatchNetwork   matchNetwork;
    public bool           desynced;
    public Map            map;
    public GameType       gameType;
    public int            city;

    public event UnitSpawnedDelegate     onUnitSpawned;
    public event BuildingSpawnedDelegate onBuildingSpawned;
    public event SpellSpawnedDelegate    onSpellSpawned;
    
    public bool[] hqsAlive;
    public int[]  crownTowersAlive;

    private GameResult result;
    private JSONObject matchData;

    public static readonly int BALANCE_VERSION = 12;

    public static readonly int[] POINTS_FOR_DEATHMATCH = new[] { 20, 10, -10, -20 };
    public static readonly int[] SKULLS_FOR_DEATHMATCH = new[] { 3, 2, 1, 0 };
    public static readonly int POINTS_FOR_COOP_WIN = 15;
    public static readonly int SECONDS_BEFORE_OVERTIME = 180;
    public static readonly int SECONDS_BEFORE_MATCH_OVER = 240;

    public bool IsOvertime { get; private set; }

    private void Awake()
    {
        GameObject mapObjects = GameObject.Find("MapObjects");

        foreach (Transform o in mapObjects.transform)
        {
            if (o.gameObject.activeSelf)
            {
                if (o.GetComponent<CrownBuilding>() != null)
                {
                    defaultBuildings.Add(o.gameObject);
                }
                else
                {
                    this.colliders.Add(o.gameObject);
                }
            }
        }

        player1Controller = GameObject.Find("Panel_Player_1").GetComponent<HandController>();
        player2Controller = GameObject.Find("Panel_Player_2").GetComponent<HandController>();
    }

    // Use this for initialization
    void Start()
    {
        stepManager = GetComponent<SimStepManager>();
        Singleton<GameContext>.Instance.mc = this;
        Singleton<GameContext>.Instance.ssm = stepManager;

        if (Singleton<GameContext>.Instance.matchType == MatchType.Online)
        {
            matchNetwork = new MatchNetwork(this);
            Singleton<GameContext>.Instance.Network.SetMatchNetwork(matchNetwork);
        }

        stepManager.Setup(this.simulator, this.commandManager, matchNetwork);

        // Setup colliders.
        foreach (var c in colliders)
        {
            var simCollider = c.GetComponent<SimCollider>();
            this.simulator.CreateObject(simCollider);
            simCollider.Setup(new Vector2d(c.transform.position), map);
        }

        simulator.onLastCheck = CheckGameEnd;

        if (Singleton<GameContext>.Instance.matchType == MatchType.Online)
        {
            this.matchNetwork.OnStart(Singleton<GameContext>.Instance.Match);
        }
        else if(Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
        {
          int pid = (int)Singleton<GameContext>.Instance.Match["playerId"].n;
          GameStart(pid);
        }
        else
        {
            GameStart(OFFLINE_PLAYER_ID);
        }
    }

    public void GameStart(int playerId)
    {
        if (Singleton<GameContext>.Instance.matchType == MatchType.Online || Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
        {
        uint serverTimestamp = (uint)int.Parse(Singleton<GameContext>.Instance.Match["created_ts"].str);
        Rand.Seed(serverTimestamp);
        }
        else
        {
            Rand.Seed((uint)Time.renderedFrameCount);
        }

        var scene = SceneManager.GetActiveScene();
        var sceneName = scene.name;

        switch (sceneName)
        {
            case "game":
                gameType = GameType.Versus;
                break;
            case "deathmatch":
                gameType = GameType.Deathmatch;
                break;
            case "coop":
                gameType = GameType.Coop;
                break;
            default:
                gameType = GameType.None;
                break;
        }

        myPlayer = playerId;

        Camera.main.GetComponent<CameraManager>().RotateCameraForPlayer(myPlayer, gameType);
        Camera.main.GetComponent<CameraShake>().initialCameraPosition = Camera.main.transform.position;

        var canvasRoot = GameObject.Find("Canvas").transform;

        for (int i = 0; i < players.Length; i++)
        {
            simulator.AddCommandProcessor(i, players[i]);
            
            // Loosely set playerX as "me", and the other one as "opponent"
            HandController handController = i == myPlayer 
                                              ? player1Controller 
                                              : player2Controller;

            players[i].SetPlayerId(i);
            players[i].UpdateAvailableCards(handController, i);
        }

        // Matchmaking/city loading
        if (gameType == GameType.Versus)
        {
            city = 0;

            if (Singleton<GameContext>.Instance.matchType == MatchType.Online || Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
            {
                string opponentUserId = Singleton<GameContext>.Instance.Match["players"][0].str;
                int opponentReputation = (int)Singleton<GameContext>.Instance.Match["initdata"][opponentUserId]["rating"].n;
                city = Singleton<GameContext>.Instance.Player.GetCityFromReputation(opponentReputation);
            }
            else if (Singleton<GameContext>.Instance.matchType == MatchType.Training)
            {
                city = 0;
            }
            else
            { 
                city = Singleton<GameContext>.Instance.Player.GetCurrentCity();
            }

            Transform bg = map.transform.Find("BG");

            for (int i = bg.childCount - 1; i >= 0; i--)
            {
                Destroy(bg.GetChild(i).gameObject);
            }
            // Load map prefab
            Instantiate(GSResources.Load<GameObject>(ArenaUtil.GetArenaPrefabPath(city)), map.transform.Find("BG"));
        }

        float cardSwapTime = 3.5f;

        if (Singleton<GameContext>.Instance.matchType != MatchType.Ftue)
        {
            var cm = Camera.main.GetComponent<CameraManager>();
            cm.ZoomCamera(cm.targetFOV, 2.5f, Ease.OutQuad);

            if (Singleton<GameContext>.Instance.matchType != MatchType.Training)
            {
                GameIntroPanel.ShowIntro(Singleton<GameContext>.Instance.Match);
            }
            else
            {
                cardSwapTime = 0.0f;
            }
        }

        player1Controller.ShowHand(cardSwapTime);
        player2Controller.gameObject.SetActive(Singleton<GameContext>.Instance.matchType == MatchType.Offline); // Probably a cleaner way of doing this.
        player1Controller.transform.FindDeepChild("EmoteButton").gameObject.SetActive(Singleton<GameContext>.Instance.matchType == MatchType.Online || Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline || Singleton<GameContext>.Instance.matchType == MatchType.Offline);
        canvasRoot.Find("EmotePanel").GetComponent<EmoteController>().Setup(players.Length);

        // Spawn map buildings/crowns
        foreach (var building in defaultBuildings)
        {
            var b = building.GetComponent<CrownBuilding>();
            b.InitStats(players[b.team].level, players[b.team].GetGodfatherBoost());
            simulator.CreateObject(b);
            b.Setup(new Vector2d(building.transform.position), map, b.team);
            b.Deploy();
        }

        if (gameType == GameType.Versus)
        {
            // Spawn crate
            var crateObject = Instantiate(GSResources.Load<GameObject>("Prefabs/Objects/Crate"));
            var crate = crateObject.GetComponent<Crate>();
            simulator.CreateObject(crate);
            crate.Setup(map);
        }

        hqsAlive = new bool[players.Length];
        crownTowersAlive = new int[players.Length];

        if (Singleton<GameContext>.Instance.matchType != MatchType.Online)
        {
            simulator.Started = true;
        }

        stepManager.SetOffline(Singleton<GameContext>.Instance.matchType != MatchType.Online);
        map.GeneratePlacementZones(myPlayer, gameType);

        if (Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline || Singleton<GameContext>.Instance.matchType == MatchType.Training ||
            (AI_IN_OFFLINE && Debug.isDebugBuild && Singleton<GameContext>.Instance.matchType == MatchType.Offline))
        {
            UnityEngine.Random.InitState(UnityEngine.Time.renderedFrameCount);

            for (int i = 0; i < players.Length; i++)
            {
                if (i != myPlayer || (AI_CONTROLS_MY_PLAYER && Debug.isDebugBuild))
                {
                    var aiObj = new GameObject();
                    aiObj.name = "AI " + i;
                    var ai = aiObj.AddComponent<AIController>();
                    ai.difficulty = AIController.Difficulty.FakePlayer;
                    ai.teamId = i;
                    ai.actionFrequency = 1f;
                    ai.skill = GetAISkill(gameType);
                    ai.reputationSkill = GetAIReputationSkill(players[i].reputation);

                    if (Singleton<GameContext>.Instance.matchType == MatchType.Training)
                    {
                        ai.skill = 0.45f;
                        ai.reputationSkill = 0.25f;
                    }
                }
            }
        }

        AudioManager.Instance.PlayMusic(AudioManager.MusicTrack.Battle);

        // Match info setup
        string infoPath = "";
        switch (gameType)
        {
            case GameType.Versus:
                infoPath = "1V1Info";
                break;
            case GameType.Coop:
                infoPath = "2V2Info";
                break;
            case GameType.Deathmatch:
                infoPath = "2V2Info";
                break;
            default:
                infoPath = "1V1Info";
                break;
        }

        Transform versusInfoRoot = canvasRoot.FindDeepChild(infoPath);
        var versusInfoGameObject = versusInfoRoot.gameObject;
        versusInfoGameObject.gameObject.SetActive(true);

        if (gameType == GameType.Versus)
        {
            versusInfoGameObject.transform.Find("OpponentInfo").GetComponent<EnemyInfo>().UpdateEnemy();

            if (Singleton<GameContext>.Instance.matchType == MatchType.Training)
            {
                versusInfoGameObject.transform.Find("OpponentSkulls").gameObject.SetActive(false);
                canvasRoot.Find("SkullController").GetComponent<SkullController>().mySkulls.SetActive(false);
            }
        }
        else
        {
            if (gameType == GameType.Coop)
            {
                versusInfoGameObject.GetComponent<CoopEnemyInfo>().UpdatePlayerInfoCoop(players);

                var opponentSkulls = versusInfoGameObject.transform.Find("OpponentSkulls").gameObject;
                opponentSkulls.SetActive(true);

                var skullController = canvasRoot.transform.Find("SkullController");
                skullController.GetComponent<CoopSkullsController>().enabled = true;
                skullController.GetComponent<SkullController>().opponentSkulls = opponentSkulls;
            }
            else
            {
                versusInfoGameObject.GetComponent<CoopEnemyInfo>().UpdatePlayerInfoDM(players);
                canvasRoot.Find("SkullController").GetComponent<SkullController>().mySkulls.SetActive(false);
            }
        }

        if (Singleton<GameContext>.Instance.matchType != MatchType.Training && !Debug.isDebugBuild)
        {
            canvasRoot.Find("Menu").gameObject.SetActive(false);
            canvasRoot.Find("MenuShadow").gameObject.SetActive(false);
        }
    }
    
    public GameResult GetResult()
    {
        return this.result;
    }

    public void OnPlayerAuthenticated()
    {
        if (Singleton<GameContext>.Instance.Match["isReconnecting"].b)
        {
            matchNetwork.SendReconnectCommand();
        }
        else
        {
            this.StartSimulator();
        }
    }

    public void StartSimulator()
    {
        this.simulator.Started = true;
    }

    public void CancelMatch()
    {
        if(Singleton<GameContext>.Instance.matchType == MatchType.Online)
            this.matchNetwork.Cleanup();

        Singleton<GameContext>.Instance.Startup.LoadMenuScene();
        Singleton<GameContext>.Instance.GameLoader.loadingMatchScreen.SetActive(false);
        Singleton<GameContext>.Instance.GameLoader.loadingGameScreen.SetActive(true);
    }

    [Button]
    public void DebugWinGame()
    {
        for (int i = 0; i < defaultBuildings.Count; i++)
        {
            var o = defaultBuildings[i];
            var simObject = o.GetComponent<SimObject>();
            var crownTower = simObject as CrownBuilding;

            if (crownTower && crownTower.headquarters && !crownTower.IsOnSameTeam(myPlayer))
            {
                crownTower.DebugForceDie(myPlayer);
            }
        }
    }

    #region Spawning

    public void SpawnCardUnit(int playerId, GameObject obj, Vector2d pos)
    {
        var unit = obj.GetComponent<Unit>();
        simulator.CreateObject(unit);
        unit.Setup(pos, map, playerId);

        if (onUnitSpawned != null)
        {
            onUnitSpawned(unit);
        }
    }

    public void SpawnCardBuilding(int playerId, GameObject obj, Vector2d pos)
    {
        var building = obj.GetComponent<Building>();
        simulator.CreateObject(building);
        building.Setup(pos, map, playerId);

        if (onBuildingSpawned != null)
        {
            onBuildingSpawned(building);
        }
    }

    public void SpawnCardSpell(int playerId, GameObject obj, Vector2d pos)
    {
        var spell = obj.GetComponent<Spell>();
        this.simulator.CreateObject(spell);
        spell.Setup(pos, map, playerId);

        if (onSpellSpawned != null)
        {
            onSpellSpawned(spell);
        }
    }

    #endregion

    public void CheckGameEnd(SortedDictionary<int, SimObject> simObjects)
    {
        if (simulator.Started)
        {
            Singleton<GameContext>.Instance.GameLoader.loadingMatchScreen.SetActive(false);
        }

        if (desynced)
        {
            Debug.Log("Desynced!");
            this.HandleDesync();
        }

        CrownBuilding crownTower;
        int secondsPassed = Mathf.FloorToInt((stepManager.simStep * stepManager.GetStepTime()).ToFloat());

        Array.Clear(crownTowersAlive, 0, crownTowersAlive.Length);
        foreach (var building in defaultBuildings)
        {
            var simObject = building.GetComponent<SimObject>();
            crownTower = simObject as CrownBuilding;

            if (crownTower)
            {
                if (crownTower.headquarters)
                {
                    hqsAlive[crownTower.team] = crownTower.alive;
                }

                if (crownTower.alive)
                {
                    crownTowersAlive[crownTower.team]++;
                }
            }
        }

        this.result = this.GetGameResultFromMatch(gameType, secondsPassed);

        if (this.result != GameResult.None)
        {
            this.FinishGame(this.result, secondsPassed);
        }
    }

    public void FinishGame(GameResult result, int secondsPassed)
    {
        stepManager.FinishGame();

        int[] skulls;
        GetSkullsFromMatch(out skulls, players.Length, gameType);

        // log result
        matchData = new JSONObject();
        matchData.AddField("result",   (int) result);
        matchData.AddField("type",     (int) gameType);
        matchData.AddField("duration", secondsPassed);
        
        var skullsJson = new JSONObject(JSONObject.Type.ARRAY);

        for (int i = 0; i < skulls.Length; i++)
        {
            skullsJson.list.Add(new JSONObject((float)skulls[i]));
        }

        matchData.AddField("skulls", skullsJson);

        // add matchmaking result
        if (Singleton<GameContext>.Instance.matchType == MatchType.Online || Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
        {
            matchData.AddField("players", Singleton<GameContext>.Instance.Match["players"]);
        }
        else
        {
            var playersArray = new JSONObject(JSONObject.Type.ARRAY);

            for (int i = 0; i < players.Length; i++)
            {
                playersArray.Add(Singleton<GameContext>.Instance.Network.GetCredentials().userid);
            }

            matchData.AddField("players", playersArray);
        }

        // add nicknames
        var names = new JSONObject(JSONObject.Type.ARRAY);

        for (int i = 0; i < players.Length; i++)
        {
            names.list.Add(JSONObject.CreateStringObject(players[i].name));
        }

        matchData.AddField("player_names", names);

        // add player processor logs for versus and deathmatch & replays
        var playerProcessorsData = new JSONObject();
        for (int i = 0; i < players.Length; i++)
        {
            playerProcessorsData.AddField(matchData["players"].list[i].str, players[i].GenerateJson());
        }
        matchData.AddField("processorsData", playerProcessorsData);

        // add skulls/ratings
        JSONObject network = new JSONObject();
        if (Singleton<GameContext>.Instance.matchType == MatchType.Online || Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
        {
            JSONObject networkData = new JSONObject(JSONObject.Type.ARRAY);
            int[] ratingDeltas = new int[players.Length];

            // Add matchmaking rating.
            for (int i = 0; i < players.Length; i++)
            {
                // construct player results
                var playerEntry = new JSONObject();
                var userid = matchData["players"].list[i].str;

                playerEntry.AddField("userid", userid);

                int oldRating = (int) Singleton<GameContext>.Instance.Match["initdata"][userid]["rating"].n;
                GetNewRating(playerEntry, i, oldRating, ref ratingDeltas, gameType);

                networkData.list.Add(playerEntry);
            }

            network.AddField("players", networkData);

            // construct ratings result
            var ratingsResult = networkData.Copy();

            for (int i = 0; i < players.Length; i++)
            {
                ratingsResult.list[i].AddField("receivedRating", ratingDeltas[i]);
            }

            matchData.AddField("playersResult", ratingsResult);
        }


        if (Singleton<GameContext>.Instance.matchType == MatchType.Online || Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
        {
            network.AddField("matchid", Singleton<GameContext>.Instance.Match["matchId"].str);
        }

        string dataCompressed = NetworkUtils.Compress(matchData.ToString());
        network.AddField("data", dataCompressed);

        if (Singleton<GameContext>.Instance.matchType == MatchType.Online || Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
        {
            Singleton<GameContext>.Instance.Match.AddField("data", dataCompressed);
        }

        if (Singleton<GameContext>.Instance.matchType == MatchType.Online || Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
        {
            JSONObject delEntry = new JSONObject(JSONObject.Type.ARRAY);

            if (Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
            {
                foreach(var ent in network["players"].list)
                {
                    if (ent["userid"].str != Singleton<GameContext>.Instance.Network.GetCredentials().userid)
                        delEntry.list.Add(ent);
                }
                network["players"].list.RemoveAll(json => json["userid"].str != Singleton<GameContext>.Instance.Network.GetCredentials().userid);
            }

            Singleton<GameContext>.Instance.Network.socket.Emit("saveMatch", network);

            if(Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
            {
                foreach(var ent in delEntry.list)
                {
                    network["players"].list.Add(ent);
                }
            }
        }

        if(Singleton<GameContext>.Instance.matchType == MatchType.FakeOnline)
            Singleton<GameContext>.Instance.Player.AddFakeMatch(Singleton<GameContext>.Instance.Player.HasWonMatch(result, this.myPlayer));

        players[myPlayer].LogMatchResult(result);
        players[myPlayer].LogDeckUsage();

        MatchResultNotification.ShowMatchResult(this.gameNotificationResult, 3f);
        StartCoroutine(ShowMatchResults());
    }
    
    public bool HasPlayerWon()
    {
        GameResult result = GameResult.None;

        if (gameType == GameType.Versus)
        {
            if (hqsAlive[0] && !hqsAlive[1])
            {
                result = GameResult.Player0Won;
            }
            else if (!hqsAlive[0] && hqsAlive[1])
            {
                result = GameResult.Player1Won;
            }
            else if (!hqsAlive[0] && !hqsAlive[1])
            {
                result = GameResult.Draw1v1;
            }

            int secondsPassed = Mathf.FloorToInt((stepManager.simStep * SimStepManager.STEP_MS).ToFloat());

            if (result == GameResult.None && secondsPassed >= SECONDS_BEFORE_OVERTIME)
            {
                if (crownTowersAlive[0] != crownTowersAlive[1])
                {
                    result = crownTowersAlive[0] > crownTowersAlive[1] ? GameResult.Player0Won : GameResult.Player1Won;
                }
            }

            if (result == GameResult.None && secondsPassed >= SECONDS_BEFORE_MATCH_OVER)
            {
                result = GameResult.Draw1v1;
            }
        }

        return result == GameResult.Player0Won;
    }

    public GameResult GetGameResultFromMatch(GameType type, int secondsPassed)
    {
        GameResult result = GameResult.None;

        switch (type)
        {
            case GameType.Versus:
            {
                if (hqsAlive[0] && !hqsAlive[1])
                {
                    result = GameResult.Player0Won;
                }
                else if (!hqsAlive[0] && hqsAlive[1])
                {
                    result = GameResult.Player1Won;
                }
                else if (!hqsAlive[0] && !hqsAlive[1])
                {
                    result = GameResult.Draw1v1;
                }

                if (result == GameResult.Player0Won || result == GameResult.Player1Won)
                {
                    var resultAsInt = result == GameResult.Player0Won ? 1 : 0;

                    foreach (var building in defaultBuildings)
                    {
                        var simObject = building.GetComponent<SimObject>();
                        var crownTower = simObject as CrownBuilding;

                        if (crownTower && crownTower.alive && crownTower.team == resultAsInt)
                        {
                            crownTower.OnCapture(1 - crownTower.team);
                        }
                    }
                }

                if (result == GameResult.None && secondsPassed >= SECONDS_BEFORE_OVERTIME)
                {
                    IsOvertime = true;

                    if (crownTowersAlive[0] != crownTowersAlive[1])
                    {
                        result = crownTowersAlive[0] > crownTowersAlive[1] ? GameResult.Player0Won : GameResult.Player1Won;
                    }
                }

                if (result == GameResult.None && secondsPassed >= SECONDS_BEFORE_MATCH_OVER)
                {
                    result = GameResult.Draw1v1;
                }

                string resultMessage = String.Empty;

                 if (result == GameResult.Player0Won && myPlayer == 0)          resultMessage = LocalizedString.StringExtension.T("You won!", "MATCH_NOTIFICATION_WON");
                 else if (result == GameResult.Player1Won && myPlayer == 1)     resultMessage = LocalizedString.StringExtension.T("You won!", "MATCH_NOTIFICATION_WON");
                 else                                                           resultMessage = LocalizedString.StringExtension.T("You lost!", "MATCH_NOTIFICATION_LOST");
                 if (result == GameResult.Draw1v1)                              resultMessage = LocalizedString.StringExtension.T("You are tied!", "MATCH_NOTIFICATION_TIE");

                gameNotificationResult = resultMessage;
                break;
            }
            case GameType.Coop:
            {
                for (int i = 0; i < hqsAlive.Length; i++)
                {
                    bool addToList = false;

                    if (!hqsAlive[i] && !playersDestroyed.Any(s => s.Contains(i)))
                    {
                        if (!addToList)
                        {
                            playersDestroyed.Add(new HashSet<int>());
                            addToList = true;
                        }

                        int currentStep = (int)this.stepManager.SimStep;
                        players[i].OnDefeated(currentStep);
                        playersDestroyed.Last().Add(i);
                    }
                }

                var team0alive = hqsAlive[0] || hqsAlive[3];
                var team1alive = hqsAlive[1] || hqsAlive[2];
                var team0CrownTowersAlive = crownTowersAlive[0] + crownTowersAlive[3];
                var team1CrownTowersAlive = crownTowersAlive[1] + crownTowersAlive[2];
                var team0Won = GameResult.Player0Won | GameResult.Player3Won;
                var team1Won = GameResult.Player1Won | GameResult.Player2Won;

                if (team0alive && !team1alive)
                {
                    result = team0Won;
                }
                else if (team1alive && !team0alive)
                {
                    result = team1Won;
                }

                if (result == GameResult.None && secondsPassed >= SECONDS_BEFORE_MATCH_OVER)
                {
                    if (team0alive && team1alive)
                    {
                        if (team0CrownTowersAlive > team1CrownTowersAlive)
                        {
                            result = team0Won;
                        }
                        else if (team0CrownTowersAlive < team1CrownTowersAlive)
                        {
                            result = team1Won;
                        }
                        else
                        {
                            result = GameResult.Draw2v2;
                        }
                    }
                }

                string message = string.Empty;

                if ((result == team0Won && (myPlayer == 0 || myPlayer == 3)) || (result == team1Won && (myPlayer == 1 || myPlayer == 2)))
                {
                    message = LocalizedString.StringExtension.T("You won!", "MATCH_NOTIFICATION_WON"); 
                }
                else
                {
                    message = LocalizedString.StringExtension.T("You lost!", "MATCH_NOTIFICATION_LOST");
                }

                if (result == GameResult.Draw2v2)                               message = LocalizedString.StringExtension.T("You are tied!", "MATCH_NOTIFICATION_TIE");

                gameNotificationResult = message;
                break;
            }
                case GameType.Deathmatch:
                {
                    var addToList = false;

                    //Checking cart HQs for destruction
                    for (int i = 0; i < hqsAlive.Length; i++)
                    {
                        if (!hqsAlive[i] && !playersDestroyed.Any(s => s.Contains(i)))
                        {
                            if (!addToList)
                            {
                                playersDestroyed.Add(new HashSet<int>());
                                addToList = true;
                            }

                            var currentStep = (int)this.stepManager.SimStep;
                            players[i].OnDefeated(currentStep);
                            playersDestroyed.Last().Add(i);
                        }
                    }

                    //Checking if there's only one cart left
                    var aliveCount = hqsAlive.Count(c => c == true);
                    if (result == GameResult.None && secondsPassed >= SECONDS_BEFORE_MATCH_OVER || aliveCount == 1)
                    {
                        //Sorting the results so that the least fragged cart is the winner 
                        playersSurvived.Add(new HashSet<int>());
                        foreach (var crownTeam in Enumerable.Range(0, hqsAlive.Length).OrderByDescending(t => crownTowersAlive[t]))
                        {
                            if (hqsAlive[crownTeam])
                            {
                                if (!playersSurvived.Any(s => s.Contains(crownTeam)))
                                {
                                    var towerCount = crownTowersAlive[crownTeam];
                                    var foundDifferent = false;
                                    foreach (var team in playersSurvived)
                                    {
                                        foreach (var id in team)
                                        {
                                            foundDifferent = towerCount != crownTowersAlive[id];
                                            break;
                                        }
                                    }

                                    if (foundDifferent)
                                    {
                                        playersSurvived.Add(new HashSet<int>());
                                    }
                                }
                                playersSurvived.Last().Add(crownTeam);
                            }
                        }

                        //Setting winners
                        int teamIndex = 0;

                        foreach (var team in playersSurvived)
                        {
                            foreach (var id in team)
                            {
                                if (teamIndex == 0)
                                {
                                    var results = (GameResult)(1 << id);
                                    result ^= results;
                                }
                            }
                            teamIndex++;
                        }
                    }

                    //Calculate and assign the result string
                    if (result != GameResult.None)
                    {
                        foreach (var items in playersSurvived)
                        {
                            deathmatchPlacement.Add(items);
                        }
                        playersDestroyed.Reverse();
                        foreach (var items in playersDestroyed)
                        {
                            deathmatchPlacement.Add(items);
                        }

                        var message = String.Empty;
                        string[] placement = { 
                            LocalizedString.StringExtension.T("1st", "MATCH_NOTIFICATION_FIRST"),
                            LocalizedString.StringExtension.T("2nd", "MATCH_NOTIFICATION_SECOND"),
                            LocalizedString.StringExtension.T("3rd", "MATCH_NOTIFICATION_THIRD"),
                            LocalizedString.StringExtension.T("4th", "MATCH_NOTIFICATION_FOURTH")
                        };

                        if (deathmatchPlacement.Count == 1) message = string.Format(LocalizedString.StringExtension.T("You are tied!", "MATCH_NOTIFICATION_TIE"));
                        else
                        {
                            var countUp = 0;
                            foreach (var checkTeam in deathmatchPlacement)
                            {
                                if (checkTeam.Contains(myPlayer))
                                {
                                    var pluralCheck = string.Empty;
                                    for (int r=0; r < checkTeam.Count; r++)
                                    {
                                        pluralCheck += placement[countUp + r];
                                        pluralCheck += "/";
                                    }
                                    pluralCheck = pluralCheck.Remove(pluralCheck.Length - 1);
                                    var locString = checkTeam.Count == 1 ? LocalizedString.StringExtension.T("You got", "MATCH_NOTIFICATION_YOU_GOT") : LocalizedString.StringExtension.T("You share", "MATCH_NOTIFICATION_YOU_SHARE");
                                    message = String.Format("{0} {1} {2}", locString, pluralCheck, LocalizedString.StringExtension.T("place", "MATCH_NOTIFICATION_PLACE"));
                                }
                                countUp += checkTeam.Count;
                            }
                        }

                        gameNotificationResult = message;
                    }
                    break;
                }
            default:
                Debug.LogError("Trying to get results for GameType that is not supported");
                break;
        }

        return result;
    }

    public void GetSkullsFromMatch(out int[] skulls, int playerCount, GameType gameType)
    {
        skulls = new int[playerCount];

        switch (gameType)
        {
            case GameType.Versus:
            {
                skulls[0] = hqsAlive[1] ? 3 - crownTowersAlive[1] : 3;
                skulls[1] = hqsAlive[0] ? 3 - crownTowersAlive[0] : 3;
                break;
            }
            case GameType.Coop:
            {
                for (int i = 0; i < playerCount; i++)
                {
                    int skullCount = 0;
                    GameResult playerResult = (GameResult) (1 << i);
                    bool won         = (result & playerResult) == playerResult;

                    Debug.LogFormat("Checking player result: {0} is winner? {1}", playerResult, won);

                    if (won)
                    {
                        skullCount = 3;
                    }
                    else
                    {
                        var enemyIds = GameUtil.Instance.GetEnemyTeamIds(i);
                        int enemy0Index = enemyIds.Key;
                        int enemy1Index = enemyIds.Value;
                        int crownTowersDestroyed = 4 - crownTowersAlive[enemy0Index] + (4 - crownTowersAlive[enemy1Index]);

                        Debug.LogFormat("CrownTowersDestroyed {0} from the perspective of player {1}, enemies: {2}, {3}", crownTowersDestroyed, i, enemy0Index, enemy1Index);

                        if (crownTowersDestroyed >= 2) skullCount = 1;
                        if (crownTowersDestroyed >= 5) skullCount = 2;
                        if (crownTowersDestroyed == 8) skullCount = 3;
                    }

                    skulls[i] = skullCount;
                }

                break;
            }
            case GameType.Deathmatch:
            {
                int skullIndex = 0;

                for (int i = 0; i < deathmatchPlacement.Count; i++)
                {
                    int indexToCheck = skullIndex + deathmatchPlacement[i].Count;
                    int skullsToDivide = 0;
                    do
                    {
                        skullsToDivide += SKULLS_FOR_DEATHMATCH[skullIndex];
                        skullIndex++;
                    }
                    while (indexToCheck != skullIndex);
                    foreach (var teamMember in deathmatchPlacement[i])
                    {
                        var dividedSkulls = (float)skullsToDivide / (float)deathmatchPlacement[i].Count;
                        skulls[teamMember] = deathmatchPlacement.Count > 1 ? Mathf.CeilToInt(dividedSkulls) : Mathf.FloorToInt(dividedSkulls);
                    }
                }
                break;
            }
            default:
                Debug.LogError("Trying to get skulls for GameType that is not supported");
                break;
        }

        for (int i = 0; i < skulls.Length; i++)
        {
#if UNITY_EDITOR
            Debug.LogFormat("Earned skulls player {0}: {1}", i, skulls[i]);
#endif
        }
    }

    public enum AIDifficultyABTest
    {
        NotInitialized,
        OldUser,
        Easy,
        Hard
    }

    public float GetAISkill(GameType gameType)
    {
        var reputation = Singleton<GameContext>.Instance.Player.GetReputation(gameType);
        var fakeMatchWinRatio = Singleton<GameContext>.Instance.Player.GetFakeMatchWinRatio();

        if (reputation <= 2000)
        {
            return fakeMatchWinRatio;
        }

        return Mathf.Clamp01(reputation.Map(2000, 2500, fakeMatchWinRatio, 1));
    }

    public float GetAIReputationSkill(int reputation)
    {
        var abTest = Singleton<GameContext>.Instance.Player.GetAIDifficultyABTest();
        switch (abTest)
        {
            
            case AIDifficultyABTest.NotInitialized:
            case AIDifficultyABTest.OldUser:
            case AIDifficultyABTest.Easy:
                {
                    return Mathf.Min(reputation / 300f,1f);
                }
            case AIDifficultyABTest.Hard:
                {
                    return 0.5f + Mathf.Min(reputation / 100f, 0.5f);
                }
            default:
                {
                    return 1;
                }
        }
    }

    public void GetNewRating(JSONObject playerEntry, int playerIndex, int thisPlayerRating, ref int[] ratingDeltas, GameType gameType)
    {
        int ratingLimit = Singleton<GameContext>.Instance.Config.GetCustomInt("reputation_limit", 3000);

        switch (gameType)
        {
            case GameType.Versus:
            {
                var otherPlayerUserId = matchData["players"].list[1 - playerIndex].str;

                int matchResult = -1;

                if (result == GameResult.Draw1v1)
                {
                    matchResult = 2; // 2 = draw.
                }
                else if (result == GameResult.Player0Won)
                {
                    matchResult = playerIndex == 0 ? 1 : 0;
                }
                else
                {
                    matchResult = playerIndex == 1 ? 1 : 0;
                }

                int otherPlayerRating = (int)Singleton<GameContext>.Instance.Match["initdata"][otherPlayerUserId]["rating"].n;
                int receivedRating = Player.CalculateRating(thisPlayerRating, otherPlayerRating, matchResult);

                if (receivedRating + thisPlayerRating > ratingLimit)
                {
                    receivedRating = ratingLimit - thisPlayerRating;
                }

                ratingDeltas[playerIndex] = receivedRating;
                var newRating = Mathf.Max(thisPlayerRating + receivedRating, 0);  // Clamp to 0 min.

                playerEntry.AddField("rating", newRating);
                playerEntry.AddField("winner", matchResult == 1);

                break;
            }
            case GameType.Coop:
            {
                var playerResult = (GameResult) (1 << playerIndex);
                bool won           = (result & playerResult) == playerResult;

                var teammateUserId = matchData["players"].list[GameUtil.Instance.GetTeammateId(playerIndex)].str;
                int teammateRating = (int) Singleton<GameContext>.Instance.Match["initdata"][teammateUserId]["rating"].n;
                int thisTeamRating = (thisPlayerRating + teammateRating) / 2;

                var enemyIds = GameUtil.Instance.GetEnemyTeamIds(playerIndex);
                int enemy0Index = enemyIds.Key;
                int enemy1Index = enemyIds.Value;
                var enemy0UserId = matchData["players"].list[enemy0Index].str;
                var enemy1UserId = matchData["players"].list[enemy1Index].str;
                int enemy0Rating = (int) Singleton<GameContext>.Instance.Match["initdata"][enemy0UserId]["rating"].n;
                int enemy1Rating = (int) Singleton<GameContext>.Instance.Match["initdata"][enemy1UserId]["rating"].n;
                int otherTeamRating = (enemy0Rating + enemy1Rating) / 2;

                int matchResult = -1;

                matchResult = result == GameResult.Draw2v2 ? 2 : (won ? 1 : 0);

                int receivedRating  = Player.CalculateRating(thisTeamRating, otherTeamRating, matchResult);

                if (receivedRating + thisPlayerRating > ratingLimit)
                {
                    receivedRating = ratingLimit - thisPlayerRating;
                }

                ratingDeltas[playerIndex] = receivedRating;
                var newRating = Mathf.Max(thisPlayerRating + receivedRating, 0);  // Clamp to 0 min.

                playerEntry.AddField("rating", newRating);
                playerEntry.AddField("winner", won);

                break;
            }
            case GameType.Deathmatch:
            {
                var receivedRating = 0;
                var teamIndex = 0;
                var index = 0;
                foreach (HashSet<int> checkTeam in deathmatchPlacement)
                {
                    var indexToCheck = index + checkTeam.Count;
                    var reputationToDivide = 0;
                    do
                    {
                        reputationToDivide += POINTS_FOR_DEATHMATCH[index];
                        index++;
                    }
                    while (indexToCheck != index);
                    if (checkTeam.Contains(playerIndex))
                    {
                        receivedRating = Mathf.CeilToInt((float)reputationToDivide / (float)checkTeam.Count);
                        var newRating = Mathf.Max(thisPlayerRating + receivedRating, 0);  // Clamp to 0 min.
                        ratingDeltas[playerIndex] = receivedRating;
                        playerEntry.AddField("rating", newRating);
                        var isWinner = teamIndex == 0 ? true : false;
                        playerEntry.AddField("winner", isWinner);
                    }
                    teamIndex++;
                }
                break;
            }
            default:
                Debug.LogError("Rating for other game modes not implemented yet!");
                break;
        }
    }

    IEnumerator ShowMatchResults()
    {
        Camera.main.GetComponent<CameraManager>().ZoomCamera(15f, 1.5f, Ease.OutQuad);

        yield return new WaitForSeconds(3f);

        MatchType type = Singleton<GameContext>.Instance.matchType;

        bool isOnlineMatch = type != MatchType.Training && 
                             type != MatchType.Ftue && 
                             type != MatchType.Offline;

        JSONObject data = isOnlineMatch ? Singleton<GameContext>.Instance.Match : this.matchData;

        GameOverPanel.Show(data, isOnlineMatch, Singleton<GameContext>.Instance.matchType);
        player1Controller.HideHand();
        Destroy(GameObject.Find("InfoCanvas"));
    }

    void HandleDesync()
    {
        stepManager.FinishGame();

        Singleton<GameContext>.Instance.Player.activeMatchId  = string.Empty;
        Singleton<GameContext>.Instance.Player.activeGameType = GameType.None;

        var canvas = GameObject.Find("Canvas").transform;
        canvas.FindDeepChild("DesyncPopup").gameObject.SetActive(true);
    }

    public void OnDisconnect()
    {
        var canvas = GameObject.Find("Canvas").transform;
        var popup  = canvas.Find("DisconnectPopup").gameObject;
        popup.SetActive(true);

        this.stepManager.Pause();
    }

    public void OnReconnectBtn()
    {
        Singleton<GameContext>.Instance.Startup.DelayedRestart();
    }

    public delegate void UnitSpawnedDelegate(Unit unit);
    public delegate void BuildingSpawnedDelegate(Building building);
    public delegate void SpellSpawnedDelegate(Spell spell);

    [Flags]
    public enum GameResult
    {
        None       = 0,
        Player0Won = 1,
        Player1Won = 2,
        Player2Won = 4,
        Player3Won = 8,
        Draw1v1    = Player0Won | Player1Won,
        Draw2v2    = Player0Won | Player1Won | Player2Won | Player3Won
    }

    public enum GameType
    {
        None,
        Versus,
        Coop,
        Deathmatch
    }

    public enum MatchType
    {
        None,
        Online,
        Ftue,
        Training,
        FakeOnline,
        Offline
    }
}
