using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

// Loads the game's scenes by name. The scene files are not shipped, so a load makes the scene's roots:
// the objects the code finds by name, the components that run in the scene, and the values the
// scene holds. A scene's roots are made inactive and switched on when complete, so every Awake sees
// the whole scene, as in a loaded one.
public class GoonSquadSceneManager
{
    private static GoonSquadSceneManager instance;

    public static GoonSquadSceneManager active
    {
        get { return instance ?? (instance = new GoonSquadSceneManager()); }
    }

    // Popups under "Popups" by PopupType name: the object's name and its components.
    private static readonly Dictionary<string, KeyValuePair<string, Type[]>> popups = new Dictionary<string, KeyValuePair<string, Type[]>>
    {
        { "Profile", Popup("PlayerProfilePopup", typeof(PlayerProfile)) },
        { "UnitInfo", Popup("UnitInfoPopup", typeof(CrewInfoPopup)) },
        { "IAP", Popup("IAPConfirmationPopup", typeof(IAPConfirmationPopup)) },
        { "NameChange", Popup("NameChangePanel", typeof(NameChange)) },
        { "SearchForUser", Popup("SearchUserPopup", typeof(SearchUserPopup)) },
        { "Leaderboards", Popup("Leaderboards", typeof(LeaderboardsPopup)) },
        { "SquadLeaderboards", Popup("SquadLeaderboards", typeof(SquadLeaderboardPopup)) },
        { "GoonLeaderboards", Popup("GoonLeaderboards", typeof(GoonLeaderboardPopup)) },
        { "SafePopup", Popup("SafePopup", typeof(SafePopup)) },
        { "LevelUpWindow", Popup("LevelUpPopup", typeof(LevelUpPopup)) },
        { "TapjoyCurrencyReward", Popup("TapjoyCurrencyRewardPopup", typeof(TapjoyCurrencyRewardPopup)) },
        { "UnclaimedCashTax", Popup("UnclaimedCashTaxPopup", typeof(UnclaimedCashTaxPopup)) },
        { "GodfatherLog", Popup("GodfatherLogPopup", typeof(GodfatherLogPopup)) },
        { "ExitConfirmation", Popup("ExitPopup", typeof(ExitPopup)) },
        { "ConsecutiveLogins", Popup("ConsecutiveLoginsPopup", typeof(ConsecutiveLoginsPopup)) },
        { "NotEnoughCash", Popup("NotEnoughCashPopup", typeof(NotEnoughCashPopup)) },
        { "ResourceConfirmation", Popup("ResourceConfirmationPopup", typeof(ResourceConfirmationPopup)) },
        { "FreeGreenChips", Popup("FreeGreenChipsPopup", typeof(FreeGreenChips)) },
        { "UnitLevelUp", Popup("UnitLevelUp") }
    };

    private static readonly PopupType[] ClosedByOwnHandler =
    {
        PopupType.IAP, PopupType.SafePopup, PopupType.FreeGreenChips, PopupType.TapjoyCurrencyReward, PopupType.ConsecutiveLogins
    };

