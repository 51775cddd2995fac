/*
 * Shows the skull safe's bottom bar and open button, and decides whether the safe is locked,
 * counting down or ready to open. Refresh re-derives the status: a running unlock timer comes
 * first, then too few skulls means locked, and otherwise it is unlocked. InitItem then shows the
 * widgets for that status and stores the safe on the player's safe controller. OnClick shows the
 * unlock popup, shows a wait message, or opens the safe, zeroes the skulls, restarts the timer and
 * saves. SecUpdate advances the countdown while the safe is unlocking.
 */
using System;
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

public class SafeSkull : SafeBase {

	GameObject skullIcon;
	GameObject skullTimeIcon;
	Slider chestSlider;
	Text chestTimer;
    SafeController controller;
    CanvasGroup skullSafeGroup;
    CanvasGroup skullTimerText;

	/// <summary>
	/// The bottom bar is looked up by name across the whole scene, and the timer text group is a
	/// sibling under this object's parent, so both must exist when this wakes.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		GameObject bottom = GameObject.Find("SkullSafeBottom");
		skullIcon = bottom.transform.Find("SkullIcon").gameObject;
		skullTimeIcon = bottom.transform.Find("SkullTimeIcon").gameObject;
		chestSlider = bottom.transform.Find("ChestSlider").GetComponent<Slider>();
		chestTimer = bottom.transform.Find("ChestSlider/SkullText").GetComponent<Text>();
        skullTimerText = transform.parent.Find("SkullAvailableText").GetComponent<CanvasGroup>();
        skullSafeGroup = gameObject.GetComponent<CanvasGroup>();
        controller = GameContext.Instance.Player.safeController;
    }

	public void Init(Safe s) {
		if (s == null) {
			s = new Safe(Safe.Type.Skull, GameContext.Instance.Player.currentCity, Safe.Status.Locked);
			controller.skullSafe = safe;
		}
		safe = s;
		Refresh();
	}

	public void Refresh() {
		// Example with 10 skulls needed: 12 skulls with 3 delayed count as 9, so with no timer
		// running the safe is Locked.
		safe.status = Safe.Status.Unlocked;
		int skulls = GameContext.Instance.Player.skulls - GameContext.Instance.Player.delayedSkulls;
		if (safe.GetRemainingUnlockTime() > 0) {
			safe.status = Safe.Status.Unlocking;
		}
		else if (skulls < SafeUtils.GetNumSkullsToUnlock()) {
			safe.status = Safe.Status.Locked;
		}
		
		InitItem(safe);
	}

	public void InitItem(Safe s) {
		safe = s;
		// The controller receives the safe before the null check, so a null safe is stored there
		// too.
		GameContext.Instance.Player.safeController.skullSafe = safe;
		
		if (safe == null) {
			return;
		}

        // Each redraw starts with the safe visible and the timer text hidden; only Unlocking swaps
        // them.
        skullTimerText.alpha = 0;
        skullSafeGroup.alpha = 1f;

        int skulls = GameContext.Instance.Player.skulls - GameContext.Instance.Player.delayedSkulls;
		switch (safe.status) {	
			case Safe.Status.Locked:
                open.gameObject.SetActive(false);
                openBtn.SetActive(false);
				skullIcon.SetActive(true);
				skullTimeIcon.SetActive(false);
				chestSlider.gameObject.SetActive(true);
				chestTimer.gameObject.SetActive(true);

				// With 7 of 10 skulls the slider is set to 0.7 and the label to 7/10.
				chestSlider.value = (float)skulls / SafeUtils.GetNumSkullsToUnlock();
				chestTimer.text = skulls.ToString() + "/" + SafeUtils.GetNumSkullsToUnlock();
				break;
			case Safe.Status.Unlocking:
                open.gameObject.SetActive(false);
                openBtn.SetActive(false);
                skullTimeIcon.SetActive(true);
				skullIcon.SetActive(false);
                skullTimerText.alpha = 1f;
                skullSafeGroup.alpha = 0f;
				UpdateUnlockTime();
				break;
			case Safe.Status.Unlocked:
                openBtn.SetActive(true);
                open.gameObject.SetActive(true);
                skullIcon.SetActive(false);
				skullTimeIcon.SetActive(false);
				chestSlider.gameObject.SetActive(false);
				chestTimer.gameObject.SetActive(false);

				// update button text
				open.text = "Open".T("BRIEFCASE_OPEN");
				
				// The battle menu badge is set to the number of safes the controller reports as
				// ready to start unlocking; this is skipped when no UI exists.
				if (GameContext.Instance.ui) { // update check for notification
					int numSafesReady = GameContext.Instance.Player.safeController.NumOfSafeToStartUnlocking();
					GameContext.Instance.ui.GetMenuButtons().SetNotification(MenuButtons.MenuPages.Battle, numSafesReady);						
				}
				break;
		}
	}

	public void OnClick() {
		if (safe != null) {
			// This check leaves out delayed skulls, as Refresh does, and needs an exact match with
			// the unlock count.
			if (GameContext.Instance.Player.skulls - GameContext.Instance.Player.delayedSkulls == SafeUtils.GetNumSkullsToUnlock()) {
				safe.status = Safe.Status.Unlocked;
				if (safe.GetRemainingUnlockTime() > 0) {
					safe.status = Safe.Status.Unlocking;
				}
			}
			if (safe.status == Safe.Status.Locked) {
				ShowUnlockPopup();
			}
			else if (safe.status == Safe.Status.Unlocking) {
				// The message gives the full period, not the time left: 28800 seconds gives 8
				// through integer division.
				int hoursLeft = SafeUtils.UnlockTimes[safe.type]/3600;
				GameContext.Instance.ui.ShowMessage("Skull safe is available once every {0} hours".T("SKULL_SAFE_UNLOCKING_MSG_HOURS", hoursLeft));
			}
			else if (safe.status == Safe.Status.Unlocked) {
				PopupController.main.Pop();
				// Opening spends the skulls and stamps the start time before Refresh, so Refresh
				// re-derives the status from the new timer and the zeroed count; SaveState then
				// stores the result.
				GameContext.Instance.Player.skulls = 0;
				GameContext.Instance.Player.safeController.OpenSafe(safe);
				safe.status = Safe.Status.Locked;
				safe.startTime = GameContext.Instance.Time;
				Refresh();
				GameContext.Instance.Player.SaveState();
			}
		}
	
	}

	public void SecUpdate() {
		// Does nothing unless the safe is counting down. Once the timer unlocks it, too few skulls
		// drops it back to Locked before the redraw.
		if (safe != null && safe.status == Safe.Status.Unlocking) {
			int skulls = GameContext.Instance.Player.skulls - GameContext.Instance.Player.delayedSkulls;
			UpdateUnlockTime();
			bool unlocked = safe.TryUnlockByTime();
			if (unlocked) {
				if (skulls < SafeUtils.GetNumSkullsToUnlock()) {
					safe.status = Safe.Status.Locked;
				}
				InitItem(safe);
			}
		}
	}

	void UpdateUnlockTime() {
		chestTimer.text = SafeUtils.GetPrettyTime(safe.GetRemainingUnlockTime());
		// The slider holds the fraction of time remaining and falls towards 0: 7200 seconds left
		// of 28800 gives 0.25.
		chestSlider.value = (float)safe.GetRemainingUnlockTime()/SafeUtils.UnlockTimes[Safe.Type.Skull];
	}

	protected void ShowUnlockPopup() {
		// The popup receives this safe's type and city along with this object, and its game object
		// is kept in the inherited safeUnlockPopup field.
		safeUnlockPopup = PopupController.main.Show(PopupType.SafePopup).GetComponent<SafePopup>().SetSafe(safe.type, safe.city, this).gameObject;
	}
}
