/*
 * Builds the notifications log for the gang feature. Setup clears the list, turns each stored
 * notification into a LogMessage row, orders the rows newest first and asks for the senders'
 * player states. Once those states are present, OnPlayerStatesUpdated lets each row fill in a name
 * and level. Close and OnDisable both clear the rows, reload gang info, zero the unseen count and
 * save the player, and Close also pops the popup.
 */
using System;
using System.Collections.Generic;
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

public class GodfatherLogPopup : MonoBehaviour
{
	/// <summary>
	/// Row prefab, instantiated under the scroll content for each notification that is shown.
	/// </summary>
	public GameObject logMessagePrefab;

	Text amountText;
	Text descriptionText;
	Image currencyImage;
	Text expireText;

	Transform content;
	GameObject noMessagesText;

	void Awake()
	{
		// Rows live under content, and noMessagesText shows only when Setup creates no row.
		content = transform.FindDeepChild("Viewport/Content");
		noMessagesText = transform.FindDeepChild("Viewport/NoMessageText").gameObject;
	}

	public void Setup()
	{
		// Clears rows left from an earlier Setup so they don't pile up when the popup is reopened.
		foreach (Transform child in content)
		{
			Destroy(child.gameObject);
		}

		List<LogMessage> messages = new List<LogMessage>();
		foreach (JSONObject notif in Singleton<GameContext>.Instance.Player.gf.notifications)
		{
			LogMessage message = AddNotification(notif);
			if (message)
			{
				messages.Add(message);
			}
		}

		// Counts only the rows actually created, so a list of only skipped or claimed
		// notifications still shows the empty text.
		noMessagesText.SetActive(messages.Count < 1);

		// sort by time, most recent shown first
		messages.Sort((LogMessage x, LogMessage y) => { return x.GetTimestamp().CompareTo(y.GetTimestamp()); });
		for (int i = 0; i < messages.Count; ++i)
		{
			// Ascending timestamps get reversed sibling indices. With rows at ts 10, 20 and 30, ts
			// 10 goes to index 2 and ts 30 to index 0.
			messages[i].transform.SetSiblingIndex(messages.Count - 1 - i);
		}

		// Requests states for the senders, and rows not yet filled pick up their data when
		// OnPlayerStatesUpdated runs.
		Singleton<GameContext>.Instance.Player.gf.RequestNotificationsPlayerStates();
		Singleton<GameContext>.Instance.ui.godfatherUI.UpdateUnseenNotifications();
		Singleton<GameContext>.Instance.ui.godfatherUI.RefreshNotificationsButton();
	}

