/*
 * Drives one safe slot in the safe panel: it mirrors a Safe's status in its child widgets and
 * turns taps into unlock, popup or open actions on the player's SafeController. Awake also creates
 * a matching progress item under SafeProgressPanel that holds the timer text and slider, so each
 * slot owns two UI pieces that ReorderItems keeps in the same sibling order. InitItem must be
 * called whenever the assigned safe or its status changes; it resets to the empty-slot look and
 * then turns on the widgets for Locked, Unlocking or Unlocked. SecUpdate refreshes the countdown
 * and redraws the item once the timer has unlocked the safe.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SafeItem : SafeBase
{
    /// <summary>
    /// Lives under SafeProgressPanel, not under this item, so ReorderItems must move it separately
    /// to keep both lists aligned.
    /// </summary>
    [HideInInspector] public GameObject safeProgress;
    GameObject slot;
    GameObject active;
    GameObject timeSlider;
    GameObject timeIcon;
    Text unlockTime;
    Text tapToCrack;
    Image icon;
    Text openCost;
    GameObject speedUp;
    Shaker safeShaker;
    GameObject particles;

    /// <summary>
    /// Every lookup by name happens once here, so the prefab, the SafeProgressPanel object and each
    /// named child must exist before this item wakes.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        GameObject prefab = GSResources.Load<GameObject>("Prefabs/UI/SafeProgressItem");
        GameObject progressPanel = GameObject.Find("SafeProgressPanel");
        safeProgress = GameObject.Instantiate(prefab, progressPanel.transform, false);
        
        slot = transform.FindDeepChild("Inactive").gameObject;
        active = transform.FindDeepChild("Active").gameObject;
        
        safeShaker = active.GetComponent<Shaker>();
        
        timeSlider = safeProgress.transform.FindDeepChild("TimeSlider").gameObject;
        timeIcon = safeProgress.transform.FindDeepChild("TimeIcon").gameObject;
        unlockTime = safeProgress.transform.FindDeepChild("UnlockTime").GetComponent<Text>();

        icon = transform.FindDeepChild("Icon").GetComponent<Image>();

        tapToCrack = transform.FindDeepChild("TapToCrackText").GetComponent<Text>();
        openCost = transform.FindDeepChild("OpenCost").GetComponent<Text>();
        speedUp = transform.FindDeepChild("SpeedUp").gameObject;
        
        particles = transform.FindDeepChild("ParticleSystem").gameObject;
    }

    /// <summary>
    /// Null leaves the item in the empty-slot look from Reset. Otherwise Reset runs first, so the
    /// timer, slider and particles from an earlier status are hidden before the per-status widgets
    /// are turned on.
    /// </summary>
    public void InitItem(Safe s)
    {
        safe = s;
        Reset();
        if(safe == null) return;
        
        active.SetActive(true);

        icon.sprite = new Spritesheet(Spritesheet.Name.UI).GetSprite(Icons[safe.type]);
        slot.SetActive(false);

        // A status outside these three cases keeps only the Reset look plus the active object and
        // icon.
        switch(safe.status)
        {
            case Safe.Status.Locked:
                speedUp.SetActive(false);
                open.gameObject.SetActive(false);
                tapToCrack.gameObject.SetActive(true);
                timeIcon.SetActive(false);
                timeSlider.SetActive(false);
                openBtn.SetActive(false);
                openCost.gameObject.SetActive(false);
                UpdateUnlockTime();
                // The shaker runs only in the Locked state; the Unlocking case turns it off.
                safeShaker.enabled = true;
            break;

            case Safe.Status.Unlocking:
                speedUp.SetActive(true);
                open.gameObject.SetActive(false);
                timeIcon.SetActive(true);
                timeSlider.SetActive(true);
                openBtn.SetActive(true);
                tapToCrack.gameObject.SetActive(false);
                openCost.gameObject.SetActive(true);
                safeShaker.enabled = false;
                UpdateUnlockTime();
            break;

            case Safe.Status.Unlocked:
                speedUp.SetActive(false);
                timeIcon.SetActive(false);
                timeSlider.SetActive(false);
                openBtn.SetActive(true);
                open.gameObject.SetActive(true);
                open.text = "Open".T("BRIEFCASE_OPEN");
                tapToCrack.gameObject.SetActive(false);
                openCost.gameObject.SetActive(false);
                particles.SetActive(true);

                
                // Unity object truth test: skipped when the UI is missing or destroyed. Otherwise
                // the Battle menu badge shows how many safes could start unlocking.
                if(Singleton<GameContext>.Instance.ui)
                {
                    int numSafesReady = Singleton<GameContext>.Instance.Player.safeController.NumOfSafeToStartUnlocking();
                    Singleton<GameContext>.Instance.ui.GetMenuButtons().SetNotification(MenuButtons.MenuPages.Battle, numSafesReady);
                }
            break;
        }
    }
    

    /// <summary>
    /// Does nothing unless the safe is Unlocking. When TryUnlockByTime reports success, InitItem
    /// redraws the item as Unlocked and the speed-up button is refreshed.
    /// </summary>
    public void SecUpdate()
    {
        if(safe != null && safe.status == Safe.Status.Unlocking)
        {
            UpdateUnlockTime();

            bool userOpenedByTime = safe.TryUnlockByTime();
            if (userOpenedByTime)
            {
                InitItem(safe);
                Singleton<GameContext>.Instance.ui.UpdateSpeedUpSafeButton();
            }
        }
    }
    
    /// <summary>
    /// The slider shows remaining time over total unlock time, so it falls from 1 to 0; for example
    /// 900 left of 3600 gives 0.25. The float cast keeps that division from truncating to 0.
    /// </summary>
    void UpdateUnlockTime()
    {
        unlockTime.text = SafeUtils.GetPrettyTime(safe.GetRemainingUnlockTime());
        float value = ((float)safe.GetRemainingUnlockTime() / safe.unlockTime);
        timeSlider.GetComponent<Slider>().value = value;
        
        
        // The popup is updated only while it is showing and was opened for this item, so another
        // slot's popup keeps its own countdown.
        if (safeUnlockPopup != null && safeUnlockPopup.activeSelf && safeUnlockPopup.GetComponent<SafePopup>().safeItem == this)
        {
            safeUnlockPopup.transform.FindDeepChild("CrackingTimeText").GetComponent<Text>().text = SafeUtils.GetPrettyTime(safe.GetRemainingUnlockTime());
        }

        if (openCost.gameObject.activeSelf)
        {
            // The text is compared first so the label is reassigned only when the chip cost
            // changes.
            bool chipCostChanged = (openCost.text != safe.GetChipsUnlockCost().ToString());
            if(chipCostChanged)
                openCost.text = safe.GetChipsUnlockCost().ToString();
        }
    }
    
    /// <summary>
    /// Locked: starts unlocking, or shows the popup if another safe is already unlocking.
    /// Unlocking: shows the popup, whose action buys the unlock with chips. Unlocked: closes the
    /// top popup, opens the safe, saves, empties this slot and compacts the slots. An empty slot
    /// does nothing outside debug builds.
    /// </summary>
    public void OnClick()
    {
        SafeController sc = Singleton<GameContext>.Instance.Player.safeController;
        
        if(safe != null)
        {
            if(safe.status == Safe.Status.Locked)
            {
                if(sc.IsUnlockingASafe())
                {
                   ShowUnlockPopup();
                } else {
                    bool userStartUnlock = Singleton<GameContext>.Instance.Player.safeController.StartUnlockSafe(safe);
                    if (userStartUnlock)
                    {
                        InitItem(safe);
                        Singleton<GameContext>.Instance.ui.UpdateSpeedUpSafeButton();
                    }
                }
            }
            else if(safe.status == Safe.Status.Unlocking)
            {
                ShowUnlockPopup();
            }
            else if(safe.status == Safe.Status.Unlocked)
            {
                PopupController.main.Pop();
                Singleton<GameContext>.Instance.Player.safeController.OpenSafe(safe);
                Singleton<GameContext>.Instance.Player.SaveState();
                // InitItem(null) clears the safe field; OpenSafe has already received the safe.
                InitItem(null);
                GreenChipsController greenController = GameObject.Find("SlotsBG").transform.Find("Slots/GreenChipsBank").GetComponent<GreenChipsController> ();
                // The sibling index is read before ReorderItems moves this item to the end, so it
                // still names the slot that was just opened.
                greenController.RemoveSafe (transform.GetSiblingIndex ());

                ReorderItems();
            }
        }
        else if (Debug.isDebugBuild)
        {
            // Debug builds only: tapping an empty slot grants a random safe in city 1.
            Singleton<GameContext>.Instance.Player.safeController.ReceiveRandomSafe(1);
        }
    }

    /// <summary>
    /// Moves the first empty sibling and its progress item to the end so filled slots stay packed
    /// at the front. Only one empty item moves per call, and every sibling must carry a SafeItem or
    /// the null access throws.
    /// </summary>
    void ReorderItems()
    {
        for (int i = 0; i < transform.parent.childCount; i++)
        {
            Transform child = transform.parent.GetChild(i);
            SafeItem safeItem = child.GetComponent<SafeItem>();
            if (safeItem.safe == null)
            {
                child.SetAsLastSibling();
                safeItem.safeProgress.transform.SetAsLastSibling();
                break;
            }
        }
    }

    void Reset()
    {
        active.SetActive(false);
        timeIcon.SetActive(false);
        timeSlider.SetActive(false);
        slot.SetActive(true);
        particles.SetActive(false);
    }

    protected void ShowUnlockPopup()
    {
        // The popup's action is bound to this item's OnOpenNow, and the popup is kept so
        // UpdateUnlockTime can fill its countdown straight away.
        safeUnlockPopup = (PopupController.main.Show(PopupType.SafePopup).GetComponent<SafePopup>().SetSafe(safe.type, safe.city, this).SetAction(() => OnOpenNow())).gameObject;
        UpdateUnlockTime();
    }

    /// <summary>
    /// Acts only when TryUnlockByChips succeeds; then the item is redrawn, the popup closed, the UI
    /// marked dirty and refreshed, and two analytics events logged.
    /// </summary>
    public void OnOpenNow()
    {
        bool userOpenedByChips = safe.TryUnlockByChips();
        if (userOpenedByChips)
        {
            InitItem(safe);
            PopupController.main.Pop();
            Singleton<GameContext>.Instance.ui.SetDirty();
            Singleton<GameContext>.Instance.ui.Refresh();
            Singleton<GameContext>.Instance.ui.UpdateSpeedUpSafeButton();
            Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Safes, "Opened with chips", safe.type.ToString(), 1L);
            // Runs after the unlock, so the logged value is what GetRemainingUnlockTime returns
            // for the already unlocked safe.
            Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Safes, "Opened with chips (remaining time)", safe.type.ToString(), safe.GetRemainingUnlockTime());
        }
    }
}