    public void LoadScene(string name, bool additive)
    {
        // The scenes a single load replaces are switched off while whole, then unloaded.
        foreach (Transform t in additive ? new Transform[0] : UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            if (t.parent == null && t.gameObject.scene.name != "DontDestroyOnLoad")
            {
                t.gameObject.SetActive(false);
            }
        }
        SceneManager.LoadScene(name, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
        switch (name)
        {
            case "menu":
                MakeMenu();
                break;
            case "game":
                MakeBattle(MatchController.GameType.Versus);
                break;
            case "deathmatch":
                MakeBattle(MatchController.GameType.Deathmatch);
                break;
            case "coop":
                MakeBattle(MatchController.GameType.Coop);
                break;
            case "ftue_intro":
                MakeTutorial(typeof(FtueIntro));
                break;
            case "ftue_card_upgrade":
                MakeTutorial(typeof(FtueCardUpgrade));
                break;
            case "ftue_slots":
                MakeTutorial(typeof(FtueSlots));
                break;
            case "ftue_godfather":
                MakeTutorial(typeof(FtueGodfather));
                break;
            default:
                // The tutorial battles ("ftue_battle_N") hold no component of the game's code.
                break;
        }
    }

    private static void MakeMenu()
    {
        GameContext context = Singleton<GameContext>.Instance;
        context.matchType = MatchController.MatchType.Offline;

        // The AudioManager keeps itself across loads; a later copy would only destroy itself.
        if (!AudioManager.Instance)
        {
            Activate(MakeAudioManager());
        }

        GameObject entry = Root("EntryCanvas", typeof(Canvas));
        Make(entry, "InfoPanel");
        Hidden(Make(entry, "FPS", typeof(Text)));
        ReloginPopup relogin = Hidden(Make(entry, "ReloginPopup", typeof(ReloginPopup))).GetComponent<ReloginPopup>();
        Tap(relogin.gameObject, "AcceptButton", relogin.OnAccept);
        Tap(relogin.gameObject, "CancelButton", relogin.OnCancel);
        // The confirmation that ReloginPopup finds under the canvas by name.
        ReloginConfirmation confirmation = Hidden(Make(entry, "ReloginConfirmation", typeof(ReloginConfirmation))).GetComponent<ReloginConfirmation>();
        Tap(confirmation.gameObject, "AcceptButton", confirmation.OnAccept);
        Tap(confirmation.gameObject, "CancelButton", confirmation.OnCancel);
        Tap(Hidden(Make(entry, "ForceReloginPopup", typeof(ForceReloginPopup))), "Button", Find<ForceReloginPopup>(entry).OnButtonClick);
        Tap(Hidden(Make(entry, "ForceUpdatePopup", typeof(ForceUpdatePopup))), "Button", Find<ForceUpdatePopup>(entry).OnButtonClick);

        GameObject controllers = Root("MenuControllers", typeof(ConsecutiveLoginsController),
            typeof(FriendsInvite), typeof(FriendsInviteInstallCheck), typeof(DebugKeys), typeof(RecordingController));

        GameObject canvas = Root("Canvas", typeof(Canvas), typeof(UI), typeof(MatchRewardsVisuals));
        GameObject mainMenu = Make(canvas, "MainMenu", typeof(CanvasGroup));
        GameObject scroll = Make(mainMenu, "ScrollView", typeof(ScrollRectEx), typeof(ScrollSnap), typeof(MenuHider));
        GameObject pages = Make(scroll, "Content");
        scroll.GetComponent<ScrollRectEx>().content = (RectTransform)pages.transform;
        Make(pages, "ShopBG", typeof(CanvasGroup), typeof(MenuContent));
        Make(pages, "CrewBG", typeof(CanvasGroup), typeof(MenuContent));
        Make(pages, "BattleBG", typeof(CanvasGroup), typeof(MenuBattleContent));
        Make(pages, "SlotsBG", typeof(CanvasGroup), typeof(MenuSlotsContent), typeof(FreeGreenChipsTracker));
        Make(pages, "GodfatherBG", typeof(CanvasGroup), typeof(MenuContent));

        // The crew's "ViewPort" comes before the shop's: "ViewPort/CrewPanel" is looked up globally.
        ScrollRectEx crewScroll = Make(pages, "CrewBG/Crew", typeof(ScrollRectEx)).GetComponent<ScrollRectEx>();
        CrewPanel crewPanel = Make(pages, "CrewBG/Crew/ViewPort/CrewPanel", typeof(CrewPanel)).GetComponent<CrewPanel>();
        crewPanel.crewScrollRect = crewScroll;
        crewScroll.content = (RectTransform)crewPanel.transform;
        crewScroll.content.sizeDelta = new Vector2(700f, 2600f);
        ((RectTransform)crewScroll.transform).sizeDelta = new Vector2(700f, 1000f);
        // A selected card's buttons come from a prefab.
        crewPanel.selectionLayoutPrefab = GSResources.Load<GameObject>("Prefabs/UI/Crew/SelectionLayout");
        SelectionLayout selection = crewPanel.selectionLayoutPrefab.GetComponent<SelectionLayout>();
        selection.useBtn = Tap(selection.gameObject, "useBtn", selection.OnUse);
        Tap(selection.gameObject, "infoBtn", selection.OnInfo);
        // A crew card's Button selects it; it is off until the tutorial turns it on in place of the card's press.
        GameObject crewCard = GSResources.Load<GameObject>("Prefabs/UI/Crew/UnlockedCrewCard");
        Tap(crewCard, "", crewCard.GetComponent<CardInfo>().OnClick).GetComponent<Button>().interactable = false;
        Make(crewPanel.gameObject, "SortBtn/Text", typeof(Text)).GetComponent<Text>().text = "Sort by name";
        Tap(crewPanel.gameObject, "SortBtn", () => crewPanel.OnSort());
        Tap(crewPanel.gameObject, "CardSwapPanel/CancelButton", crewPanel.OnCancel);
        for (int i = 0; i < 3; i++)
        {
            int deck = i;
            Tap(crewPanel.gameObject, (deck + 1) + "Button", () => crewPanel.OnDeckSelection(deck));
        }
        Make(pages, "ShopBG/Shop", typeof(ScrollRectEx));
        Make(pages, "ShopBG/Shop/ViewPort/Content/Cards", typeof(CardShop));
        Make(pages, "ShopBG/Shop/ViewPort/Content/Safes", typeof(SafeShop));
        Make(pages, "ShopBG/Shop/ViewPort/Content/Chips", typeof(ChipShop));
        Make(pages, "ShopBG/Shop/ViewPort/Content/Cash", typeof(CashShop));

        GameObject battle = Make(pages, "BattleBG/Battle");
        Make(battle, "CulledPanel/ParticlesDust");
        Make(battle, "CulledPanel/BottomDesk/NameText", typeof(Text));
        Make(battle, "CulledPanel/BottomDesk/DM/Unlock/Particles");
        Make(battle, "CulledPanel/BottomDesk/Coop/Unlock/Particles");
        // The arena's buttons start a battle of the game type picked on the desk below.
        UI ui = canvas.GetComponent<UI>();
        Tap(battle, "Arena/Online", () => ui.OnBattleButton(false));
        Tap(battle, "Arena/Offline", () => ui.OnBattleButton(true));
        Tap(battle, "Arena/Training", ui.OnTraining);
        Tap(battle, "CulledPanel/BottomDesk/Versus", () => ui.OnSetGameType(MatchController.GameType.Versus));
        Tap(battle, "CulledPanel/BottomDesk/DM", () => ui.OnSetGameType(MatchController.GameType.Deathmatch));
        Tap(battle, "CulledPanel/BottomDesk/Coop", () => ui.OnSetGameType(MatchController.GameType.Coop));
        Make(battle, "SafePanel");
        Make(battle, "SafeProgressPanel");
        Make(battle, "SkullSafeBottom");
        Make(battle, "SkullSafe", typeof(SafeSkull));
        Tap(Hidden(Make(battle, "TapJoySpeedUpButton")), "", canvas.GetComponent<UI>().OnSpeedupSafeButton);

        GameObject slots = Make(pages, "SlotsBG/Slots");
        // Five reels, each showing five symbols from top to bottom.
        for (int i = 0; i < 5; i++)
        {
            GameObject reel = Make(slots, "Reels/Reel" + (i + 1), typeof(SlotReel));
            for (int j = 0; j < 5; j++)
            {
                Make(reel, "Item" + j, typeof(Image)).transform.localPosition = new Vector3(0f, -55f * j, 0f);
            }
        }
        for (int i = 0; i < SlotLines; i++)
        {
            Make(slots, "Lines/Line" + (i + 1), typeof(SlotLine));
        }
        Make(slots, "Box/Frame/Lights", typeof(Animator));
        foreach (string button in new[] { "Spin Now Btn", "Bet Btn Plus", "Bet Btn Minus", "Lines Btn Plus", "Lines Btn Minus" })
        {
            Make(slots, "Box/Buttons/" + button, typeof(Button), typeof(Animator));
        }
        foreach (string popup in new[] { "Reward Popup", "NotEnoughChipsPopup", "NotEnoughGoldenChipsPopup", "SpinRejectionPopup", "TimeoutPopup" })
        {
            Hidden(Make(slots, popup));
        }
        RewardPopup reward = Make(slots, "Reward Popup", typeof(RewardPopup)).GetComponent<RewardPopup>();
        Tap(reward.gameObject, "CloseButton", reward.OnClose);
        // The exchange screen opens from "MoreGreenChips" and closes with its "ReturnButton".
        GameObject bank = Hidden(Make(slots, "GreenChipsBank", typeof(GreenChipsController)));
        Tap(slots, "MoreGreenChips", () => bank.SetActive(true));
        Tap(bank, "ReturnButton", () => bank.SetActive(false));
        Tap(bank, "TopHUD/BuyForChips", () => bank.GetComponent<GreenChipsController>().OnExchangeChips(5));
        // A card of the bank or its selected copy: its buttons sell one or ten.
        SelectedCardTrigger exchangeCard = GSResources.Load<GameObject>("Prefabs/UI/Slots/GreenChipsExchange/ExchangeCard").GetComponent<SelectedCardTrigger>();
        Tap(exchangeCard.gameObject, "ExchangeButton", () => exchangeCard.OnExchangeCards(1));
        Tap(exchangeCard.gameObject, "ExchangeButton2", () => exchangeCard.OnExchangeCards(10));
        Make(slots, "", typeof(AudioSource), typeof(SlotsWinAnimation), typeof(SlotsRewardProvider5Reels), typeof(WinSummary),
            typeof(SlotsWinParticles), typeof(Slots5Reels));
        Slots5Reels machine = slots.GetComponent<Slots5Reels>();
        Tap(slots, "Box/Buttons/Spin Now Btn", machine.OnSpin);
        Tap(slots, "Box/Buttons/Bet Btn Plus", machine.IncreaseBetAmount);
        Tap(slots, "Box/Buttons/Bet Btn Minus", machine.DecreaseBetAmount);
        Tap(slots, "Box/Buttons/Lines Btn Plus", machine.IncreaseLinesNumber);
        Tap(slots, "Box/Buttons/Lines Btn Minus", machine.DecreaseLinesNumber);
        Tap(slots, "Box/Buttons/Max Bet Btn", machine.SetMaxBet);
        Tap(slots, "Box/Buttons/Switch Type", machine.SwitchType);

        GameObject godfather = Make(pages, "GodfatherBG/Godfather");
        Make(godfather, "Content/Godfather", typeof(ScrollRectEx));
        Hidden(Make(godfather, "SendCardsPanel", typeof(SendCardsController)));
        ChatController chat = Hidden(Make(godfather, "Chat", typeof(ChatController))).GetComponent<ChatController>();
        Make(godfather, "Chat/InputField", typeof(InputField));
        Tap(chat.gameObject, "SendButton", chat.OnSend);
        GodfatherUI godfatherUI = Make(godfather, "", typeof(GodfatherUI)).GetComponent<GodfatherUI>();
        Tap(godfather, "ButtonMyGoons", godfatherUI.TestChangeTabMySquad);
        Tap(godfather, "ButtonMyGF", godfatherUI.TestChangeTabGfSquad);
        Tap(godfather, "ButtonLog", godfatherUI.TestChangeTabNotif);
        Tap(godfather, "ChatBtn", godfatherUI.ShowChat);
        Tap(chat.gameObject, "CloseButton", godfatherUI.CloseChat);
        Tap(godfather, "GodfatherFrame", godfatherUI.OnGodfatherFrameClick);
        // The goons' cards are copies of "goonPrefab".
        GoonsPanel goons = Make(godfather, "GoonsPanel", typeof(GoonsPanel)).GetComponent<GoonsPanel>();
        goons.goonPrefab = Make(goons.gameObject, "goonPrefab", typeof(GoonCard));
        Tap(goons.goonPrefab, "BG", goons.goonPrefab.GetComponent<GoonCard>().OnClick);
        Tap(goons.goonPrefab, "AddNew", goons.goonPrefab.GetComponent<GoonCard>().OnAddNew);
        // A goon slot's picker: search for a goon, or invite a friend.
        GoonSelectionLayout picker = Make(goons.gameObject, "GoonSelectionLayout", typeof(GoonSelectionLayout)).GetComponent<GoonSelectionLayout>();
        Tap(picker.gameObject, "Search", picker.OnSearch);
        Tap(picker.gameObject, "Invite", picker.OnInvite);
        Tabs<GFSwitcherElement>(goons.gameObject, "Buttons", new[] { "Goons", "Stats" }, (tab, i) => tab.tab = (GoonsPanel.GoonTabs)i);
        LogRows(Make(godfather, "Content/NotificationsLog", typeof(GodfatherLogPopup)));
        // A card's send button, on the card's selected copy.
        SelectedCardTrigger sendCard = GSResources.Load<GameObject>("Prefabs/UI/Godfather/SendCard").GetComponent<SelectedCardTrigger>();
        Tap(sendCard.gameObject, "SendButton", sendCard.OnSendCards);
        godfatherUI.chat = godfather.transform.Find("Chat").GetComponent<ChatController>();
        godfatherUI.sendCardsController = godfather.transform.Find("SendCardsPanel").GetComponent<SendCardsController>();
        Tap(godfather, "DoubleRewardsPanel/TapJoyDoubleGoonsReward", godfatherUI.OnDoubleGoonRewardsButton);

        Make(mainMenu, "HudTop/CashPanel/CashText", typeof(Text), typeof(TextIncrementer));
        Make(mainMenu, "HudTop/ChipsPanel/ChipsText", typeof(Text), typeof(TextIncrementer));
        Make(mainMenu, "HudTop/XpSlider", typeof(Slider));
        Make(mainMenu, "HudTop/XpSlider/XpText", typeof(Text));
        Make(mainMenu, "HudTop/XpIcon/LevelText", typeof(Text));
        Make(mainMenu, "HudTop/PlayerProfilePanel", typeof(Button), typeof(ProfileButton));
        Make(mainMenu, "HudTop/PlayerProfilePanel/NameText", typeof(Text));
        Make(mainMenu, "HudTop/LeaderboardBtn", typeof(Button), typeof(LeaderboardButton));
        Tap(mainMenu, "HudTop/InviteFriendsButton", controllers.GetComponent<FriendsInvite>().SendFriendInvites);

        // The bottom buttons in the order of MenuButtons.MenuPages, each with its badge.
        GameObject bottom = Make(canvas, "HudBottomLayout");
        MenuButtons menuButtons = Make(bottom, "", typeof(MenuButtons)).GetComponent<MenuButtons>();
        // The gang page's button is "CoopButton", the name the tutorial finds it by.
        foreach (MenuButtons.MenuPages page in Enum.GetValues(typeof(MenuButtons.MenuPages)))
        {
            string button = page == MenuButtons.MenuPages.Clans ? "CoopButton" : page + "Button";
            Make(bottom, button, typeof(Button), typeof(Animator));
            Tap(bottom, button, () => menuButtons.ChangePage((int)page));
            Hidden(Make(bottom, button + "/Notifs"));
        }
        Hidden(Make(bottom, "CrewButton/NotifsRed"));
        Hidden(Make(bottom, "BattleButton/NotifsGreen"));
        Hidden(Make(bottom, "SlotsButton/NotifsGold"));
        Hidden(Make(bottom, "CoopButton/ChatNotifs"));
        menuButtons.snap = scroll.GetComponent<ScrollSnap>();

        GameObject popupRoot = Make(canvas, "Popups");
        foreach (PopupType type in Enum.GetValues(typeof(PopupType)))
        {
            if (type == PopupType.Main)
            {
                continue;
            }
            KeyValuePair<string, Type[]> made;
            if (!popups.TryGetValue(type.ToString(), out made))
            {
                made = Popup(type + "Popup");
            }
            GameObject popup = Hidden(Make(popupRoot, made.Key, typeof(Popup)));
            popup.GetComponent<Popup>().type = type;
            // A tap on a popup's close button pops it, but for the popups that their own handlers close.
            if (Array.IndexOf(ClosedByOwnHandler, type) < 0)
            {
                Tap(popup, "CloseButton", popup.GetComponent<Popup>().Pop);
            }
            Make(popup, "", made.Value);
        }
        MakeMenuPopups(popupRoot);
        MakeGameOverPanel();
        popupRoot.AddComponent<PopupController>();

        GameObject windows = Make(canvas, "Windows");
        Hidden(Make(windows, "Cutscenes"));
        Hidden(Make(windows, "LevelInfoWindow", typeof(ExPanel), typeof(ArenaListController)));
        Hidden(Make(windows, "SafeOpeningWindow", typeof(ExPanel), typeof(SafeLootPopup)));
        windows.AddComponent<WindowController>();
        MakeSafesAndShops(canvas);

        Hidden(Make(canvas, "Spinner", typeof(SpinnerAutoDisable)));
        GameObject searching = Hidden(Make(canvas, "SearchingForOpponent", typeof(SearchingOpponents)));
        Make(searching, "WindowPanel/ArenaImage", typeof(Image));
        Make(searching, "WindowPanel/ArenaNameText", typeof(Text));
        Tap(searching, "CancelButton", canvas.GetComponent<UI>().OnCancelSearchingForMatchButton);
        if (Debug.isDebugBuild)
        {
            // The debug panels' buttons, each named after what it does.
            MenuDebugPanel debug = Make(canvas, "MenuDebugPanel", typeof(MenuDebugPanel)).GetComponent<MenuDebugPanel>();
            GFTesting gang = Hidden(Make(canvas, "GodFatherTest", typeof(GFTesting))).GetComponent<GFTesting>();
            // The panels' text fields; the debug panel's hand their text on when edited.
            foreach (string field in new[] { "OtherId", "NotificationType", "Payload", "JoinGangNotificationId" })
            {
                Field(gang.gameObject, field);
            }
            foreach (UnityAction<string> set in new UnityAction<string>[] { debug.SetWidth, debug.SetHeight, debug.SetId, debug.SetName })
            {
                Field(debug.gameObject, set.Method.Name).onEndEdit.AddPersistentListener(set);
            }
            foreach (UnityAction action in new UnityAction[] { debug.EnableFPS, debug.SetResolution, debug.ResetResolution, debug.LoginToSocial,
                debug.UnlockDeathmatch, debug.UnlockCoop, debug.UnlockRandomCard, debug.StartRec, debug.StopRec, debug.Preview, debug.Discard,
                gang.GetNotifications, gang.PostNotification, gang.JoinGang, gang.GetGangInfo, gang.LeftGang })
            {
                Tap(((Component)action.Target).gameObject, action.Method.Name, action);
            }
        }

        scroll.GetComponent<ScrollSnap>().currentPage = (int)MenuButtons.MenuPages.Battle;
        scroll.GetComponent<ScrollRectEx>().horizontalNormalizedPosition = 0.5f;
        Slots5Reels slots5 = slots.GetComponent<Slots5Reels>();
        slots5.betAmounts = new[] { 10, 20, 50, 100 };
        slots5.goldenBetAmounts = new[] { 1, 2, 5 };
        foreach (SlotReel reel in slots.GetComponentsInChildren<SlotReel>(true))
        {
            reel.objects = Sprites("Symbols/symbol_");
            reel.blurredObjects = Sprites("Symbols/symbol_blur_");
            reel.goldenObjects = Sprites("Symbols/golden_symbol_");
            reel.blurredGoldenObjects = Sprites("Symbols/golden_symbol_blur_");
        }
        ui.mainMenu = mainMenu;
        ui.godfatherUI = godfatherUI;

        Activate(entry, controllers, canvas);

        if (context.Player.IsInitialized() && context.Startup)
        {
            context.Startup.StartCoroutine(context.Startup.SetupMenu());
        }
    }

    // The scene values of the menu's popups: the profile's crew slots, one a deck card; the leaderboards'
    // vertical lists (eleven rows in view) and their row prefabs; the name field's wiring.
    private static void MakeMenuPopups(GameObject popupRoot)
    {
        for (int i = 0; i < 8; i++)
        {
            Make(popupRoot, "PlayerProfilePopup/CrewGrid/Card" + i, typeof(Image));
        }
        foreach (string board in new[] { "Leaderboards", "SquadLeaderboards", "GoonLeaderboards" })
        {
            ScrollRectEx scroll = Make(popupRoot, board + "/ScrollList", typeof(ScrollRectEx)).GetComponent<ScrollRectEx>();
            scroll.horizontal = false;
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(600f, 990f);
            SmartScrollContent list = Make(popupRoot, board + "/ScrollList/Content", typeof(SmartScrollContent)).GetComponent<SmartScrollContent>();
            list.cellSize = new Vector2(600f, 90f);
            list.columns = 1;
        }
        Tabs<ReputationSwitcherElement>(popupRoot.transform.Find("Leaderboards").gameObject, "TopButtons", new[] { "Global", "Friends" },
            (tab, i) => tab.filter = (LeaderboardsPopup.Filter)i);
        Tabs<SquadLeaderboardSwitcherElement>(popupRoot.transform.Find("SquadLeaderboards").gameObject, "TopButtons", new[] { "Month", "Week", "Total" },
            (tab, i) => tab.filter = (SquadLeaderboardPopup.Filter)i);
        Tabs<SquadLeaderboardSwitcherElement>(popupRoot.transform.Find("GoonLeaderboards").gameObject, "TopButtons", new[] { "Month", "Week" },
            (tab, i) => tab.filter = (SquadLeaderboardPopup.Filter)i);
        GameObject row = GSResources.Load<GameObject>("Prefabs/UI/LeaderboardElement");
        Tap(row, "", row.GetComponent<LeaderboardsItem>().OnProfileClick);
        GameObject squadRow = GSResources.Load<GameObject>("Prefabs/UI/SquadLeaderboardElement");
        Tap(squadRow, "", squadRow.GetComponent<SquadLeaderboardItem>().OnProfileClick);
        popupRoot.GetComponentInChildren<LeaderboardsPopup>(true).leaderboardElement = row;
        popupRoot.GetComponentInChildren<SquadLeaderboardPopup>(true).leaderboardElement = squadRow;
        popupRoot.GetComponentInChildren<GoonLeaderboardPopup>(true).leadearboardElement = squadRow;
        // The free green chips popup: the video that doubles them, and the button that takes them.
        FreeGreenChips freeGreenChips = popupRoot.GetComponentInChildren<FreeGreenChips>(true);
        Tap(freeGreenChips.gameObject, "Double", freeGreenChips.OnDoubleButton);
        Tap(freeGreenChips.gameObject, "ClaimButton", freeGreenChips.Close);
        // The name field hands the edited text to NameChange.
        NameChange nameChange = popupRoot.GetComponentInChildren<NameChange>(true);
        Make(nameChange.gameObject, "InputField", typeof(InputField)).GetComponent<InputField>().onEndEdit.AddPersistentListener(nameChange.SetName);
        Tap(nameChange.gameObject, "ConfirmButton", nameChange.OnConfirm);
        Tap(Find<NotEnoughCashPopup>(popupRoot).gameObject, "ConfirmButton", Find<NotEnoughCashPopup>(popupRoot).OnClick);
        Tap(Find<ResourceConfirmationPopup>(popupRoot).gameObject, "ConfirmButton", Find<ResourceConfirmationPopup>(popupRoot).OnPurchase);
        Tap(Find<ExitPopup>(popupRoot).gameObject, "ConfirmButton", Find<ExitPopup>(popupRoot).OnExit);
        Tap(Find<UnclaimedCashTaxPopup>(popupRoot).gameObject, "ClaimButton", Find<UnclaimedCashTaxPopup>(popupRoot).OnClick);
        Tap(Find<SearchUserPopup>(popupRoot).gameObject, "SearchButton", Find<SearchUserPopup>(popupRoot).OnSearch);
        Tap(Find<CrewInfoPopup>(popupRoot).gameObject, "UpgradeButton", Find<CrewInfoPopup>(popupRoot).OnUpgrade);
        Tap(Find<ConsecutiveLoginsPopup>(popupRoot).gameObject, "ClaimButton", Find<ConsecutiveLoginsPopup>(popupRoot).Close);
        Tap(Find<TapjoyCurrencyRewardPopup>(popupRoot).gameObject, "ClaimButton", Find<TapjoyCurrencyRewardPopup>(popupRoot).OnClick);
        LogRows(Find<GodfatherLogPopup>(popupRoot).gameObject);
        PlayerProfile profile = Find<PlayerProfile>(popupRoot);
        Tap(profile.gameObject, "NamChangeBtn", () => PopupController.main.Show(PopupType.NameChange));
        Tap(profile.gameObject, "ButtonPanel/Invite", profile.OnOfferProtection);
        Tap(profile.gameObject, "ButtonPanel/Request", profile.OnRequestProtection);
        Tap(profile.gameObject, "LeaveButtonsPanel/LeaveGang", profile.OnLeaveGang);
        Tap(profile.gameObject, "LeaveButtonsPanel/Kick", profile.OnKick);
        Tap(profile.gameObject, "LeaveButtonsPanel/SendCards", profile.OnSendCards);
        // The own profile's sound settings.
        Setting(profile.gameObject, "Settings/Music", AudioManager.Instance.musicEnabled, AudioManager.Instance.SetMusicEnabled);
        Setting(profile.gameObject, "Settings/Sounds", AudioManager.Instance.soundsEnabled, AudioManager.Instance.SetSoundsEnabled);
    }

    // A settings toggle: it starts from the loaded setting, and a change sets it and saves the settings.
    private static void Setting(GameObject parent, string path, bool isOn, UnityAction<bool> set)
    {
        Toggle toggle = Make(parent, path, typeof(Toggle)).GetComponent<Toggle>();
        toggle.isOn = isOn;
        toggle.onValueChanged.AddPersistentListener(set);
        toggle.onValueChanged.AddPersistentListener(on => AudioManager.Instance.SaveSettings());
    }

    // The rows of a gang log are copies of its "logMessagePrefab"; a row's Yes and No show for an invite or a request.
    private static void LogRows(GameObject log)
    {
        LogMessage row = Make(log, "logMessagePrefab", typeof(LogMessage)).GetComponent<LogMessage>();
        log.GetComponent<GodfatherLogPopup>().logMessagePrefab = row.gameObject;
        Hidden(Make(row.gameObject, "Buttons"));
        Tap(row.gameObject, "Buttons/No", row.OnNo);
        Tap(row.gameObject, "Buttons/Yes", row.OnYes);
        Tap(row.gameObject, "ProfileButton", row.OnProfileButton);
    }

    // The Button at path below parent (made where missing) and what a tap on it calls, as the scene or prefab
    // wires it; a prefab loaded again keeps its wiring.
    private static GameObject Tap(GameObject parent, string path, UnityAction action)
    {
        Button button = parent.transform.Find(path).GetComponent<Button>();
        if (button.onClick.GetPersistentEventCount() == 0)
        {
            button.onClick.AddPersistentListener(action);
        }
        return button.gameObject;
    }

    // The text field at path below parent, showing its text in its Text.
    private static InputField Field(GameObject parent, string path)
    {
        InputField input = Make(parent, path, typeof(InputField)).GetComponent<InputField>();
        input.textComponent = Make(input.gameObject, "Text", typeof(Text)).GetComponent<Text>();
        return input;
    }

    // A row of tabs with its Switcher: each tab a switcher element, set up by set with its index, that a tap selects.
    private static void Tabs<T>(GameObject parent, string row, string[] names, Action<T, int> set) where T : SwitcherElement
    {
        GameObject tabs = Make(parent, row, typeof(Switcher));
        for (int i = 0; i < names.Length; i++)
        {
            T tab = Make(tabs, names[i], typeof(Button), typeof(T)).GetComponent<T>();
            set(tab, i);
            Tap(tab.gameObject, "", tab.OnClick);
        }
    }

    // The game-over panel's prefab (shown in a battle, and in the menu for a match that ended while away): its
    // continue button and the video that doubles a won match's cash.
    private static void MakeGameOverPanel()
    {
        GameObject prefab = GSResources.Load<GameObject>("Prefabs/UI/Battle/GameOverPanel");
        GameOverPanel panel = prefab.GetComponent<GameOverPanel>();
        Tap(prefab, "ContinueButton", panel.OnContinue);
        Tap(prefab, "DoubleRewardButton", panel.OnDoubleReward);
    }

    // The taps on safes and shops as the menu scene and its prefabs wire them: the safe slots, the skull safe, the shops'
    // items, the safe and in-app purchase popups, the loot window; and the loot window's and its cards' clips' events.
    private static void MakeSafesAndShops(GameObject canvas)
    {
        GameObject skull = canvas.transform.Find("MainMenu/ScrollView/Content/BattleBG/Battle/SkullSafe").gameObject;
        Tap(skull, "", skull.GetComponent<SafeSkull>().OnClick);
        GameObject safe = GSResources.Load<GameObject>("Prefabs/UI/SafeItem");
        Tap(safe, "", safe.GetComponent<SafeItem>().OnClick);
        var items = new Dictionary<string, Type> { { "ShopSafeItem", typeof(SafeShopItem) }, { "ShopCashItem", typeof(ShopItem) }, { "ShopCardItem", typeof(ShopItem) } };
        // A chip pack's prefab for each place of the chip shop's two rows of three.
        for (int i = 1; i <= 6; i++)
        {
            items.Add("ShopChip/ShopChipItem" + i, typeof(ChipShopItem));
        }
        foreach (KeyValuePair<string, Type> item in items)
        {
            GameObject prefab = GSResources.Load<GameObject>("Prefabs/UI/Shop/" + item.Key);
            Tap(prefab, "", ((ShopItem)prefab.GetComponent(item.Value)).OnClick);
        }

        SafePopup safePopup = canvas.GetComponentInChildren<SafePopup>(true);
        Tap(safePopup.gameObject, "OpenNowButton", safePopup.ClickOpen);
        Tap(safePopup.gameObject, "CloseButton", safePopup.GetComponent<Popup>().Pop);
        IAPConfirmationPopup iap = canvas.GetComponentInChildren<IAPConfirmationPopup>(true);
        Make(iap.gameObject, "BuyButton/PrimaryText", typeof(Text));
        Tap(iap.gameObject, "BuyButton", iap.OnPurchase);
        Tap(iap.gameObject, "CloseButton", iap.GetComponent<Popup>().Pop);

        // The loot window: a tap anywhere; its safe lands, then opens (the "Open" bool) and deals the cards. A card (off
        // until dealt) shows a crew card or an item, reveals itself when its "Type" is set, and goes to the revealed row
        // on "Dismiss".
        SafeLootPopup loot = canvas.GetComponentInChildren<SafeLootPopup>(true);
        Tap(loot.gameObject, "", loot.OnDismiss);
        Animator door = loot.GetComponent<Animator>();
        door.AddEvent("", 0.5f, "PlaySafeHitGroundSound");
        door.AddEvent("Open", 0.1f, "PlaySafeDoorOpenSound");
        door.AddEvent("Open", 0.4f, "StartAnimatingCards");
        loot.cardPrefab = GSResources.Load<GameObject>("Prefabs/UI/SafeOpening/SafeOpeningCard");
        loot.cardPrefab.SetActive(false);
        GameObject card = loot.cardPrefab.transform.Find("Card").gameObject;
        // The prefabs hold the parts the code finds in their children: the card's script and crew card, the count.
        card.GetComponent<SafeOpeningCard>();
        card.transform.Find("UnlockedCrewCard").GetComponent<CardInfo>();
        GSResources.Load<GameObject>("Prefabs/UI/SafeOpening/RevealedCard").transform.Find("QuantityText").GetComponent<Text>();
        Animator cardAnimator = card.GetComponent<Animator>();
        cardAnimator.AddEvent("Type", 0.1f, "PlaySwooshSound");
        cardAnimator.AddEvent("Type", 0.2f, "PlayCardFlip");
        cardAnimator.AddEvent("Type", 0.4f, "ShowProtectionBonus");
        cardAnimator.AddEvent("Type", 0.5f, "OnRevealedResource");
        cardAnimator.AddEvent("Dismiss", 0.3f, "OnFinished");
    }

    // Music per track and a sound per clip, from Resources "Audio/Music/<track>", "Audio/Sounds/<clip>".
    internal static GameObject MakeAudioManager()
    {
        GameObject audio = Root("AudioManager", typeof(AudioSource), typeof(AudioSource), typeof(AudioManager));
        AudioManager audioManager = audio.GetComponent<AudioManager>();
        var tracks = new List<AudioManager.MusicTrackEntry>();
        foreach (AudioManager.MusicTrack track in Enum.GetValues(typeof(AudioManager.MusicTrack)))
        {
            tracks.Add(new AudioManager.MusicTrackEntry { musicTrack = track, music = GSResources.Load<AudioClip>("Audio/Music/" + track) });
        }
        audioManager.musicTracks = tracks.ToArray();
        var sounds = new List<AudioManager.SoundClipEntry>();
        foreach (AudioManager.SoundClip clip in Enum.GetValues(typeof(AudioManager.SoundClip)))
        {
            var sound = ScriptableObject.CreateInstance<BasicSoundEvent>();
            sound.clip = GSResources.Load<AudioClip>("Audio/Sounds/" + clip);
            sounds.Add(new AudioManager.SoundClipEntry { soundClip = clip, sound = sound });
        }
        audioManager.soundClips = sounds.ToArray();
        return audio;
    }

    private const int SlotSymbols = 10;
    private const int SlotLines = 9;

    private static void MakeBattle(MatchController.GameType type)
    {
        GameObject cameraObject = Root("Main Camera", typeof(Camera), typeof(CameraManager), typeof(CameraShake));
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);

        GameObject mapObject = Root("Map", typeof(Map));
        Make(mapObject, "BG");
        Hidden(Make(mapObject, "PlacementZone", typeof(SpriteRenderer)));

        GameObject mapObjects = Root("MapObjects");
        int seats = type == MatchController.GameType.Versus ? 2 : 4;
        for (int seat = 0; seat < seats; seat++)
        {
            Vector2[] places = CrownPlaces(type, seat);
            for (int i = 0; i < places.Length; i++)
            {
                GameObject crownObject = Make(mapObjects, (i == 0 ? "Headquarters" : "Tower" + i) + "_" + seat, typeof(CrownBuilding));
                crownObject.transform.position = places[i];
                CrownBuilding crown = crownObject.GetComponent<CrownBuilding>();
                crown.team = seat;
                crown.headquarters = i == 0;
            }
        }

        GameObject info = Root("InfoCanvas", typeof(Canvas));
        // A played card's ghost: its billboard's "Released" clip ends by removing the ghost.
        GSResources.Load<GameObject>("Prefabs/UI/GhostBillboard").GetComponent<GhostBillboard>().GetComponent<Animator>().AddEvent("Released", 0.5f, "OnReleased");

        GameObject canvas = Root("Canvas", typeof(Canvas));
        for (int p = 1; p <= 2; p++)
        {
            GameObject panel = Make(canvas, "Panel_Player_" + p);
            for (int i = 0; i < 4; i++)
            {
                Make(panel, "Card" + i);
            }
            Make(panel, "NextCard", typeof(Image));
            Make(panel, "EnergyText", typeof(Text));
            Make(panel, "", typeof(HandController));
        }
        Make(canvas, "Panel_Player_1/EmoteButton", typeof(Button));
        GameObject emotes = Make(canvas, "EmotePanel");
        Hidden(Make(emotes, "Panel"));
        for (int i = 0; i < 4; i++)
        {
            Hidden(Make(emotes, "Emote" + i));
        }
        EmoteController emoteController = Make(emotes, "", typeof(EmoteController)).GetComponent<EmoteController>();
        for (int i = 0; i < 4; i++)
        {
            int emote = i;
            Tap(emotes, "Panel/Emote" + emote, () => emoteController.SendEmote(emote));
        }
        Tap(canvas, "Panel_Player_1/EmoteButton", emoteController.TogglePanelVisible);
        Make(canvas, "SkullController", typeof(SkullController), typeof(CoopSkullsController));
        Hidden(Make(canvas, "1V1Info"));
        Make(canvas, "1V1Info/OpponentInfo", typeof(EnemyInfo));
        Make(canvas, "1V1Info/OpponentSkulls");
        Hidden(Make(canvas, "2V2Info", typeof(CoopEnemyInfo)));
        Hidden(Make(canvas, "2V2Info/OpponentSkulls"));
        // The menu button opens a fresh ReturnToMainMenuPopup, which destroys itself when closed.
        GameObject returnPopup = Hidden(Make(canvas, "ReturnToMainMenuPopup", typeof(ReturnToMainMenuPopup)));
        Tap(canvas, "Menu", () => UnityEngine.Object.Instantiate(returnPopup, canvas.transform, false).SetActive(true));
        Make(canvas, "MenuShadow");
        Tap(Hidden(Make(canvas, "DesyncPopup")), "ConfirmButton", () => Singleton<GameContext>.Instance.Startup.LoadMenuScene());
        Hidden(Make(canvas, "DisconnectPopup"));
        Make(canvas, "LostConnectionMessage", typeof(LostConnectionMessage));
        Make(canvas, "DebugMessage", typeof(Text)).tag = "DebugMessage";

        GameObject matchObject = Root("MatchController", typeof(SimStepManager), typeof(MatchController));
        MakeGameOverPanel();

        canvas.transform.Find("SkullController").GetComponent<CoopSkullsController>().enabled = false;
        cameraObject.GetComponent<CameraShake>().shakeSettings = new[]
        {
            new CameraShake.CameraShakeSettings { strength = 0.2f, duration = 0.2f, vibrato = 10 },
            new CameraShake.CameraShakeSettings { strength = 0.5f, duration = 0.4f, vibrato = 20 }
        };

        MatchController mc = matchObject.GetComponent<MatchController>();
        Tap(canvas, "DisconnectPopup/ReconnectButton", mc.OnReconnectBtn);
        mc.map = mapObject.GetComponent<Map>();
        mc.player1Controller = canvas.transform.Find("Panel_Player_1").GetComponent<HandController>();
        mc.player2Controller = canvas.transform.Find("Panel_Player_2").GetComponent<HandController>();
        mc.players = new MatchProcessor[seats];
        for (int i = 0; i < seats; i++)
        {
            // An offline seat starts with the deck's first four cards in hand (online hands are dealt).
            mc.players[i] = new MatchProcessor { hand = new[] { 0, 1, 2, 3 } };
        }
        Activate(cameraObject, mapObject, mapObjects, info, canvas, matchObject);
    }

