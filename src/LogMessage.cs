/*
 * One row of the notifications log. Setup sets its type and text and shows the yes/no buttons for
 * invites and requests. The sender's name and level come from the cached player states once a
 * state holds both fields. Yes and No send the gang join or reject call with the notification id,
 * hide the buttons and record the id as claimed, so later lists skip it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogMessage : MonoBehaviour
{
	public GFNetwork.Notifications type;
    /// <summary>
    /// A player state is used only if it has both fields, and a partial state leaves the row blank
    /// until a later update.
    /// </summary>
    static readonly string[] REQUIRED_PLAYER_STATE_FIELDS = { "name", "level" };
	
	public Text nameText;
	public Text level;
	public Text message;
	public Button buttonNo;
	public Button buttonYes;
	public RectTransform buttons;

	/// <summary>
	/// Set once the name and level are filled, after which later updates leave the row untouched.
	/// </summary>
	bool havePlayerState = false;
	string notificationId;
	string userId;
	int timestamp;

	void Awake()
	{
		nameText = transform.FindDeepChild("Name").GetComponent<Text>();
		level = transform.FindDeepChild("LevelText").GetComponent<Text>();
		message = transform.FindDeepChild("Message").GetComponent<Text>();
		buttonNo = transform.FindDeepChild("No").GetComponent<Button>();
		buttonYes = transform.FindDeepChild("Yes").GetComponent<Button>();
		buttons = transform.FindDeepChild("Buttons") as RectTransform;
	}

	public void Setup(GFNetwork.Notifications type, string message)
	{
		this.type = type;
		this.message.text = message;

		// Setup only ever turns the buttons on, so other types keep whatever state the prefab
		// gives them.
		if (type == GFNetwork.Notifications.GangInvite || type == GFNetwork.Notifications.GangRequest)
		{
			buttons.gameObject.SetActive(true);
		}
	}

	public void SetNotificationId(string id)
	{
		notificationId = id;
	}

	public void SetUserId(string id)
	{
		userId = id;
        // Fills the name and level right away if the state is already cached.
        SetDataFromUserId();
	}

	public void SetTimestamp(int ts)
	{
		timestamp = ts;
	}

	public int GetTimestamp()
	{
		return timestamp;
	}

	public void OnYes()
	{
		if (type == GFNetwork.Notifications.GangInvite)
		{
			Singleton<GameContext>.Instance.Network.gfNetwork.JoinGang(notificationId);
		}
		else if (type == GFNetwork.Notifications.GangRequest)
		{
			Singleton<GameContext>.Instance.Network.gfNetwork.JoinGang(notificationId);
		}
		buttons.gameObject.SetActive(false);
		Singleton<GameContext>.Instance.Player.gf.claimedNotifications.Add(notificationId);
	}

	public void OnNo()
	{
		if (type == GFNetwork.Notifications.GangInvite)
		{
			Singleton<GameContext>.Instance.Network.gfNetwork.RejectGang(notificationId);
		}
		else if (type == GFNetwork.Notifications.GangRequest)
		{
			Singleton<GameContext>.Instance.Network.gfNetwork.RejectGang(notificationId);
		}
		buttons.gameObject.SetActive(false);
		Singleton<GameContext>.Instance.Player.gf.claimedNotifications.Add(notificationId);
	}

    public void OnProfileButton()
    {
        // SetUserId returns the profile so the callback can fill it once the state arrives, and
        // the popup is shown right away.
        var profile = PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(userId);
        Singleton<GameContext>.Instance.Network.RequestPlayerState(userId, () => {
            profile.SetProfile(Singleton<GameContext>.Instance.Network.playerStates[userId]);
        });
        PopupController.main.Show(PopupType.Profile);
    }

	public void OnPlayerStatesUpdated()
	{
        SetDataFromUserId();
	}

    void SetDataFromUserId()
    {
        if (!havePlayerState)
        {
            if (Singleton<GameContext>.Instance.Network.playerStates.ContainsKey(userId))
            {
                var playerState = Singleton<GameContext>.Instance.Network.playerStates[userId];
                if (playerState.HasFields(REQUIRED_PLAYER_STATE_FIELDS))
                {
                    havePlayerState = true;
                    nameText.text = playerState["name"].str;
                    // The level is stored as a number in the state, so 12.0 shows as "12".
                    level.text = ((int)playerState["level"].n).ToString();
                }
            }
        }
    }
}
