/*
 * SetSearchTarget picks goons or godfathers and resets the input and results; OnSearch sends
 * either the trimmed name or a random-user request, with the same goons flag; OnResult builds one
 * clickable row per returned user. Clicking a row requests that player's state and opens the
 * profile popup.
 */
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

// Finds players by name: goons for the player's squad (players without a godfather) or a godfather.
// A search with no name lists some players at random; each result opens that player's profile.
public class SearchUserPopup : MonoBehaviour
{
    public int resultLimit = 10;

    private bool searchingGoons;

    public void SetSearchTarget(bool goons)
    {
        searchingGoons = goons;
        transform.FindDeepChild("TitleText").GetComponent<Text>().text = goons
            ? "Find new goons".T("SEARCH_USER_GOONS_TITLE")
            : "Find a godfather".T("SEARCH_USER_GODFATHER_TITLE");
        transform.FindDeepChild("InputField").GetComponent<InputField>().text = string.Empty;
        ClearResults();
    }

    public void OnSearch()
    {
        // Trimmed, so a phrase of only spaces counts as empty and asks for random users instead.
        string phrase = transform.FindDeepChild("InputField").GetComponent<InputField>().text.Trim();
        ClearResults();
        if (phrase.Length == 0)
        {
            Singleton<GameContext>.Instance.Network.GetRandomUsers(resultLimit, 0, 0, searchingGoons);
        }
        else
        {
            Singleton<GameContext>.Instance.Network.GetUsersInfo(phrase, 0, 0, searchingGoons);
        }
    }

    // The server's "usersInfo": a "list" of {userid, name, reputation, level}; the player is left out.
    public void OnResult(JSONObject data)
    {
        // Cleared here too, so a repeated answer replaces the rows instead of stacking more.
        ClearResults();
        Transform content = transform.FindDeepChild("Content");
        GameObject prefab = GSResources.Load<GameObject>("Prefabs/UI/Godfather/SearchResult");
        string me = Singleton<GameContext>.Instance.Network.GetCredentials().userid;
        foreach (JSONObject user in data["list"].list)
        {
            string userId = user["userid"].str;
            // Compared with the credentials' userid, so the player's own entry gets no row.
            if (userId == me)
            {
                continue;
            }
            GameObject result = Instantiate(prefab, content, false);
            result.transform.FindDeepChild("NameText").GetComponent<Text>().text = user["name"].str;
            // Reputation and level arrive as JSON numbers and are truncated to int for display.
            result.transform.FindDeepChild("RepText").GetComponent<Text>().text = ((int)user["reputation"].n).ToString();
            result.transform.FindDeepChild("XpText").GetComponent<Text>().text = ((int)user["level"].n).ToString();
            // userId is declared inside the loop, so each button's closure keeps its own user's
            // id.
            result.transform.FindDeepChild("Button").GetComponent<Button>().onClick.AddListener(() => OpenProfile(userId));
        }
    }

    private void OpenProfile(string userId)
    {
        // The profile is bound to the id before the state request and filled in the callback once
        // playerStates holds the answer; the popup opens right away, before that data arrives.
        var profile = PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(userId);
        Singleton<GameContext>.Instance.Network.RequestPlayerState(userId, () =>
        {
            profile.SetProfile(Singleton<GameContext>.Instance.Network.playerStates[userId]);
        });
        PopupController.main.Show(PopupType.Profile);
    }

    private void ClearResults()
    {
        foreach (Transform result in transform.FindDeepChild("Content"))
        {
            // Destroy takes effect at the end of the frame, so old rows still sit in Content while
            // new ones are added in the same call.
            Destroy(result.gameObject);
        }
    }
}
