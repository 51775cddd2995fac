/*
 * Runs the card-upgrade tutorial as a chain of hint popups, each step showing the next when it
 * hides or when the player clicks a specific button. StartFtue picks the entry point from player
 * state, then the player opens a safe, goes to the crew page, taps the card in BattleCrewSlot3,
 * upgrades it, returns to battle and names themselves before the final battle hint. Progress is
 * carried by popup visibility and by event subscriptions on the game's own panels (briefcase, safe
 * loot, unit info, level up, name change), which are added and removed as steps pass. Cleanup
 * removes all of these so nothing fires after the tutorial ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class FtueCardUpgrade : FtueUIController
{
  /// <summary>
  /// Ids matched against FtuePopup.popupId via GetPopupById; None is -1 and the rest count up from
  /// 0 (DelayBlocker) to 9 (GotoBattle2), roughly in the order the steps run.
  /// </summary>
  private enum PopupId
  {
    None = -1,
    DelayBlocker = 0,
    ReceivedSafe,
    OpenSafe,
    GotoCrew,
    ReceivedCards,
    ClickOnCard,
    OpenCardInfo,
    UpgradeCard,
    Return,
    GotoBattle2
  }

  private MenuButtons menuButtons;
  /// <summary>
  /// Resolved once in Awake by object name under Canvas; their show and hide events move the
  /// tutorial forward between hint steps.
  /// </summary>
  private SafeLootPopup safeLootPopup;
  private Popup briefcasePopup;
  private Popup unitInfoPopup;
  private Popup unitLevelUpPopup;

  protected override void Awake()
  {
    base.Awake();

    // These panels are found by name anywhere under Canvas, so renaming any of them in the scene
    // breaks Awake with a null reference.
    GameObject canvasGO = GameObject.Find("Canvas");
    safeLootPopup = canvasGO.transform.FindDeepChild("SafeOpeningWindow").GetComponent<SafeLootPopup>();
    briefcasePopup = canvasGO.transform.FindDeepChild("BriefcasePopup").GetComponent<Popup>();
    unitInfoPopup = canvasGO.transform.FindDeepChild("UnitInfoPopup").GetComponent<Popup>();
    unitLevelUpPopup = canvasGO.transform.FindDeepChild("UnitLevelUp").GetComponent<Popup>();

    // Disables the FreeGreenChipsTracker component while the tutorial scene is running.
    GameObject.FindObjectOfType<FreeGreenChipsTracker>().enabled = false;
    menuButtons = GameObject.Find("HudBottomLayout").GetComponent<MenuButtons>();

    // Turns off page scrolling and drag on the crew list, so the player moves between pages only
    // through the buttons the hints wire up.
    SetScrollEnabled(false);
    canvasGO.transform.FindDeepChild("CrewBG/Crew").GetComponent<ScrollRectEx>().isDragEnabled = false;
  }

  protected override void Start()
  {
    base.Start();

    // The briefcase and safe-loot handlers cover the safe step; OnSafeOpened removes all four of
    // them once the safe loot panel closes.
    briefcasePopup.OnPanelShown += OnBriefcasePopupShown;
    briefcasePopup.OnPanelHide += OnBriefcasePopupHid;
    safeLootPopup.GetComponent<ExPanel>().OnPanelShown += OnSafeLootPopupShown;
    safeLootPopup.GetComponent<ExPanel>().OnPanelHide += OnSafeOpened;

    // The delay blocker is only a pause at the start; when it hides, the safe steps begin.
    GetPopupById((int)PopupId.DelayBlocker).onFtuePopupHid += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Delay Blocker Finished", null, 0);
      ShowPopup((int)PopupId.ReceivedSafe);
    };

    GetPopupById((int)PopupId.ReceivedSafe).onFtuePopupShown += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Received Safe Dialog Opened", null, 0);
      GameObject safeGO = GameObject.Find("SafePanel");
      if (safeGO != null)
      {
        // Clicking the first child's "Active" button of SafePanel hides this hint, which in turn
        // shows OpenSafe through the hid handler below. If SafePanel is absent, nothing is hooked
        // and the hint stays up.
        safeGO.transform.GetChild(0).Find("Active").GetComponent<Button>().onClick.AddListener(() => HidePopup((int)PopupId.ReceivedSafe));
      }
    };

    GetPopupById((int)PopupId.ReceivedSafe).onFtuePopupHid += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Received Safe Dialog Closed", null, 0);
      ShowPopup((int)PopupId.OpenSafe);
    };

    GetPopupById((int)PopupId.OpenSafe).onFtuePopupShown += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Open Safe Shown", null, 0);
    };

    GetPopupById((int)PopupId.OpenSafe).onFtuePopupHid += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Open Safe Hidden", null, 0);
    };

    GetPopupById((int)PopupId.GotoCrew).onFtuePopupShown += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Goto Crew Shown", null, 0);
      // This listener both switches to the crew page and ends the step; StartFtue and OnSafeOpened
      // may add their own CrewButton listeners, which run alongside this one.
      GameObject.Find("CrewButton").GetComponent<Button>().onClick.AddListener(() =>
      {
        menuButtons.snap.ChangePage((int)MenuButtons.MenuPages.Crew);
        HidePopup((int)PopupId.GotoCrew);
      });
    };

    GetPopupById((int)PopupId.GotoCrew).onFtuePopupHid += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Goto Crew Hidden", null, 0);
      // Clears every listener added with AddListener on CrewButton, including those from StartFtue
      // and OnSafeOpened, so later taps no longer touch the tutorial.
      GameObject.Find("CrewButton").GetComponent<Button>().onClick.RemoveAllListeners();
      ShowPopup((int)PopupId.ReceivedCards);
    };

    GetPopupById((int)PopupId.ReceivedCards).onFtuePopupShown += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Received Cards Dialog Opened", null, 0);
    };

    GetPopupById((int)PopupId.ReceivedCards).onFtuePopupHid += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Received Cards Dialog Closed", null, 0);
      ShowPopup((int)PopupId.ClickOnCard);
    };

    GetPopupById((int)PopupId.ClickOnCard).onFtuePopupShown += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Clock On Card Shown", null, 0);
      // The hint targets the card in the fixed slot BattleCrewSlot3; its button is made clickable
      // and its press animation is turned off.
      GameObject cardSlot = GameObject.Find("BattleCrewSlot3");
      cardSlot.GetComponentInChildren<Button>().interactable = true; // enable button
      cardSlot.GetComponentInChildren<PressureButton>().enabled = false; // disable the press effect
      cardSlot.GetComponentInChildren<Button>().onClick.AddListener(() =>
      {
        HidePopup((int)PopupId.ClickOnCard);
        // Listeners are removed after the first tap; if ClickOnCard is shown again by
        // OnUnitInfoPopupHid, the shown handler adds a fresh one.
        cardSlot.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
        // Removing before adding keeps at most one subscription on each unit info event, even when
        // the card is tapped several times because the info popup was closed and reopened.
        unitInfoPopup.OnPanelShown -= OnUnitInfoPopupShown;
        unitInfoPopup.OnPanelHide -= OnUnitInfoPopupHid;
        unitInfoPopup.OnPanelShown += OnUnitInfoPopupShown;
        unitInfoPopup.OnPanelHide += OnUnitInfoPopupHid;
        ShowPopup((int)PopupId.OpenCardInfo);
      });
    };

    GetPopupById((int)PopupId.ClickOnCard).onFtuePopupHid += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Clock On Card Hidden", null, 0);
    };

    GetPopupById((int)PopupId.OpenCardInfo).onFtuePopupShown += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Open Card Info Shown", null, 0);
    };

    GetPopupById((int)PopupId.OpenCardInfo).onFtuePopupHid += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Open Card Info Hidden", null, 0);
    };

    GetPopupById((int)PopupId.UpgradeCard).onFtuePopupShown += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Upgrade Card Shown", null, 0);
    };

    GetPopupById((int)PopupId.UpgradeCard).onFtuePopupHid += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Upgrade Card Hidden", null, 0);
    };

    GetPopupById((int)PopupId.Return).onFtuePopupShown += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Return To Battle Dialog Opened", null, 0);
    };

    GetPopupById((int)PopupId.Return).onFtuePopupHid += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Return To Battle Dialog Closed", null, 0);
      // Leaving the crew step: jump back to the battle page and open the name change popup, whose
      // closing leads to the final hint.
      menuButtons.snap.ChangePage((int)MenuButtons.MenuPages.Battle);
      Popup nameChangePopup = PopupController.main.Show(PopupType.NameChange);
      nameChangePopup.OnPanelHide += OnNamePopupHide;
    };

    GetPopupById((int)PopupId.GotoBattle2).onFtuePopupShown += (popup) =>
    {
      Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Goto 2nd Battle Shown", null, 0);
      // The Arena/Online button ends the tutorial: its first click removes this listener, hides
      // the hint and logs completion.
      Button battleBtn = GameObject.Find("Canvas").transform.FindDeepChild("Arena/Online").GetComponent<Button>();
      battleBtn.onClick.AddListener(() =>
      {
        battleBtn.onClick.RemoveAllListeners();
        HidePopup((int)PopupId.GotoBattle2);

        Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Goto 2nd Battle Hidden", null, 0);
        Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Finished", null, 0);
      });
    };
  }

  protected override void StartFtue()
  {
    Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.FTUE, "FTUEv2 Card Upgrade: Started", null, 0);

    // Entry point selection. With ConnyAndHyde already above level 1, the upgrade is done and only
    // the final battle hint shows. With no safes, the safe steps are skipped. Otherwise the full
    // flow starts at the delay blocker.
    if (Singleton<GameContext>.Instance.Player.cards["ConnyAndHyde"].level > 1)
    {
      ShowPopup((int)PopupId.GotoBattle2);
    }
    else if (Singleton<GameContext>.Instance.Player.safeController.safes.Count == 0)
    {
      // This listener also changes to the crew page, so the page switch happens even if the player
      // taps before the GotoCrew shown handler adds its own.
      GameObject.Find("CrewButton").GetComponent<Button>().onClick.AddListener(() =>
      {
        menuButtons.snap.ChangePage((int)MenuButtons.MenuPages.Crew);
        HidePopup((int)PopupId.GotoCrew);
      });
      ShowPopup((int)PopupId.GotoCrew);
    }
    else
    {
      ShowPopup((int)PopupId.DelayBlocker);
    }
  }

  /// <summary>
  /// Empty because every step is driven by popup events and button clicks instead of per-frame
  /// checks.
  /// </summary>
  protected override void FtueUpdate()
  {

  }

  /// <summary>
  /// When the safe loot window opens, both safe hints are hidden so they do not cover it.
  /// </summary>
  private void OnSafeLootPopupShown()
  {
    HidePopup((int)PopupId.ReceivedSafe);
    HidePopup((int)PopupId.OpenSafe);
  }

  /// <summary>
  /// Runs when the safe loot window closes: the safe steps are over, so their hints and the four
  /// safe and briefcase subscriptions are removed before moving on to the crew step.
  /// </summary>
  private void OnSafeOpened()
  {
    HidePopup((int)PopupId.ReceivedSafe);
    HidePopup((int)PopupId.OpenSafe);

    briefcasePopup.OnPanelShown -= OnBriefcasePopupShown;
    briefcasePopup.OnPanelHide -= OnBriefcasePopupHid;
    safeLootPopup.GetComponent<ExPanel>().OnPanelShown -= OnSafeLootPopupShown;
    safeLootPopup.GetComponent<ExPanel>().OnPanelHide -= OnSafeOpened;

    // This listener only hides the hint; the GotoCrew shown handler adds the one that changes the
    // page.
    GameObject.Find("CrewButton").GetComponent<Button>().onClick.AddListener(() =>
    {
      HidePopup((int)PopupId.GotoCrew);
    });
    ShowPopup((int)PopupId.GotoCrew);
  }

  private void OnBriefcasePopupShown()
  {
    HidePopup((int)PopupId.ReceivedSafe);
    HidePopup((int)PopupId.OpenSafe);
  }

  /// <summary>
  /// Brings the OpenSafe hint back whenever the briefcase popup closes while the safe step is still
  /// subscribed.
  /// </summary>
  private void OnBriefcasePopupHid()
  {
    ShowPopup((int)PopupId.OpenSafe);
  }

  /// <summary>
  /// The card info is open, so the hint moves on to the upgrade button. The remove-then-add pair
  /// keeps one subscription on the level up events if the info popup is opened more than once.
  /// </summary>
  private void OnUnitInfoPopupShown()
  {
    HidePopup((int)PopupId.OpenCardInfo);
    ShowPopup((int)PopupId.UpgradeCard);

    unitLevelUpPopup.OnPanelShown -= OnUnitLevelUpPopupShown;
    unitLevelUpPopup.OnPanelHide -= OnUnitLevelUpPopupHid;
    unitLevelUpPopup.OnPanelShown += OnUnitLevelUpPopupShown;
    unitLevelUpPopup.OnPanelHide += OnUnitLevelUpPopupHid;
  }

  /// <summary>
  /// Closing card info before upgrading sends the player back one step to tap the card again.
  /// </summary>
  private void OnUnitInfoPopupHid()
  {
    HidePopup((int)PopupId.UpgradeCard);
    ShowPopup((int)PopupId.ClickOnCard);
  }

  /// <summary>
  /// Once the level up panel shows, the upgrade has happened; unit info events are dropped so
  /// closing the info panel no longer restarts the card step.
  /// </summary>
  private void OnUnitLevelUpPopupShown()
  {
    HidePopup((int)PopupId.ClickOnCard);

    unitInfoPopup.OnPanelShown -= OnUnitInfoPopupShown;
    unitInfoPopup.OnPanelHide -= OnUnitInfoPopupHid;
  }

  /// <summary>
  /// Final crew-page step: unsubscribe from level up, pop the top popup from PopupController,
  /// deselect the crew card and clear the card slot listeners so later taps no longer drive the
  /// tutorial, then show Return.
  /// </summary>
  private void OnUnitLevelUpPopupHid()
  {
    unitLevelUpPopup.OnPanelShown -= OnUnitLevelUpPopupShown;
    unitLevelUpPopup.OnPanelHide -= OnUnitLevelUpPopupHid;

    PopupController.main.Pop();

    GameObject.Find("CrewPanel").GetComponent<CrewPanel>().Deselect();
    GameObject.Find("BattleCrewSlot3").GetComponentInChildren<Button>().onClick.RemoveAllListeners();

    ShowPopup((int)PopupId.Return);
  }

  private void OnNamePopupHide()
  {
    // The handler is removed from the first NameChange popup the controller holds, so another name
    // change later does not show GotoBattle2 again.
    Popup nameChangePopup = PopupController.main.GetFirstPopup(PopupType.NameChange);
    nameChangePopup.OnPanelHide -= OnNamePopupHide;

    ShowPopup((int)PopupId.GotoBattle2);
  }

  /// <summary>
  /// Removes every subscription and button listener this class may have added at any step,
  /// whichever step the tutorial reached. Removing a handler that was never added has no effect on
  /// a C# delegate.
  /// </summary>
  protected override void Cleanup()
  {
    unitInfoPopup.OnPanelShown -= OnUnitInfoPopupShown;
    unitInfoPopup.OnPanelHide -= OnUnitInfoPopupHid;
    unitLevelUpPopup.OnPanelShown -= OnUnitLevelUpPopupShown;
    unitLevelUpPopup.OnPanelHide -= OnUnitLevelUpPopupHid;
    briefcasePopup.OnPanelShown -= OnBriefcasePopupShown;
    briefcasePopup.OnPanelHide -= OnBriefcasePopupHid;
    safeLootPopup.GetComponent<ExPanel>().OnPanelShown -= OnSafeLootPopupShown;
    safeLootPopup.GetComponent<ExPanel>().OnPanelHide -= OnSafeOpened;

    GameObject canvasGO = GameObject.Find("Canvas");
    // Cleanup finds the name change panel by object name under Canvas instead of through
    // PopupController.
    Popup nameChangePopup = canvasGO.transform.FindDeepChild("NameChangePanel").GetComponent<Popup>();
    nameChangePopup.OnPanelHide -= OnNamePopupHide;

    Button battleBtn = GameObject.Find("Canvas").transform.FindDeepChild("Arena/Online").GetComponent<Button>();
    battleBtn.onClick.RemoveAllListeners();

    GameObject cardSlot = GameObject.Find("BattleCrewSlot3");
    cardSlot.GetComponentInChildren<Button>().onClick.RemoveAllListeners();

    // The Return popup's own delegates are cleared as well, as its hid handler opens the name
    // change popup and changes the page.
    GetPopupById((int)PopupId.Return).ClearDelegates();
  }
}
