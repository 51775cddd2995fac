/*
 * Runs a five-reel slot machine with two modes: regular, paid in green chips, and golden, paid
 * from a locally tracked golden chip balance. A spin charges the bet, starts every reel and sends
 * a network request. OnSpinResponse then fills reelStopItems and the rewards list, and Update
 * stops the reels one by one once the minimum spin time has passed. OnStopped hands any rewards to
 * SlotsWinAnimation, whose finishing callback re-enables the controls. isButtonEnabled gates the
 * spin, line, bet, max-bet and switch controls. Update also times out a spin that gets no
 * response, refunding the bet, and refreshes the free-chips and double-reward countdowns.
 */
using DG.Tweening;
using LocalizedString;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Expects the child hierarchy looked up in Awake on this object. It also needs SlotsWinAnimation,
/// SlotsRewardProvider5Reels, SlotsRewardProvider, WinSummary and SlotsWinParticles on the same
/// object, and a FreeGreenChipsTracker on a parent.
/// </summary>
public class Slots5Reels : MonoBehaviour
{
    /// <summary>
    /// Regular bet values indexed by activeBet. The first entry is the base, so the spin multiplier
    /// is betAmounts[activeBet] / betAmounts[0] with integer division, e.g. {10, 25} gives 25 / 10
    /// = 2 at index 1. The first entry must be nonzero.
    /// </summary>
    public int[] betAmounts;
    /// <summary>
    /// Golden counterpart of betAmounts, indexed by goldenActiveBet and divided by its own first
    /// entry the same way.
    /// </summary>
    public int[] goldenBetAmounts;
    /// <summary>
    /// Replaced with a new instance in SetupConfigs.
    /// </summary>
    public GreenChipsBank greenChipsBank;
    /// <summary>
    /// Last golden chip balance passed to OnGetGoldenChips. The golden spin check compares against
    /// it, and a golden spin lowers it locally before the server replies.
    /// </summary>
    [ReadOnly]
    public int goldenChips;
    /// <summary>
    /// When set, OnSpinResponse replaces the server result with a fixed winning result and keeps
    /// only the server's current jackpot.
    /// </summary>
    public bool isTutorialSpin;

    GameObject reels;
    GameObject lines;
    GameObject linesNumberLabel;
    GameObject betAmountLabel;
    GameObject jackpotAmountLabel;
    GameObject greenChipsAmountLabel;
    GameObject resetTimeLabel;
    Text doubleRewardTimeLabel;
    Button betPlus;
    Button betMinus;
    Button linePlus;
    Button lineMinus;
    SlotLine[] slotLines;
    /// <summary>
    /// Number of active pay lines, from 1 to slotLines.Length. The default of 3 is replaced by the
    /// stored PlayerPrefs value in Start.
    /// </summary>
    int numLines = 3;
    /// <summary>
    /// Index into betAmounts, also restored from PlayerPrefs. goldenActiveBet is never stored, so
    /// it starts at 0 each session.
    /// </summary>
    int activeBet;
    int goldenActiveBet;

    SlotReel[] slotReels;
    /// <summary>
    /// Next reel to stop. -1 means the reels are not in the stopping phase; StopReels sets it to 0
    /// and Update advances it.
    /// </summary>
    int stoppingReelIndex = -1;
    /// <summary>
    /// Seconds left before Update stops the next reel. Each SlotReel.Stop call returns the wait
    /// before the following one.
    /// </summary>
    float stopDelay;

    /// <summary>
    /// Seconds since the current spin started. It only accumulates while controls are disabled.
    /// </summary>
    float spinTime;
    /// <summary>
    /// Reels keep spinning at least this long, even when the response arrives earlier.
    /// </summary>
    const float minSpinTime = 2f;
    /// <summary>
    /// If no response has arrived by this time, Update treats the spin as timed out.
    /// </summary>
    const float maxSpinTime = 5f;
    /// <summary>
    /// Set when OnSpinResponse accepts a response, which keeps the timeout path from firing.
    /// </summary>
    bool hasReceivedResponse;
    int totalNumSpins;

    // These represent the item indexes where the reels will stop
    List<int>[] reelStopItems;

    /// <summary>
    /// Jackpot shown now. It is the start value of the counting animation and lets UpdateJackpot
    /// skip unchanged values.
    /// </summary>
    int lastJackpot;

    /// <summary>
    /// True from spin start until OnStopped. Unlike isButtonEnabled, it turns false while win
    /// animations are still running.
    /// </summary>
    bool isSpinning;
    /// <summary>
    /// Green chip total last animated into the balance label, compared each countdown change with
    /// the player's current total.
    /// </summary>
    int lastGreenChips;
    int lastGreenChipsResetCountdown;
    /// <summary>
    /// False from spin start until the spin's rewards have finished animating, or until OnStopped
    /// when nothing was won.
    /// </summary>
    bool isButtonEnabled = true;

    GameObject rewardPopup;
    GameObject notEnoughChipsPopup;
    GameObject notEnoughGoldenChips;
    GameObject spinRejectionPopup;

    /// <summary>
    /// Cost per line at the base bet. The default of 10 holds until SetupConfigs reads the config
    /// value.
    /// </summary>
    int lineCost = 10;

    int goldenLineCost = 10;

    /// <summary>
    /// Symbol ids per reel, parsed from config JSON in SetupSlotItems.
    /// </summary>
    int[][] slotItems;
    /// <summary>
    /// Current mode; the enum default makes a new machine start in Regular.
    /// </summary>
    SlotsType type;

    Image machineTopL;
    Image machineTopR;
    Image machineMiddleL;
    Image machineMiddleR;
    Image machineBaseL;
    Image machineBaseR;
    Image frame;
    GameObject lights;
    GameObject buttonLights;
    GameObject totalBet;
    GameObject totalBetGreenIcon;
    GameObject totalBetGoldenIcon;
    GameObject regularBalance;
    GameObject goldenBalance;
    GameObject greenChipsButton;
    GameObject goldenChipsButton;
    GameObject greenChipsButtonIcon;
    GameObject greenChipsText;
    GameObject goldChipsText;
    GameObject goldenChipsButtonIcon;
    /// <summary>
    /// Each reel's targetItem, saved when leaving regular mode so that switching back restores the
    /// same positions. goldenItems does the same for golden mode.
    /// </summary>
    int[] regularItems;
    int[] goldenItems;
    Animator redeemAnimator;
    GameObject redeemButton;
    GameObject spinNowButton;
    GameObject cashOutText;

