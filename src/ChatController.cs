/*
 * Setup stores a chat's messages, clears that chat's unread counter and refreshes the godfather
 * badges. OnEnable rebuilds the rows from the stored list, so Setup has to come before the object
 * is enabled. Live messages are appended only when they belong to the open chat, and OnSend hands
 * the text to the network without adding a row itself.
 */
using System.Collections.Generic;
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

// The gang chat over the godfather page: the player's own squad's chat or their godfather's squad's.
// Opening a chat marks its messages read; messages are {userid, name, msg, ts}.
public class ChatController : MonoBehaviour
{
    private List<JSONObject> messages = new List<JSONObject>();

    public bool IsGfChat { get; private set; }

    public void Setup(List<JSONObject> messages, bool isGfChat)
    {
        this.messages = messages;
        IsGfChat = isGfChat;

        GodfatherUtil gf = Singleton<GameContext>.Instance.Player.gf;
        if (isGfChat)
        {
            gf.numUnreadGFChatMessages = 0;
        }
        else
        {
            gf.numUnreadChatMessages = 0;
        }
        Singleton<GameContext>.Instance.ui.godfatherUI.UpdateChatNotifications();
    }

    void OnEnable()
    {
        foreach (Transform message in transform.FindDeepChild("Content"))
        {
            Destroy(message.gameObject);
        }
        foreach (JSONObject message in messages)
        {
            AddMessage(message);
        }
    }

    public void OnRealtimeMessage(JSONObject message)
    {
        // IsChatMessageMySquadChat is true for the player's own squad chat, which is the chat
        // shown when IsGfChat is false, so a message is added only when the two values differ.
        if (Singleton<GameContext>.Instance.Player.gf.IsChatMessageMySquadChat(message) != IsGfChat)
        {
            AddMessage(message);
        }
    }

    public void OnSend()
    {
        InputField input = transform.FindDeepChild("InputField").GetComponent<InputField>();
        string text = input.text.Trim();
        // Input that is empty or only whitespace is not sent.
        if (text.Length == 0)
        {
            return;
        }
        // A null chat id stands for the player's own squad chat; the godfather chat is addressed
        // by the godfather's id.
        string chatId = IsGfChat ? Singleton<GameContext>.Instance.Player.gf.GetGodfatherId() : null;
        Singleton<GameContext>.Instance.Network.gfNetwork.SendChatMessage(text, chatId);
        input.text = string.Empty;
    }

    public void Close()
    {
        transform.FindDeepChild("InputField").GetComponent<InputField>().text = string.Empty;
        gameObject.SetActive(false);
    }

    private void AddMessage(JSONObject message)
    {
        GameObject prefab = GSResources.Load<GameObject>("Prefabs/UI/Godfather/ChatMessage");
        Transform item = Instantiate(prefab, transform.FindDeepChild("Content"), false).transform;
        // A message whose userid matches the logged-in user is labelled as the player's own.
        bool mine = message["userid"].str == Singleton<GameContext>.Instance.Network.GetCredentials().userid;
        item.FindDeepChild("NameText").GetComponent<Text>().text = mine ? "You".T("CHAT_YOU") : message["name"].str;
        item.FindDeepChild("MessageText").GetComponent<Text>().text = message["msg"].str;
        // ts is a Unix timestamp held as a string, and int.Parse throws if it isn't a number. It
        // is shown as 24-hour hours and minutes.
        item.FindDeepChild("TimeText").GetComponent<Text>().text =
            MiscUtils.UnixTimeStampToDateTime(int.Parse(message["ts"].str)).ToString("HH:mm");
    }
}
