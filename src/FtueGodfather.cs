/*
 * Runs the scripted godfather tutorial as a chain of numbered popups. Start attaches a handler to
 * each popup's shown or hidden event, and each handler either opens the next popup directly or
 * hooks a real UI button so the player's tap moves the chain on. StartFtue opens the first popup,
 * and the TheEnd handler closes the run by unlocking deathmatch, calling Cleanup and marking the
 * flow finished. Most hooked buttons have their first persistent listener turned off and a
 * one-shot listener added, which removes itself and restores the persistent one, so the button's
 * normal action is skipped once. Fake goons, a fake search result and fake profiles built from
 * inline JSON fill the screens the tutorial points at.
 */
using UnityEngine;
using UnityEngine.UI;

using LocalizedString;

public class FtueGodfather : FtueUIController {
    /// <summary>
    /// Steps of the tutorial. Each value is cast to int and passed to GetPopupById, ShowPopup and
    /// HidePopup, so renumbering a member changes which popup that step addresses.
    /// </summary>
    private enum PopupId {
        None = -1,        
        GotoClan = 0,
        GoonIAP = 2,        
        AddNewGoon = 3,
        SearchForGoon = 4,
        OpenProfile = 5,
        OfferProtection = 6,
        GoonKickIntro = 7,
        OpenKickProfile = 8,
        KickGoon = 9,
        KickGodfatherIntro = 10,
        OpenGodfatherProfile = 11,
        LeaveSquad = 12,
        GodfatherOutro = 13,
        TheEnd = 14,
        SwitchGodfatherTab = 15,
        YourGoons = 16,
        YourGodfather = 17,
    };

    /// <summary>
    /// Cash granted by the claim step. The same field feeds both SetupCash and AddCash, so the
    /// amount shown always equals the amount added; with the default, 24 is shown and 24 is added.
    /// </summary>
    public int goonCashReward = 24;
    protected override void Awake() {
		base.Awake();
        // The free-chips tracker and scrolling are switched off for the whole tutorial so the
        // player cannot leave the scripted screens; Cleanup re-enables scrolling, drag and this
        // tracker.
        FreeGreenChipsTracker chipsTracker = Object.FindObjectOfType<FreeGreenChipsTracker>();
        chipsTracker.enabled = false;       
        SetScrollEnabled(false);

        GameObject canvas = GameObject.Find("Canvas");        
        ScrollRectEx scrollRectEx = canvas.transform.FindDeepChild("GodfatherBG/Godfather/Content/Godfather").GetComponent<ScrollRectEx>(); 
        scrollRectEx.isDragEnabled = false;
    }

