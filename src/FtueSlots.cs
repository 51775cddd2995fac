/*
 * Drives the slots tutorial: the player taps Slots, makes one tutorial spin, waits for the result,
 * sees a congrats dialog, visits the chip exchange screen and returns, then reads two closing
 * dialogs. Each popup's hid handler logs a timing event and opens the next popup, and one-shot
 * button listeners hide popups when the player presses the indicated control. FtueUpdate polls the
 * slot machine to end the wait step, using isWaitingForResult set by the Spin Now listener.
 * Closing End marks the Slots part complete, and Cleanup, which SkipFtueNow calls, detaches the
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FtueSlots : FtueUIController {

	MenuButtons menuButtons;

	enum PopupId {
		None = -1,
		GotoSlots = 0,
		Spin,
		WaitForResult,
		/// <summary>
		/// The ids jump from 2 to 7, so Congrats through End are 7, 8, 9, 10 and 11; they must
		/// match the ids GetPopupById resolves.
		/// </summary>
		Congrats = 7,
		GotoExchangeScreen,
		ExchangeScreen,
		FreeCasinoChips,
		End
	}

	/// <summary>
	/// Set by the Spin Now listener and cleared by FtueUpdate once the spin is done, so the wait
	/// popup is hidden only once.
	/// </summary>
	bool isWaitingForResult;
	Slots5Reels slots;
	GameObject timeoutPopup;

	protected override void Awake()
	{
        base.Awake ();

		this.menuButtons = GameObject.Find ("HudBottomLayout").GetComponent<MenuButtons>();

		FreeGreenChipsTracker chipsTracker = GameObject.FindObjectOfType<FreeGreenChipsTracker>();
		chipsTracker.enabled = false;

        this.SetScrollEnabled(false);

		GameObject slotsScreen = GameObject.Find ("SlotsBG/Slots");
		// Kept so OnBlockerClick can close the slots screen's timeout popup.
		timeoutPopup = slotsScreen.transform.Find ("TimeoutPopup").gameObject;
	}

	protected override void Start() {
        base.Start ();

        Button slotsButton = this.menuButtons.transform.Find ("SlotsButton").GetComponent<Button>();
        // This listener lives until the GotoSlots hid handler removes all listeners from the Slots
        // button.
        slotsButton.onClick.AddListener(() => {
			this.HidePopup((int)PopupId.GotoSlots);
		});

		slots = GameContext.Instance.ui.slots5Reels;

		GetPopupById( (int)PopupId.GotoSlots ).onFtuePopupShown += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Goto Slots Screen Shown", null, 0L);
		};
		GetPopupById( (int)PopupId.GotoSlots ).onFtuePopupHid += (popup) => {

			GameContext.Instance.GA.LogEventTiming ( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Goto Slots Screen Hidden", null, 0L);

			// Goto Slots Screen -> Spin the Slots
            this.menuButtons.snap.ChangePage((int)MenuButtons.MenuPages.Slots);

            // remove two lines because we don't have enough chips
		    for (int i = 0; i < 2; i++) {
			    slots.DecreaseLinesNumber();
		    }

            // ftueSlotsSpin1 is set when Spin Now is pressed, so a player who already spun goes
            // straight to Congrats and skips Spin and WaitForResult.
            if (!Singleton<FtueFlow>.Instance.ftueSlotsSpin1)
            {
                this.ShowPopup((int)PopupId.Spin);
            }
            else
            {
                this.ShowPopup((int)PopupId.Congrats);
            }

			// Prevent pressing slots a second time after press Ok
			slotsButton.onClick.RemoveAllListeners();
		};

		GetPopupById( (int)PopupId.Spin ).onFtuePopupShown += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Spin Slots Shown", null, 0L);
			slots.isTutorialSpin = true;

			var spinNowButton = slots.gameObject.transform.FindDeepChild ("Spin Now Btn").GetComponent <Button>();
			spinNowButton.onClick.AddListener (() => {
                // The flag is set on the press, before the result arrives, while SaveState is
                // called only after WaitForResult hides.
                Singleton<FtueFlow>.Instance.ftueSlotsSpin1 = true;
				this.HidePopup ((int)PopupId.Spin); 
				GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Spin Slots Hidden", null, 0L);

				// Prevent spin now to be pressed a second time
				spinNowButton.onClick.RemoveAllListeners();

				// Say player wait for slot to be spinned
				this.ShowPopup((int)PopupId.WaitForResult);
				// From here FtueUpdate polls slots.isSpinDone to end this step.
				isWaitingForResult = true;
			});
		};

		GetPopupById( (int)PopupId.WaitForResult ).onFtuePopupHid += (popup) => {
			slots.isTutorialSpin = false;

			// Save you already spinned once
			Singleton<GameContext>.Instance.Player.SaveState();

			// Congrats! You won! OK
			this.ShowPopup((int)PopupId.Congrats);
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Congrats Dialog Shown", null, 0L);
		};
		GetPopupById( (int)PopupId.Congrats ).onFtuePopupHid += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Congrats Dialog Closed", null, 0L);

			// Congrats -> Go to chips Screen
			this.ShowPopup((int)PopupId.GotoExchangeScreen);
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Goto Exchange Screen Shown", null, 0L);
			// The more-chips button gets a one-shot listener that hides this popup and opens
			// ExchangeScreen. It then wires the Return button to hide ExchangeScreen, which leads
			// into the FreeCasinoChips step.
			var moreCasinoChips = slots.gameObject.transform.FindDeepChild ("MoreGreenChips").GetComponent <Button>();
			moreCasinoChips.onClick.AddListener (() => {
				HidePopup((int)PopupId.GotoExchangeScreen);
				GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Goto Exchange Screen Hidden", null, 0L);
				// Prevent more chips button to be pressed a second time
				moreCasinoChips.onClick.RemoveAllListeners();
				// Go to chip exchange page -> exchange screen page
				this.ShowPopup((int)PopupId.ExchangeScreen);
				GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Exchange Screen Dialog Opened", null, 0L);
				var returnFromExchangeScreenBtn = slots.transform.FindDeepChild ("ReturnButton").GetComponent<Button>();
				returnFromExchangeScreenBtn.onClick.AddListener (() => {
					returnFromExchangeScreenBtn.onClick.RemoveAllListeners();
					HidePopup ((int)PopupId.ExchangeScreen);
				});
			});
		};
		GetPopupById( (int)PopupId.ExchangeScreen ).onFtuePopupHid += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Exchange Screen Dialog Closed", null, 0L);
			// Alert: Get Free Casino Chips Every Day
			this.ShowPopup((int)PopupId.FreeCasinoChips);
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Free Blue Chips Dialog Opened", null, 0L);
		};
		GetPopupById( (int)PopupId.FreeCasinoChips ).onFtuePopupHid += (popup) => {

			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Free Blue Chips Dialog Closed", null, 0L);
			this.ShowPopup((int)PopupId.End);
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Slots End Dialog Opened", null, 0L);
		};

		GetPopupById ((int)PopupId.End).onFtuePopupHid += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Slots End Dialog Closed", null, 0L);

			// End Slot ftue
			FreeGreenChipsTracker chipsTracker = GameObject.FindObjectOfType<FreeGreenChipsTracker>();
			// Undoes the Awake settings now that the tutorial is over.
			chipsTracker.enabled = true;
            this.SetScrollEnabled(true);

            // SkipFtueNow checks this part before registering notifications, and this handler
            // registers them itself.
            Singleton<FtueFlow>.Instance.CompletePart( FtueFlow.FtuePart.Slots );

			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Finished", null, 0L);

			// Finish ftue and go to battle screen
			MenuButtons menuButtons = GameObject.FindObjectOfType<MenuButtons> ();
			menuButtons.ChangePage ((int)MenuButtons.MenuPages.Battle);

			// Instead of play battle button
			var battleHighlight = GameContext.Instance.ui.transform.FindDeepChild ("Arena/Online/Highlight").gameObject;
			battleHighlight.SetActive (true);

			Singleton<NotificationCenter>.Instance.RegisterForNotifications();
		};
	}

	protected override void StartFtue() {
		GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Slots: Started", null, 0L);
		this.ShowPopup ((int)PopupId.GotoSlots);
	}

	protected override void FtueUpdate () {

		// The slots null check covers calls that come before Start assigns it.
		if (this.isWaitingForResult && slots != null && slots.isSpinDone) {
			Debug.Log ("Hide Popup For Waiting Result");
			// Hides whatever the base controller holds as activePopup rather than WaitForResult by
			// id. The WaitForResult hid handler then saves state and opens Congrats.
			this.HidePopup (this.activePopup);
			this.isWaitingForResult = false;
		}

	}

	/// <summary>
	/// Closes the timeout popup on the slots screen if it is showing; clicks while it is hidden do
	/// nothing.
	/// </summary>
	public void OnBlockerClick () {
		if (timeoutPopup.activeSelf) {
			timeoutPopup.SetActive (false);
		}
	}

    /// <summary>
    /// Strips listeners from the Spin Now, more-chips and Return buttons, which may still hold
    /// lambdas from this controller, and ends tutorial spin mode.
    /// </summary>
    protected override void Cleanup() {

        Button spinNowButton = slots.gameObject.transform.FindDeepChild("Spin Now Btn").GetComponent<Button>();
        spinNowButton.onClick.RemoveAllListeners();

        Button moreCasinoChips = slots.gameObject.transform.FindDeepChild("MoreGreenChips").GetComponent<Button>();
        moreCasinoChips.onClick.RemoveAllListeners();

        Button returnFromExchangeScreenBtn = slots.transform.FindDeepChild("ReturnButton").GetComponent<Button>();
        returnFromExchangeScreenBtn.onClick.RemoveAllListeners();

        slots.isTutorialSpin = false;
		FreeGreenChipsTracker chipsTracker = GameObject.FindObjectOfType<FreeGreenChipsTracker>();
		chipsTracker.enabled = true;

		// Only Congrats and End lose their handlers, so their hid handlers cannot open the
		// exchange step or complete the Slots part if those popups are disabled afterwards.
		GetPopupById ((int)PopupId.Congrats).ClearDelegates ();
		GetPopupById ((int)PopupId.End).ClearDelegates ();
	}

}
