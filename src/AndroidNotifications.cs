/*
 * Android implementation of INotification. Construction checks Firebase dependencies and attaches
 * the Firebase Messaging token and message handlers once they are available. The registration
 * token is passed on to NotificationCenter. Scheduling, cancelling and clearing of local
 * notifications go to AndroidLocalNotification.
 */
using UnityEngine;
using Firebase;
using Firebase.Messaging;
using LocalizedString;

public class AndroidNotifications : INotification {
	bool tokenSet = false;
	Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;

	public AndroidNotifications () {
		// If dependencies are missing, the fix runs asynchronously and the status is checked again
		// in its continuation. The handlers are attached only when the status is Available, either
		// now or after that second check.
		dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
		if (dependencyStatus != Firebase.DependencyStatus.Available) {
			Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task => {
				dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
				if (dependencyStatus == Firebase.DependencyStatus.Available) {
					InitializeFirebase();
				} else {
					Debug.LogError("Could not resolve all Firebase dependencies: " + dependencyStatus);
				}
			});
		} else {
			InitializeFirebase();
		}
	}

	public void OnTokenReceived(object sender, TokenReceivedEventArgs token) {
		Debug.Log("Received Registration Token: " + token.Token);
		NotificationCenter.Instance.SetToken(token.Token);
		// tokenSet stays false until the first token event arrives, so CheckForToken reports false
		// before then.
		tokenSet = true;
	}

	public void OnMessageReceived(object sender, MessageReceivedEventArgs e) {
		Debug.Log("Received a new message from: " + e.Message.From);
	}

	public void ScheduleNotification(int id, string body, int time) {
		// The title is the same localized string on every call; only the body and delay vary, with
		// the delay taken as given.
		string message = "Goon Squad".T("LOCAL_NOTIF_TITLE");
		AndroidLocalNotification.SendNotification(id, time, message, body);
	}

	public void CancelAllLocalNotifications() {
		AndroidLocalNotification.CancelAllNotifications();
	}

	public void ClearLocalNotifications() {
		AndroidLocalNotification.ClearAll();
	}

	public bool CheckForToken() {
		return this.tokenSet;
	}

	public void RegisterForNotifications() {
		// nothing happens since we cannot ask user explicitely for token
	}

	void InitializeFirebase() {
		FirebaseMessaging.TokenReceived += OnTokenReceived;
		FirebaseMessaging.MessageReceived += OnMessageReceived;
	}
}
