/*
 * Drives the squad screen: it caches its UI elements once in Awake, then redraws the current tab
 * from Player.gf and the network's cached player states. SwitchTab, ShowChat and CloseChat move
 * between the two squad tabs, the notifications log and the chat overlay. Most paths end in
 * Refresh, which calls the redraw for the current tab, updates the notification badges and raises
 * onRefresh. The two squad tabs share one content panel and one avatar image, so each redraw
 * rebuilds the goons list and the header frame from scratch. currentTab, isChatOpen and the two
 * remembered avatar URLs are the state these methods share, and SecUpdate keeps the double-reward
 * countdown current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EasyButtons;
using UnityEngine;
using UnityEngine.UI;

public class GodfatherUI : MonoBehaviour
{
    /// <summary>
    /// Starts at MySquad, the enum's first value, so the first SwitchTab hides the shared squad
    /// panel before showing the chosen one.
    /// </summary>
    public GFTabs currentTab;
    /// <summary>
    /// Filled in Awake. MySquad and GfSquad map to the same Transform, so switching between those
    /// two leaves the panel visible, because SetActive(true) runs after SetActive(false).
    /// </summary>
    public Dictionary<GFTabs, Transform> tabPanels = new Dictionary<GFTabs, Transform>();
    /// <summary>
    /// Only UpdateUnseenNotifications recomputes this count, and RefreshNotificationsButton only
    /// displays it, so call the former first when notifications change.
    /// </summary>
    public int numUnseenNotifications;
    /// <summary>
    /// Raised at the end of every Refresh, after the tab and badges are redrawn.
    /// </summary>
    public event Action onRefresh;

    public enum GFTabs
    {
        MySquad,
        GfSquad,
        Notifications,
        SquadLeaderboards,
        GoonLeaderboards,
    }

    /// <summary>
    /// While true, SwitchTab gives the chat the new tab's messages instead of redrawing the tab.
    /// CloseChat returns early when it is false.
    /// </summary>
    public bool isChatOpen;
    public ChatController chat;
    public SendCardsController sendCardsController;

    private Text godfatherReputationText;
    private Text godfatherNameText;
    private Text godfatherLevelText;
    private Text titleText;
    private Image godfatherAvatar;
    private Image addGodfatherImage;
    /// <summary>
    /// URL last loaded into godfatherAvatar for the protector; myAvatarUrl below does the same for
    /// the player. Each squad tab clears the other's value when it loads, so returning to a tab
    /// reloads its picture.
    /// </summary>
    private string godfatherAvatarUrl;

    private Text bonusPowerText;
    private Text bonusCashText;
    private Text cashPerWeek;
    private Text chipsPerWeek;

    private Text myNameText;
    private Text myLevelText;

    private Image myAvatar;
    private string myAvatarUrl;

    private Text unseenMessagesLogTab;

    private GameObject mySquadNotifs;
    private GameObject mySquadChatNotifs;
    private GameObject gfSquadNotifs;
    private GameObject gfSquadChatNotifs;
    private GameObject chatButtonNotifs;

    private GoonsPanel goonsPanel;

    private GameObject doubleRewardsPanel;
    private Text doubleRewardsRemainingTime;

    private GameObject godfatherPanel;
    private GameObject godfatherGift;

    private GameObject viewport;

    private GameObject bgImageStatic;

    /// <summary>
    /// Caps only the fake goons, which fill the list up to this many entries together with the real
    /// gang. The real gang itself is never cut.
    /// </summary>
    private const int MAX_NUM_GOONS = 16;

    void Awake()
    {
        godfatherReputationText = transform.FindDeepChild("GodfatherFrame/RepText").GetComponent<Text>();
        godfatherNameText = transform.FindDeepChild("GodfatherFrame/NamePlate/NameText").GetComponent<Text>();
        godfatherLevelText = transform.FindDeepChild("GodfatherFrame/NamePlate/Level/LevelText").GetComponent<Text>();
        titleText = transform.FindDeepChild("GodfatherFrame/TitleNote/Text").GetComponent<Text>();
        godfatherAvatar = transform.FindDeepChild("GodfatherFrame/Image").GetComponent<Image>();
        addGodfatherImage = transform.FindDeepChild("GodfatherFrame/AddGodfatherImage").GetComponent<Image>();

        bonusPowerText = transform.FindDeepChild("BonusesPanel/BonusIcons/BonusText").GetComponent<Text>();
        bonusCashText = transform.FindDeepChild("BonusesPanel/CashIcon/CashText").GetComponent<Text>();

        chipsPerWeek = transform.FindDeepChild("PerWeekGoons/ChipIcon/ChipText").GetComponent<Text>();
        cashPerWeek = transform.FindDeepChild("PerWeekGoons/CashIcon/CashText").GetComponent<Text>();

        godfatherGift = transform.FindDeepChild("GodfatherFrame/Gift").gameObject;

        unseenMessagesLogTab = transform.FindDeepChild("ButtonLog/Notifs/Text").GetComponent<Text>();

        mySquadNotifs = transform.FindDeepChild("ButtonMyGoons/Notifs").gameObject;
        mySquadChatNotifs = transform.FindDeepChild("ButtonMyGoons/ChatNotifs").gameObject;
        gfSquadNotifs = transform.FindDeepChild("ButtonMyGF/Notifs").gameObject;
        gfSquadChatNotifs = transform.FindDeepChild("ButtonMyGF/ChatNotifs").gameObject;
        chatButtonNotifs = transform.FindDeepChild("ChatBtn/ChatNotifs").gameObject;

        goonsPanel = transform.FindDeepChild("GoonsPanel").GetComponent<GoonsPanel>();

        doubleRewardsPanel = transform.FindDeepChild("DoubleRewardsPanel").gameObject;
        doubleRewardsRemainingTime = doubleRewardsPanel.transform.FindDeepChild("RemainingTime").GetComponent<Text>();

        chat = transform.FindDeepChild("Chat").GetComponent<ChatController>();
        sendCardsController = transform.FindDeepChild("SendCardsPanel").GetComponent<SendCardsController>();

        viewport = transform.FindDeepChild("Viewport").gameObject;

        bgImageStatic = transform.FindDeepChild("BGImageStatic").gameObject;

        tabPanels.Add(GFTabs.MySquad, transform.FindDeepChild("Content/Godfather"));
        tabPanels.Add(GFTabs.GfSquad, transform.FindDeepChild("Content/Godfather"));
        tabPanels.Add(GFTabs.Notifications, transform.FindDeepChild("Content/NotificationsLog"));
        tabPanels.Add(GFTabs.SquadLeaderboards, transform.FindDeepChild("Content/TODO"));
        tabPanels.Add(GFTabs.GoonLeaderboards, transform.FindDeepChild("Content/TODO"));
    }

    public void Setup()
    {

    }

    public void SwitchTab(GFTabs tab)
    {
        // The old panel is hidden before currentTab changes. Going from MySquad to GfSquad
        // therefore hides and then re-shows the same shared panel.
        tabPanels[currentTab].gameObject.SetActive(false);

        currentTab = tab;
        tabPanels[currentTab].gameObject.SetActive(true);

        // CloseChat clears isChatOpen, so the test below falls through to the redraw branch for
        // the log tab.
        if (tab == GFTabs.Notifications)
        {
            CloseChat();
        }

        // With chat still open on a squad tab, only the chat is given that tab's messages, and
        // GfSquad uses the protector's chat. The tab itself is not redrawn until CloseChat.
        if (isChatOpen && tab != GFTabs.Notifications)
        {
            List<JSONObject> chatMessages = GameContext.Instance.Player.gf.chatMessages;
            if (currentTab == GFTabs.GfSquad)
            {
                chatMessages = GameContext.Instance.Player.gf.gfChatMessages;
            }

            chat.Setup(chatMessages, currentTab == GFTabs.GfSquad);
        }
        else
        {
            if (tab == GFTabs.GfSquad || tab == GFTabs.MySquad)
            {
                // Switch to "my squad" if one of the gang tabs is chosen.
                goonsPanel.transform.FindDeepChild("Buttons/SquadBtn").GetComponent<Button>().onClick.Invoke();
            }

            // Refresh redraws from currentTab, so it must come after the assignment above.
            Refresh();
            UpdateChatNotifications();
        }
    }

    public GoonsPanel GetGoonsPanel()
    {
        return goonsPanel;
    }

    /// <summary>
    /// Checks for unclaimed cash tax and card gifts before redrawing, so whatever those calls
    /// change is shown by the Refresh that follows.
    /// </summary>
    public void OnChangedToPage()
    {
        var gf = GameContext.Instance.Player.gf;
        gf.CheckUnclaimedCashTax();
        gf.CheckUnclaimedCardsGift();
        Refresh();
    }

    public void OnChangedFromPage()
    {
        // Calls Deselect on the goons panel and hides the send-cards panel, so neither is still
        // open when the page is shown again.
        if(goonsPanel)
	        goonsPanel.Deselect();
        if (sendCardsController.gameObject.activeSelf)
        {
            sendCardsController.gameObject.SetActive(false);
        }
    }

    public void OnGodfatherClick()
    {
        GodfatherUtil gf = GameContext.Instance.Player.gf;
        // With a protector, a tap first tries to claim chips tax from the protector's gang. Only
        // when nothing was claimed does it open the protector's profile.
        if (gf.HasGodfather())
        {
            var claimedTax = gf.CheckUnclaimedChipsTaxFromGodfatherGang();
            if (!claimedTax)
            {
                var id = gf.GetGodfatherId();
                // The popup is shown at once with the id set. Its data is filled in later by the
                // callback after RequestPlayerState returns, which reads the state cached under
                // the same id.
                var profile = PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(id);
                GameContext.Instance.Network.RequestPlayerState(id, () => profile.SetProfile(GameContext.Instance.Network.playerStates[id]));
                PopupController.main.Show(PopupType.Profile);
            }
        }
        else
        {
            // Without a protector, the tap opens the user search popup instead.
            PopupController.main.Show(PopupType.SearchForUser).GetComponent<SearchUserPopup>().SetSearchTarget(false);
        }
    }

    public void ShowLog()
    {
        SwitchTab(GFTabs.Notifications);
    }

    [Button]
    public void ShowChat()
    {
        // The flag is set before Setup so that a later SwitchTab knows to give the chat new
        // messages. The list matches the current tab: the player's own chat, or the protector's
        // gang chat on GfSquad.
        isChatOpen = true;
        List<JSONObject> chatMessages = GameContext.Instance.Player.gf.chatMessages;
        if (currentTab == GFTabs.GfSquad)
        {
            chatMessages = GameContext.Instance.Player.gf.gfChatMessages;
        }

        chat.Setup(chatMessages, currentTab == GFTabs.GfSquad);

        // Switching the object on, off and on again makes Unity run its components' disable and
        // enable callbacks even if it was already active.
        chat.gameObject.SetActive(true);
        chat.gameObject.SetActive(false);
        chat.gameObject.SetActive(true);
        // The tab's scroll view is hidden while chat covers the screen, and the static background
        // is shown behind the chat.
        viewport.SetActive(false);

        bgImageStatic.SetActive(true);

        AudioManager.Instance.PlaySound(AudioManager.SoundClip.GenericClickForSpawn);
    }

    [Button]
    public void CloseChat()
    {
        // The early return makes the call from SwitchTab do nothing when chat is already closed.
        if (!isChatOpen) { return; }

        chat.Close();
        viewport.SetActive(true);
        isChatOpen = false;

        // On the log tab the static background stays on. On other tabs the redraw picks up
        // anything that changed while chat was open, and because isChatOpen is now false, Refresh
        // has already turned the background off.
        if (currentTab != GFTabs.Notifications)
        {
            Refresh();
            bgImageStatic.SetActive(false);
        }
    }

    /// <summary>
    /// EasyButtons' Button attribute puts these methods on inspector buttons; they run the same tab
    /// switches as the UI does.
    /// </summary>
    [Button]
    public void TestChangeTabMySquad()
    {
        SwitchTab(GFTabs.MySquad);
    }

    [Button]
    public void TestChangeTabGfSquad()
    {
        SwitchTab(GFTabs.GfSquad);
    }

    [Button]
    public void TestChangeTabNotif()
    {
        SwitchTab(GFTabs.Notifications);
        AudioManager.Instance.PlaySound(AudioManager.SoundClip.Stats);
    }

    /// <summary>
    /// Only the double-rewards countdown is updated here; nothing else on the screen changes.
    /// </summary>
    public void SecUpdate()
    {
        UpdateDoubleRewardsRemainingTime();
    }

    public void Refresh()
    {
        // The two leaderboard tabs have no case, so on them Refresh only updates the badges, the
        // background and the listeners.
        switch(currentTab)
        {
            case GFTabs.MySquad:
                RefreshMySquadTab();
                break;
            case GFTabs.GfSquad:
                RefreshGfSquadTab();
                break;
            case GFTabs.Notifications:
                RefreshNotificationsTab();
                break;
        }

        RefreshNotificationsButton();

        // The static background shows on the log tab or behind open chat, and is hidden otherwise.
        bgImageStatic.SetActive(currentTab == GFTabs.Notifications || isChatOpen);

        if(onRefresh != null)
        {
            onRefresh();
        }
    }

    private void RefreshMySquadTab()
    {
        GodfatherUtil gf = GameContext.Instance.Player.gf;
        // Week data for the player's own gang, keyed by goon id. A goon with no entry gets a new
        // GoonWeekData added below, so the indexer after it cannot throw.
        Dictionary<string, GodfatherUtil.GoonWeekData> gangData = gf.GetGangWeekData(false);

        godfatherLevelText.text = GameContext.Instance.Player.level.ToString();
        godfatherNameText.text = GameContext.Instance.Player.name;
        // On this tab the frame shows the player, titled as "You".
        titleText.text = "You".T("GODFATHER_TITLE_TEXT_YOU");

        addGodfatherImage.gameObject.SetActive(false);
        godfatherGift.SetActive(false);

        // The URL is taken from FB only when it reports logged in. Otherwise it stays empty and no
        // picture is loaded.
        string avatarUrl = string.Empty;
        if (GameContext.Instance.FB.isLoggedIn)
        {
            avatarUrl = GameContext.Instance.FB.avatarUrl;
        }

        // An empty URL always passes this test, so the load is retried on every refresh until a
        // URL is known. LoadAvatar does nothing for an empty URL. The protector's tab shares the
        // image, so a load here makes that tab load its own picture again.
        if (string.IsNullOrEmpty(myAvatarUrl) || myAvatarUrl != avatarUrl)
        {
            myAvatarUrl = avatarUrl;
            godfatherAvatarUrl = null;
            StartCoroutine(LoadAvatar(myAvatarUrl, godfatherAvatar));
        }

        // The panel has three states. A running double reward shows its countdown; failing that, a
        // ready Tapjoy placement shows the offer button; otherwise the panel is hidden.
        if (GameContext.Instance.Player.gf.GetNumSecondsDoubleRewardRemaining() > 0)
        {
            doubleRewardsPanel.SetActive(true);

	        doubleRewardsRemainingTime.gameObject.SetActive(true);
	        doubleRewardsPanel.transform.FindDeepChild("TapJoyDoubleGoonsReward").gameObject.SetActive(false);
	        // Called right away so the countdown text is correct before the next SecUpdate.
	        UpdateDoubleRewardsRemainingTime();
        }
        else
        {
	        TapjoyManager tapManager = FindObjectOfType<TapjoyManager>();
	        if (tapManager != null && tapManager.IsPlacementReady(tapManager.doubleGoonRewardsPlacement))
	        {
		        doubleRewardsPanel.SetActive(true);
		        doubleRewardsRemainingTime.gameObject.SetActive(false);
		        doubleRewardsPanel.transform.FindDeepChild("TapJoyDoubleGoonsReward").gameObject.SetActive(true);
	        }
	        else
	        {
		        doubleRewardsPanel.SetActive(false);
	        }
        }

        // On this tab both bonus texts come from the player's own reputation.
        int gfRep = GameContext.Instance.Player.reputation;
        string powerPercent = GodfatherUtil.GetBattlePowerMultiplierPercentFromRep(gfRep);
        bonusPowerText.text = string.Format("+{0}%", powerPercent);

        string cashMultPercent = GodfatherUtil.GetCashMultiplierPercentFromRep(gfRep);
        bonusCashText.text = string.Format("+{0}%", cashMultPercent);

        godfatherReputationText.text = gfRep.ToString();

        // The weekly totals count only real gang members, not fake goons. A member whose state is
        // missing or null still adds its cash and chips, even though no row is drawn for it.
        int cashPerWeek_int = 0;
        int chipsPerWeek_int = 0;
        goonsPanel.ClearGoons();

        FakeGoonController fakeGoonController = GameContext.Instance.Player.gf.fakeGoonController;
        int numFakeGoons = fakeGoonController.numFakeGoons;
        // Example: 12 real members and 6 fake goons make 18, which is over 16, so only 4 fake
        // goons are drawn. With more than 16 real members the count goes negative and the loop
        // draws none.
        if (gf.gangIds.Count + fakeGoonController.numFakeGoons > MAX_NUM_GOONS)
            numFakeGoons = MAX_NUM_GOONS - gf.gangIds.Count;

        for (int i = 0; i < numFakeGoons; ++i)
        {
            var fakeGoon = fakeGoonController.GetFakeGoon(i);
            // Fake goons use their name as the id and a local texture. Only the first one can
            // carry the gift flag, and only when the controller has a gift.
            var goon = new GoonsPanel.Goon(fakeGoon.name, fakeGoon.level, fakeGoon.name, fakeGoon.profileTexture, fakeGoon.reputation, fakeGoon.cashTax, fakeGoon.chipsGift, (i == 0 && fakeGoonController.HasGift()), string.Empty);
            goon.isAvatarLocalTexture = true;
            goonsPanel.AddGoon(goon);
        }

        foreach (string goonId in gf.gangIds)
        {
            if(!gangData.ContainsKey(goonId))
            {
                gangData.Add(goonId, new GodfatherUtil.GoonWeekData());
            }
            var weekData = gangData[goonId];
            int cashAmount = weekData.cash;
            int chipAmount = weekData.chips;

            cashPerWeek_int += cashAmount;
            chipsPerWeek_int += chipAmount;

            // A row needs the member's cached network state. Without it, the member is logged and
            // skipped.
            if (GameContext.Instance.Network.playerStates.ContainsKey(goonId))
            {
                var state = GameContext.Instance.Network.playerStates[goonId];

                if (state != null)
                {
                    string avatar = string.Empty;
                    if(state.HasField("avatar_url"))
                    {
                        avatar = state.GetField("avatar_url").str;
                    }

                    var goon = new GoonsPanel.Goon(
                                            goonId,
                                            (int)state.GetField("level").n,
                                            state.GetField("name").str,
                                            avatar,
                                            (int)state.GetField("reputation").n,
                                            cashAmount,
                                            chipAmount,
                                            weekData.gift,
                                            state.GetField("lastStateUpdate").str);
                    goonsPanel.AddGoon(goon);
                }
            }
            else
            {
                Debug.LogError("Goon state is missing! id: " + goonId);
            }
        }

        goonsPanel.UpdateGoons(true);

        cashPerWeek.text = cashPerWeek_int.ToString();
        chipsPerWeek.text = chipsPerWeek_int.ToString();
    }

    private void RefreshGfSquadTab()
    {
        var gfUtil = GameContext.Instance.Player.gf;
        gfUtil.ParseDataFromNotifications();
        Dictionary<string, GodfatherUtil.GoonWeekData> gangData = gfUtil.GetGFGangWeekData();

        string powerPercent = null;
        string cashMultPercent = null;

        bool hasGodfather = gfUtil.HasGodfather();
        // The add-protector picture shows only when the player has no protector.
        addGodfatherImage.gameObject.SetActive(!hasGodfather);

        titleText.text = "My Protector".T("GODFATHER_TITLE_TEXT_MY_PROTECTOR");
        if (hasGodfather)
        {
            string gfId = gfUtil.GetGodfatherId();
            if (GameContext.Instance.Network.playerStates.ContainsKey(gfId))
            {
                var state = GameContext.Instance.Network.playerStates[gfId];
                if (state != null)
                {
                    int gfRep = (int)state["reputation"].n;
                    godfatherReputationText.text = gfRep.ToString();
                    godfatherNameText.text = state["name"].str;
                    godfatherLevelText.text = ((int)state["level"].n).ToString();

                    string avatarUrl = string.Empty;
                    if (state["avatar_url"] != null)
                    {
                        avatarUrl = state["avatar_url"].str;
                    }

                    // This mirrors the check on the own tab. Clearing myAvatarUrl makes the own
                    // tab reload the player's picture next time, because both tabs draw into
                    // godfatherAvatar.
                    if (string.IsNullOrEmpty(godfatherAvatarUrl) || godfatherAvatarUrl != avatarUrl)
                    {
                        godfatherAvatarUrl = avatarUrl;
                        myAvatarUrl = null;
                        StartCoroutine(LoadAvatar(godfatherAvatarUrl, godfatherAvatar));
                    }

                    powerPercent = GodfatherUtil.GetBattlePowerMultiplierPercentFromRep(gfRep);
                    bonusPowerText.text = string.Format("+{0}%", powerPercent);

                    cashMultPercent = GodfatherUtil.GetCashMultiplierPercentFromRep(gfRep);
                    bonusCashText.text = string.Format("+{0}%", cashMultPercent);
                }
            }
        }
        else
        {
            // Without a protector, the header is blanked and the level is shown as 1.
            godfatherReputationText.text = string.Empty;
            godfatherNameText.text = string.Empty;
            bonusPowerText.text = string.Empty;
            bonusCashText.text = string.Empty;
            godfatherLevelText.text = "1";
        }

        godfatherGift.SetActive(gfUtil.DoHaveGiftFromGodfather());

        // The double-rewards panel belongs to the own squad only, so it is always hidden here.
        doubleRewardsPanel.SetActive(false);

        int cashPerWeek_int = 0;
        int chipsPerWeek_int = 0;
        goonsPanel.ClearGoons();

        // Rows are built the same way as on the own tab, but over the protector's gang, with no
        // fake goons and no cap.
        foreach (string goonId in gfUtil.godfathersGangIds)
        {
            if (!gangData.ContainsKey(goonId))
            {
                gangData.Add(goonId, new GodfatherUtil.GoonWeekData());
            }
            var weekData = gangData[goonId];
            int cashAmount = weekData.cash;
            int chipAmount = weekData.chips;

            cashPerWeek_int += cashAmount;
            chipsPerWeek_int += chipAmount;

            if (GameContext.Instance.Network.playerStates.ContainsKey(goonId))
            {
                var state = GameContext.Instance.Network.playerStates[goonId];

                if (state != null)
                {
                    string avatar = string.Empty;
                    if (state.HasField("avatar_url"))
                    {
                        avatar = state.GetField("avatar_url").str;
                    }

                    var goon = new GoonsPanel.Goon(
                        goonId,
                        (int)state.GetField("level").n,
                        state.GetField("name").str,
                        avatar, 
                        (int)state.GetField("reputation").n,
                        cashAmount,
                        chipAmount,
                        weekData.gift,
                        state.GetField("lastStateUpdate").str);
                    goonsPanel.AddGoon(goon);
                }
            }
            else
            {
                Debug.LogError("Goon state is missing!");
            }
        }

        goonsPanel.UpdateGoons(false);

        cashPerWeek.text = cashPerWeek_int.ToString();
        chipsPerWeek.text = chipsPerWeek_int.ToString();
    }

    private void RefreshNotificationsTab()
    {
        // The log panel's own Setup does the redraw.
        tabPanels[GFTabs.Notifications].GetComponent<GodfatherLogPopup>().Setup();
    }

    public void OnGodfatherFrameClick()
    {
        // On the protector tab the frame acts like the protector button. On any other tab it opens
        // the profile popup with an empty id and no profile data.
        if (currentTab == GFTabs.GfSquad)
        {
            OnGodfatherClick();
        }
        else
        {
            PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(string.Empty).SetProfile(null);
            PopupController.main.Show(PopupType.Profile);
        }
    }

    public void ShowSendCardsPanel(string userId)
    {
        // Setup runs before the panel is activated, so the panel is already set up for this user
        // when it appears.
        sendCardsController.Setup(userId);
        sendCardsController.gameObject.SetActive(true);
    }
    
    public void UpdateUnseenNotifications()
    {
        numUnseenNotifications = 0;
        // Counts notifications that are not tax or card-gift types, not yet claimed and not yet
        // seen. Example: one entry each of tax, claimed, seen and fresh gives a count of 1.
        foreach(var notification in GameContext.Instance.Player.gf.notifications)
        {
            string type = notification["type"].str;
            string notificationID = null;
            if (notification.HasField("id")) { notificationID = notification["id"].str; }

            // A notification without an id is never treated as claimed.
            if(type == GFNetwork.GANG_TAX_TYPE || type == GFNetwork.GIFT_CARDS_TYPE || (notificationID != null && GameContext.Instance.Player.gf.claimedNotifications.Contains(notificationID)))
            {
                continue;
            }

            if (!GameContext.Instance.Player.gf.seenNotifications.Contains(notificationID))
            {
                ++numUnseenNotifications;
            }
        }
    }

    public void RefreshNotificationsButton()
    {
        unseenMessagesLogTab.text = numUnseenNotifications.ToString();
        // The badge's parent is hidden at zero, so no "0" badge appears.
        unseenMessagesLogTab.transform.parent.gameObject.SetActive(numUnseenNotifications > 0);

        var gf = GameContext.Instance.Player.gf;
        // A dot shows on each squad button when any member of that gang has a gift. The protector
        // button also lights up for a gift from the protector.
        mySquadNotifs.SetActive(gf.GetGangWeekData(true).Values.Any(g => g.gift));
        gfSquadNotifs.SetActive(gf.DoHaveGiftFromGodfather() || gf.GetGFGangWeekData().Values.Any(g => g.gift));

        // The same unseen count drives the main menu's Clans badge.
        GameContext.Instance.ui.GetMenuButtons().SetNotification(MenuButtons.MenuPages.Clans, numUnseenNotifications);
    }

    public void UpdateChatNotifications()
    {
        // activeSelf is read back right after SetActive, so the count text is written only when
        // the badge is showing.
        mySquadChatNotifs.SetActive(GameContext.Instance.Player.gf.numUnreadChatMessages > 0);
        if(mySquadChatNotifs.activeSelf)
        {
            mySquadChatNotifs.GetComponentInChildren<Text>().text = GameContext.Instance.Player.gf.numUnreadChatMessages.ToString();
        }
        gfSquadChatNotifs.SetActive(GameContext.Instance.Player.gf.numUnreadGFChatMessages > 0);
        if(gfSquadChatNotifs.activeSelf)
        {
            gfSquadChatNotifs.GetComponentInChildren<Text>().text = GameContext.Instance.Player.gf.numUnreadGFChatMessages.ToString();
        }

        // The chat button shows the unread count for the squad tab in view. On the log or
        // leaderboard tabs it is hidden.
        if(currentTab == GFTabs.MySquad && mySquadChatNotifs.activeSelf)
        {
            chatButtonNotifs.SetActive(true);
            chatButtonNotifs.GetComponentInChildren<Text>().text = GameContext.Instance.Player.gf.numUnreadChatMessages.ToString();
        }
        else if (currentTab == GFTabs.GfSquad && gfSquadChatNotifs.activeSelf)
        {
            chatButtonNotifs.SetActive(true);
            chatButtonNotifs.GetComponentInChildren<Text>().text = GameContext.Instance.Player.gf.numUnreadGFChatMessages.ToString();
        }
        else
        {
            chatButtonNotifs.SetActive(false);
        }

        // The menu buttons update only after every badge on this screen is set.
        GameContext.Instance.ui.GetMenuButtons().UpdateNotifications();
    }

    public void OnDoubleGoonRewardsButton()
    {
	    TapjoyManager tapManager = FindObjectOfType<TapjoyManager>();
	    // Does nothing when no TapjoyManager is in the scene.
	    if (tapManager)
	    {
		    tapManager.ShowPlacement(tapManager.doubleGoonRewardsPlacement);
	    }
    }

    private void UpdateDoubleRewardsRemainingTime()
    {
        // activeInHierarchy is false when the timer text or the whole panel is hidden, as in the
        // Tapjoy offer state or on the protector tab, so no time is read then.
        if (doubleRewardsRemainingTime.gameObject.activeInHierarchy)
        {
            int numSecondsLeft = GameContext.Instance.Player.gf.GetNumSecondsDoubleRewardRemaining();
            if (numSecondsLeft > 0)
            {
                doubleRewardsRemainingTime.text = numSecondsLeft.GetPrettyTime();
            }
            else
            {
                // When the reward runs out, the panel is hidden along with the timer. Later calls
                // then skip until a redraw of the own tab shows the panel again.
                doubleRewardsPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Downloads with WWW and swaps in a sprite that covers the whole texture with a centred pivot.
    /// A failed download leaves the old sprite in place.
    /// </summary>
    private IEnumerator LoadAvatar(string url, Image avatar)
    {
        if (!string.IsNullOrEmpty(url))
        {
            WWW www = new WWW(url);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                Texture2D texture = www.texture;
                avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