    AudioSource slotAudioSource;
    HSVController spinNowButtonShift;
    HSVController switchButtonShift;
    HSVController redeemButtonShift;
    Animator spinNowAdditiveAnimator;
    GameObject moreGreenChipsGlow;
    GameObject nextDoubleSpinRewardLabel;
    /// <summary>
    /// Rewards parsed from the last response. OnStopped hands them to SlotsWinAnimation and then
    /// clears the list.
    /// </summary>
    List<LineReward> rewards = new List<LineReward>();
    /// <summary>
    /// -1 never equals a remaining time clamped at zero, so the first Update always refreshes the
    /// double-reward label.
    /// </summary>
    int lastDoubleRewardTime = -1;
    /// <summary>
    /// Gap between double rewards in GameContext.Time units, replaced by the config value in
    /// SetupConfigs.
    /// </summary>
    int doubleRewardInterval = 86400;

    /// <summary>
    /// Exposes the spin counter that OnSpin increments.
    /// </summary>
    [HideInInspector]
    public int TotalNumberOfSpins { get { return totalNumSpins; } set { totalNumSpins = value; } }
    /// <summary>
    /// True whenever controls are enabled: before any spin, and again after a spin's rewards
    /// finish.
    /// </summary>
    public bool isSpinDone { get { return isButtonEnabled; } }

    void Awake()
    {
        // Caches scene references by child name or path; each lookup expects that child to exist
        // under this object.
        reels = transform.FindDeepChild("Reels").gameObject;
        lines = transform.FindDeepChild("Lines").gameObject;
        linesNumberLabel = transform.FindDeepChild("Lines Indicator/Number").gameObject;
        betAmountLabel = transform.FindDeepChild("Bet Indicator/Number").gameObject;
        GameObject jackpotInfo = transform.FindDeepChild("Jackpot Info").gameObject;
        jackpotAmountLabel = jackpotInfo.transform.FindDeepChild("Jackpot Amount Label").gameObject;
        greenChipsAmountLabel = transform.FindDeepChild("Balance Info/Amount").gameObject;
        resetTimeLabel = transform.FindDeepChild("Balance Info/Free Reward Countdown").gameObject;
        doubleRewardTimeLabel = transform.FindDeepChild("DoubleRewardInfo/Timer").GetComponent<Text>();
        betPlus = transform.FindDeepChild("Bet Btn Plus").GetComponent<Button>();
        betMinus = transform.FindDeepChild("Bet Btn Minus").GetComponent<Button>();
        linePlus = transform.FindDeepChild("Lines Btn Plus").GetComponent<Button>();
        lineMinus = transform.FindDeepChild("Lines Btn Minus").GetComponent<Button>();
        // transform.Find with a plain name searches only direct children, unlike FindDeepChild, so
        // these popups must sit directly under this object.
        rewardPopup = transform.Find("Reward Popup").gameObject;
        notEnoughChipsPopup = transform.Find("NotEnoughChipsPopup").gameObject;
        notEnoughGoldenChips = transform.Find("NotEnoughGoldenChipsPopup").gameObject;
        spinRejectionPopup = transform.Find("SpinRejectionPopup").gameObject;

        machineTopL = transform.FindDeepChild("TopL").GetComponent<Image>();
        machineTopR = transform.FindDeepChild("TopR").GetComponent<Image>();
        machineMiddleL = transform.FindDeepChild("MiddleL").GetComponent<Image>();
        machineMiddleR = transform.FindDeepChild("MiddleR").GetComponent<Image>();
        machineBaseL = transform.FindDeepChild("BaseL").GetComponent<Image>();
        machineBaseR = transform.FindDeepChild("BaseR").GetComponent<Image>();
        frame = transform.FindDeepChild("Frame").GetComponent<Image>();
        lights = transform.FindDeepChild("Lights").gameObject;
        buttonLights = transform.FindDeepChild("ButtonLights").gameObject;
        regularBalance = transform.FindDeepChild("Balance Info").gameObject;
        goldenBalance = transform.FindDeepChild("Golden Balance Info").gameObject;
        greenChipsButton = transform.FindDeepChild("MoreGreenChips").gameObject;
        goldenChipsButton = transform.FindDeepChild("GoldenChips").gameObject;
        greenChipsButtonIcon = transform.FindDeepChild("GreenChipIcon").gameObject;
        greenChipsText = transform.FindDeepChild("ChipsText").gameObject;
        goldChipsText = transform.FindDeepChild("GoldText").gameObject;
        goldenChipsButtonIcon = transform.FindDeepChild("GoldChipIcon").gameObject;
        totalBet = transform.FindDeepChild("TotalBet").gameObject;
        totalBetGreenIcon = totalBet.transform.FindDeepChild("IconGreen").gameObject;
        totalBetGoldenIcon = totalBet.transform.FindDeepChild("IconGold").gameObject;
        redeemButton = transform.FindDeepChild("Redeem").gameObject;
        spinNowButton = transform.FindDeepChild("Spin Now Btn").gameObject;
        spinNowButtonShift = transform.FindDeepChild("Spin Now Btn/SpinNowBtnFX").GetComponent<HSVController>();
        switchButtonShift = transform.FindDeepChild("Switch Type/SwitchTypeFX").GetComponent<HSVController>();
        spinNowAdditiveAnimator = spinNowButton.GetComponent<Animator>();
        redeemButtonShift = redeemButton.transform.Find("RedeemFX").gameObject.GetComponent<HSVController>();
        redeemAnimator = transform.FindDeepChild("RedeemAnimator").GetComponent<Animator>();
        cashOutText = transform.FindDeepChild("CashOutText").gameObject;

        slotAudioSource = GetComponent<AudioSource>();
        moreGreenChipsGlow = transform.FindDeepChild("MoreGreenChips/CircleGlow").gameObject;
        nextDoubleSpinRewardLabel = transform.FindDeepChild("NextDoubleSpinReward").gameObject;

        Singleton<GameContext>.Instance.Network.GetJackpot(true);
    }

