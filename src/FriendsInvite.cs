/*
 * Sends Facebook friend invites and pays chips for them. If the player is not logged in, a
 * one-shot login callback retries the send after a successful login. The invite callback,
 * registered for this component's lifetime, rewards only friends not invited before, records them,
 * refreshes the UI and shows a reward popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FriendsInvite : MonoBehaviour
{
    private int chipsPerInvite = 1;

    void Awake()
    {
        Singleton<GameContext>.Instance.FB.onFriendsInvited += OnFriendsInvited;
        // int.Parse throws if the "chips_per_invite" value is not a number.
        chipsPerInvite = int.Parse(Singleton<GameContext>.Instance.Config.GetCustom("chips_per_invite"));
    }

	void OnDestroy()
	{
		Singleton<GameContext>.Instance.FB.onFriendsInvited -= OnFriendsInvited;
	}

    public void SendFriendInvites()
    {
        ViceFacebook fb = Singleton<GameContext>.Instance.FB;
        if (fb.isLoggedIn)
        {
            fb.SendInvites();
        }
        else
        {
            // The handler removes itself in OnLoggedIn, so each failed or successful login
            // triggers at most one retry.
            fb.onLoggedIn += OnLoggedIn;
            fb.Login();
        }
    }

	void OnFriendsInvited(IEnumerable<string> friends)
	{
		Player p = Singleton<GameContext>.Instance.Player;
		// Counting must happen before AppendNewFriendInvites; otherwise every friend would already
		// be recorded and count as old. Example: 3 new friends at 1 chip each give 3 chips.
		int numFriendInvites = p.GetNumNewFriendInvites(friends);
		int chips = numFriendInvites * chipsPerInvite;
		p.AddChips(chips);
		p.AppendNewFriendInvites(friends);
		
		Singleton<GameContext>.Instance.ui.Refresh();
		Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Invite, "Sent");

        Popup chipPopup = PopupController.main.Show(PopupType.FriendInviteReward);
        Text message = chipPopup.transform.FindDeepChild("Message").GetComponent<Text>();
        if (!Singleton<GameContext>.Instance.FB.CheckPermission("user_friends"))
        {
            message.text = "Please give Friends List permission from Facebook in order to receive chips.".T("FRIEND_INVITE_MISSING_FRIEND_LIST_PERMISSION");
        } else {
            message.text = "You received {0} chips for inviting {1} new friends that you haven't invited before".T("FRIEND_INVITE_POPUP_MESSAGE", chips, numFriendInvites);
        }
	}

    void OnLoggedIn(bool isSuccess)
    {
        if (isSuccess)
        {
            SendFriendInvites();
        }
        Singleton<GameContext>.Instance.FB.onLoggedIn -= OnLoggedIn;
    }
}
