using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

// Tells the player in a match that the network is unreachable, for a few seconds after each failed
// send.
public class LostConnectionMessage : MonoBehaviour
{
    public float showTime = 3f;

    private GameObject message;
    private float hideTime;

    void Awake()
    {
        message = transform.Find("Message").gameObject;
        message.SetActive(false);
    }

    void Update()
    {
        if (message.activeSelf && Time.time >= hideTime)
        {
            message.SetActive(false);
        }
    }

    public void OnLostConnection()
    {
        message.GetComponentInChildren<Text>().text = "Connection lost!".T("MATCH_CONNECTION_LOST");
        message.SetActive(true);
        hideTime = Time.time + showTime;
    }
}
