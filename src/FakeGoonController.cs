using System.Collections.Generic;
using Godfather;

// Fake goons fill the player's squad during the tutorial; they are kept for the session only.
public class FakeGoonController
{
    private List<FakeGoon> fakeGoons = new List<FakeGoon>();

    public int numFakeGoons { get { return fakeGoons.Count; } }

    public void AddFakeGoon(string name, string profileTexture, int level, int reputation)
    {
        if (!IsFakeGoon(name))
        {
            fakeGoons.Add(new FakeGoon(name, profileTexture, level, reputation));
        }
    }

    public void ClearFakeGoons()
    {
        fakeGoons.Clear();
    }

    public FakeGoon GetFakeGoon(int index)
    {
        return fakeGoons[index];
    }

    public bool IsFakeGoon(string id)
    {
        return fakeGoons.Exists(g => g.name == id);
    }

    // The tutorial's goon cash counts as a gift until it is collected.
    public bool HasGift()
    {
        return fakeGoons.Count > 0 && !Singleton<FtueFlow>.Instance.isGoonCashCollected;
    }

    // Opens the profile popup for a fake goon, built from its values and the starter deck.
    public void ShowFakeProfile(string name)
    {
        FakeGoon goon = fakeGoons.Find(g => g.name == name);
        if (goon == null)
        {
            return;
        }

        Player player = Singleton<GameContext>.Instance.Player;
        JSONObject json = new JSONObject();
        json.AddField("name", goon.name);
        json.AddField("level", goon.level);
        json.AddField("reputation", goon.reputation);
        json.AddField("highestRep", goon.reputation);
        json.AddField("wins", 0);
        json.AddField("userCode", string.Empty);
        JSONObject deck = new JSONObject(JSONObject.Type.ARRAY);
        if (player.defaultDeck != null)
        {
            foreach (string id in player.defaultDeck)
            {
                if (!player.cards.ContainsKey(id)) continue;
                JSONObject card = new JSONObject();
                card.AddField("id", id);
                card.AddField("level", 1);
                deck.Add(card);
            }
        }
        json.AddField("currentDeck", deck);

        PlayerProfile profile = PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(goon.name);
        profile.SetProfile(json);
        PopupController.main.Show(PopupType.Profile);
    }
}
