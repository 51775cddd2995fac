/*
 * Drives the main-menu screen. Awake looks up the scene objects it uses, and OnEnable and Start
 * hook menu page, window and popup events. Setup builds the four safe slots, binds the skull safe
 * and godfather panel, and then sets initialized so that Update and Refresh start to act. Once
 * initialized, Update calls SecUpdate about once per second to tick the safes, the godfather
 * panel, the deferred save and the deferred card refresh. Other code asks for redraws through
 * Refresh with RefreshTypes flags, marks changes with SetDirty and SetUpdateCards, and starts
 * matches through the battle buttons, which hand off to the game loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Player data lives in the GameContext singleton's Player; the fields here only mirror what is on
/// screen (shownCash, shownChips) or track pending work (dirty, requiresCardRefresh).
/// </summary>
public class UI : MonoBehaviour {
    /// <summary>
    /// Flags are OR-ed together by callers and tested with bitwise AND in Refresh. Default is
    /// 1+2+4+8+32+64 = 111 and leaves out UnlockedCard (16); All is 127.
    /// </summary>
    [Flags]
    public enum RefreshTypes {
        None        = 0,
        TopHud      = 1 << 0,
        Safes       = 1 << 1,
        Reputation  = 1 << 2,
        Crew        = 1 << 3,
        UnlockedCard = 1 << 4,
        Shop        = 1 << 5,
        Godfather   = 1 << 6,
        Default     = TopHud | Safes | Reputation | Crew | Shop | Godfather,
        All         = Default | UnlockedCard
    }

    [HideInInspector]
    public GameObject searchingForMatchPopup;

    public GodfatherUI godfatherUI;
    public GameObject mainMenu;
    [NonSerialized]
    public Slots5Reels slots5Reels;
    private SafeSkull skullSafe;
    private float timer;

    /// <summary>
    /// Seconds counted by SecUpdate while dirty is set; reaching DIRTY_SECONDS triggers a save and
    /// resets it to zero.
    /// </summary>
    private int dirtyTimer;
    private const int DIRTY_SECONDS = 60;

    [SerializeField, Tooltip("Marked as dirty if there were some changes to crew/deck. State is saved is called based on this value")]
    private bool dirty;
    /// <summary>
    /// Set by SetUpdateCards and consumed on the next SecUpdate, so any number of requests within
    /// one second produce a single Refresh(UnlockedCard).
    /// </summary>
    private bool requiresCardRefresh;
    /// <summary>
    /// False until Setup finishes; Update and Refresh do nothing before that because the safe slots
    /// and skull safe are not yet bound.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Which battle modes are available. Versus starts true; Deathmatch and Coop are recomputed
    /// from the player in UnlockMatchButtons.
    /// </summary>
    private Dictionary<MatchController.GameType, bool> modes = new Dictionary<MatchController.GameType, bool>() {
        { MatchController.GameType.Versus, true },
        { MatchController.GameType.Deathmatch, false },
        { MatchController.GameType.Coop, false }
    };

    private GameObject safeItemPrefab;
    /// <summary>
    /// Filled by Setup with one SafeItem per slot; entries are null until then, so SecUpdate must
    /// not run earlier.
    /// </summary>
    private SafeItem[] safes = new SafeItem[4];
    private GameObject speedupSafeButton;
    /// <summary>
    /// Two x positions for the speed-up button: index 0 is used when the unlocking safe's item sits
    /// at sibling index 2 or later, index 1 otherwise.
    /// </summary>
    private float[] speedupSafePos = new float[] { -72.811f, 159.089f };
    private CrewPanel crewPanel;
    private GameObject spinner;
    private TextIncrementer cashTextIncr;
    private TextIncrementer chipTextIncr;
    private Text topHudCashText;
    private Text topHudChipText;
    /// <summary>
    /// Values currently displayed in the top bar, used by RefreshTopHudDigits as the starting point
    /// of the count animation.
    /// </summary>
    private int shownCash;
    private int shownChips;
    private bool[] screenLoaded = new bool[5];
    private ScrollRectEx shopScroller;
    private MenuButtons menuButtons;
    /// <summary>
    /// Floating texts reused round-robin by ShowMessage and ShowReputationMessage; msgIndex is the
    /// next slot to use.
    /// </summary>
    private FloatingText[] floatingTextsPool;
    private int msgIndex;

    public CrewPanel CrewPanel {
        get { return crewPanel; }
    }

    void Awake() {
        // Seeds the shared random generator from the millisecond part of the clock before anything
        // else runs here.
        Rand.Seed((uint) DateTime.Now.Millisecond);

        mainMenu = transform.FindDeepChild("MainMenu").gameObject;

        // Registers this instance with the shared GameContext before the remaining lookups.
        Singleton<GameContext>.Instance.SetUI(this);

        safeItemPrefab = GSResources.Load<GameObject>("Prefabs/UI/SafeItem");
        searchingForMatchPopup = transform.FindDeepChild("SearchingForOpponent").gameObject;


        for (int i = 0; i < 5; i++) {
            screenLoaded[i] = false;
        }

        godfatherUI = transform.FindDeepChild("Godfather").GetComponent<GodfatherUI>();
        // transform.Find matches only a direct child by name, so Spinner must sit immediately
        // under this object.
        spinner = transform.Find("Spinner").gameObject;

        slots5Reels = transform.FindDeepChild("Slots").GetComponent<Slots5Reels>();


        // GameObject.Find matches only active objects, so these paths must be active when Awake
        // runs; the cash and chip texts each carry both a Text and a TextIncrementer.
        topHudCashText = GameObject.Find("CashPanel/CashText").GetComponent<Text>();
        topHudChipText = GameObject.Find("ChipsPanel/ChipsText").GetComponent<Text>();
        cashTextIncr = GameObject.Find("CashPanel/CashText").GetComponent<TextIncrementer>();
        chipTextIncr = GameObject.Find("ChipsPanel/ChipsText").GetComponent<TextIncrementer>();
        // Searches BattleBG first so the button is taken from under that panel rather than from
        // any same-named object elsewhere.
        speedupSafeButton = transform.FindDeepChild("BattleBG").FindDeepChild("TapJoySpeedUpButton").gameObject;
        menuButtons = GameObject.Find("HudBottomLayout").GetComponent<MenuButtons>();
        shopScroller = GameObject.Find("ShopBG/Shop").GetComponent<ScrollRectEx>();

        {
            // CreateFloatingTexts runs before the component gather so the texts it makes enter the
            // pool; GetComponentsInChildren without includeInactive skips inactive ones.
            var go = GameObject.Find("EntryCanvas/InfoPanel");
            go.GetComponent<InfoPanel>().CreateFloatingTexts();
            floatingTextsPool = go.transform.GetComponentsInChildren<FloatingText>();
        }
    }

    /// <summary>
    /// Cash level below which leaving the shop shows an ad placement; Setup replaces the default
    /// 100 with a config value.
    /// </summary>
    private int tapjoyLeftShopCashThreshold = 100;
    void Start() {
        // Subscribed in Start rather than Awake, so WindowController.main and PopupController.main
        // only need to exist by the first frame.
        WindowController.main.onWindowChanged += OnWindowChanged;
        PopupController.main.onPopupChanged += OnPopupChanged;
    }

    private bool hasAppPaused;
    void OnEnable() {
        // Removing before adding keeps exactly one subscription of each handler when the component
        // is disabled and enabled again.
        menuButtons.onPageChangedFrom -= OnPageChangedFrom;
        menuButtons.onPageChangedTo -= OnPageChangedTo;
        menuButtons.onPageChangedFrom += OnPageChangedFrom;
        menuButtons.onPageChangedTo += OnPageChangedTo;

        if (!Singleton<FtueFlow>.Instance.IsFtueFinished()) {
            if (!Singleton<GameContext>.Instance.Player.isIntroPlayed) {
                Singleton<GameContext>.Instance.Player.isIntroPlayed = true;
            } else if (Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Battle3) && !Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Godfather)) {
            }
        }
        // Resyncs the speed-up button each time the menu is enabled, since a safe may have started
        // or finished unlocking while it was off.
        UpdateSpeedUpSafeButton();
    }

    void Update() {
        // Nothing below works until Setup has bound the safes, skull safe and godfather panel.
        if (!initialized) {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape)) {
            HandleBackButton();
        }

        // Subtracting 1 instead of zeroing keeps the remainder: frames of 0.4 s give 0.4, 0.8,
        // 1.2, so SecUpdate fires on the third with 0.2 carried over. A long frame adding 2.5 s
        // fires once now and again on following frames until the timer drops below 1.
        timer += Time.deltaTime;
        if (timer >= 1.0f) {
            timer -= 1.0f;
            SecUpdate();
        }
    }

    /// <summary>
    /// Saves immediately; unlike the dirty path it leaves dirty and dirtyTimer as they are.
    /// </summary>
    public void SaveState() {
        Singleton<GameContext>.Instance.Player.SaveState();
    }

    public void OnPageChangedFrom(int page) {

        // Leaving any page saves pending crew or deck changes at once instead of waiting for the
        // 60-second timer.
        if (dirty) {
            dirty = false;
            Singleton<GameContext>.Instance.Player.SaveState();
        }

        // Leaving the shop with little cash requests unavailable content, shows leftShopPlacement
        // and tries to collect currency; with a threshold of 100, 99 cash triggers it and 100 does
        // not.
        if (page == (int)MenuButtons.MenuPages.Shop) {
            if (Singleton<GameContext>.Instance.Player.cash < tapjoyLeftShopCashThreshold) {
                var tapjoymanager = Singleton<GameContext>.Instance.tapjoyManager;
                tapjoymanager.RequestUnavailableContents();
                tapjoymanager.ShowPlacement(tapjoymanager.leftShopPlacement);
                tapjoymanager.TrySoftGetTapjoyCurrency();
            }
        } else if (page == (int)MenuButtons.MenuPages.Clans) {
            godfatherUI.OnChangedFromPage();
        }
    }

    public void OnPageChangedTo(int page) {
        if (page == (int)MenuButtons.MenuPages.Clans) {
            godfatherUI.OnChangedToPage();
        } else if (page == (int)MenuButtons.MenuPages.Battle) {
            UpdateSpeedUpSafeButton();

            var tapjoymanager = Singleton<GameContext>.Instance.tapjoyManager;
            tapjoymanager.RequestUnavailableContents();
            tapjoymanager.ShowPlacement(tapjoymanager.mainMenuPlacement);
            tapjoymanager.TrySoftGetTapjoyCurrency();
        } else if (page == (int)MenuButtons.MenuPages.Shop) {
            var tapjoymanager = Singleton<GameContext>.Instance.tapjoyManager;
            tapjoymanager.ShowPlacement(tapjoymanager.shopMenuPlacement);
        }
    }

    /// <summary>
    /// Shows the speed-up button only while a safe is unlocking and the speed-up placement is
    /// ready, and moves it beside that safe's slot.
    /// </summary>
    public void UpdateSpeedUpSafeButton() {

        var tapjoymanager = Singleton<GameContext>.Instance.tapjoyManager;
        var safecont = Singleton<GameContext>.Instance.Player.safeController;

        if (safecont != null && safecont.IsUnlockingASafe() && tapjoymanager != null && tapjoymanager.IsPlacementReady(tapjoymanager.speedUpSafePlacement)) {
            // The button is activated before the position lookup, so if no unlocking safe is
            // returned it stays visible at its previous position.
            speedupSafeButton.SetActive(true);
            var safe = safecont.GetSafeBeingUnlocked();
            if (safe == null || safes.Count() == 0) {
                return;
            }
            // Finds the slot displaying the unlocking safe; if none does, isSafeInLastPosition
            // stays false and the button takes the second x position.
            var safeItem = safes.FirstOrDefault(i => i != null && i.HasSafe() && i.safe == safe);
            bool isSafeInLastPosition = false;
            if (safeItem != null) {
                // Sibling indexes 0 and 1 are the first two slots; 2 or 3 select
                // speedupSafePos[0].
                isSafeInLastPosition = safeItem.transform.GetSiblingIndex() > 1;
            }
            var pos = speedupSafeButton.transform.localPosition;
            pos.x = isSafeInLastPosition ? speedupSafePos[0] : speedupSafePos[1];
            speedupSafeButton.transform.localPosition = pos;
        }
        else {
            speedupSafeButton.SetActive(false);
        }
    }

    /// <summary>
    /// Switches to the shop and scrolls it to the bottom (normalized position 0) over one second;
    /// the delay grows by 0.1 s per page index, so from page 3 the scroll starts after 0.3 s.
    /// </summary>
    public void GoToCash() {
        float delay = menuButtons.snap.currentPage * 0.1f;
        menuButtons.ChangePage((int)MenuButtons.MenuPages.Shop);
        shopScroller.DOVerticalNormalizedPos(0.0f, 1.0f, false).SetDelay(delay);
    }

    public void GoToChips() {
        float delay = menuButtons.snap.currentPage * 0.1f;
        menuButtons.ChangePage((int)MenuButtons.MenuPages.Shop);
        // Same sequence as GoToCash but the scroll ends at normalized position 0.3.
        shopScroller.DOVerticalNormalizedPos(0.3f, 1.0f, false).SetDelay(delay);
    }

    /// <summary>
    /// Does nothing in the editor. Otherwise it writes the sharing banner as a PNG into persistent
    /// data, overwriting the previous file, then passes message, image path, link and subject to
    /// NativeShare.
    /// </summary>
    public void Share() {
        if (Application.isEditor) {
            return;
        }

        string linkUrl = "http://share.example";
        // A config value under android_share_url replaces the built-in link.
        if (Singleton<GameContext>.Instance.Config.ContainsCustomKey("android_share_url")) {
            linkUrl = Singleton<GameContext>.Instance.Config.GetCustom("android_share_url");
        }
        // The user code is passed as the argument for the {0} placeholder.
        string displayMessage = "Join my Goon Squad and fight against other players! Become the top mafia family in the world! Find me: {0}".T("SHARE_INVITE_TITLE", Singleton<GameContext>.Instance.GetUserCode());
        Texture2D image = GSResources.Load<Texture2D>("Textures/misc/sharing_banner");
        string imgPath = Application.persistentDataPath + "/sharing_banner.png";
        string subject = "Join my Goon Squad!".T("SHARE_INVITE_SUBJECT");
        System.IO.File.WriteAllBytes(imgPath, image.EncodeToPNG());
        NativeShare.Share(displayMessage, imgPath, linkUrl, subject);
    }

    /// <summary>
    /// Marks player data for saving: it is written on the next page change or after DIRTY_SECONDS
    /// of SecUpdate ticks, whichever comes first.
    /// </summary>
    public void SetDirty() {
        dirty = true;
    }

    public void SetUpdateCards() {
        requiresCardRefresh = true;
    }

    /// <summary>
    /// Show and hide log an error when called out of turn but still set the state, so callers must
    /// pair them.
    /// </summary>
    public void ShowSpinner() {
        if (spinner.activeSelf) {
            Debug.LogError("Trying to show spinner when it's already showing!");
        }
        spinner.SetActive(true);
    }

    public void HideSpinner() {
        if (!spinner.activeSelf) {
            Debug.LogError("Trying to hide spinner when it's not showing!");
        }
        spinner.SetActive(false);
    }

    /// <summary>
    /// Builds the menu once the player is loaded. The order matters: the safe slots and skull safe
    /// must exist before initialized is set, and initialized must be true before Refresh, which
    /// otherwise does nothing.
    /// </summary>
    public void Setup() {
        crewPanel = GameObject.Find("ViewPort/CrewPanel").GetComponent<CrewPanel>();

        if (crewPanel != null) {
            crewPanel.ResetCollection();
        }

        var player = Singleton<GameContext>.Instance.Player;

        // Recomputes mode availability before anything reads modes.
        UnlockMatchButtons();

        var safePanel = GameObject.Find("SafePanel");
        // Slot i shows the controller's safe i, or stays empty when there are fewer safes; with
        // two safes, slots 0 and 1 are filled and 2 and 3 empty. Appending i keeps the clone names
        // distinct.
        for (int i = 0; i < 4; i++) {
            var safeObj = GameObject.Instantiate<GameObject>(safeItemPrefab);
            safeObj.name += i;
            safeObj.transform.SetParent(safePanel.transform, false);
            var safeItem = safeObj.GetComponent<SafeItem>();
            this.safes[i] = safeItem;
            safeItem.InitItem(i < player.safeController.safes.Count ? player.safeController.safes[i] : null);
            // An immediate tick draws the slot's timer state without waiting for the first
            // SecUpdate.
            safeItem.SecUpdate();

        }

        skullSafe = GameObject.Find("SkullSafe").GetComponent<SafeSkull>();
        skullSafe.Init(player.safeController.skullSafe);

        godfatherUI.Setup();


        initialized = true;


        Refresh(RefreshTypes.Default);

        // Pending match results run after the first Refresh so they act on a built menu, and are
        // cleared so they execute only once.
        if (player.pendingMatchResults != null) {
            player.pendingMatchResults.Execute();
            player.pendingMatchResults = null;
        }

        RefreshMap();

        // Showing entry interstitial
        tapjoyLeftShopCashThreshold = Singleton<GameContext>.Instance.Config.GetCustomInt("tapjoy_left_shop_cash_threshold", 100);
        var tapjoymanager = GameObject.FindObjectOfType<TapjoyManager>();
        tapjoymanager.RequestUnavailableContents();
        tapjoymanager.ShowPlacement(tapjoymanager.mainMenuPlacement);

        // Reward visuals launch only when no game-over panel is present.
        if (GameOverPanel.gameOverPanel == null) {
            GetComponentInChildren<MatchRewardsVisuals>().Launch();
        }

        // Reports the current reputation for each of the three modes to achievements every time
        // the menu is set up.
        Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.ReputationDuel, new CountProgressValue(Singleton<GameContext>.Instance.Player.reputation));
        Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.ReputationRumble, new CountProgressValue(Singleton<GameContext>.Instance.Player.reputationDm));
        Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.ReputationCoop, new CountProgressValue(Singleton<GameContext>.Instance.Player.reputationCoop));
    }

    /// <summary>
    /// Redraws the parts named by types; it is a no-op while the main menu is hidden or before
    /// Setup. The player name and the city check run on every call regardless of the flags.
    /// </summary>
    public void Refresh(RefreshTypes types = RefreshTypes.Default) {
        var player = Singleton<GameContext>.Instance.Player;

        if (mainMenu && mainMenu.activeSelf && initialized) {
            GameObject.Find("PlayerProfilePanel/NameText").GetComponent<Text>().text = player.name;

            if ((types & RefreshTypes.Safes) != 0) {
                skullSafe.Refresh();
                Singleton<GameContext>.Instance.ui.UpdateSpeedUpSafeButton();
            }

            if ((types & RefreshTypes.TopHud) != 0) {
                RefreshTopHud();
            }

            if ((types & RefreshTypes.Reputation) != 0) {
                RefreshReputations();
            }

            if (crewPanel != null) {
                // UnlockedCard takes precedence over Crew, so Refresh(All) calls
                // crewPanel.Refresh(true) once and never also with false.
                if ((types & RefreshTypes.UnlockedCard) != 0) {
                    crewPanel.Refresh(true);
                } else if ((types & RefreshTypes.Crew) != 0) {
                    crewPanel.Refresh(false);
                }
            }

            if ((types & RefreshTypes.Shop) != 0) {
                GameObject.Find("Shop/ViewPort/Content/Cards").GetComponent<CardShop>().Refresh();
                GameObject.Find("Shop/ViewPort/Content/Safes").GetComponent<SafeShop>().Refresh();
                GameObject.Find("Shop/ViewPort/Content/Chips").GetComponent<ChipShop>().Refresh();
                GameObject.Find("Shop/ViewPort/Content/Cash").GetComponent<CashShop>().Refresh();
            }

            if ((types & RefreshTypes.Godfather) != 0) {
                godfatherUI.Refresh();
            }

            player.CheckForCityChange();
        }
    }

    /// <summary>
    /// Only runs with the main menu active; unlike Refresh it does not check initialized.
    /// </summary>
    public void RefreshTopHud() {
        var player = Singleton<GameContext>.Instance.Player;
        if (mainMenu.activeSelf) {
            UpdateXpSlider(player);
            RefreshTopHudDigits(player);
            GameObject.Find("XpIcon/LevelText").GetComponent<Text>().text = player.level.ToString();
        }
    }

    /// <summary>
    /// Called about once per second from Update. Only slots holding a safe are ticked, and the save
    /// timer counts only while dirty is set, so with dirtyTimer at 0 the 60th tick saves unless a
    /// page change saved first.
    /// </summary>
    public void SecUpdate() {
        for (int i = 0; i < 4; i++) {
            if (safes[i].HasSafe()) {
                safes[i].SecUpdate();
            }
        }

        skullSafe.SecUpdate();

        godfatherUI.SecUpdate();

        if (dirty) {
            dirtyTimer++;
            if (dirtyTimer >= DIRTY_SECONDS) {
                SaveState();
                dirtyTimer = 0;
                dirty = false;
            }
        }

        // Clearing the flag before Refresh means a SetUpdateCards call made during the refresh is
        // kept for the next tick.
        if (requiresCardRefresh) {
            requiresCardRefresh = false;
            Refresh(RefreshTypes.UnlockedCard);
        }
    }

    /// <summary>
    /// Puts the new safe into the first SafePanel child that has none; when every slot is filled it
    /// does nothing.
    /// </summary>
    public void GotNewSafe(Safe safe) {
        var safePanelTransform = GameObject.Find("SafePanel").transform;
        for (int i = 0; i < safePanelTransform.childCount; i++) {
            if (!safePanelTransform.GetChild(i).GetComponent<SafeItem>().HasSafe()) {
                safePanelTransform.GetChild(i).GetComponent<SafeItem>().InitItem(safe);
                break;
            }
        }
    }

    /// <summary>
    /// Uses the safe's index in the controller's list as the child index, so the panel order must
    /// still match that list when this runs. The emptied item is then moved to the end so filled
    /// slots stay first, and its progress display is moved last among its own siblings.
    /// </summary>
    public void RemoveSafe(Safe safe) {
        int safeIndex = Singleton<GameContext>.Instance.Player.safeController.safes.FindIndex(s => s == safe);
        var safeItem = GameObject.Find("SafePanel").transform.GetChild(safeIndex).GetComponent<SafeItem>();
        safeItem.InitItem(null);
        safeItem.transform.SetAsLastSibling();
        safeItem.safeProgress.transform.SetAsLastSibling();
    }

    /// <summary>
    /// The name label is updated only if that object is currently found; the player's name changes
    /// regardless.
    /// </summary>
    public void SetPlayersName(string name) {
        Singleton<GameContext>.Instance.Player.ChangeName(name);
        if (GameObject.Find("BottomDesk/NameText") != null) {
            GameObject.Find("BottomDesk/NameText").GetComponent<Text>().text = name;
        }
    }

    public void OnTraining() {
        Singleton<GameContext>.Instance.GameLoader.StartGame(MatchController.MatchType.Training, MatchController.GameType.Versus);
    }

    /// <summary>
    /// Offline starts a local match of the current type. Online, every press starts an Ftue Versus
    /// match until FtuePart.Battle3 is completed. After that, Deathmatch and Coop go to their own
    /// handlers, and the other types search for a match and fill the searching popup's arena name
    /// and image.
    /// </summary>
    public void OnBattleButton(bool offline) {
        if (offline) {
            Singleton<GameContext>.Instance.GameLoader.StartGame(MatchController.MatchType.Offline, currentGameType);
        } else if (!Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Battle3)) {
            if (!Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Battle1)) {
                Singleton<GameContext>.Instance.GameLoader.StartGame(MatchController.MatchType.Ftue, MatchController.GameType.Versus);
            } else if (!Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Battle2)) {
                Singleton<GameContext>.Instance.GameLoader.StartGame(MatchController.MatchType.Ftue, MatchController.GameType.Versus);
            } else {
                Singleton<GameContext>.Instance.GameLoader.StartGame(MatchController.MatchType.Ftue, MatchController.GameType.Versus);
            }
        } else {   
            if (currentGameType == MatchController.GameType.Deathmatch) {
                OnDeathmatchButton(false);
            } else if (currentGameType == MatchController.GameType.Coop) {
                OnCooperativeButton(false);
            }
            else {
                Singleton<GameContext>.Instance.GameLoader.SearchForMatch(currentGameType);
                // Updating name and picture for arena
                bool isVersus = currentGameType == MatchController.GameType.Versus;
                // In this branch the type is neither Deathmatch nor Coop, so Versus uses the
                // player's city arena and any other type falls to the DM arena.
                string arenaName = isVersus ? ArenaUtil.Arenas[Singleton<GameContext>.Instance.Player.currentCity].name : currentGameType != MatchController.GameType.Coop ? ArenaUtil.GetDMArena().name : ArenaUtil.GetCoopArena().name;
                Sprite arenaSprite = isVersus ? ArenaUtil.Arenas[Singleton<GameContext>.Instance.Player.GetCurrentCity()].GetIcon() : currentGameType != MatchController.GameType.Coop ? new Spritesheet(Spritesheet.Name.Background).GetSprite(ArenaUtil.GetDMArena().icon) : new Spritesheet(Spritesheet.Name.Background).GetSprite(ArenaUtil.GetCoopArena().icon);
                transform.FindDeepChild("ArenaNameText").GetComponent<Text>().text = arenaName;
                searchingForMatchPopup.transform.FindDeepChild("WindowPanel/ArenaImage").GetComponent<Image>().sprite = arenaSprite;
            }
        }
    }

    /// <summary>
    /// An online search also writes the DM arena's name and icon into the popup, found under this
    /// object by the WindowPanel/ArenaImage path.
    /// </summary>
    public void OnDeathmatchButton(bool offline) {
        if (offline) {
            Singleton<GameContext>.Instance.GameLoader.StartGame(MatchController.MatchType.Offline, MatchController.GameType.Deathmatch);
        } else {
            Singleton<GameContext>.Instance.GameLoader.SearchForMatch(MatchController.GameType.Deathmatch);
            ArenaUtil.Arena arena = ArenaUtil.GetDMArena();
            transform.FindDeepChild("ArenaNameText").GetComponent<Text>().text = arena.name;
            var arenaIcon = ArenaUtil.GetDMArena().icon;
            transform.FindDeepChild("WindowPanel/ArenaImage").GetComponent<Image>().sprite = new Spritesheet(Spritesheet.Name.Background).GetSprite(arenaIcon);
        }
    }

    public void OnCooperativeButton(bool offline) {
        if (offline) {
            Singleton<GameContext>.Instance.GameLoader.StartGame(MatchController.MatchType.Offline, MatchController.GameType.Coop);
        } else {
            Singleton<GameContext>.Instance.GameLoader.SearchForMatch(MatchController.GameType.Coop);
            ArenaUtil.Arena arena = ArenaUtil.GetCoopArena();
            transform.FindDeepChild("ArenaNameText").GetComponent<Text>().text = arena.name;
            var arenaIcon = ArenaUtil.GetCoopArena().icon;
            transform.FindDeepChild("WindowPanel/ArenaImage").GetComponent<Image>().sprite = new Spritesheet(Spritesheet.Name.Background).GetSprite(arenaIcon);
        }
    }

    public void OnCancelSearchingForMatchButton() {
        Singleton<GameContext>.Instance.GameLoader.CancelSearchingForMatch();
    }

    /// <summary>
    /// Versus is always true in the table; the other two reflect the last UnlockMatchButtons call.
    /// </summary>
    public bool IsGameTypeUnlocked(MatchController.GameType type) {
        return modes[type];
    }

    private MatchController.GameType currentGameType = MatchController.GameType.Versus;
    public MatchController.GameType CurrentGameType {
        get { return currentGameType; }
    }

    /// <summary>
    /// Changing mode redraws reputation, which in turn redraws the map image for the new mode.
    /// </summary>
    public void OnSetGameType(MatchController.GameType gameType) {
        currentGameType = gameType;
        RefreshReputations();
    }

    public MenuButtons GetMenuButtons() {
        return menuButtons;
    }

    /// <summary>
    /// The Main window coming back to the front restores the menu; any other window hides it.
    /// </summary>
    public void OnWindowChanged(WindowType type) {
        if (type == WindowType.Main) {
            OnBackToMenu();
        } else {
            OnWindowOpened();
        }
    }

    /// <summary>
    /// While any popup other than Main is up, the mode-unlock and safe particles are hidden, and
    /// they return when Main is current again; nothing happens while the main menu is inactive.
    /// </summary>
    public void OnPopupChanged(PopupType type) {
        if (mainMenu && mainMenu.activeSelf) {
            if (type != PopupType.Main) {
                SetModeUnlockParticlesVisible(MatchController.GameType.Deathmatch, false);
                SetModeUnlockParticlesVisible(MatchController.GameType.Coop, false);
                Singleton<GameContext>.Instance.Player.safeController.SwitchAllSafeParticles(false);
            } else {
                SetModeUnlockParticlesVisible(MatchController.GameType.Deathmatch, true);
                SetModeUnlockParticlesVisible(MatchController.GameType.Coop, true);
                Singleton<GameContext>.Instance.Player.safeController.SwitchAllSafeParticles(true);
            }
        }
    }

    /// <summary>
    /// Hides the menu by setting its CanvasGroup alpha to 0 instead of deactivating it, so the
    /// mainMenu.activeSelf checks elsewhere still pass; particles are switched off separately
    /// because CanvasGroup alpha only affects UI graphics.
    /// </summary>
    public void OnWindowOpened() {
        if (mainMenu && mainMenu.activeSelf) {
            mainMenu.GetComponent<CanvasGroup>().alpha = 0.0f;

            var dustParticles = mainMenu.transform.FindDeepChild("BattleBG/Battle/CulledPanel/ParticlesDust").gameObject;
            dustParticles.SetActive(false);
            Singleton<GameContext>.Instance.Player.safeController.SwitchAllSafeParticles(false);
            SetModeUnlockParticlesVisible(MatchController.GameType.Deathmatch, false);
            SetModeUnlockParticlesVisible(MatchController.GameType.Coop, false);

        }
    }

    /// <summary>
    /// Reverses OnWindowOpened: alpha goes back to 1 and the same particles are re-enabled.
    /// </summary>
    public void OnBackToMenu() {
        if (mainMenu && mainMenu.activeSelf) {
            mainMenu.GetComponent<CanvasGroup>().alpha = 1.0f;

            var dustParticles = mainMenu.transform.FindDeepChild("BattleBG/Battle/CulledPanel/ParticlesDust").gameObject;
            dustParticles.SetActive(true);
            Singleton<GameContext>.Instance.Player.safeController.SwitchAllSafeParticles(true);
            SetModeUnlockParticlesVisible(MatchController.GameType.Deathmatch, true);
            SetModeUnlockParticlesVisible(MatchController.GameType.Coop, true);
        }
    }

    /// <summary>
    /// Sets the displayed value without animation, making it the start point of the next
    /// RefreshTopHudDigits count.
    /// </summary>
    public void SetShownCash(int amount) {
        shownCash = amount;
        topHudCashText.text = shownCash.ToString();
    }

    public void SetShownChips(int amount) {
        shownChips = amount;
        topHudChipText.text = shownChips.ToString();
    }

    /// <summary>
    /// Example: 30 of 120 xp gives a bar at 0.25 and the text 30/120. A required xp of 0 or less
    /// fills the bar and shows the localized Max text instead of dividing. Multiplying by 1.0f
    /// first keeps the division in floating point.
    /// </summary>
    private void UpdateXpSlider(Player player) {
        float pct = player.GetRequiredXp() <= 0 ? 1.0f : (1.0f * player.GetXp() / player.GetRequiredXp());
        string xpStr = player.GetRequiredXp() <= 0 ? "Max".T("XP_MAX") : player.GetXp() + "/" + player.GetRequiredXp();
        GameObject.Find("HudTop/XpSlider").GetComponent<Slider>().value = pct;
        GameObject.Find("HudTop/XpSlider/XpText").GetComponent<Text>().text = xpStr;
    }

    /// <summary>
    /// Found by scene search, and skipped when no manager exists.
    /// </summary>
    public void OnSpeedupSafeButton() {
        var tapjoymanager = GameObject.FindObjectOfType<TapjoyManager>();
        if (tapjoymanager != null) {
            tapjoymanager.ShowPlacement(tapjoymanager.speedUpSafePlacement);
        }
    }


    /// <summary>
    /// Cycles mapIndex through 0 to 5 in PlayerPrefs, wrapping 5 back to 0, saves it and redraws
    /// the map.
    /// </summary>
    public void TestToggleMap() {
        int mapIndex = PlayerPrefs.GetInt("mapIndex", 0);
        mapIndex = (mapIndex + 1) % 6;
        PlayerPrefs.SetInt("mapIndex", mapIndex);
        PlayerPrefs.Save();
        RefreshMap();
    }

    /// <summary>
    /// Deathmatch and Coop show their fixed arena icon; Versus and any other type show the arena of
    /// the player's current city.
    /// </summary>
    public void RefreshMap() {
        Sprite spriteToShow = null;
        switch (currentGameType) {
            case MatchController.GameType.Deathmatch:
                spriteToShow = new Spritesheet(Spritesheet.Name.Background).GetSprite(ArenaUtil.GetDMArena().icon);
                break;
            case MatchController.GameType.Coop:
                spriteToShow = new Spritesheet(Spritesheet.Name.Background).GetSprite(ArenaUtil.GetCoopArena().icon);
                break;
            default:
                spriteToShow = ArenaUtil.Arenas[Singleton<GameContext>.Instance.Player.GetCurrentCity()].GetIcon();
                break;
        }

        transform.FindDeepChild("ArenaImage").GetComponent<Image>().sprite = spriteToShow;
    }

    /// <summary>
    /// Round-robin over the pool: with three texts and msgIndex 2, slot 2 shows the message and the
    /// index wraps to 0. The modulo before use keeps the index in range, and the one after leaves
    /// it ready for the next call.
    /// </summary>
    public void ShowMessage(string msg) {
        msgIndex %= floatingTextsPool.Length;
        floatingTextsPool[msgIndex++].SetText(msg);
        msgIndex %= floatingTextsPool.Length;
    }

    public void ShowReputationMessage(string msg, string count) {
        msgIndex %= floatingTextsPool.Length;
        floatingTextsPool[msgIndex++].SetReputationText(msg, count);
        msgIndex %= floatingTextsPool.Length;
    }

    /// <summary>
    /// A mode counts as available when the player's check passes, and its unlock visual is shown if
    /// it is available while the player's own unlocked flag is still false. Both checks are redone
    /// on every call.
    /// </summary>
    public void UnlockMatchButtons() {
        modes[MatchController.GameType.Deathmatch] = Singleton<GameContext>.Instance.Player.CheckIsDeathmatchUnlocked();
        if (modes[MatchController.GameType.Deathmatch] && !Singleton<GameContext>.Instance.Player.isDeathmatchUnlocked) {
            DisplayModeUnlock(MatchController.GameType.Deathmatch);
        }

        modes[MatchController.GameType.Coop] = Singleton<GameContext>.Instance.Player.CheckIsCoopUnlocked();
        if (modes[MatchController.GameType.Coop] && !Singleton<GameContext>.Instance.Player.isCoOpUnlocked) {
            DisplayModeUnlock(MatchController.GameType.Coop);
        }
    }

    private void DisplayModeUnlock(MatchController.GameType gameType) {
        if (gameType == MatchController.GameType.Deathmatch) {
            GameObject.Find("BottomDesk/DM/Unlock").SetActive(true);
        } else if (gameType == MatchController.GameType.Coop) {
            GameObject.Find("BottomDesk/Coop/Unlock").SetActive(true);
        }
    }

    /// <summary>
    /// Acts only under the same condition as the unlock visual: the mode is available but the
    /// player's flag is still false. Otherwise the particles are left as they are.
    /// </summary>
    private void SetModeUnlockParticlesVisible(MatchController.GameType gameType, bool isVisible) {
        if (gameType == MatchController.GameType.Deathmatch && modes[gameType] == true && !Singleton<GameContext>.Instance.Player.isDeathmatchUnlocked) {
            mainMenu.transform.FindDeepChild("BattleBG/Battle/CulledPanel/BottomDesk/DM/Unlock/Particles").gameObject.SetActive(isVisible);
        } else if (gameType == MatchController.GameType.Coop && modes[gameType] == true && !Singleton<GameContext>.Instance.Player.isCoOpUnlocked) {
            mainMenu.transform.FindDeepChild("BattleBG/Battle/CulledPanel/BottomDesk/Coop/Unlock/Particles").gameObject.SetActive(isVisible); 
        }
    }

    /// <summary>
    /// Shows the selected mode's reputation on the leaderboard button and retargets that button;
    /// the else branch covers Coop and any other type. It ends by redrawing the map for the same
    /// mode.
    /// </summary>
    private void RefreshReputations() {
        var player = Singleton<GameContext>.Instance.Player;

        Transform leaderboardTransform = transform.FindDeepChild("LeaderboardBtn");
        Text leaderboardText = leaderboardTransform.GetComponentInChildren<Text>();
        LeaderboardButton leaderboardButton = leaderboardTransform.GetComponent<LeaderboardButton>();
        
        if (currentGameType == MatchController.GameType.Versus) {
            leaderboardText.text = player.reputation.ToString();
            leaderboardButton.UpdateType(currentGameType);
        } else if (currentGameType == MatchController.GameType.Deathmatch) {
            leaderboardText.text = player.reputationDm.ToString();
            leaderboardButton.UpdateType(currentGameType);
        } else {
            leaderboardText.text = player.reputationCoop.ToString();
            leaderboardButton.UpdateType(currentGameType);
        }

        // This method only starts the shine when the player flag is set; it has no path that stops
        // it.
        if (Singleton<GameContext>.Instance.Player.isLeaderboardsShining) {
            var ui = Singleton<GameContext>.Instance.ui;
            Transform t = ui.transform.FindDeepChild("LeaderboardBtn");
            if (t) {
                t.GetComponent<LeaderboardButton>().StartShining();
            }
        } 

        RefreshMap();
    }

    /// <summary>
    /// Animates each counter from the shown value to the player's value. Example: shownCash 500 and
    /// cash 800 sets the incrementer to 500 and adds toward 800 with the +0 format. shownCash
    /// becomes 800 at once, so a repeat call with unchanged cash just writes 800.
    /// </summary>
    private void RefreshTopHudDigits(Player player) {
        float speed = 1.0f;
        if (player.cash != shownCash) {
            cashTextIncr.SetCurrentValue(shownCash);
            float value = player.cash;
            if (player.cash > shownCash) {
                cashTextIncr.AddValue(topHudCashText, value, speed, "+0");
            } else {
                cashTextIncr.SubtractValue(topHudCashText, value, speed, "0");
            }

            shownCash = player.cash;
        } else {
            topHudCashText.text = player.cash.ToString();
        }

        if (player.chips != shownChips) {
            chipTextIncr.SetCurrentValue(shownChips);
            float value = player.chips;
            if (player.chips > shownChips) {
                chipTextIncr.AddValue(topHudChipText, value, speed, "+0");
            } else {
                chipTextIncr.SubtractValue(topHudChipText, value, speed, "0");
            }

            shownChips = player.chips;
        } else {
            topHudChipText.text = player.chips.ToString();
        }
    }

    /// <summary>
    /// The exit confirmation appears only when both the Main popup and the Main window are current;
    /// otherwise Escape is ignored here.
    /// </summary>
    private void HandleBackButton() {
        if (PopupController.main.currentPopup == PopupType.Main && WindowController.main.currentWindow == WindowType.Main) {
            PopupController.main.Show(PopupType.ExitConfirmation);
        }
    }

    public void StartRecordingMatch() {
        GameObject.FindObjectOfType<RecordingController>().StartRecording();
    }

    public void OnTwitterButton() {
        StartCoroutine(OpenTwitter());
    }

    public void OnFacebookButton() {
        StartCoroutine(OpenFacebook());
    }

    /// <summary>
    /// Any pause sets the flag; the link-opening coroutines read it one second after opening the
    /// app link.
    /// </summary>
    void OnApplicationPause(bool inIsPause) {
        hasAppPaused = true;
    }

    /// <summary>
    /// Tries the app link, waits one second, and opens the web page only if the app was not paused
    /// in that time.
    /// </summary>
    private IEnumerator OpenFacebook() {
        hasAppPaused = false;
        Application.OpenURL("fb://page/000000000000000");
        yield return new WaitForSeconds(1.0f);
        // The pause flag is cleared before the link opens and after it is used, so an earlier
        // pause does not suppress the web fallback; a pause from another cause within that second
        // also counts as success.
        if (hasAppPaused) {
            hasAppPaused = false;
        } else {
            Application.OpenURL("http://www.facebook.com/ExampleGamePage/");
        }
    }

    /// <summary>
    /// Follows the same app-link, one-second wait and web-fallback sequence as OpenFacebook.
    /// </summary>
    private IEnumerator OpenTwitter() {
        hasAppPaused = false;
        Application.OpenURL("twitter:///user?screen_name=ExampleGamePage");
        yield return new WaitForSeconds(1.0f);
        if (hasAppPaused) {
            hasAppPaused = false;
        } else {
            Application.OpenURL("http://www.twitter.com/ExampleGamePage");
        }
    }
}
