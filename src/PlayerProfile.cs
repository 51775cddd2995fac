/*
 * Shows one player's profile popup: the local player's own profile, or another player's profile
 * built from JSON the caller supplies. A caller sets the viewed user with SetUserId, which shows a
 * spinner on the next OnEnable, and later passes the data to SetProfile. SetProfile parses the
 * data into the nested Profile object and redraws. Redrawing fills the texts, the crew icons and
 * the building stats, and chooses which gang buttons to show from the relation between the local
 * player and the viewed user. UI references are found by child name once, in Init, and are shared
 * by every method.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlayerProfile : UnityEngine.MonoBehaviour {
    #region Variables
    /// <summary>
    /// An empty string means the local player's own profile; HandleButtons and OnDebugPushes both
    /// branch on this.
    /// </summary>
    private string userId = string.Empty;
    private GameObject scrollView;
    private GameObject spinner;
    private GameObject rename;
    private GameObject settings;
    /// <summary>
    /// The parsed data that UpdatePanel draws; ParseJson resets it in place each time, so it is
    /// never replaced.
    /// </summary>
    private Profile profile = new Profile();
    private Text userText;
    private Text levelText;
    private Text arenaText;
    private Text reputationText;
    private Text highestReputationText;
    private Text userCodeText;

    private GameObject statsLeftGrid;
    private GameObject statsRightGrid;
    private GameObject crewGrid;
    private Transform mainBuildingGrid;
    private Transform sideBuildingGrid;

    private Transform buttons;
    private Button invite;
    private Button request;
    private Transform leaveButtons;
    private Button leave;
    private Button kick;
    private Button sendCards;

    private CrownBuilding hqBuilding;
    private CrownBuilding towerBuilding;

    /// <summary>
    /// Set by SetUserId and cleared by SetProfile, so the spinner shows only while a requested
    /// profile has not arrived.
    /// </summary>
    private bool waitingForData = false;
    /// <summary>
    /// Guards Init so the name lookups and prefab loads happen once, whichever of Awake or
    /// SetProfile runs first.
    /// </summary>
    private bool initialized = false;
    #endregion
    #region MonoBehaviour

    void Awake() {
        Init();
    }

    /// <summary>
    /// The spinner is switched on before UpdatePanel, which still draws whatever profile is stored,
    /// so stale data sits hidden behind the spinner until SetProfile runs.
    /// </summary>
    void OnEnable() {
        if (waitingForData) {
            WaitForData();
        }
        UpdatePanel();
    }

    #endregion
    #region Main Methods

    /// <summary>
    /// Returns this so the caller can chain further calls; omitting the argument views the local
    /// player. Only the flag is set here; the spinner appears when OnEnable runs.
    /// </summary>
    public PlayerProfile SetUserId(string userId = "") {
        this.userId = userId;
        this.waitingForData = true;
        return this;
    }

    public void WaitForData() {
        scrollView.SetActive(false);
        spinner.SetActive(true);
    }

    /// <summary>
    /// A null argument means the local player's own profile, which is read from the player state
    /// instead of JSON.
    /// </summary>
    public void SetProfile(JSONObject data = null) {
        // Init is called here as well, because this can run before Awake when the popup object has
        // not yet been active.
        Init();

        scrollView.SetActive(true);
        // A value of 1 scrolls the ScrollRect to the top, so a new profile never opens partway
        // down the previous one.
        scrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
        spinner.SetActive(false);

        waitingForData = false;

        profile.ParseJson(data);
        UpdatePanel();
    }

    private void Init() {
        if (initialized) {
            return;
        }

        // Every lookup is by child name, so renaming a child in the prefab makes these lookups
        // fail.
        scrollView = transform.FindDeepChild("ScrollView").gameObject;
        spinner = transform.FindDeepChild("Spinner").gameObject;

        //Load needed crownBuilings
        hqBuilding = GSResources.Load<GameObject>(LevelUpPopup.pathToPrefabs + "CrownBuilding").GetComponent<CrownBuilding>();
        // Both buildings are prefab assets that SetStat reads component values from; neither is
        // instantiated.
        towerBuilding = GSResources.Load<GameObject>(LevelUpPopup.pathToPrefabs + "SideCrownBuilding").GetComponent<CrownBuilding>();

        //Setup ui references
        userText = transform.FindDeepChild("NicknameText").GetComponent<Text>();
        levelText = transform.FindDeepChild("LevelText").GetComponent<Text>();
        arenaText = transform.FindDeepChild("ActiveArenaText").GetComponent<Text>();
        reputationText = transform.FindDeepChild("ReputationText").GetComponent<Text>();
        userCodeText = transform.FindDeepChild("UserCode").GetComponent<Text>();

        statsLeftGrid = transform.FindDeepChild("StatisticsGridLeft").gameObject;
        statsRightGrid = transform.FindDeepChild("StatisticsGridRight").gameObject;
        crewGrid = transform.FindDeepChild("CrewGrid").gameObject;
        mainBuildingGrid = transform.FindDeepChild("HQStatisticsGrid");
        sideBuildingGrid = transform.FindDeepChild("HQSideStatisticsGrid");

        buttons = transform.FindDeepChild("ButtonPanel");
        invite = buttons.Find("Invite").GetComponent<Button>();
        request = buttons.Find("Request").GetComponent<Button>();
        leaveButtons = transform.FindDeepChild("LeaveButtonsPanel");
        leave = leaveButtons.Find("LeaveGang").GetComponent<Button>();
        kick = leaveButtons.Find("Kick").GetComponent<Button>();
        sendCards = leaveButtons.Find("SendCards").GetComponent<Button>();
        rename = transform.FindDeepChild("NamChangeBtn").gameObject;
        settings = transform.FindDeepChild("Settings").gameObject;

        // The flag is set only after every reference is found, so an exception above leaves Init
        // to run again next time.
        initialized = true;
    }

    private void UpdatePanel() {
        // Runs first because viewing the own profile overwrites profile.name with the player's
        // current name before it is drawn.
        HandleButtons(userId == string.Empty);

        userText.text = profile.name;
        levelText.text = profile.level.ToString();
        reputationText.text = profile.rep.ToString();
        // currentCity indexes ArenaUtil.Arenas directly, so ParseJson must leave it inside that
        // list.
        arenaText.text = LocalizedString.StringExtension.T("Arena: {0}", "PROFILE_ARENA", ArenaUtil.Arenas[profile.currentCity].name);
        userCodeText.text = LocalizedString.StringExtension.T("Player Id: {0}", "PROFILE_PLAYER_CODE", profile.userCode);

        UpdateMainStats(profile);
        UpdateCrew(profile);
        UpdateBuildings(profile.level);
    }

    private void UpdateMainStats(Profile profile) {
        statsLeftGrid.transform.FindDeepChild("WinsValueText").GetComponent<Text>().text = profile.wins.ToString();
        statsLeftGrid.transform.FindDeepChild("RepValueText").GetComponent<Text>().text = profile.highestRep.ToString();
        statsRightGrid.transform.FindDeepChild("FavoriteValueText").GetComponent<Text>().text = profile.favCard;
        statsRightGrid.transform.FindDeepChild("CrewValueText").GetComponent<Text>().text = profile.cardCount;
    }

    /// <summary>
    /// Icons are looked up in the local player's card dictionary by the viewed player's card ids,
    /// and the fill follows the deck dictionary's order. index counts the filled children, so an
    /// empty deck hides the whole grid.
    /// </summary>
    private void UpdateCrew(Profile profile) {
        int index = 0;
        foreach (KeyValuePair<string, int> card in profile.battleDeck) {
            Transform crewImg = crewGrid.transform.GetChild(index);
            if (crewImg) {
                crewImg.GetComponent<Image>().sprite = Singleton<GameContext>.Instance.Player.cards[card.Key].GetIcon();
                crewImg.GetComponentInChildren<Text>().text = "Lvl " + card.Value;
                index++;
            }
        }
        crewGrid.SetActive(!(index == 0));
    }

    /// <summary>
    /// Both grids use the profile level, so the HQ and the tower stats scale together.
    /// </summary>
    private void UpdateBuildings(int level) {
        UpdateBuildingTexts(mainBuildingGrid, hqBuilding, level);
        UpdateBuildingTexts(sideBuildingGrid, towerBuilding, level);
    }

    private void UpdateBuildingTexts(Transform grid, CrownBuilding building, int level) {
        SetStat(building, grid.Find("Hitpoints"), HqStat.Hp, level);
        SetStat(building, grid.Find("Range"), HqStat.Range, level);
        SetStat(building, grid.Find("Atk.Speed"), HqStat.AttackSpeed, level);
        SetStat(building, grid.Find("Damage"), HqStat.Damage, level);
    }

    /// <summary>
    /// Building values are fixed-point longs. Damage and hit points are scaled by
    /// MapObject.BoostByLevel, converted to float and rounded to whole numbers. Range and attack
    /// speed are shown with two decimals and are not scaled by level.
    /// </summary>
    private void SetStat(CrownBuilding building, Transform obj, HqStat stat, int level) {
        Text valueText = obj.Find("ValueText").GetComponent<Text>();
        long value;
        bool useFloat = false;
        int decimals = 2;

        switch (stat) {
            case HqStat.Damage:
                value = building.GetComponent<AttackModule>().damage;
                decimals = 0;
                useFloat = true;
                break;
            case HqStat.Range:
                value = building.GetComponent<AttackModule>().attackRange;
                break;
            case HqStat.AttackSpeed:
                value = building.GetComponent<AttackModule>().AttackRate;
                break;
            // The default case also covers HqStat.Hp.
            default:
                value = building.GetMaxHealth();
                decimals = 0;
                useFloat = true;
                break;
        }

        if (useFloat) {
            valueText.text = System.Math.Round(Lockstep.FixedMath.ToFloat(MapObject.BoostByLevel(value, level)), decimals).ToString();
        } else {
            valueText.text = Lockstep.FixedMath.GetString(value, decimals);
        }
    }

    /// <summary>
    /// All five action buttons stay non-interactable until the Battle3 tutorial part is complete.
    /// The two panels are mutually exclusive. For another player, the invite and request panel
    /// shows only when leave, kick and send cards are all hidden. Example: the viewed user is your
    /// godfather, so leave shows, send cards stays on and the leave panel is used.
    /// </summary>
    private void HandleButtons(bool myProfile) {
        invite.interactable = Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Battle3);
        request.interactable = Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Battle3);
        leave.interactable = Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Battle3);
        kick.interactable = Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Battle3);
        sendCards.interactable = Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Battle3);

        rename.SetActive(myProfile);
        settings.SetActive(myProfile);
        if (!myProfile) {
            //Viewing other player
            leave.gameObject.SetActive(false);
            kick.gameObject.SetActive(false);
            sendCards.gameObject.SetActive(true);
            GodfatherUtil gf = Singleton<GameContext>.Instance.Player.gf;
            // The checks run in order, so a godfather match wins over the fake-goon and gang
            // checks.
            if (gf.GetGodfatherId() == userId) {
                //Godfather is in your gang
                leave.gameObject.SetActive(true);
            } else if (Singleton<GameContext>.Instance.Player.gf.fakeGoonController.IsFakeGoon(userId)) {
                //Goon is fake goon
                kick.gameObject.SetActive(true);
                sendCards.gameObject.SetActive(false);
            } else {
                // Send cards stays visible for a member of your gang or of your godfather's gang;
                // for anyone else it is hidden.
                bool sendCardEnabled = false;
                if (gf.gangIds.Contains(userId)) {
                    //Goon is in your gang
                    kick.gameObject.SetActive(true);
                    sendCardEnabled = true;
                }
                sendCardEnabled = sendCardEnabled || gf.godfathersGangIds.Contains(userId);
                if (!sendCardEnabled) {
                    sendCards.gameObject.SetActive(false);
                }
            }
            // Reads the activeSelf values set above, so these two lines must stay after every
            // branch.
            buttons.gameObject.SetActive(!leave.gameObject.activeSelf && !kick.gameObject.activeSelf && !sendCards.gameObject.activeSelf);
            leaveButtons.gameObject.SetActive(!buttons.gameObject.activeSelf);
        } else { //Viewing my profile
            // On your own profile both panels are hidden, leaving rename and settings as the only
            // controls.
            profile.name = Singleton<GameContext>.Instance.Player.name;
            buttons.gameObject.SetActive(!myProfile);
            leaveButtons.gameObject.SetActive(!myProfile);
        }
    }
    #endregion
    #region Button Events

    /// <summary>
    /// The button is disabled after sending; HandleButtons re-enables it on the next UpdatePanel,
    /// for example when the popup is enabled again.
    /// </summary>
    public void OnOfferProtection() {
        Singleton<GameContext>.Instance.Network.gfNetwork.PostNotification(userId, GFNetwork.Notifications.GangInvite);
        invite.interactable = false;
        Singleton<GameContext>.Instance.ui.ShowMessage(LocalizedString.StringExtension.T("Offer sent!", "PROFILE_OFFER_SENT_MSG"));
    }

    public void OnRequestProtection() {
        Singleton<GameContext>.Instance.Network.gfNetwork.PostNotification(userId, GFNetwork.Notifications.GangRequest);
        request.interactable = false;
        Singleton<GameContext>.Instance.ui.ShowMessage(LocalizedString.StringExtension.T("Request sent!", "PROFILE_REQUEST_SENT_MSG"));
    }

    public void OnLeaveGang() {
        // A null id means the local player leaves the gang; OnKick passes the viewed user's id to
        // remove that user instead.
        Singleton<GameContext>.Instance.Network.gfNetwork.LeftGang(null);
        leave.interactable = false;
        Singleton<GameContext>.Instance.ui.ShowMessage(LocalizedString.StringExtension.T("You left the gang!", "PROFILE_LEFT_GANG_MSG"));
    }

    //To be used by godfathers
    public void OnKick() {
        Singleton<GameContext>.Instance.Network.gfNetwork.LeftGang(userId);
        kick.interactable = false;
        Singleton<GameContext>.Instance.ui.ShowMessage(LocalizedString.StringExtension.T("Goon kicked!", "PROFILE_GOON_KICKED_MSG"));
    }

    /// <summary>
    /// Opens the send-cards panel for the viewed user, then pops this popup.
    /// </summary>
    public void OnSendCards() {
        Singleton<GameContext>.Instance.ui.godfatherUI.ShowSendCardsPanel(userId);
        PopupController.main.Pop();
    }

    public void OnDebugPushes() {
        // Does nothing when viewing your own profile.
        if (userId != string.Empty) {
            Singleton<GameContext>.Instance.Network.PostRemoteNotification(new List<string>() {
                userId
            }, 4, new List<string>() {
                "testas"
            });
        }
    }
    #endregion

    /// <summary>
    /// Display-ready profile values. Card counts and the favourite card are stored as finished
    /// strings, and battleDeck maps card id to card level.
    /// </summary>
    public class Profile {
        public int rep;
        public int wins;
        public int highestRep;
        public string name = string.Empty;
        public string userCode = string.Empty;
        public int level = 1;
        public int currentCity = 1;
        public string favCard = string.Empty;
        public string cardCount = string.Empty;
        public Dictionary<string, int> battleDeck = new Dictionary<string, int>();

        /// <summary>
        /// Text fields get a localized "Unknown", so any field a parse never sets still shows
        /// something readable.
        /// </summary>
        public void Reset() {
            name = LocalizedString.StringExtension.T("Unknown", "PROFILE_UNKNONW");
            userCode = LocalizedString.StringExtension.T("Unknown", "PROFILE_UNKNONW");
            level = 1;
            rep = 0;
            currentCity = 1;
            wins = 0;
            highestRep = 0;
            favCard = LocalizedString.StringExtension.T("Unknown", "PROFILE_UNKNONW");
            cardCount = LocalizedString.StringExtension.T("Unknown", "PROFILE_UNKNONW");
            battleDeck.Clear();
        }

        /// <summary>
        /// Always calls Reset first, so values from a previously shown profile never leak into this
        /// one.
        /// </summary>
        public void ParseJson(JSONObject data) {
            Reset();
            Player player = Singleton<GameContext>.Instance.Player;
            // With no JSON, every value comes from the local player and the game context.
            if (data == null) {
                //Own profile
                name = player.name;
                userCode = Singleton<GameContext>.Instance.GetUserCode();
                level = player.level;
                rep = player.reputation;
                currentCity = player.GetCurrentCity();
                wins = player.wins;
                highestRep = player.highestRep;
                favCard = player.GetFavoriteCardName();
                // A favourite-card id with no matching entry in the player's cards shows
                // "Unknown".
                if (player.cards.ContainsKey(favCard)) {
                    favCard = player.cards[favCard].GetName();
                } else {
                    favCard = LocalizedString.StringExtension.T("Unknown", "PROFILE_UNKNONW");
                }
                int unlockedCount = 0;
                foreach (KeyValuePair<string, Card> card in player.cards) {
                    if (card.Value.unlocked) {
                        unlockedCount++;
                    }
                }
                cardCount = unlockedCount + "/" + player.cards.Count;
                // decks is two-dimensional, a deck index by a slot index, and only the row of the
                // active deck is read. A card id repeated in that row keeps one entry.
                for (int i = 0; i < player.decks.GetLength(1); i++) {
                    string cardId = player.decks[player.activeDeck, i];
                    battleDeck[cardId] = player.cards[cardId].level;
                }
            } else {
                //Other player's profile
                data.GetField(ref name, "name", field => {
                    name = LocalizedString.StringExtension.T("Unknown", "PROFILE_UNKNONW");
                });
                // Each lambda assigns the fallback used when that field cannot be read from the
                // JSON.
                data.GetField(ref userCode, "userCode", field => {
                    userCode = string.Empty;
                });
                data.GetField(ref level, "level", field => {
                    level = 1;
                });
                data.GetField(ref rep, "reputation", field => {
                    rep = 0;
                });
                // The fallback relies on rep having been read just above. It starts from city 1
                // after Reset and steps one arena at a time. It moves down while rep is below the
                // current arena's reputation minus the threshold, and up while rep reaches the
                // next arena's reputation. Example: with rep 450 and the next arena at 400, it
                // moves up once, then stops if the arena after that needs more than 450.
                data.GetField(ref currentCity, "currentCity", field => {
                    //Derive the arena from reputation
                    rep = Mathf.Max(0, rep);
                    bool changed = false;
                    do {
                        changed = false;
                        if (rep < ArenaUtil.Arenas[currentCity].reputation - Player._REPUTATION_TRESHOLD) {
                            currentCity--;
                            changed = true;
                        } else if (ArenaUtil.Arenas.Count > currentCity + 1 && rep >= ArenaUtil.Arenas[currentCity + 1].reputation) {
                            currentCity++;
                            changed = true;
                        }
                    } while (changed);
                });
                data.GetField(ref wins, "wins", field => {
                    wins = 0;
                });
                data.GetField(ref highestRep, "highestRep", field => {
                    highestRep = 0;
                });
                // highestRep is raised to at least the current rep, even when the JSON value is
                // lower or missing.
                highestRep = Mathf.Max(rep, highestRep);
                data.GetField(ref favCard, "favCard", field => {
                    favCard = LocalizedString.StringExtension.T("Unknown", "PROFILE_UNKNONW");
                });
                // The name is resolved through the local player's card list; an unknown id shows
                // the localized "None".
                if (player.cards.ContainsKey(favCard)) {
                    favCard = player.cards[favCard].GetName();
                } else {
                    favCard = LocalizedString.StringExtension.T("None", "FAVORITE_DEFAULT");
                }
                int available = 0;
                int unlocked = 0;
                data.GetField(ref available, "availableCards", field => {
                    available = 0;
                });
                data.GetField(ref unlocked, "unlockedCards", field => {
                    unlocked = 0;
                });
                // When either count is zero or missing, a fixed "8/32" string is shown.
                if (available == 0 || unlocked == 0) {
                    cardCount = "8/32";
                } else {
                    cardCount = unlocked + "/" + available;
                }
                battleDeck.Clear();
                JSONObject deck = data.GetField("currentDeck");
                // The deck is filled only when currentDeck is present. Each entry adds its id and
                // its level, cast from the JSON number.
                if (deck) {
                    foreach (JSONObject card in deck.list) {
                        battleDeck[card.GetField("id").str] = (int)card.GetField("level").n;
                    }
                }
            }
        }
    }
}