    void Start()
    {
        // Restores the saved line count and bet index. Both are used as array indexes below and in
        // UpdateLabels, so stored values must lie within slotLines and betAmounts.
        numLines = PlayerPrefs.GetInt("slots_num_lines", numLines);
        activeBet = PlayerPrefs.GetInt("slots_num_bets", activeBet);

        // Lines are taken in hierarchy order under the Lines object.
        slotLines = new SlotLine[lines.transform.childCount];
        for (int i = 0;i < lines.transform.childCount;i ++)
        {
            slotLines[i] = lines.transform.GetChild(i).GetComponent<SlotLine>();
        }

        for (int i = 0;i < numLines - 1;i ++)
        {
            slotLines[i].Show();
            slotLines[i].SetTransparent(true);
        }
        slotLines[numLines - 1].Show();
        slotLines[numLines - 1].SetTransparent(false);

        for (int i = numLines;i < slotLines.Length;i ++)
        {
            slotLines[i].Hide();
        }

        UpdateLabels();

        // Reel order follows the hierarchy and must match the per-reel index used in Update and
        // SetupSlotItems.
        slotReels = reels.GetComponentsInChildren<SlotReel>();

        // Canned items
        reelStopItems = new List<int>[3];
        // Three rows of five stop items, read as reelStopItems[row][reel]. Reels use these values
        // if they must stop before any response has replaced them, such as on a timeout of the
        // first spin.
        for (int i = 0;i < reelStopItems.Length;i ++)
        {
            reelStopItems[i] = new List<int>();
        }

        // Reel 1
        reelStopItems[0].Add(6);
        reelStopItems[0].Add(2);
        reelStopItems[0].Add(2);
        reelStopItems[0].Add(5);
        reelStopItems[0].Add(4);

        // Reel 2
        reelStopItems[1].Add(3);
        reelStopItems[1].Add(6);
        reelStopItems[1].Add(1);
        reelStopItems[1].Add(3);
        reelStopItems[1].Add(4);

        // Reel 3
        reelStopItems[2].Add(6);
        reelStopItems[2].Add(0);
        reelStopItems[2].Add(2);
        reelStopItems[2].Add(5);
        reelStopItems[2].Add(1);

        // Wires up the reward flow: SlotsWinAnimation calls back when each reward animation
        // starts, when it is shown, and when all are finished. The last callback re-enables the
        // controls.
        GetComponent<SlotsWinAnimation>().OnRewardAnimationShown += OnRewardAnimationShown;
        GetComponent<SlotsWinAnimation>().OnAnimationFinished += OnRewardsAnimationFinished;
        GetComponent<SlotsWinAnimation>().OnStartRewardAnimation += OnStartRewardAnimation;

        // Slot items and line costs come from config. Until SetupConfigs runs, SetupSlotItems is
        // not called and costs keep their defaults.
        if (Singleton<GameContext>.Instance.Config.isInitialized)
        {
            SetupConfigs();
        }
        UpdateButtonStates();

        // The golden balance stays at 0 until fetched, and the request is made only when the
        // player is initialized.
        if (Singleton<GameContext>.Instance.Player.IsInitialized())
        {
            Singleton<GameContext>.Instance.Network.GetGoldenChips();
        }

        if (Singleton<GameContext>.Instance.Config.isInitialized)
        {
            // Shows the configured free green chip amount with a leading plus sign.
            transform.FindDeepChild("Balance Info/Free Reward").GetComponent<Text>().text =
                string.Format("+{0}", Singleton<GameContext>.Instance.Config.GetCustom("slots_free_green_chips_amount"));
        }
    }

    void Update()
    {
        // The spin timer runs only while controls are disabled, which also covers the win
        // animation phase.
        if (!isButtonEnabled)
        {
            spinTime += Time.deltaTime;

            // Timeout fires when there is no response after maxSpinTime and the reels are not
            // already stopping. A late response is then ignored, because OnSpinResponse returns
            // while stoppingReelIndex is not -1 or after OnStopped clears isSpinning.
            if (stoppingReelIndex == -1 && spinTime >= maxSpinTime && !hasReceivedResponse)
            {
                // Prompt a timeout
                transform.Find("TimeoutPopup").gameObject.SetActive(true);

                // Give green chips
                if (type == SlotsType.Regular)
                {
                    // Refunds the regular charge taken in OnSpin, e.g. 3 lines × lineCost 10 ×
                    // multiplier 2 = 60 green chips added back.
                    int multiplier = betAmounts[activeBet] / betAmounts[0];
                    OnGetBlueChips(numLines * lineCost * multiplier);
                }

                if (type == SlotsType.Golden)
                {
                    // OnGetGoldenChips takes the new balance, not a delta, so the refund is added
                    // to the current goldenChips here.
                    int multiplier = goldenBetAmounts[goldenActiveBet] / goldenBetAmounts[0];
                    OnGetGoldenChips(goldenChips + goldenLineCost * numLines * multiplier);
                }

                StopReels();
            }
        }

        // Stopping phase: it waits for minSpinTime, then stops one reel each time stopDelay runs
        // out.
        if (stoppingReelIndex >= 0 && spinTime >= minSpinTime)
        {
            stopDelay -= Time.deltaTime;
            if (stopDelay <= 0)
            {
                if (stoppingReelIndex < slotReels.Length)
                {
                    // Each reel gets the stop item from all three rows at its own index. The
                    // returned delay spaces out the next stop.
                    stopDelay = slotReels[stoppingReelIndex].Stop(reelStopItems[0][stoppingReelIndex], reelStopItems[1][stoppingReelIndex], reelStopItems[2][stoppingReelIndex]);
                }

                // The index passes slotReels.Length one extra time so that OnStopped waits for the
                // last reel's delay. With 5 reels, Stop runs at indexes 0 to 4, index 5 only
                // waits, and reaching 6 ends the phase.
                if (++stoppingReelIndex > slotReels.Length)
                {
                    stoppingReelIndex = -1;
                    OnStopped();
                }
            }
        }

        // The countdown is read every frame, but labels change only when its value changes.
        int greenChipsResetCountdown = GetComponentInParent<FreeGreenChipsTracker>().GetTimeUntilNextFreeGreenChips();
        if (greenChipsResetCountdown != lastGreenChipsResetCountdown)
        {
            lastGreenChipsResetCountdown = greenChipsResetCountdown;
            resetTimeLabel.GetComponent<Text>().text = "in {0}".T("SLOTS_COUNTDOWN", MiscUtils.UnixTimeStampToDateTime(greenChipsResetCountdown).ToLongTimeString());

            // The balance animation is checked only when the countdown value changes. It counts
            // from the last shown total up or down to the player's current one.
            if (lastGreenChips != Singleton<GameContext>.Instance.Player.greenChips)
            {
                TextIncrementer ti = greenChipsAmountLabel.GetComponent<TextIncrementer>();
                ti.SetCurrentValue(lastGreenChips);
                int newGreenChips = Singleton<GameContext>.Instance.Player.greenChips;
                if (lastGreenChips < newGreenChips)
                {
                    ti.AddValue(greenChipsAmountLabel.GetComponent<Text>(), newGreenChips, 0.5f, "+0");
                }
                else
                {
                    ti.SubtractValue(greenChipsAmountLabel.GetComponent<Text>(), newGreenChips, 0.5f, "0");
                }

                lastGreenChips = Singleton<GameContext>.Instance.Player.greenChips;
            }
        }

        // Same change-only pattern for the double-reward countdown. It also toggles the
        // next-double-spin label and refreshes menu notifications when a double reward is ready
        // and its notification is not yet active.
        int timeToDoubleReward = GetTimeToDoubleReward();
        if (lastDoubleRewardTime != timeToDoubleReward)
        {
            lastDoubleRewardTime = timeToDoubleReward;
            doubleRewardTimeLabel.text = "in {0}".T("SLOTS_DOUBLE_REWARD_COUNTDOWN", MiscUtils.UnixTimeStampToDateTime(timeToDoubleReward).ToLongTimeString());

            bool hasAvailableDoubleReward = IsDoubleRewardAvailable();
            SetNextDoubleSpinRewardLabelActive(hasAvailableDoubleReward);

            if (hasAvailableDoubleReward)
            {
                MenuButtons menuButtons = Singleton<GameContext>.Instance.ui.GetMenuButtons();
                if (!menuButtons.Isx2SlotsRewardNotifActive())
                {
                    menuButtons.UpdateNotifications();
                }
            }
        }
    }

