/*
 * Pays chips when friends the player invited have started using the app. Awake reads the
 * per-install amount from config, Start asks Facebook for friends using the app when logged in,
 * and the one-shot callback rewards every friend still pending, marks them rewarded, saves and
 * shows a popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FriendsInviteInstallCheck : MonoBehaviour
{
    /// <summary>
    /// Stays 5 if config is not yet initialized in Awake.
    /// </summary>
    private int chipsPerInstall = 5;

    void Awake()
    {
        if (Singleton<GameContext>.Instance.Config.isInitialized)
        {
            chipsPerInstall = int.Parse(Singleton<GameContext>.Instance.Config.GetCustom("chips_per_install"));
        }
    }

    void Start()
    {
        ViceFacebook fb = Singleton<GameContext>.Instance.FB;
        if (fb.isLoggedIn)
        {
            fb.onFriendsUsingApp += OnFriendsUsingApp;
            fb.GetFriendsUsingApp("YOUR_FACEBOOK_APP_ID");
        }
    }

    void OnDestroy()
    {
        Singleton<GameContext>.Instance.FB.onFriendsUsingApp -= OnFriendsUsingApp;
    }

    void OnFriendsUsingApp(List<string> friends)
    {
        Player p = Singleton<GameContext>.Instance.Player;
        List<string> rewarded = new List<string>();
        int chipsToReward = 0;
        for (int i = 0; i < friends.Count; i++)
        {
            if (p.IsPendingFriendInvite(friends[i]))
            {
                // Example: two pending friends at 5 chips each give 10 chips.
                chipsToReward += chipsPerInstall;
                rewarded.Add(friends[i]);
            }
        }

        if (chipsToReward > 0)
        {
            p.AddChips(chipsToReward);

            for (int i = 0; i < rewarded.Count; i++)
            {
                // Marking friends rewarded before SaveState keeps the same friend from paying out
                // again on a later check.
                p.SetFriendInviteRewarded(rewarded[i]);
            }

            p.SaveState();

            Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Invite, "Started playing");
            Singleton<GameContext>.Instance.ui.Refresh();

            Popup chipPopup = PopupController.main.Show(PopupType.FriendInviteReward);
            Text message = chipPopup.transform.FindDeepChild("Message").GetComponent<Text>();
            message.text = "You received {0} chips because one or more of your invited friends joined the game".T("FRIEND_JOINED_POPUP_MESSAGE", chipsToReward);
        }
        // Unsubscribes after the first reply; OnDestroy also removes the handler in case no reply
        // arrives.
        Singleton<GameContext>.Instance.FB.onFriendsUsingApp -= OnFriendsUsingApp;
    }
}
