/*
 * Test panel for the godfather and gang network calls. Start binds the Text fields to named child
 * objects, Update keeps the player's id shown in the "MyId" input field, and the public methods,
 * wired to buttons, pass the typed values to gfNetwork. UpdateGangInfo writes the godfather id and
 * the goon ids into the gang text.
 */
using UnityEngine;
using UnityEngine.UI;

public class GFTesting : MonoBehaviour {

    public Text otherUserId;
    public Text notificationType;
    public Text payload;
    public Text joinGangNotificationId;
    public Text gangInfo;

	// Use this for initialization
	void Start () {
        otherUserId = transform.FindDeepChild("OtherId").Find("Text").GetComponent<Text>();
        notificationType = transform.FindDeepChild("NotificationType").Find("Text").GetComponent<Text>();
        payload = transform.FindDeepChild("Payload").Find("Text").GetComponent<Text>();
        joinGangNotificationId = transform.FindDeepChild("JoinGangNotificationId").Find("Text").GetComponent<Text>();
        gangInfo = transform.FindDeepChild("GangInfo").Find("Text").GetComponent<Text>();
	}
	
	// Update is called once per frame
	void Update () {
        Credentials cred = Singleton<GameContext>.Instance.Network.GetCredentials();
        if (cred != null && cred.HaveUserId())
        {
            // Runs each frame, so the field always shows the current id and any edits to it are
            // overwritten.
            transform.FindDeepChild("MyId").GetComponent<InputField>().text = cred.userid;
        }
	}

    public void GetNotifications()
    {
        Singleton<GameContext>.Instance.Network.gfNetwork.GetNotifications();
    }

    public void PostNotification()
    {
        // Enum.Parse throws an ArgumentException if the typed text does not match a Notifications
        // name exactly, including case.
        GFNetwork.Notifications type = (GFNetwork.Notifications) System.Enum.Parse(typeof(GFNetwork.Notifications), this.notificationType.text);
        JSONObject data = null;
        // An empty payload sends null data instead of parsing an empty string as JSON.
        if (payload.text.Length > 0)
        {
            data = JSONObject.Create(payload.text);
        }
        Singleton<GameContext>.Instance.Network.gfNetwork.PostNotification(this.otherUserId.text, type, data);
    }

    public void JoinGang()
    {
        Singleton<GameContext>.Instance.Network.gfNetwork.JoinGang(this.joinGangNotificationId.text);
    }

    public void GetGangInfo()
    {
        Singleton<GameContext>.Instance.Network.gfNetwork.GetGangInfo(null);
    }
   
    public void LeftGang()
    {
        Singleton<GameContext>.Instance.Network.gfNetwork.LeftGang(null);
    }

    public void UpdateGangInfo(JSONObject data)
    {
        string goons = string.Empty;

        // Expects a "gang" array of string ids; each id's str is appended to the list.
        foreach (JSONObject id in data["gang"].list)
        {
            goons += id.str;
        }

        this.gangInfo.text = "My godfather: " + Singleton<GameContext>.Instance.Player.gf.GetGodfatherId() + "\n My goons: " + goons;
    }
}