    /// <summary>
    /// Must run once config is initialized. int.Parse throws if a line cost value is not an integer
    /// string, while the interval falls back to 86400.
    /// </summary>
    public void SetupConfigs()
    {
        SetupSlotItems();

        lineCost = int.Parse(Singleton<GameContext>.Instance.Config.GetCustom("slots_line_cost"));
        goldenLineCost = int.Parse(Singleton<GameContext>.Instance.Config.GetCustom("golden_slots_line_cost"));
        doubleRewardInterval = Singleton<GameContext>.Instance.Config.GetCustomInt(
            "slots_double_reward_interval", 86400);

        // Replaces any inspector-assigned bank with a fresh one.
        greenChipsBank = new GreenChipsBank();
    }

    /// <summary>
    /// Starts a spin. If a previous spin's rewards are still animating, it skips that animation
    /// first.
    /// </summary>
    public void OnSpin()
    {
        // While controls are disabled, either the reels still turn and the press is ignored, or
        // rewards are showing. In that case the popup is closed or the animation rushed, and the
        // new spin goes ahead unless safes are queued.
        if (!isButtonEnabled)
        {
            if (isSpinning)
            {
                // Can only spin when it's done rolling
                return;
            }

            if (rewardPopup.activeSelf)
            {
                rewardPopup.GetComponent<RewardPopup>().OnClose();
            }
            else
            {
                // Auto-rush
                GetComponent<SlotsWinAnimation>().Rush();
            }


            if (GetComponent<SlotsRewardProvider5Reels>().hasQueuedSafes)
            {
                // Don't spin again if there are queued safes
                // They will not show unless the player closes the rush meter popup
                return;
            }
        }

        // Regular cost is numLines × lineCost × multiplier, e.g. 5 lines × 10 × (50 / 10 = 5) =
        // 250 green chips. The multiplier is computed in both modes for this check.
        int multiplier = betAmounts[activeBet] / betAmounts[0];

        if (type == SlotsType.Regular && !Singleton<GameContext>.Instance.Player.HaveGreenChips(numLines * lineCost * multiplier))
        {
            // Can't spin
            notEnoughChipsPopup.SetActive(true);
            return;
        }

        // Golden cost uses goldenLineCost and the golden multiplier, checked against the local
        // goldenChips value.
        int goldenMultiplier = goldenBetAmounts[goldenActiveBet] / goldenBetAmounts[0];
        if (type == SlotsType.Golden && goldenChips < numLines * goldenLineCost * goldenMultiplier)
        {
            // Can't spin
            notEnoughGoldenChips.SetActive(true);
            return;
        }

        // Hides the shown pay lines while the reels spin.
        for (int i = 0;i < numLines;i ++)
        {
            slotLines[i].Hide();
        }

        for (int i = 0;i < slotReels.Length;i ++)
        {
            slotReels[i].Spin();
        }

        if (slotAudioSource && AudioManager.Instance.soundsEnabled)
        {
            slotAudioSource.Play();
        }

        spinNowAdditiveAnimator.Play("button_normal");
        if (type == SlotsType.Regular)
        {
            // Only regular spins are charged here; golden chips are deducted locally after the
            // request below.
            Singleton<GameContext>.Instance.Player.PayGreenChips(numLines * lineCost * multiplier);
            Singleton<GameContext>.Instance.Player.infoStats.num5SlotSpentChips += numLines * lineCost * multiplier;
        }

        Singleton<GameContext>.Instance.ui.SetDirty();
        totalNumSpins++;

        // XP and cash are granted on every spin, won or not, scaled by the active mode's
        // multiplier.
        GiveSpinReward(numLines, type == SlotsType.Regular ? multiplier : goldenMultiplier);

        // Resets the timer Update uses for both the minimum spin time and the timeout.
        spinTime = 0f;

        // isSpinning must be true when OnSpinResponse runs, or the reply is dropped. Disabling
        // controls also starts the spin timer in Update.
        SetButtonsEnabled(false);
        isSpinning = true;
        hasReceivedResponse = false;
        if (type == SlotsType.Regular)
        {
            Singleton<GameContext>.Instance.Network.SpinSlots5Reel(numLines, multiplier);
        }
        else
        {
            Singleton<GameContext>.Instance.Network.SpinGoldenSlots(numLines, goldenMultiplier);
            // Local deduction, so the balance drops at once. A rejected spin refetches the
            // balance, and a normal response replaces it with the server's gchips value.
            OnGetGoldenChips(goldenChips - goldenLineCost * numLines * goldenMultiplier);
            cashOutText.SetActive(false);
        }
        PlayWheelSound();
        HapticFeedback.instance.Execute(HapticFeedbackMode.STRONG_BUMP);

        // false switches the spin, switch and redeem buttons to their faded HSV look.
        ToggleButtonsDisabled(false);
        buttonLights.GetComponent<Animator>().SetTrigger("Idle");

        Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Slots, "Lines", "5reel", numLines);

