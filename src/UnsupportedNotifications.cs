/*
 * No-op INotification: every call does nothing, and CheckForToken always returns false, so no
 * token is ever reported.
 */
using UnityEngine;

public class UnsupportedNotifications : INotification {
	public UnsupportedNotifications () {
	}

	public void ScheduleNotification(int id, string body, int time) {
	}

	public void CancelAllLocalNotifications() {
	}

	public void ClearLocalNotifications() {
	}

	public bool CheckForToken() {
		return false;
	}

	public void RegisterForNotifications() {
	}
}
