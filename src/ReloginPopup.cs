/*
 * A two-step relogin flow. ReloginPopup shows the name and level from the data's stateSignature.
 * On accept, it finds or creates a ReloginConfirmation under EntryCanvas, gives it the same data
 * plus itself, and hides. On accept, the confirmation either writes the credentials' userid and
 * secret, saves them and restarts the game context, or disconnects when no credentials are
 * present. Its cancel shows the first popup again, while cancelling the first popup disconnects.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using LocalizedString;


public class ReloginConfirmation : MonoBehaviour
{
  GameObject reloginPopup = null;
  JSONObject reloginData = null;

  public void Show(JSONObject  data, GameObject reloginPopup)
  {
    this.reloginPopup = reloginPopup;
    this.reloginData = data;
  }

  public void OnAccept()
  {
    // With no data, or no credentials field in it, accepting ends the same way as cancelling the
    // first popup: disconnect and close.
    if (this.reloginData != null)
    {
      var auth = this.reloginData.GetField("credentials");
      if (auth != null)
      {
        var credentials = Singleton<GameContext>.Instance.Network.GetCredentials();
        credentials.userid = auth.GetField("userid").str;
        credentials.secret = auth.GetField("secret").str;
        credentials.Save();

        Singleton<GameContext>.Instance.Restart();
        Close();
        return;
      }
    }

    Singleton<ViceSocial>.Instance.Disconnect();
    Close();
  }

  public void OnCancel()
  {
    // Shows the popup passed to Show again, so Show must have run before this.
    this.reloginPopup.SetActive(true);
    Close();
  }

  private void Close()
  {
    this.gameObject.SetActive(false);
  }
}

public class ReloginPopup : MonoBehaviour
{
  Text description;
  JSONObject reloginData = null;

  private void Awake()
  {
    this.description = transform.FindDeepChild("DescriptionText").GetComponent<Text>();
  }

  public void Show(JSONObject data)
  {
    this.reloginData = data;
    var stateSignature = data.GetField("stateSignature");
    string name = "Unknown";
    int level = 0;
    // Missing fields fall back to level 0 and the name Unknown through these callbacks.
    stateSignature.GetField(ref level, "level", a => level = 0);
    stateSignature.GetField(ref name, "name", a => name = "Unknown");
    this.description.text = "Do you want to load {0}'s progress with level {1}? By doing this you will lose current progress!".T("RELOGIN_DESCRIPTION", name, level);
  }

  public void OnAccept()
  {
    var canvasTransform = GameObject.Find("EntryCanvas").transform;

    ReloginConfirmation confirm = null;
    var child = canvasTransform.Find("ReloginConfirmation");
    // The confirmation is created once and then reused by its name on later accepts.
    if (child == null)
    {
      var popup = GSResources.Load<GameObject>("Prefabs/UI/Popups/ReloginConfirmation");
      var go = Instantiate(popup, canvasTransform, false);
      go.name = "ReloginConfirmation";
      confirm = go.GetComponent<ReloginConfirmation>();
    }
    else
    {
      confirm = child.GetComponent<ReloginConfirmation>();
    }

    confirm.gameObject.SetActive(true);
    confirm.Show(this.reloginData, this.gameObject);
    Close();
  }

  public void OnCancel()
  {
    Singleton<ViceSocial>.Instance.Disconnect();
    Close();
  }

  private void Close()
  {
    this.gameObject.SetActive(false);
  }
}
