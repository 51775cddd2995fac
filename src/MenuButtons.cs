/*
 * Bottom menu bar that keeps the highlighted button, notification badges and page events in step
 * with a ScrollSnap. Tapping a button calls ChangePage, which asks the snap to move. The snap's
 * page-change event then calls Toggle, which animates the buttons, raises the from and to events,
 * logs slot spins when leaving Slots, resets nested scrollers and clears that page's badge.
 * UpdateNotifications recomputes every badge from the counters and from player data. MenuPages
 * values index the button arrays, so the child button order must match the enum.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class MenuButtons : MonoBehaviour
{
  public enum MenuPages { Shop, Crew, Battle, Slots, Clans };
  public ScrollSnap snap;

  /// <summary>
  /// The bar starts on Battle, and Awake plays the instant active animation for that button.
  /// </summary>
  private int activeButton = (int)MenuPages.Battle;
  private int previousPage = (int)MenuPages.Battle;

  private Button[] buttons;

  /// <summary>
  /// Badge counter for each page, indexed by MenuPages value; a count of zero hides the badge.
  /// </summary>
  private int[] notifications;
  private GameObject[] notifObjects;

  private GameObject newCardNotif;
  private GameObject newSafeNotif;
  private GameObject x2SlotsRewardNotif;

  private GameObject chatNotif;

  public delegate void PageChangedFrom(int page);
  public event PageChangedFrom onPageChangedFrom;

  public delegate void PageChangedTo(int page);
  public event PageChangedTo onPageChangedTo;

  void Awake()
  {
    buttons = GetComponentsInChildren<Button>();
    // Toggle handles both swipes and ChangePage calls through this event; OnDestroy unsubscribes
    // it.
    snap.onPageChange += new ScrollSnap.PageSnapChange(Toggle);

    buttons[activeButton].GetComponent<Animator>().SetBool("Expand", true);
    buttons[activeButton].GetComponent<Animator>().SetTrigger("InstantActive");

    notifications = new int[buttons.Length];
    notifObjects = new GameObject[buttons.Length];

    for (int i = 0; i < buttons.Length; i++)
    {
      notifObjects[i] = buttons[i].transform.FindDeepChild("Notifs").gameObject;
    }

    newCardNotif = transform.FindDeepChild("NotifsRed").gameObject;
    newSafeNotif = transform.FindDeepChild("NotifsGreen").gameObject;
    x2SlotsRewardNotif = transform.FindDeepChild("NotifsGold").gameObject;

    chatNotif = transform.FindDeepChild("ChatNotifs").gameObject;

    UpdateNotifications();
  }

  void OnDestroy()
  {
    snap.onPageChange -= new ScrollSnap.PageSnapChange(Toggle);
  }

  public void ChangePage(int index)
  {
    // A tap on the current page is ignored, so no sound plays.
    if (activeButton == index)
      return;

    AudioManager.Instance.PlaySound(AudioManager.SoundClip.Stats);
    snap.ChangePage(index);
  }

  public void AddNotification(MenuPages type)
  {
    notifications[(int)type] += 1;
    UpdateNotifications();
  }

  public void SetNotification(MenuPages type, int value)
  {
    if (notifications == null)
      notifications = new int[buttons.Length];
    notifications[(int)type] = value;
    UpdateNotifications();
  }

  public void Toggle(int index)
  {
    if (activeButton == index)
      return;

    foreach (Button b in buttons)
    {
      b.GetComponent<Animator>().SetBool("Expand", false);
    }

    buttons[index].GetComponent<Animator>().SetBool("Expand", true);
    buttons[index].GetComponent<Animator>().SetTrigger("Pressed");
    // The from event receives the old page because activeButton is only updated afterwards.
    if (onPageChangedFrom != null)
      onPageChangedFrom(activeButton);
    if (onPageChangedTo != null)
      onPageChangedTo(index);

    previousPage = activeButton;
    activeButton = index;

    // Spins are logged and reset only when leaving Slots with a positive count.
    if (previousPage == (int)MenuPages.Slots)
    {
      var slot5reels = GameContext.Instance.ui.slots5Reels;
      if (slot5reels.TotalNumberOfSpins > 0)
      {
        GameContext.Instance.GA.LogEvent(GAWrapper.EventCategory.Slots, "Spins", "5reel", slot5reels.TotalNumberOfSpins);
        slot5reels.TotalNumberOfSpins = 0;
      }
    }

    ResetChildScrollers();

    // Visiting a page clears its badge, except on Clans.
    if (index != (int)MenuPages.Clans)
      notifications[index] = 0;
    UpdateNotifications();
  }

  private void ResetChildScrollers()
  {
    ScrollRectEx[] scrollRects = snap.GetComponentsInChildren<ScrollRectEx>();
    foreach (ScrollRectEx scroll in scrollRects)
    {
      // The snap's own ScrollRectEx is skipped, so the page position is not reset.
      if (scroll.gameObject != snap.gameObject)
        scroll.ResetPosition();
    }
  }

  public bool Isx2SlotsRewardNotifActive()
  {
    return x2SlotsRewardNotif.activeSelf;
  }

  public void UpdateNotifications()
  {
    for (int i = 0; i < notifications.Length; i++)
    {
      GameObject notificObj = notifObjects[i];
      // Any non-zero count shows the badge, but the number is written only for positive counts.
      notificObj.SetActive(notifications[i] != 0);
      if (notifications[i] > 0)
        notificObj.transform.Find("Text").GetComponent<Text>().text = notifications[i].ToString();
    }

    bool newCardNotif = false;
    // The red badge shows if any card is new; the loop stops at the first one.
    foreach (Card card in GameContext.Instance.Player.cards.Values)
    {
      if (card.isNew)
      {
        newCardNotif = true;
        break;
      }
    }
    this.newCardNotif.SetActive(newCardNotif);

    bool newSafeNotif = false;
    SafeController controller = GameContext.Instance.Player.safeController;
    // The green badge shows if any regular safe or the skull safe can be opened.
    foreach (Safe safe in controller.safes)
    {
      if (controller.CanOpenSafe(safe))
        newSafeNotif = true;
    }

    //Skull Safe
    if (controller.CanOpenSafe(controller.skullSafe))
      newSafeNotif = true;


    this.newSafeNotif.SetActive(newSafeNotif);

    this.x2SlotsRewardNotif.SetActive(GameContext.Instance.ui.slots5Reels.IsDoubleRewardAvailable());

    // The chat badge sums both unread counters.
    int unreadMessages = GameContext.Instance.Player.gf.numUnreadChatMessages + GameContext.Instance.Player.gf.numUnreadGFChatMessages;
    chatNotif.SetActive(unreadMessages > 0);
    if (unreadMessages > 0)
      chatNotif.GetComponentInChildren<Text>().text = unreadMessages.ToString();
  }
}
