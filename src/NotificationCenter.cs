/*
 * Singleton front for local notifications that holds an INotification implementation, the push
 * token and the localized reminder texts. Initialize must run first: it loads the texts, creates
 * the Android implementation and cancels anything pending. Until then, calls that need the
 * implementation are skipped. ScheduleNotifications cancels everything and, if config is
 * initialized, schedules the free-chips reset, skull safe and safe-unlock reminders. It then
 * schedules the one-day and seven-day reminders in every case.
 */
using System.Collections.Generic;
using UnityEngine;
using LocalizedString;

public class NotificationCenter : Singleton<NotificationCenter> {
	/// <summary>
	/// These values are cast to int and used as notification ids.
	/// </summary>
	public enum LNTypes {
		Daily = 1,
		Weekly = 2,
		SkullSafe = 3,
		Chips = 4,
		Safe = 5,
		Count = 6
	}

	INotification implementation;
	public bool registered = false;

	List<string> chipsNotifications = new List<string>();

	string token = string.Empty;

	/// <summary>
	/// InitStrings appends to the list, so calling Initialize again adds duplicate texts.
	/// </summary>
	public void Initialize() {
		this.InitStrings();
		implementation = new AndroidNotifications();
		this.CancellAll();
	}

	public void ScheduleNotifications() {
		Singleton<NotificationCenter>.Instance.CancellAll();
		Config config = Singleton<GameContext>.Instance.Config;
		if (config.isInitialized) {
			// int.Parse throws if either config value is missing or not numeric, which stops all
			// scheduling below.
			int freeResetIntervalHours = int.Parse(config.GetCustom("slots_free_reset_interval"));
			int freeResetOffsetHours = int.Parse(config.GetCustom("slots_free_reset_offset"));

			int freeResetIntervalSeconds = 3600 * freeResetIntervalHours;
			int freeResetOffsetSeconds = 3600 * freeResetOffsetHours;
			// Example: interval 24 h, offset 2 h, Time 100000 gives (100000 + 7200) % 86400 =
			// 20800 and a delay of 86400 - 20800 = 65600 s. A remainder of zero gives a full
			// interval.
			int timeRemain = (Singleton<GameContext>.Instance.Time + freeResetOffsetSeconds) % freeResetIntervalSeconds;
			int scheduleTime = freeResetIntervalSeconds - timeRemain;

			// The texts come from InitStrings, so Initialize must have run before this.
			this.ScheduleNotification(LNTypes.Chips, chipsNotifications[Rand.Range(chipsNotifications.Count - 1)], scheduleTime);


			int crackTimeSeconds = 6 * 3600;
			if (config.ContainsCustomKey("skull_safe_cracktime")) {
				crackTimeSeconds = int.Parse(config.GetCustom("skull_safe_cracktime"));
			}
			// Example: with the default crack time of 21600 s and a start 5000 s ago, the reminder
			// is set 16600 s ahead. A wait of zero or less schedules nothing.
			int timeAfterStart = Singleton<GameContext>.Instance.Time - Singleton<GameContext>.Instance.Player.safeController.skullSafe.startTime;
			int timeToWait = crackTimeSeconds - timeAfterStart;
			if (timeToWait > 0) { // we are assuming crackTime bigger than 0...
				string message = "The boys 'procured' a new Skull Safe for you, Boss. Let's start cracking Skulls!".T("SKULL_SAFE_NOTIFICATION");
				this.ScheduleNotification(LNTypes.SkullSafe, message, timeToWait);
			}

			if (Singleton<GameContext>.Instance.Player.safeController.IsUnlockingASafe()) {
				int timeUnlocking = Singleton<GameContext>.Instance.Player.safeController.GetSafeBeingUnlocked().GetRemainingUnlockTime();
				string message = "We've finished cracking the safe, Boss. Let's open it!".T("SAFE_NOTIFICATION");
				this.ScheduleNotification(LNTypes.Safe, message, timeUnlocking);
			}
		}
			
		// These two run even when config is not initialized, at 86400 s and 604800 s from now.
		int oneDay = 60 * 60 * 24;
		{
			string message = "Hey, kid... The boss wants to see you.".T("LOCAL_NOTIF_DAY_1");
			this.ScheduleNotification(LNTypes.Daily, message, oneDay);
		}
		{
			string message = "Other squads are entering our turf! We have to fight them off!".T("LOCAL_NOTIF_DAY_7");
			this.ScheduleNotification(LNTypes.Weekly, message, oneDay * 7);
		}
	}

	public void ScheduleNotification(LNTypes id, string body, int time) {
		if (this.implementation != null) {
			this.implementation.ScheduleNotification((int)id, body, time);
		}
	}

	public void CancellAll() {
		if (this.implementation != null) {
			this.implementation.CancelAllLocalNotifications();
			this.implementation.ClearLocalNotifications();
		}
	}

	public bool CheckForToken() {
		return (this.implementation != null) && (this.implementation.CheckForToken() == true);
	}

	public void SetToken(string token) {
		this.token = token;
	}
	public string GetToken() {
		return this.token;
	}

	public void RegisterForNotifications() {
		if (this.implementation != null) {
			this.implementation.RegisterForNotifications();
		}
	}

	public void InitStrings() {
		chipsNotifications.Add("Let's hit the slots, Jimmy".T("LOCAL_NOTIF_SLOTS_V1"));
		chipsNotifications.Add("Hurry up and collect your daily blue chips!".T("LOCAL_NOTIF_SLOTS_V2"));
	}
}