    // The crown buildings of a seat, headquarters first. Versus: a headquarters and two towers on
    // the seat's half. Coop: a headquarters and three towers on the team's half, a seat on each
    // side. Deathmatch: a headquarters and three towers in the seat's band at its edge, out of the
    // neighbours' towers' reach (range 7 plus both radii of 1.5: more than 10 apart).
    private static Vector2[] CrownPlaces(MatchController.GameType type, int seat)
    {
        Vector2[] places;
        if (type == MatchController.GameType.Versus)
        {
            places = new[] { new Vector2(0f, -12f), new Vector2(-5.5f, -9f), new Vector2(5.5f, -9f) };
        }
        else if (type == MatchController.GameType.Coop)
        {
            float x = seat == 0 || seat == 1 ? -7f : 7f;
            places = new[] { new Vector2(x, -12f), new Vector2(x - 4f, -9f), new Vector2(x + 4f, -9f), new Vector2(x, -6f) };
        }
        else
        {
            places = new[] { new Vector2(0f, -13f), new Vector2(-3.5f, -11f), new Vector2(3.5f, -11f), new Vector2(0f, -9f) };
        }
        int side = GameUtil.Instance.GetTeamIdForCamera(seat, type);
        for (int i = 0; i < places.Length; i++)
        {
            Vector2 v = places[i];
            places[i] = side == 1 ? new Vector2(v.y, v.x) : side == 2 ? new Vector2(v.x, -v.y) : side == 3 ? new Vector2(-v.y, v.x) : v;
        }
        return places;
    }