    /// <summary>
    /// Sets up the two starting fake goons, then registers every step handler. Nothing is shown
    /// here: the chain only begins when StartFtue opens GotoClan, and each step then runs from the
    /// previous step's event.
    /// </summary>
    protected override void Start() {
        base.Start();
		// The fake list is cleared first, so only the two goons added next are listed when the
		// tutorial begins. Their last two arguments match the ones the AddFakeGoon helper uses for
		// the goon added later.
		Singleton<GameContext>.Instance.Player.gf.fakeGoonController.ClearFakeGoons();
		Singleton<GameContext>.Instance.Player.gf.fakeGoonController.AddFakeGoon("Franky", "card_franky", 1 ,0);
		Singleton<GameContext>.Instance.Player.gf.fakeGoonController.AddFakeGoon("Tony", "card_tony", 1, 0);

        MenuButtons menuButtons = GameObject.Find("HudBottomLayout").GetComponent<MenuButtons>();
        Button clanButton = menuButtons.transform.Find("CoopButton").GetComponent<Button>();
        // A tap on the clan menu button is what closes the first popup. Its hidden handler below
        // then does the actual page change.
        clanButton.onClick.AddListener (delegate {            
            HidePopup ((int)PopupId.GotoClan);
        });

        GetPopupById((int)PopupId.GotoClan).onFtuePopupShown += (popup) => {
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Goto Godfather Screen Shown");
            // When the goon cash was already collected, the dialog background of this popup is
            // hidden.
            if (Singleton<FtueFlow>.Instance.isGoonCashCollected) {
                GameObject.Find("Ftue Goto Clan").transform.Find("Dialog Background").gameObject.SetActive(false);
            }
        };

        GetPopupById((int)PopupId.GotoClan).onFtuePopupHid += (popup) => { 
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Goto Godfather Screen Hidden");
            // Switches the menu to the clan page before any later step searches the canvas for
            // godfather objects such as GoonsGrid.
            menuButtons.snap.ChangePage((int)MenuButtons.MenuPages.Clans);    
            AddFakeGodfather(); 
            // The cash popup only appears while the cash is uncollected. The flag is set when the
            // claim button is tapped, so a later run skips straight to YourGoons in the else
            // branch.
            if (!Singleton<FtueFlow>.Instance.isGoonCashCollected) {
                Popup cashTaxPopup = PopupController.main.Show(PopupType.UnclaimedCashTax);
                cashTaxPopup.GetComponent<UnclaimedCashTaxPopup>().SetupCash(goonCashReward);
                Button claimButton = cashTaxPopup.transform.FindDeepChild("ClaimButton").GetComponent<Button>();
                // Turns off the claim button's inspector-wired action, so the tap runs only the
                // listener below. That listener turns it back to RuntimeOnly, which leaves the
                // button working normally once the step is over.
                claimButton.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
                claimButton.onClick.AddListener (delegate() {  
                    claimButton.onClick.RemoveAllListeners();
                    claimButton.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
                    Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Your Goons Dialog Opened");     
                    ShowPopup((int)PopupId.YourGoons);     
                    Singleton<FtueFlow>.Instance.isGoonCashCollected = true;
                    // Cash is added before ui.Refresh so the refreshed HUD shows the new total.
                    // Pop then closes the cash popup.
                    Singleton<GameContext>.Instance.Player.AddCash(goonCashReward);
                    Singleton<GameContext>.Instance.ui.Refresh();
                    PopupController.main.Pop();
                    AddFakeGodfather();                    
                });
            } else {
                Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Your Goons Dialog Opened");     
                ShowPopup((int)PopupId.YourGoons);     
            }      
            // Drops the listener added to the clan button above, so later taps on it no longer try
            // to hide GotoClan.
            clanButton.onClick.RemoveAllListeners();
        };
		
        GetPopupById((int)PopupId.YourGoons).onFtuePopupHid += (popup) => {       
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Your Goons Dialog Closed");
            // Leads to the add-goon step, which hooks a goon slot instead of a plain popup event.
            ShowAddNewGoonPopup();
        };

        GetPopupById((int)PopupId.AddNewGoon).onFtuePopupHid += (popup) => { 
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Add New Goon Dialog Closed");
            ShowPopup((int)PopupId.SearchForGoon);  
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Search For Goon Shown");              
            // The Search button is looked up only once the clan page is showing. Its one-shot
            // listener then fills in the fake result and points at it.
            Button searchButton = GameObject.Find("Canvas").transform.FindDeepChild("GoonSelectionLayout").transform.FindDeepChild("Search").GetComponent<Button>();
            searchButton.onClick.AddListener (delegate {                
                HidePopup ((int)PopupId.SearchForGoon);
                Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Search For Goon Hidden");
                searchButton.onClick.RemoveAllListeners();
                AddFakeSearchResult();
                ShowPopup((int)PopupId.OpenProfile);
                Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Open Goon Profile Shown");
            });
        };

        GetPopupById((int)PopupId.GoonKickIntro).onFtuePopupHid += (popup) => {             
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Kick Goon Dialog Closed");
            ShowPopup((int)PopupId.OpenKickProfile);
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Open Kick Goon Profile Shown");
            // The kick step hooks the card in the first cell of GoonsGrid. Its inspector action is
            // turned off so the tap opens the fake profile in ShowOldFakeGoonProfile and not the
            // normal one.
            GameObject goonSlot = GameObject.Find("Canvas").transform.FindDeepChild("GoonsGrid").GetChild(0).gameObject;            
            Button cardButton = goonSlot.transform.FindDeepChild("BG").GetComponent<Button>();         
            cardButton.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
            cardButton.onClick.AddListener (delegate() {                 
                HidePopup ((int)PopupId.OpenKickProfile);
                Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Open Kick Goon Profile Hidden");
                cardButton.onClick.RemoveAllListeners();
                cardButton.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
                ShowOldFakeGoonProfile();
            });        
        };

        // The tab button's listener is added when this popup is shown, and a tap on it hides the
        // popup. That leads to the hidden handler below.
        GetPopupById((int)PopupId.SwitchGodfatherTab).onFtuePopupShown += (popup) => { 
            Button godfatherTabButton = Singleton<GameContext>.Instance.ui.godfatherUI.transform.FindDeepChild("ButtonMyGF").GetComponent<Button>();      
            godfatherTabButton.onClick.AddListener (delegate { 
                HidePopup ((int)PopupId.SwitchGodfatherTab); 
            });         
        };

        GetPopupById((int)PopupId.SwitchGodfatherTab).onFtuePopupHid += (popup) => {             
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Switch Godfather Tab Screen Shown");
            // The fake godfather is added again before YourGodfather opens, so the godfather tab
            // has an entry to show.
            AddFakeGodfather();
            ShowPopup((int)PopupId.YourGodfather);            
        };

        GetPopupById((int)PopupId.YourGodfather).onFtuePopupHid += (popup) => {             
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Switch Godfather Tab Screen Closed");
            ShowPopup((int)PopupId.KickGodfatherIntro);
        };

        GetPopupById((int)PopupId.KickGodfatherIntro).onFtuePopupHid += (popup) => {             
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Kick Godfather Dialog Closed");
            ShowPopup((int)PopupId.OpenGodfatherProfile);
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Open Godfather Profile Dialog Opened");
            // GodfatherFrame is the tap target for opening the godfather's profile. Its persistent
            // action is switched off for one tap and restored inside the listener.
            GameObject godfatherBtn = GameObject.Find("Canvas").transform.FindDeepChild("GodfatherFrame").gameObject;
            godfatherBtn.GetComponent<Button>().onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
            godfatherBtn.GetComponent<Button>().onClick.AddListener (delegate() {  
                HidePopup ((int)PopupId.OpenGodfatherProfile);	
                Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Open Godfather Profile Dialog Closed");
                godfatherBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                godfatherBtn.GetComponent<Button>().onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
                ShowFakeGodfatherProfile();
            });      
        };

        GetPopupById((int)PopupId.GoonIAP).onFtuePopupHid += (popup) => {   
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Goon IAP Dialog Closed");
            // Returns the menu to the battle page before the closing dialogs.
            menuButtons.snap.ChangePage((int)MenuButtons.MenuPages.Battle);             
            ShowPopup((int)PopupId.GodfatherOutro);
        };

        GetPopupById((int)PopupId.GodfatherOutro).onFtuePopupHid += (popup) => {             
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Godfather Outro Dialog Closed");
            ShowPopup((int)PopupId.TheEnd);
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Final Dialog Opened");
        };
        
        GetPopupById((int)PopupId.TheEnd).onFtuePopupHid += (popup) => {
			// The deathmatch unlock is logged under the Deathmatch category, not FTUE.
			Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.Deathmatch, "Unlocked Deathmatch Mode");

			Singleton<GameContext>.Instance.Player.deathmatchUnlocked = true;
			// The player flag is always set, but the match buttons are unlocked only when a UI
			// object exists.
			if (Singleton<GameContext>.Instance.ui != null) {
				Singleton<GameContext>.Instance.ui.UnlockMatchButtons();
			}

            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Final Dialog Closed");
            // Cleanup runs before CompletePart, so scrolling, dragging and the chips tracker are
            // back on before the flow is marked finished.
            Cleanup();
            Singleton<FtueFlow>.Instance.CompletePart(FtueFlow.FtuePart.Finished);
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Finished");
        };
    }

    /// <summary>
    /// Entry point of the chain. Every later popup is reached only through the handlers registered
    /// in Start.
    /// </summary>
    protected override void StartFtue() {
        Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Started");
        ShowPopup((int)PopupId.GotoClan);       
    }

    /// <summary>
    /// Left empty: every step moves on through popup events and button taps, so nothing needs to
    /// run each frame.
    /// </summary>
    protected override void FtueUpdate() {
        
    }

    /// <summary>
    /// Opens AddNewGoon and makes the card in the third GoonsGrid cell (index 2) hide it when
    /// tapped. Hiding it fires the AddNewGoon handler in Start, which moves on to the search step.
    /// </summary>
    void ShowAddNewGoonPopup() {
        ShowPopup((int)PopupId.AddNewGoon);
        Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Add New Goon Dialog Opened");
        GameObject goonSlot = GameObject.Find("Canvas").transform.FindDeepChild("GoonsGrid").GetChild(2).gameObject;            
        Button cardButton = goonSlot.transform.FindDeepChild("BG").GetComponent<Button>(); 
        cardButton.onClick.AddListener (delegate {                 
            HidePopup ((int)PopupId.AddNewGoon);
            cardButton.onClick.RemoveAllListeners();
        });       
    }

    /// <summary>
    /// Fills the search popup as if a search had run. The input field and one instantiated result
    /// row get the localized new-goon name, with fixed rep and XP texts.
    /// </summary>
    void AddFakeSearchResult() {        
        GameObject searchUserPopup = GameObject.Find("Canvas").transform.FindDeepChild("SearchUserPopup").gameObject;
        searchUserPopup.transform.FindDeepChild("InputField").GetComponent<InputField>().text = "Thumper".T("FTUE_GODFATHER_NEW_GOON_NAME");        

        GameObject searchResultPrefab = GSResources.Load<GameObject>("Prefabs/UI/Godfather/SearchResult");
        // Passing false keeps the row's local layout under the Content parent instead of its world
        // position.
        GameObject searchResult = Instantiate(searchResultPrefab, searchUserPopup.transform.FindDeepChild("Content"), false);
        searchResult.transform.FindDeepChild("NameText").GetComponent<Text>().text = "Thumper".T("FTUE_GODFATHER_NEW_GOON_NAME");
        searchResult.transform.FindDeepChild("RepText").GetComponent<Text>().text = "10";
        searchResult.transform.FindDeepChild("XpText").GetComponent<Text>().text = "1";

        Button profileBtn = searchResult.transform.FindDeepChild("Button").GetComponent<Button>(); 
        profileBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off); 
        // Tapping the row removes the fake row and clears the input, so the search popup is empty
        // if it is opened again. It then closes the top popup and opens the fake profile.
        profileBtn.onClick.AddListener (delegate {
            profileBtn.onClick.RemoveAllListeners();
            profileBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
            Destroy(searchResult);
            searchUserPopup.transform.FindDeepChild("InputField").GetComponent<InputField>().text = string.Empty;
            PopupController.main.Pop();
            HidePopup((int)PopupId.OpenProfile);	
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Open Goon Profile Hidden");
            ShowFakeGoonProfile();
        });        
    }

    /// <summary>
    /// Opens a Profile popup and fills it from inline JSON for the new goon. The new goon joins the
    /// list only when Invite is tapped.
    /// </summary>
    void ShowFakeGoonProfile() {   
        Popup popup = PopupController.main.Show(PopupType.Profile);
        ScrollRect scroll = popup.transform.FindDeepChild("ScrollView").GetComponent<ScrollRect>();        
        // Scrolling is frozen while the tutorial points at the Invite button, and the Invite
        // listener turns it back on.
        scroll.enabled = false;

        JSONObject json = new JSONObject("{\"name\":\"" + "Thumper".T("FTUE_GODFATHER_NEW_GOON_NAME") + "\",\"level\":1,\"reputation\":0,\"highestRep\":0,\"wins\":0,\"favCard\":\"None\",\"currentDeck\":[{\"id\":\"Bulldozer\",\"level\":1},{\"id\":\"HoundsPack\",\"level\":1},{\"id\":\"VinnyTheBat\",\"level\":1},{\"id\":\"Hounds\",\"level\":1},{\"id\":\"TheBlade\",\"level\":1},{\"id\":\"ConnyAndHyde\",\"level\":1},{\"id\":\"JohnyTheFlame\",\"level\":1},{\"id\":\"TonyTheShotgun\",\"level\":1}],\"unlockedCards\":32,\"availableCards\":32,\"userCode\":\"000000\",\"lastStateUpdate\":\"1484658400\"}");            
        // The PlayerProfile is found by a scene-wide search, which relies on the popup just shown
        // being the one found.
        PlayerProfile profile = Object.FindObjectOfType<PlayerProfile>();
        profile.SetUserId("Thumper".T("FTUE_GODFATHER_NEW_GOON_NAME"));
        profile.SetProfile(json);               
        ShowPopup((int)PopupId.OfferProtection);
        Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Offer Protection Shown");

        Button inviteBtn = profile.transform.FindDeepChild("ButtonPanel/Invite").GetComponent<Button>(); 
        inviteBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
        inviteBtn.onClick.AddListener (delegate {
            inviteBtn.onClick.RemoveAllListeners();
            inviteBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
            HidePopup((int)PopupId.OfferProtection);	
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Offer Protection Hidden");
            scroll.enabled = true;
            PopupController.main.Pop();
            // After the profile popup is popped, the new goon is added and godfatherUI is
            // refreshed so the goon list shows it. This happens before GoonKickIntro directs the
            // player to the goon grid.
            AddFakeGoon("Thumper".T("FTUE_GODFATHER_NEW_GOON_NAME"), "card_vinny");
            Singleton<GameContext>.Instance.ui.godfatherUI.Refresh();
            AddFakeGodfather();
            ShowPopup((int)PopupId.GoonKickIntro);            
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Kick Goon Dialog Opened");
        });        
    }

    /// <summary>
    /// Opens the fake profile of the first starting goon through fakeGoonController and exposes its
    /// Kick button. Unlike the other hooked buttons, no persistent listener is switched off here.
    /// </summary>
    void ShowOldFakeGoonProfile() {
        Singleton<GameContext>.Instance.Player.gf.fakeGoonController.ShowFakeProfile ("Franky");
        ShowPopup((int)PopupId.KickGoon);
        Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Kick Goon Shown");

        PlayerProfile profile = Object.FindObjectOfType<PlayerProfile>();   
        ScrollRect scroll = profile.transform.FindDeepChild("ScrollView").GetComponent<ScrollRect>();                 
        scroll.enabled = false;   
        GameObject leaveBtnPanel = profile.transform.FindDeepChild("LeaveButtonsPanel").gameObject;
        // The panel and its Kick child are both activated, since the profile may open with them
        // hidden.
        leaveBtnPanel.SetActive(true);        
        leaveBtnPanel.transform.Find("Kick").gameObject.SetActive(true); 
        Button kickBtn = leaveBtnPanel.transform.Find("Kick").GetComponent<Button>();         
        kickBtn.onClick.AddListener (delegate {
            kickBtn.onClick.RemoveAllListeners();
            HidePopup((int)PopupId.KickGoon);	
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Kick Goon Hidden");
            scroll.enabled = true;
            // A tap on Kick re-enables scrolling and moves the chain to the godfather tab. No goon
            // is removed from the fake list here.
            ShowPopup((int)PopupId.SwitchGodfatherTab);
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Kick Godfather Dialog Opened");
            AddFakeGodfather();                
        });        
    }

    /// <summary>
    /// Opens a Profile popup filled from inline JSON as the player's godfather. It hides the normal
    /// button row and shows only LeaveGang, so leaving is the only action on offer.
    /// </summary>
    void ShowFakeGodfatherProfile() {   
        Popup popup = PopupController.main.Show(PopupType.Profile);
        ScrollRect scroll = popup.transform.FindDeepChild("ScrollView").GetComponent<ScrollRect>();  
        scroll.enabled = false;
        JSONObject json = new JSONObject("{\"name\":\"Nick\",\"level\":2,\"reputation\":50,\"highestRep\":150,\"wins\":3,\"favCard\":\"None\",\"currentDeck\":[{\"id\":\"Bulldozer\",\"level\":1},{\"id\":\"HoundsPack\",\"level\":1},{\"id\":\"VinnyTheBat\",\"level\":1},{\"id\":\"Hounds\",\"level\":1},{\"id\":\"TheBlade\",\"level\":1},{\"id\":\"ConnyAndHyde\",\"level\":1},{\"id\":\"JohnyTheFlame\",\"level\":1},{\"id\":\"TonyTheShotgun\",\"level\":1}],\"unlockedCards\":32,\"availableCards\":32,\"userCode\":\"000000\",\"lastStateUpdate\":\"1484658400\"}");            
        PlayerProfile profile = Object.FindObjectOfType<PlayerProfile>();
        profile.SetUserId("nick");
        profile.SetProfile(json);
        ShowPopup((int)PopupId.LeaveSquad);
        Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Leave Squad Shown");
        profile.transform.FindDeepChild("ButtonPanel").gameObject.SetActive(false); 
        GameObject leaveBtnPanel = profile.transform.FindDeepChild("LeaveButtonsPanel").gameObject;
        leaveBtnPanel.SetActive(true);        
        leaveBtnPanel.transform.Find("LeaveGang").gameObject.SetActive(true); 
        Button leaveBtn = leaveBtnPanel.transform.Find("LeaveGang").GetComponent<Button>(); 
        leaveBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
        leaveBtn.onClick.AddListener (delegate {
            leaveBtn.onClick.RemoveAllListeners();
            leaveBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
            HidePopup((int)PopupId.LeaveSquad);
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Leave Squad Hidden");
            scroll.enabled = true;
            // Two pops: the first closes this profile popup and the second closes the popup under
            // it. Then the fake godfather is removed and the purchase dialog opens.
            PopupController.main.Pop();
            PopupController.main.Pop(); 
            RemoveFakeGodfather();
            ShowPopup((int)PopupId.GoonIAP);  
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Godfather: Goon IAP Dialog Opened");
        });        
    }

    /// <summary>
    /// Adds a fake goon with the same last two arguments Start uses for the two starting goons.
    /// </summary>
    void AddFakeGoon(string goonName, string profileTexture) {
        Singleton<GameContext>.Instance.Player.gf.fakeGoonController.AddFakeGoon(goonName, profileTexture, 1, 0);
    }

    /// <summary>
    /// Reverses Awake: it turns scrolling and dragging back on and re-enables the free-chips
    /// tracker. It is called from the TheEnd handler just before the flow is marked finished.
    /// </summary>
    protected override void Cleanup () {
        GameObject canvas = GameObject.Find("Canvas");        
        SetScrollEnabled(true);       
        
        ScrollRectEx scrollRectEx = canvas.transform.FindDeepChild("GodfatherBG/Godfather/Content/Godfather").GetComponent<ScrollRectEx>(); 
        scrollRectEx.isDragEnabled = true;
        Object.FindObjectOfType<FreeGreenChipsTracker>().enabled = true;
    }
}
