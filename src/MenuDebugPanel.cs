/*
 * Debug panel whose public methods, fed by UI inputs, change the screen resolution, toggle an FPS
 * display, log into a social network, grant player resources, unlock modes and drive a recording
 * controller. SetWidth and SetHeight only store values; SetResolution applies them. The resolution
 * captured in Awake is what ResetResolution returns to.
 */
using UnityEngine;
using System.Linq;

public class MenuDebugPanel : MonoBehaviour
{
  public string userId = string.Empty;
  public string userName = string.Empty;
  public Network.SocialNetwork network = Network.SocialNetwork.GP;

  private int width;
  private int height;

  private int dWidth;
  private int dHeight;

  void Awake()
  {
    dWidth = Screen.currentResolution.width;
    dHeight = Screen.currentResolution.height;
  }

  public void EnableFPS()
  {
    GameObject fp = GameObject.Find("EntryCanvas").transform.Find("FPS").gameObject;
    fp.SetActive(!fp.activeSelf);
  }

  public void SetResolution()
  {
    Screen.SetResolution(width, height, true);
  }

  public void ResetResolution()
  {
    // Goes back to the size saved at start, whatever custom size was applied.
    if (dWidth > 0 && dHeight > 0)
      Screen.SetResolution(dWidth, dHeight, true);
  }

  public void LoginToSocial()
  {
    // Logs in only when both the id and the name are non-empty, using the network chosen through
    // SetNetwork.
    if (userId.Length > 0 && userName.Length > 0)
      GameContext.Instance.Network.HandleSocialLogin(
        userId,
        userName,
        network
      );
  }

  public void SetWidth(string w)
  {
    // int.Parse throws on non-numeric text, which leaves the previous width in place.
    width = int.Parse(w);
  }

  public void SetHeight(string h)
  {
    height = int.Parse(h);
  }

  public void SetId(string id)
  {
    userId = id;
  }

  public void SetName(string name)
  {
    userName = name;
  }

  public void SetNetwork(int n)
  {
    // 0 selects GP, and any other value selects GC.
    if (n == 0)
      network = Network.SocialNetwork.GP;
    else network = Network.SocialNetwork.GC;
  }

  public void AddSkulls(int count)
  {
    GameContext.Instance.Player.AddSkulls(count);
  }

  public void UnlockDeathmatch()
  {
    GameContext.Instance.Player.deathmatchUnlocked = true;
    GameContext.Instance.ui.UnlockMatchButtons();
  }

  public void UnlockCoop()
  {
    GameContext.Instance.Player.coopUnlocked = true;
    GameContext.Instance.ui.UnlockMatchButtons();
  }

  public void AddReputation(int rep)
  {
    GameContext.Instance.Player.AddReputation(rep);
  }

  public void AddXp(int xp)
  {
    GameContext.Instance.Player.AddXp(xp);
    GameContext.Instance.ui.Refresh(UI.RefreshTypes.TopHud);
  }

  public void AddPinkChips(int amount)
  {
    GameContext.Instance.Player.AddChips(amount);
    GameContext.Instance.ui.Refresh(UI.RefreshTypes.TopHud);
  }

  public void AddGreenChips(int amount)
  {
    GameContext.Instance.Player.AddGreenChips(amount);
  }

  public void AddCards(int count)
  {
    // Adds count to every unlocked card; locked cards are left unchanged.
    foreach (var c in GameContext.Instance.Player.cards)
    {
      if (c.Value.unlocked)
        c.Value.count += count;
    }

    GameContext.Instance.ui.Refresh(UI.RefreshTypes.Crew);
  }

  public void UnlockRandomCard()
  {
    Card card = GameContext.Instance.Player.cards.Values.Where(c => !c.unlocked).Random();
    // The null check skips the grant when Random yields no card.
    if (card != null) card.AddCards(1);
  }

  public void StartRec()
  {
    // Each recording call looks the controller up again with FindObjectOfType.
    FindObjectOfType<RecordingController>().StartRecording();
  }

  public void StopRec()
  {
    FindObjectOfType<RecordingController>().StopRecording();
  }

  public void Preview()
  {
    FindObjectOfType<RecordingController>().Preview();
  }

  public void Discard()
  {
    FindObjectOfType<RecordingController>().Discard();
  }
}
