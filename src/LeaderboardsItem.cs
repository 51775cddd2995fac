/*
 * One row of the leaderboards list. It fills its texts and background from a PlayerInfo, remembers
 * the userid, and opens that user's profile when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsItem : SmartContentItem 
{
	private Text rank;
	private Text rep;
	private Text playerName;
	private Text level;
	private string userId = string.Empty;
	
	private void Awake()
	{
		rank = transform.Find("PlacementText").GetComponent<Text>();
		rep = transform.Find("Reputation/ReputationText").GetComponent<Text>();
		playerName = transform.Find("NameText").GetComponent<Text>();
        level = transform.FindDeepChild("LevelText").GetComponent<Text>();
	}

    public void SetPlayer(LeaderboardsPopup.PlayerInfo info, Color color)
    {
        // A rank of 0 means the player has no placement, so a localized "Unranked" is shown
        // instead of the number.
        if (info.rank == 0)
        {
            rank.text = LocalizedString.StringExtension.T("Unranked", "LEADERBOARDS_UNRANKED");
        }
        else
        {
            rank.text = info.rank.ToString();
        }
        
        rep.text = info.rep.ToString();
        playerName.text = info.name;
        level.text = info.level.ToString();
        GetComponent<Image>().color = color;

        // Kept for OnProfileClick, which has no other way to know which user this row shows.
        userId = info.userid;
    }

    public void OnProfileClick()
    {
        var profile = PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>()
            .SetUserId(userId);

        // The profile is shown right away; its data is filled in only when the callback runs, by
        // reading playerStates for the stored userid.
        Singleton<GameContext>.Instance.Network.RequestPlayerState(userId, () =>
        {
            profile.SetProfile(Singleton<GameContext>.Instance.Network.playerStates[userId]);
        });

        PopupController.main.Show(PopupType.Profile);
    }
}
