/*
 * Runs the intro tutorial as a chain of popups. Each popup's hid handler logs a timing event and
 * opens the next one, going from Godfather to Goons to GotoMainScreen to GotoBattle1, and button
 * listeners hide popups when the player presses the control being pointed at. Awake disables the
 * free-chips tracker, locks menu scrolling and hooks the fake godfather into godfather refreshes.
 * Start seeds two fake goons and wires the handlers, and StartFtue opens GotoBattle1 directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.SceneManagement;

public class FtueIntro : FtueUIController {

	MenuButtons menuButtons;

	/// <summary>
	/// These values must match the ids GetPopupById resolves; Godfather is 0 and the rest follow as
	/// 1, 2 and 3.
	/// </summary>
	enum PopupId {
		None = -1,
		Godfather = 0,
		Goons,
		GotoMainScreen,
		GotoBattle1
	};

	protected override void Awake() {
        base.Awake ();

		this.menuButtons = GameObject.Find ("HudBottomLayout").GetComponent<MenuButtons> ();

		// Kill green chips popup
		FreeGreenChipsTracker chipsTracker = GameObject.FindObjectOfType<FreeGreenChipsTracker> ();
		// FindObjectOfType returns null when no tracker exists, so this line needs one in the
		// loaded scenes.
		chipsTracker.enabled = false;

		// The handler stays subscribed until OnDestroy removes it, so every godfather refresh
		// during the intro redraws the fake godfather.
		GameContext.Instance.ui.godfatherUI.onRefresh += this.AddFakeGodfather;

        this.SetScrollEnabled(false);
	}

	void OnDestroy() {
		// Without this the godfather UI's event would keep a delegate to this destroyed
		// controller.
		GameContext.Instance.ui.godfatherUI.onRefresh -= this.AddFakeGodfather;
	}

	protected override void Start() {

		GameContext.Instance.Player.gf.fakeGoonController.ClearFakeGoons ();
       GameContext.Instance.Player.gf.fakeGoonController.AddFakeGoon("Franky", "card_franky", 1, 0);
       GameContext.Instance.Player.gf.fakeGoonController.AddFakeGoon("Tony", "card_tony", 1, 0);

        base.Start ();

		this.GetPopupById ((int)PopupId.Godfather).onFtuePopupShown += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Godfather Dialog Opened", null, 0L);
        };
		this.GetPopupById ((int)PopupId.Godfather).onFtuePopupHid += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Godfather Dialog Closed", null, 0L);

			// Godfather -> Goons
			this.ShowPopup ((int)PopupId.Goons);
		};

		this.GetPopupById ((int)PopupId.Goons).onFtuePopupShown += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Goons Dialog Opened", null, 0L);
        };
		this.GetPopupById ((int)PopupId.Goons).onFtuePopupHid += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Goons Dialog Closed", null, 0L);

			// Goons -> Go to main screen
			this.ShowPopup ((int)PopupId.GotoMainScreen);

			// The listener stays on the bottom Battle button until GotoMainScreen hides, and a press
			// hides GotoMainScreen and so moves the tutorial on.
			this.menuButtons.transform.Find ("BattleButton").GetComponent<Button> ().onClick.AddListener (() => {
				this.HidePopup((int)PopupId.GotoMainScreen);
			});
		};

		this.GetPopupById ((int)PopupId.GotoMainScreen).onFtuePopupShown += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Goto Battle Screen Shown", null, 0L);
		};
		this.GetPopupById ((int)PopupId.GotoMainScreen).onFtuePopupHid += (popup) => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Goto Battle Screen Hidden", null, 0L);
			// Clears every listener on the bottom Battle button, including the one added when
			// Goons hid, so later presses no longer affect the tutorial.
			this.menuButtons.transform.Find ("BattleButton").GetComponent<Button> ().onClick.RemoveAllListeners ();
			// Hide -> Go to 1st Battle

			this.menuButtons.snap.ChangePage( (int)MenuButtons.MenuPages.Battle );

			this.ShowPopup ((int)PopupId.GotoBattle1);
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Goto 1st Battle Shown", null, 0L);
			var battleBtn = GameObject.Find ("Canvas").transform.FindDeepChild ("Arena/Online").GetComponent <Button> ();
			// On its first press the listener removes all of the Online button's listeners, itself
			// included, so the Hidden and Finished events are logged only once.
			battleBtn.onClick.AddListener (() => {
				GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Goto 1st Battle Hidden", null, 0L);
				battleBtn.onClick.RemoveAllListeners ();
				GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Finished", null, 0L);
				// When battle button is pressed we load next scene
				// So don't do any cleanup here
			});
		};
	}

	/// <summary>
	/// Opens GotoBattle1 directly, without the Godfather, Goons and GotoMainScreen steps, and wires
	/// the same Online-button ending as the GotoMainScreen hid handler.
	/// </summary>
	protected override void StartFtue() {
		Debug.Log( "Start ftue" );
		GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Started", null, 0L);
		this.ShowPopup ((int)PopupId.GotoBattle1);
		GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Goto 1st Battle Shown", null, 0L);
		var battleBtn = GameObject.Find ("Canvas").transform.FindDeepChild ("Arena/Online").GetComponent <Button> ();
		battleBtn.onClick.AddListener (() => {
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Goto 1st Battle Hidden", null, 0L);
			battleBtn.onClick.RemoveAllListeners ();
			// When battle button is pressed we load next scene
			// So don't do any cleanup here
			GameContext.Instance.GA.LogEventTiming( GAWrapper.EventCategory.FTUE, "FTUEv2 Intro: Finished", null, 0L);
		});
	}

	/// <summary>
	/// Nothing is polled here, because every step advances through popup events and button clicks.
	/// </summary>
	protected override void FtueUpdate() {}
}