        if (type == SlotsType.Golden)
        {
            lights.GetComponent<Animator>().SetTrigger("On");
        }
    }

    /// <summary>
    /// Handles the server result. A rejection gets a refund and stops the reels; otherwise it
    /// builds the rewards list, loads stop items, updates jackpot and golden balance, and starts
    /// stopping the reels.
    /// </summary>
    public void OnSpinResponse(JSONObject data)
    {
        // Besides the stopping case, this also drops responses after OnStopped has cleared
        // isSpinning, such as one arriving after a timeout.
        if (stoppingReelIndex != -1 || !isSpinning)
        {
            // Already stopping
            return;
        }

        if (isTutorialSpin)
        {
            int jackpot = (int)data.GetField("current_jp").n;
            // Fixed tutorial outcome; only current_jp is carried over from the real response.
            data = new JSONObject("{\"wheels\":[[6,2,2,5,4],[3,6,1,3,3],[6,0,2,5,1]],\"won\":true,\"jp\":false,\"wins\":[{\"line\":1,\"symbolid\":3,\"entries\":3,\"won\":{\"rchips\":2}}],\"current_jp\":" + jackpot + ",\"multiplier\":2}");
        }

        // Set before either return path below, so the timeout cannot fire for this spin.
        hasReceivedResponse = true;

        // Emptied first so that a rejected spin carries no rewards.
        rewards.Clear();

        // On a rejected spin, the reels stop on the old positions and the golden balance is
        // fetched again to undo the local deduction. Green chips charged for this spin are
        // refunded as on a timeout.
        if (data.HasField("reject"))
        {
            if (type == SlotsType.Regular)
            {
                // The refund uses the current activeBet, which cannot change mid-spin because the
                // bet controls are disabled.
                OnGetBlueChips(numLines * lineCost * (betAmounts[activeBet] / betAmounts[0]));
            }
            int reject = 0;
            data.GetField(ref reject, "reject");
            string reason = string.Empty;
            data.GetField(ref reason, "reason");
            // Only this exact reason text selects the golden chips popup; any other reason shows
            // the generic rejection popup.
            if (reason == "You haven't golden chips")
            {
                notEnoughGoldenChips.SetActive(true);
            }
            else
            {
                spinRejectionPopup.SetActive(true);
            }
            Singleton<GameContext>.Instance.Network.GetGoldenChips();

            StopReels();
            return;
        }

        // Check if won
        bool won = data.HasField("won") && data.GetField("won").b;

        // When available, the double reward is spent on any accepted response, win or not, and
        // doubles every reward of this spin.
        bool consumeReward = IsDoubleRewardAvailable();
        if (consumeReward)
        {
            ConsumeDoubleReward();
        }

        int goldenChipsWon = 0;
        if (won)
        {
            // The win multiplier comes from the response, not from the local bet.
            int multiplier = (int)data.GetField("multiplier").n;

            // Get the won list
            JSONObject wins = data.GetField("wins");
            if (wins)
            {
                foreach (JSONObject w in wins.list)
                {
                    int line = (int)w.GetField("line").n;
                    int symbolId = (int)w.GetField("symbolid").n;

                    JSONObject wonData = w.GetField("won");
                    // Each key of a win's won object becomes its own LineReward, so one line can
                    // yield several reward types.
                    foreach (var d in wonData.ToDictionary())
                    {
                        LineReward reward = new LineReward(line, symbolId, d.Key, (int)wonData.GetField(d.Key).n, multiplier);

                        if (consumeReward)
                        {
                            reward.DoubleRewards();
                        }

                        if (reward.IsCardReward())
                        {
                            reward.GenerateCards();
                        }
                        else if (reward.IsGoldenChipsReward())
                        {
                            // Golden chip winnings are summed so the balance update below can
                            // leave them out.
                            goldenChipsWon += reward.GetTotalAmount();
                        }

                        rewards.Add(reward);
                    }
                }
            }
        }

        // Replaces the canned or previous stop items. The outer wheels lists fill reelStopItems by
        // index, so the response may have at most three, each with an entry for every reel.
        for (int i = 0;i < reelStopItems.Length;i ++)
        {
            reelStopItems[i].Clear();
        }

        List<JSONObject> symbols = data.GetField("wheels").list;
        for (int reel = 0;reel < symbols.Count;reel ++)
        {
            List<JSONObject> symbolsInReel = symbols[reel].list;
            for (int i = 0;i < symbolsInReel.Count;i ++)
            {
                reelStopItems[reel].Add((int)symbolsInReel[i].n);
            }
        }

        // current_jp is required; UpdateJackpot animates only when the value differs.
        int jackpotAmount = (int)data.GetField("current_jp").n;
        UpdateJackpot(jackpotAmount);

        if (data.HasField("gchips"))
        {
            // gchips is taken as the balance after the spin. Subtracting this spin's golden
            // winnings, e.g. 500 - 40 = 460, keeps them out of the shown balance for now.
            OnGetGoldenChips((int)data.GetField("gchips").n - goldenChipsWon);
        }

        // Stopping still waits for minSpinTime in Update.
        StopReels();

        // Force a save, just in case we crash before spin result animation finishes
        Singleton<GameContext>.Instance.Player.SaveState();
    }

    /// <summary>
    /// Sets, rather than adds to, the golden balance; the balance animator is enabled only when the
    /// value increases.
    /// </summary>
    public void OnGetGoldenChips(int chips)
    {
        if (goldenChips < chips)
        {
            goldenBalance.GetComponent<Animator>().enabled = true;
        }

        goldenChips = chips;
        goldenBalance.transform.Find("Amount").GetComponent<Text>().text = chips.ToString();
    }

    /// <summary>
    /// Adds the given number of green chips to the player.
    /// </summary>
    public void OnGetBlueChips(int chips)
    {
        Singleton<GameContext>.Instance.Player.AddGreenChips(chips);
    }

    /// <summary>
    /// Only arms the stopping phase; Update performs the actual stops.
    /// </summary>
    public void StopReels()
    {
        stoppingReelIndex = 0;
    }

    /// <summary>
    /// Toggles between regular and golden mode, only while controls are enabled. It saves the reel
    /// positions of the mode being left, swaps artwork and balance widgets, then rebuilds the reels
    /// from the new mode's config.
    /// </summary>
    public void SwitchType()
    {
        if (!isButtonEnabled)
        {
            return;
        }
        Spritesheet spritesheet = new Spritesheet(Spritesheet.Name.Slots);
        Sprite topSprite;
        Sprite middleSprite;
        Sprite baseSprite;
        Sprite frameSprite;

        if (type == SlotsType.Regular)
        {
            // Created on first use at the reel count, then overwritten on each switch.
            if (regularItems == null)
            {
                regularItems = new int[slotReels.Length];
            }
            for (int i = 0; i < slotReels.Length; i++)
            {
                regularItems[i] = slotReels[i].targetItem;
            }

            topSprite = spritesheet.GetSprite("slot_machine_gold_top");
            middleSprite = spritesheet.GetSprite("slot_machine_gold_middle");
            baseSprite = spritesheet.GetSprite("slot_machine_gold_base");
            frameSprite = spritesheet.GetSprite("slots_frame_gold");
            // Golden middle art is drawn Simple; regular middle art is drawn Sliced.
            machineMiddleL.type = Image.Type.Simple;
            machineMiddleR.type = Image.Type.Simple;

            type = SlotsType.Golden;
        }
        else
        {
            if (goldenItems == null)
            {
                goldenItems = new int[slotReels.Length];
            }
            for (int i = 0; i < slotReels.Length; i++)
            {
                goldenItems[i] = slotReels[i].targetItem;
            }

            topSprite = spritesheet.GetSprite("slot_machine_regular_top");
            middleSprite = spritesheet.GetSprite("slot_machine_regular_middle");
            baseSprite = spritesheet.GetSprite("slot_machine_regular_base");
            frameSprite = spritesheet.GetSprite("slots_frame");
            machineMiddleL.type = Image.Type.Sliced;
            machineMiddleR.type = Image.Type.Sliced;

            type = SlotsType.Regular;
        }

        machineTopL.sprite = topSprite;
        machineTopR.sprite = topSprite;
        machineMiddleL.sprite = middleSprite;
        machineMiddleR.sprite = middleSprite;
        machineBaseL.sprite = baseSprite;
        machineBaseR.sprite = baseSprite;
        frame.sprite = frameSprite;

        regularBalance.SetActive(type == SlotsType.Regular);
        goldenBalance.SetActive(type == SlotsType.Golden);
        greenChipsButton.SetActive(type == SlotsType.Regular);
        goldenChipsButton.SetActive(type == SlotsType.Golden);
        // The more-chips button shows the other currency's icon and text: the golden icon in
        // regular mode and the green one in golden mode.
        greenChipsButtonIcon.SetActive(type == SlotsType.Golden);
        goldenChipsButtonIcon.SetActive(type == SlotsType.Regular);
        greenChipsText.SetActive(type == SlotsType.Golden);
        goldChipsText.SetActive(type == SlotsType.Regular);

        totalBetGreenIcon.SetActive(type == SlotsType.Regular);
        totalBetGoldenIcon.SetActive(type == SlotsType.Golden);

        // Regular mode plays the redeem exit animation. Golden mode resets the button and restarts
        // the redeem animator by deactivating and reactivating its object.
        if (type == SlotsType.Regular)
        {
            redeemAnimator.SetTrigger("Disappear");
        }
        else
        {
            redeemButton.SetActive(true);
            redeemButton.transform.localScale = Vector3.one;

            redeemAnimator.gameObject.SetActive(false);
            redeemAnimator.gameObject.SetActive(true);
        }

        // Rebuilds in order: reels from config with any saved positions, then buttons and labels
        // for the new mode's bet index.
        GetComponent<WinSummary>().Clear();
        SetupSlotItems();
        UpdateButtonStates();
        UpdateLabels();
    }

    public void OnGetMoreGoldenChipsButton()
    {
        transform.Find("WatchVideoPopup").gameObject.SetActive(true);
    }

    public void ShowVideoForGoldenChips()
    {
    }

    public void IncreaseLinesNumber()
    {
        if (!isButtonEnabled)
        {
            return;
        }

        // Adds the next line: earlier lines go transparent and the new one opaque. Going from 3 to
        // 4 lines, for example, makes index 3 opaque. The count is saved to PlayerPrefs.
        if (numLines < slotLines.Length && slotLines.Length > 0)
        {
            for (int i = 0;i < numLines;i ++)
            {
                slotLines[i].Show();
                slotLines[i].SetTransparent(true);
            }

            slotLines[numLines].Show();
            slotLines[numLines].SetTransparent(false);

            numLines ++;

            UpdateLabels();
            UpdateButtonStates();

            PlayerPrefs.SetInt("slots_num_lines", numLines);
        }
    }

    public void DecreaseLinesNumber()
    {
        if (!isButtonEnabled)
        {
            return;
        }

        // Keeps at least one line. It hides the top line and makes the new top opaque; going from
        // 4 to 3 hides index 3 and makes index 2 opaque.
        if (numLines - 1 > 0 && slotLines.Length > 0)
        {
            slotLines[numLines - 1].Hide();
            numLines --;

            slotLines[numLines - 1].SetTransparent(false);
            for (int i = 0;i < numLines - 1; i ++)
            {
                slotLines[i].Show();
                slotLines[i].SetTransparent(true);
            }

            UpdateLabels();
            UpdateButtonStates();

            PlayerPrefs.SetInt("slots_num_lines", numLines);
        }
    }

    public void IncreaseBetAmount()
    {
        if (!isButtonEnabled)
        {
            return;
        }

        // Wraps to the first bet past the end. UpdateButtonStates disables the plus button at the
        // last bet, so wrapping is reached only by direct calls.
        if (type == SlotsType.Regular)
        {
            activeBet ++;
            if (activeBet >= betAmounts.Length)
            {
                activeBet = 0;
            }
        }
        else
        {
            goldenActiveBet ++;
            if (goldenActiveBet >= goldenBetAmounts.Length)
            {
                goldenActiveBet = 0;
            }
        }

        // Stores the regular index even in golden mode.
        PlayerPrefs.SetInt("slots_num_bets", activeBet);
        UpdateLabels();
        UpdateButtonStates();
    }

    public void DecreaseBetAmount()
    {
        if (!isButtonEnabled)
        {
            return;
        }

        // Wraps to the last bet below zero.
        if (type == SlotsType.Regular)
        {
            activeBet --;
            if (activeBet < 0)
            {
                activeBet = betAmounts.Length - 1;
            }
        }
        else
        {
            goldenActiveBet --;
            if (goldenActiveBet < 0)
            {
                goldenActiveBet = goldenBetAmounts.Length - 1;
            }
        }

        PlayerPrefs.SetInt("slots_num_bets", activeBet);
        UpdateLabels();
        UpdateButtonStates();
    }

    public void SetMaxBet()
    {
        if (!isButtonEnabled)
        {
            return;
        }

        // Selects every line and the highest bet of the current mode; it needs at least one line
        // in slotLines.
        numLines = slotLines.Length;
        for (int i = 0; i < numLines; i++)
        {
            slotLines[i].Show();
            slotLines[i].SetTransparent(true);
        }
        slotLines[numLines - 1].SetTransparent(false);

        if (type == SlotsType.Regular)
        {
            activeBet = betAmounts.Length - 1;
        }
        else
        {
            goldenActiveBet = goldenBetAmounts.Length - 1;
        }

        PlayerPrefs.SetInt("slots_num_lines", numLines);
        PlayerPrefs.SetInt("slots_num_bets", activeBet);
        UpdateLabels();
        UpdateButtonStates();
    }

    /// <summary>
    /// Returns the bet value, not its index, for the current mode.
    /// </summary>
    public int GetActiveBet()
    {
        if (type == SlotsType.Regular)
        {
            return betAmounts[activeBet];
        }
        else
        {
            return goldenBetAmounts[goldenActiveBet];
        }
    }

    /// <summary>
    /// For each reward it plays the win lights, the payoff sound and the button hue cycling, and
    /// always returns true.
    /// </summary>
    public bool OnStartRewardAnimation(LineReward reward)
    {
        // Trigger light animation
        lights.GetComponent<Animator>().SetTrigger("Win");
        AudioManager.Instance.PlaySound(AudioManager.SoundClip.SlotsPayoff);
        ToggleButtonShifting(true);
        return true;
    }

    /// <summary>
    /// During a rush, rewards go to WinSummary instead of playing particles. The popup is given the
    /// reward, and the result of SlotsRewardProvider.GiveReward is returned to SlotsWinAnimation.
    /// </summary>
    public bool OnRewardAnimationShown(LineReward reward)
    {
        SlotsRewardProvider5Reels rewardProvider = GetComponent<SlotsRewardProvider5Reels>();
        if (rewardProvider.isRushing)
        {
            GetComponent<WinSummary>().AddReward(reward);
        }
        else
        {
            GetComponent<SlotsWinParticles>().Play(reward.rewardType);
        }

        rewardPopup.GetComponent<RewardPopup>().reward = reward;
        return GetComponent<SlotsRewardProvider>().GiveReward(
            reward.rewardType, reward.GetTotalAmount(), reward);
    }

    /// <summary>
    /// Ends the spin cycle after rewards: it re-enables controls and stops hue cycling. It then
    /// runs the rush summary and queued safes, or the bonus step when not rushing.
    /// </summary>
    public void OnRewardsAnimationFinished()
    {
        SetButtonsEnabled(true);
        ToggleButtonShifting(false);

        SlotsRewardProvider5Reels rewardProvider = GetComponent<SlotsRewardProvider5Reels>();
        if (rewardProvider.isRushing)
        {
            GetComponent<WinSummary>().LaunchRushAnimation();
            rewardProvider.ProcessSafesQueue();
        }
        else
        {
            GetComponent<WinSummary>().LaunchGodfatherBonus();
        }

        lights.GetComponent<Animator>().SetTrigger("Idle");
        buttonLights.GetComponent<Animator>().SetTrigger("Roll");
        spinNowAdditiveAnimator.Play("button_highlight");
    }


    /// <summary>
    /// Called by Update after the last reel's stop delay.
    /// </summary>
    void OnStopped()
    {
        if (slotAudioSource)
        {
            slotAudioSource.Stop();
        }

        GetComponent<WinSummary>().Clear();

        Singleton<ViceSocial>.Instance.RecordSpin();
        Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.SlotsSpin, new CountProgressValue(1));


        // With rewards, controls stay disabled until OnRewardsAnimationFinished. Clearing after
        // Launch means the next response starts from an empty list.
        if (rewards.Count > 0)
        {
            // Launch reward meter and show popup
            GetComponent<SlotsWinAnimation>().Launch(rewards);
            rewards.Clear();
        }
        else
        {
            // No win, so controls are re-enabled at once.
            SetButtonsEnabled(true);
            spinNowAdditiveAnimator.Play("button_highlight");
            buttonLights.GetComponent<Animator>().SetTrigger("Roll");
            ToggleButtonsDisabled(true);
            lights.GetComponent<Animator>().SetTrigger("Idle");
        }

        // Cleared here so that OnSpin treats presses during the win animation as skip requests
        // instead of ignoring them.
        isSpinning = false;
    }

    /// <summary>
    /// Reads five JSON arrays of symbol ids for the current mode. Each reel is initialized with its
    /// array and, if this mode was left earlier, with its saved position.
    /// </summary>
    void SetupSlotItems()
    {
        string[] items = null;
        if (type == SlotsType.Regular)
        {
            items = new string[] {
                Singleton<GameContext>.Instance.Config.GetCustom("slots_wheel1"),
                Singleton<GameContext>.Instance.Config.GetCustom("slots_wheel2"),
                Singleton<GameContext>.Instance.Config.GetCustom("slots_wheel3"),
                Singleton<GameContext>.Instance.Config.GetCustom("slots_wheel4"),
                Singleton<GameContext>.Instance.Config.GetCustom("slots_wheel5") };
        }
        else
        {
            items = new string[] {
                Singleton<GameContext>.Instance.Config.GetCustom("golden_slots_wheel1"),
                Singleton<GameContext>.Instance.Config.GetCustom("golden_slots_wheel2"),
                Singleton<GameContext>.Instance.Config.GetCustom("golden_slots_wheel3"),
                Singleton<GameContext>.Instance.Config.GetCustom("golden_slots_wheel4"),
                Singleton<GameContext>.Instance.Config.GetCustom("golden_slots_wheel5") };
        }

        // The reel count is fixed at five here, so slotReels.Length must not exceed it.
        slotItems = new int[5][];   // 5 reels

        for (int i = 0; i < 5; i++)
        {
            // Each config string must be a JSON array of numbers, e.g. [1,4,2] becomes {1, 4, 2}.
            JSONObject data = new JSONObject(items[i]);

            slotItems[i] = new int[data.list.Count];

            for (int j = 0; j < data.list.Count; j++)
            {
                slotItems[i][j] = (int)data.list[j].n;
            }
        }

        // null until SwitchType first leaves this mode, in which case reels use Init without a
        // start item.
        int[] savedItems = type == SlotsType.Regular ? regularItems : goldenItems;

        for (int i = 0; i < slotReels.Length; i++)
        {
            if (savedItems != null)
            {
                slotReels[i].Init(slotItems[i], type == SlotsType.Golden, savedItems[i]);
            }
            else
            {
                slotReels[i].Init(slotItems[i], type == SlotsType.Golden);
            }
        }

    }

    /// <summary>
    /// Counts the label from lastJackpot to the new value and writes the value to both paytables.
    /// </summary>
    public void UpdateJackpot(int jackpot)
    {
        if (jackpot != lastJackpot)
        {
            TextIncrementer ti = jackpotAmountLabel.GetComponent<TextIncrementer>();
            ti.SetCurrentValue(lastJackpot);
            ti.AddValue(jackpotAmountLabel.GetComponent<Text>(), jackpot, 0.5f, null);

            Transform paytable = transform.FindDeepChild("Paytable");
            paytable.FindDeepChild("RegularPaper").FindDeepChild("JackpotAmount").GetComponent<Text>().text = jackpot.ToString();
            paytable.FindDeepChild("GoldenPaper").FindDeepChild("JackpotAmount").GetComponent<Text>().text = jackpot.ToString();

            lastJackpot = jackpot;
        }
    }

    /// <summary>
    /// The total bet shown is bet value × lines, e.g. 20 × 5 = 100.
    /// </summary>
    void UpdateLabels()
    {
        linesNumberLabel.GetComponent<Text>().text = numLines.ToString();

        Text text = totalBet.GetComponentInChildren<Text>();
        if (type == SlotsType.Regular)
        {
            betAmountLabel.GetComponent<Text>().text = betAmounts[activeBet].ToString();
            text.text = (betAmounts[activeBet] * numLines).ToString();
        }
        else
        {
            betAmountLabel.GetComponent<Text>().text = goldenBetAmounts[goldenActiveBet].ToString();
            text.text = (goldenBetAmounts[goldenActiveBet] * numLines).ToString();
        }
    }

    /// <summary>
    /// Disables minus at the first bet or at one line, and plus at the last bet or at all lines.
    /// Resetting the opposite trigger first keeps a stale trigger from playing after the new one.
    /// </summary>
    void UpdateButtonStates()
    {
        // Bet buttons
        if ((type == SlotsType.Regular && activeBet == 0) || type == SlotsType.Golden && goldenActiveBet == 0)
        {
            betMinus.interactable = false;

            betMinus.GetComponent<Animator>().ResetTrigger("Normal");
            betMinus.GetComponent<Animator>().SetTrigger("Disabled");
        }
        else
        {
            betMinus.interactable = true;

            betMinus.GetComponent<Animator>().ResetTrigger("Disabled");
            betMinus.GetComponent<Animator>().SetTrigger("Normal");
        }

        if ((type == SlotsType.Regular && activeBet == betAmounts.Length - 1) || type == SlotsType.Golden && goldenActiveBet == goldenBetAmounts.Length - 1)
        {
            betPlus.interactable = false;

            betPlus.GetComponent<Animator>().ResetTrigger("Normal");
            betPlus.GetComponent<Animator>().SetTrigger("Disabled");
        }
        else
        {
            betPlus.interactable = true;

            betPlus.GetComponent<Animator>().ResetTrigger("Disabled");
            betPlus.GetComponent<Animator>().SetTrigger("Normal");
        }

        // Line buttons
        if (numLines == 1)
        {
            lineMinus.interactable = false;

            lineMinus.GetComponent<Animator>().ResetTrigger("Normal");
            lineMinus.GetComponent<Animator>().SetTrigger("Disabled");
        }
        else
        {
            lineMinus.interactable = true;

            lineMinus.GetComponent<Animator>().ResetTrigger("Disabled");
            lineMinus.GetComponent<Animator>().SetTrigger("Normal");
        }

        if (numLines == slotLines.Length)
        {
            linePlus.interactable = false;

            linePlus.GetComponent<Animator>().ResetTrigger("Normal");
            linePlus.GetComponent<Animator>().SetTrigger("Disabled");
        }
        else
        {
            linePlus.interactable = true;

            linePlus.GetComponent<Animator>().ResetTrigger("Disabled");
            linePlus.GetComponent<Animator>().SetTrigger("Normal");
        }
    }

    /// <summary>
    /// XP is level × lines × multiplier and cash is four times that. For example, level 5, 3 lines
    /// and multiplier 2 give 30 XP and 120 cash.
    /// </summary>
    void GiveSpinReward(int numLines, int betMultiplier)
    {
        Player player = Singleton<GameContext>.Instance.Player;
        player.AddXp(player.level * numLines * betMultiplier);
        player.AddCash(player.level * 4 * numLines * betMultiplier);

        Singleton<GameContext>.Instance.ui.Refresh(UI.RefreshTypes.TopHud);
    }

    /// <summary>
    /// Sole writer of isButtonEnabled, which gates the controls and the spin timer in Update.
    /// </summary>
    void SetButtonsEnabled(bool isEnabled)
    {
        isButtonEnabled = isEnabled;
    }

    /// <summary>
    /// Plays one of the four slot machine clips, picked with Rand.Range(0, 4).
    /// </summary>
    public void PlayWheelSound()
    {
        AudioManager.SoundClip[] wheelSFXs = new AudioManager.SoundClip[]
        {
            AudioManager.SoundClip.WheelOfFortuneSlotMachine1,
            AudioManager.SoundClip.WheelOfFortuneSlotMachine2,
            AudioManager.SoundClip.WheelOfFortuneSlotMachine3,
            AudioManager.SoundClip.WheelOfFortuneSlotMachine4,
        };

        AudioManager.Instance.PlaySound(wheelSFXs[Rand.Range(0, 4)]);
    }

    /// <summary>
    /// Resets button colours to normal first, then turns hue cycling on for a win or off when it
    /// ends. The redeem effect is touched only while its button is active in the hierarchy.
    /// </summary>
    public void ToggleButtonShifting(bool active)
    {
        ToggleButtonsDisabled(true);
        spinNowButtonShift.CycleHue = active;
        spinNowButtonShift.gameObject.SetActive(active);
        switchButtonShift.CycleHue = active;
        switchButtonShift.gameObject.SetActive(active);

        if (redeemButton.activeInHierarchy)
        {
            redeemButtonShift.gameObject.SetActive(active);
            redeemButtonShift.CycleHue = active;
        }
    }

    /// <summary>
    /// true restores the normal HSV (0, 1, 1); false applies the faded look (0, 0.5, 1.5) used
    /// while spinning. Either way it also refreshes the more-chips glow.
    /// </summary>
    public void ToggleButtonsDisabled(bool active)
    {
        if (active)
        {
            spinNowButtonShift.SetHSV(0, 1, 1);
            switchButtonShift.SetHSV(0, 1, 1);
            if (redeemButton.activeInHierarchy)
            {
                redeemButtonShift.SetHSV(0, 1, 1);
            }
        }
        else
        {
            spinNowButtonShift.SetHSV(0, 0.5f, 1.5f);
            switchButtonShift.SetHSV(0, 0.5f, 1.5f);
            if (redeemButton.activeInHierarchy)
            {
                redeemButtonShift.SetHSV(0, 0.5f, 1.5f);
            }
        }

        UpdateMoreGreenChipsGlow();
    }

    public void UpdateMoreGreenChipsGlow()
    {
        // The glow shows when the player has fewer than 10 green chips.
        moreGreenChipsGlow.SetActive(Singleton<GameContext>.Instance.Player.greenChips < 10);
    }

    /// <summary>
    /// Remaining time is last timestamp + interval - now, clamped at 0, e.g. 1000 + 86400 - 50000 =
    /// 37400.
    /// </summary>
    public int GetTimeToDoubleReward()
    {
        return Math.Max(0, Singleton<GameContext>.Instance.Player.lastDoubleSlotsRewardTimestamp +
            doubleRewardInterval - Singleton<GameContext>.Instance.Time);
    }

    public bool IsDoubleRewardAvailable()
    {
        // A double reward is never available before the first-time flow is finished.
        if (!Singleton<FtueFlow>.Instance.IsFtueFinished()) { return false; }
        return GetTimeToDoubleReward() <= 0;
    }

    /// <summary>
    /// Restarts the interval from now and refreshes menu notifications.
    /// </summary>
    void ConsumeDoubleReward()
    {
        Singleton<GameContext>.Instance.Player.lastDoubleSlotsRewardTimestamp = Singleton<GameContext>.Instance.Time;
        Singleton<GameContext>.Instance.ui.GetMenuButtons().UpdateNotifications();
    }

    void SetNextDoubleSpinRewardLabelActive(bool active)
    {
        // WinSummary is cleared only when the label goes from hidden to shown.
        bool prevActive = nextDoubleSpinRewardLabel.activeSelf;

        nextDoubleSpinRewardLabel.SetActive(active);
        if (!prevActive)
        {
            if(active)
            {
                GetComponent<WinSummary>().Clear();
            }
        }
    }

    /// <summary>
    /// Machine mode. It selects the bet table, line cost, config keys and artwork.
    /// </summary>
    enum SlotsType
    {
        Regular,
        Golden
    }
}
