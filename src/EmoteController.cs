using UnityEngine;
using UnityEngine.UI;

// "Canvas/EmotePanel": the emote choice ("Panel", opened by the emote button) and a bubble per seat ("Emote0".."Emote3")
// showing that seat's last emote for a few seconds.
public class EmoteController : MonoBehaviour
{
    private const float SHOW_SECONDS = 2.5f;

    private int[] shownEmotes = new int[0];
    private float[] hideTimes = new float[0];

    public void Setup(int numPlayers)
    {
        shownEmotes = new int[numPlayers];
        hideTimes = new float[numPlayers];
        for (int i = 0; i < numPlayers; i++)
        {
            shownEmotes[i] = -1;
            transform.Find("Emote" + i).gameObject.SetActive(false);
        }
        transform.Find("Panel").gameObject.SetActive(false);
    }

    public void TogglePanelVisible()
    {
        var panel = transform.Find("Panel").gameObject;
        panel.SetActive(!panel.activeSelf);
    }

    // The emote buttons call this: the emote goes out as a command of the next step, like a card.
    public void SendEmote(int emoteId)
    {
        var mc = GameContext.Instance.mc;
        var command = new EmoteCommand(mc.myPlayer, emoteId);
        if (GameContext.Instance.matchType == MatchController.MatchType.Online)
            mc.matchNetwork.SendGameCommand(command);
        else
            mc.commandManager.collection.AddCommand(mc.stepManager.SimStep + 1, command);
        transform.Find("Panel").gameObject.SetActive(false);
    }

    public void ShowEmote(int playerId, int emoteId)
    {
        shownEmotes[playerId] = emoteId;
        hideTimes[playerId] = Time.time + SHOW_SECONDS;
        var bubble = transform.Find("Emote" + playerId);
        bubble.GetComponent<Text>().text = emoteId.ToString();
        bubble.gameObject.SetActive(true);
    }

    void Update()
    {
        for (int i = 0; i < shownEmotes.Length; i++)
        {
            if (shownEmotes[i] >= 0 && Time.time >= hideTimes[i])
            {
                shownEmotes[i] = -1;
                transform.Find("Emote" + i).gameObject.SetActive(false);
            }
        }
    }
}
