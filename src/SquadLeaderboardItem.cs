/*
 * Fills one leaderboard row's texts from a PlayerInfo, tints its Image and keeps the user id for
 * the profile button.
 */
using UnityEngine;
using UnityEngine.UI;

// One row of a squad or goon leaderboard.
public class SquadLeaderboardItem : SmartContentItem
{
    private string userId = string.Empty;

    public void SetPlayer(SquadLeaderboardPopup.PlayerInfo info, Color color)
    {
        // A rank of 0 or below shows the localized "Unranked".
        SetText("PlacementText", info.rank > 0 ? info.rank.ToString() : LocalizedString.StringExtension.T("Unranked", "LEADERBOARDS_UNRANKED"));
        SetText("NameText", info.name);
        SetText("LevelText", info.level.ToString());
        SetText("WinsText", info.wins.ToString());
        SetText("CardsText", info.cards.ToString());
        SetText("CashText", info.cash.ToString());
        GetComponent<Image>().color = color;
        userId = info.userid;
    }

    public void OnProfileClick()
    {
        // The profile popup gets the id at once and is shown before the player state arrives; the
        // callback fills it in later.
        var profile = PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(userId);
        // The callback reads this copy, so a later SetPlayer on the row does not change which
        // state it shows.
        string id = userId;
        Singleton<GameContext>.Instance.Network.RequestPlayerState(id, () =>
        {
            profile.SetProfile(Singleton<GameContext>.Instance.Network.playerStates[id]);
        });
        PopupController.main.Show(PopupType.Profile);
    }

    private void SetText(string child, string text)
    {
        transform.FindDeepChild(child).GetComponent<Text>().text = text;
    }
}