    // A tutorial part: its controller and the "FtueCanvas" with a popup for each of the controller's
    // PopupId values, hidden until the controller shows it; a tap on a popup closes it, the delay
    // blocker closes itself.
    private static void MakeTutorial(Type controller)
    {
        GameObject canvas = Root("FtueCanvas", typeof(Canvas));
        Type ids = controller.GetNestedType("PopupId", BindingFlags.NonPublic);
        foreach (object id in Enum.GetValues(ids))
        {
            if ((int)id >= 0)
            {
                string name = "Ftue " + Regex.Replace(id.ToString(), "(?<=[a-z0-9])(?=[A-Z])", " ");
                GameObject popup = Hidden(Make(canvas, name, typeof(FtuePopup), typeof(Button)));
                popup.GetComponent<FtuePopup>().popupId = (int)id;
                popup.GetComponent<FtuePopup>().autoDisableTimer = id.ToString() == "DelayBlocker" ? 1.5f : -1f;
                Tap(popup, "", () => popup.SetActive(false));
            }
        }
        // The skip control: held down, it skips the tutorial when let go after 5 s.
        PressureButton skip = Make(canvas, "SkipButton", typeof(PressureButton)).GetComponent<PressureButton>();
        FtueUIController ftue = Root(controller.Name, controller).GetComponent<FtueUIController>();
        skip.onLongPressStart.AddPersistentListener(ftue.OnSkipButton);
        skip.onLongPressEnd.AddPersistentListener(ftue.SkipFtue);
        Activate(canvas, ftue.gameObject);
    }