	/// <summary>
	/// Returns null for skipped types and claimed ids, and callers must check for that. An unknown
	/// type string gets a value outside the enum, so it takes the default branch.
	/// </summary>
	public LogMessage AddNotification(JSONObject notif)
	{
		GFNetwork.Notifications type;
		// Parsing ignores case, so a type of "gangInvite" or "GANGINVITE" still matches
		// GangInvite.
		if (!Enum.TryParse(notif["type"].str, true, out type)) type = (GFNetwork.Notifications) (-1);

		string notificationId = null;
		if (notif.HasField("id"))
		{
			notificationId = notif["id"].str;
		}

		// do not display this type of notification and if it has been claimed
		if (type == GFNetwork.Notifications.GangTax || type == GFNetwork.Notifications.GiftCards || (notificationId != null && Singleton<GameContext>.Instance.Player.gf.claimedNotifications.Contains(notificationId)))
		{
			return null;
		}

		// userid is read without a HasField check, unlike id, so every shown notification must
		// carry it.
		string userId = notif["userid"].str;
		LogMessage message = Instantiate(logMessagePrefab, content, false).GetComponent<LogMessage>();
		switch (type)
		{
			case GFNetwork.Notifications.GangInvite:
				message.Setup(type, "Asks if you want certain protection... :)))".T("LOG_MESSAGE_GANG_INVITE_TEXT"));
				break;

			case GFNetwork.Notifications.GangRequest:
				message.Setup(type, "Wants your protection... >:o".T("LOG_MESSAGE_GANG_REQUEST_TEXT"));
				break;

			case GFNetwork.Notifications.GangRequestAccepted:
				message.Setup(type, "Accepted your gang join request".T("LOG_MESSAGE_GANG_REQUEST_ACCEPTED_TEXT"));
				break;

			case GFNetwork.Notifications.GangRequestCanceled:
				message.Setup(type, "Denied your gang join request".T("LOG_MESSAGE_GANG_REQUEST_CANCELED_TEXT"));
				break;

			case GFNetwork.Notifications.GangInviteCanceled:
				message.Setup(type, "Denied your gang invite request".T("LOG_MESSAGE_GANG_INVITE_CANCELED_TEXT"));
				break;

			case GFNetwork.Notifications.GangMemberJoined:
				message.Setup(type, "Joined your gang!".T("LOG_MESSAGE_GANG_MEMBER_JOINED_TEXT"));
				break;

			case GFNetwork.Notifications.GangMemberLeft:
				message.Setup(type, "Left your gang.".T("LOG_MESSAGE_GANG_MEMBER_LEFT_TEXT"));
				break;

			case GFNetwork.Notifications.GangJoined:
				message.Setup(type, "You joined a new gang!".T("LOG_MESSAGE_GANG_JOINED_TEXT"));
				break;

			case GFNetwork.Notifications.GangNotJoined:
				message.Setup(type, "Couldn't join gang as it's full.".T("LOG_MESSAGE_GANG_NOT_JOINED_TEXT"));
				break;

            case GFNetwork.Notifications.GangMemberNotJoined:
                message.Setup(type, "Couldn't join your gang because it's full.".T("LOG_MESSAGE_GANG_MEMBER_NOT_JOINED_TEXT"));
                break;

            case GFNetwork.Notifications.GangInviteUnable:
                message.Setup(type, "Couldn't join your gang because it's full.".T("LOG_MESSAGE_GANG_INVITE_UNABLE_TEXT"));
                break;

            case GFNetwork.Notifications.GangRequestUnable:
                message.Setup(type, "Couldn't join gang as it's full.".T("LOG_MESSAGE_GANG_REQUEST_UNABLE_TEXT"));
                break;

			case GFNetwork.Notifications.GangLeft:
				message.Setup(type, "You are no longer protected.".T("LOG_MESSAGE_GANG_LEFT_TEXT"));
				break;

			default:
				Debug.LogError("Notification log message not handled for type: " + type);
				break;
		}

		// Rows without an id keep a null notification id, and OnYes and OnNo pass it on as is.
		if (notif.HasField("id"))
		{
			message.SetNotificationId(notif["id"].str);
		}

		message.SetUserId(userId);

		// The ts field is read as a string and parsed to an int, which gives the sort key used in
		// Setup.
		message.SetTimestamp(Int32.Parse(notif["ts"].str));

        // Marks the notification as seen, and for a notification without an id the value added is
        // null.
        Singleton<GameContext>.Instance.Player.gf.seenNotifications.Add(notificationId);
        
		// Each new row is placed first, and Setup reorders the rows by timestamp afterwards.
		message.transform.SetAsFirstSibling();

		return message;
	}

	public void OnPlayerStatesUpdated()
	{
		// Forwards the update to every row, skipping children without a LogMessage.
		foreach (Transform child in content)
		{
			var msg = child.GetComponent<LogMessage>();
			if (msg)
			{
				msg.OnPlayerStatesUpdated();
			}
		}
	}

	public void Close()
	{
		foreach (Transform child in content)
		{
			Destroy(child.gameObject);
		}
		// Reloads gang info with no callback, then clears the unseen counter and redraws the
		// notifications button.
		Singleton<GameContext>.Instance.Network.gfNetwork.GetGangInfo(null);
		Singleton<GameContext>.Instance.ui.godfatherUI.numUnseenNotifications = 0;
		Singleton<GameContext>.Instance.ui.godfatherUI.RefreshNotificationsButton();
		Singleton<GameContext>.Instance.Player.SaveState();
		PopupController.main.Pop();
	}

	/// <summary>
	/// Repeats Close's cleanup whenever the object is disabled, but without calling Pop.
	/// </summary>
	void OnDisable()
	{
		foreach (Transform child in content)
		{
			Destroy(child.gameObject);
		}
		Singleton<GameContext>.Instance.Network.gfNetwork.GetGangInfo(null);
		Singleton<GameContext>.Instance.ui.godfatherUI.numUnseenNotifications = 0;
		Singleton<GameContext>.Instance.ui.godfatherUI.RefreshNotificationsButton();
		Singleton<GameContext>.Instance.Player.SaveState();
	}
}