    private static T Find<T>(GameObject root) where T : Component
    {
        return root.GetComponentInChildren<T>(true);
    }

    private static KeyValuePair<string, Type[]> Popup(string name, params Type[] components)
    {
        return new KeyValuePair<string, Type[]>(name, components);
    }

    private static Sprite[] Sprites(string path)
    {
        var sprites = new Sprite[SlotSymbols];
        for (int i = 0; i < SlotSymbols; i++)
        {
            sprites[i] = GSResources.Load<Sprite>("Textures/Slots/" + path + i);
        }
        return sprites;
    }

    // A new root of the scene, off until the scene is complete.
    private static GameObject Root(string name, params Type[] components)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        return Make(root, "", components);
    }

    private static void Activate(params GameObject[] roots)
    {
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    // The object at path below parent ("" is parent itself), made where missing, with the
    // components it lacks.
    private static GameObject Make(GameObject parent, string path, params Type[] components)
    {
        Transform t = parent.transform;
        foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
        {
            Transform next = null;
            foreach (Transform child in t)
            {
                if (child.name == part)
                {
                    next = child;
                    break;
                }
            }
            if (next == null)
            {
                next = new GameObject(part).transform;
                next.SetParent(t, false);
            }
            t = next;
        }
        for (int i = 0; i < components.Length; i++)
        {
            if (t.gameObject.GetComponents(components[i]).Length < Array.FindAll(components, c => c == components[i]).Length)
            {
                t.gameObject.AddComponent(components[i]);
            }
        }
        return t.gameObject;
    }

    private static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }
}
