/*
 * Plays the post-match reward effects on the menu: a stream of skull icons, cash and chip particle
 * bursts, and a safe that flies back into its slot. Launch reads the player's last-match gains,
 * sets the HUD to show the totals from before the match, and schedules the cash, chip and safe
 * animations with Invoke. It enables the component only when skulls are owed. Update then spawns
 * one skull per cooldown until the count is reached, and a coroutine plays a closing explosion and
 * disables the component again. Update relies on the prefabs and spawn parent resolved in Awake.
 */
using EasyButtons;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using System.Linq;

public class MatchRewardsVisuals: MonoBehaviour
{
  /// <summary>
  /// Number of skulls to release in the current launch, copied from the player's delayed skulls;
  /// Update stops once numSkullsReleased reaches it.
  /// </summary>
  private int numSkullsRewarded;
  private Transform parent;
  private GameObject skullPrefab;
  private GameObject skullSafeExplosionPrefab;
  private GameObject safePrefab;
  /// <summary>
  /// Seconds left until the next skull. Launch sets it to 0, so the first skull appears on the
  /// first enabled frame.
  /// </summary>
  private float cooldown;
  private int numSkullsReleased;

  /// <summary>
  /// Gap after the first skull; thirdSkullDelay is the gap after each later one. With the defaults
  /// and three skulls, they spawn at 0, 1 and 1.5 seconds.
  /// </summary>
  public float secondSkullDelay = 1f;
  public float thirdSkullDelay = 0.5f;

  void Awake()
  {
    parent = GameObject.Find("Canvas").transform.FindDeepChild("BattleBG");

    skullPrefab = GSResources.Load<GameObject>("Prefabs/UI/MainMenu/MatchRewards/ReceivedSkull");
    skullSafeExplosionPrefab = GSResources.Load<GameObject>("Prefabs/UI/MainMenu/MatchRewards/ReceivedSkullsExplosion");
    safePrefab = GSResources.Load<GameObject>("Prefabs/UI/MainMenu/MatchRewards/ReceivedSafe");
    // Starts disabled so Update does nothing until Launch has skulls to release.
    enabled = false;
  }

  public void Launch()
  {
    Player player = GameContext.Instance.Player;

    cooldown = 0;
    numSkullsReleased = 0;
    numSkullsRewarded = player.delayedSkulls;

    if (numSkullsRewarded > 0)
      enabled = true;

    if (player.cashGotLastMatch > 0)
    {
      // The HUD first shows cash minus the last-match gain, so 500 cash with 120 gained shows 380;
      // RefreshTopHud, invoked from StartCashAnimation, later shows the real total.
      GameContext.Instance.ui.SetShownCash(GameContext.Instance.Player.cash - GameContext.Instance.Player.cashGotLastMatch);
      // Invoke looks the method up by name, so this string must match StartCashAnimation.
      Invoke("StartCashAnimation", 1f);
    }

    if (player.chipsGotLastMatch > 0)
    {
      GameContext.Instance.ui.SetShownChips(GameContext.Instance.Player.chips - GameContext.Instance.Player.chipsGotLastMatch);
      Invoke("StartChipsAnimation", 1f);
    }

    if (player.safeGotLastMatch != null)
    {
      Safe safe = GameContext.Instance.Player.safeGotLastMatch;
      // No SafeItem holds the safe once it has been opened or exchanged.
      SafeItem safeItem = transform.FindDeepChild("SafePanel").GetComponentsInChildren<SafeItem>().FirstOrDefault(s => s.safe == safe);
      if (safeItem != null)
      {
        // The slot shows as inactive until the flying safe lands; OnSafeFinished switches it back.
        safeItem.transform.Find("Active").gameObject.SetActive(false);
        safeItem.transform.Find("Inactive").gameObject.SetActive(true);
      }

      // Fires 0.4 seconds after the cash and chip animations.
      Invoke("StartSafeAnimation", 1.4f);
    }
  }

  void Update()
  {
    if (numSkullsReleased == numSkullsRewarded)
      return;

    cooldown -= Time.deltaTime;

    if (cooldown <= 0)
    {
      // Passing false keeps the prefab's local layout under the BattleBG parent.
      var go = Instantiate(skullPrefab, parent, false);
      SetupAnimation(go);
      // Two seconds outlasts the 1.5 second skull sequence built in SetupAnimation.
      Destroy(go, 2f);
      numSkullsReleased += 1;

      if (numSkullsReleased == 1)
        cooldown = secondSkullDelay;
      else cooldown = thirdSkullDelay;

      // After the last skull has spawned, the closing explosion is queued.
      if (numSkullsReleased == numSkullsRewarded)
        StartCoroutine(LaunchSkullSafeExplosions());
    }
  }

  IEnumerator LaunchSkullSafeExplosions()
  {

    // The 1.5 second wait matches the length of the last skull's sequence.
    yield return new WaitForSeconds(1.5f);
      // The explosion plays only while the main popup and the Library window are current and no
      // matchmaking popup is showing; otherwise it is skipped, but the component is still
      // disabled.
      if (PopupController.main.currentPopup == PopupType.Main &&
          WindowController.main.currentWindow == WindowType.Library &&
          !GameContext.Instance.ui.searchingForMatchPopup.activeSelf)
      {
      var go = Instantiate(skullSafeExplosionPrefab, parent, false);
      Destroy(go, 2f);
    }

    enabled = false;
  }

  private void SetupAnimation(GameObject skull)
  {
    // Scale timeline: grow from 0 to 1 over 1 s, hold for 0.3833 s, then shrink over 0.1167 s, for
    // 1.5 s in total.
    Sequence scaleSequence = DOTween.Sequence();
    scaleSequence.Append(skull.transform.DOScale(new Vector3(1f, 1f, 1f), 1f));
    scaleSequence.AppendInterval(0.3833f);
    scaleSequence.Append(skull.transform.DOScale(Vector3.zero, 0.1167f));
    // DOTween reads start values when a tween starts playing, so setting scale and position after
    // building the sequences still makes them begin from these values.
    skull.transform.localScale = Vector3.zero;

    Vector2 pos = GetRandomPosition();
    RectTransform skullRect = skull.GetComponent<RectTransform>();
    Sequence moveSequence = DOTween.Sequence();
    // Rises 95 units above the random start over 1 s, then flies to the fixed anchor (-250, 340)
    // over 0.5 s, with InQuad easing over the whole move.
    moveSequence.Append(skullRect.DOAnchorPosY(pos.y + 95f, 1f, false));
    moveSequence.Append(skullRect.DOAnchorPos(new Vector2(-250f, 340f), 0.5f, false));
    moveSequence.SetEase(Ease.InQuad);
    skullRect.anchoredPosition = pos;
    Sequence skullSequence = DOTween.Sequence();
    skullSequence.Insert(0f, scaleSequence);
    skullSequence.Insert(0f, moveSequence);
    // Awards the skull at 1.4667 s, just before the 1.5 s animation ends.
    skullSequence.InsertCallback(1.4667f, new TweenCallback(skull.GetComponent<SkullSafeEvent>().GiveSkull));
    skullSequence.Play();
  }

  private Vector2 GetRandomPosition()
  {
    // x is in the range -90 to 80 and y in the range -100 to 30, in anchored units.
    return new Vector2(Random.Range(-90f, 80f), Random.Range(-100f, 30f));
  }

  /// <summary>
  /// The EasyButtons attribute also lets this method be triggered from the inspector.
  /// </summary>
  [Button]
  public void StartCashAnimation()
  {
    ParticleSystem ps = transform.FindDeepChild("HudParticleSystems").Find("CashPS").GetComponent<ParticleSystem>();
    ps.Play();
    GameContext.Instance.ui.Invoke("RefreshTopHud", 1.25f);

  }

  [Button]
  public void StartChipsAnimation()
  {
    ParticleSystem ps = transform.FindDeepChild("HudParticleSystems").Find("ChipsPS").GetComponent<ParticleSystem>();
    var emission = ps.emission;
    // Two particles per second per chip plus one, capped at 20: 3 chips gives 7, and 10 chips
    // gives 21, capped to 20.
    emission.rateOverTime = Mathf.Min((GameContext.Instance.Player.chipsGotLastMatch * 2) + 1, 20);
    ps.Play();
    GameContext.Instance.ui.Invoke("RefreshTopHud", 1.25f);
  }

  [Button]
  public void StartSafeAnimation()
  {
    Safe safe = GameContext.Instance.Player.safeGotLastMatch;
    // The item is looked up again when the animation fires; if no item holds the safe, nothing
    // flies.
    SafeItem safeItem = transform.FindDeepChild("SafePanel").GetComponentsInChildren<SafeItem>().FirstOrDefault(s => s.safe == safe); ;
    if (safeItem != null) {

      GameObject flyingSafe = Instantiate(safePrefab, safeItem.transform.parent.parent, false);
      Transform finalPos = safeItem.transform.FindDeepChild("Icon");
      // Copies the slot's icon sprite so the flying safe matches the safe it lands on.
      flyingSafe.GetComponent<Image>().sprite = finalPos.GetComponent<Image>().sprite;


      Sequence seq = DOTween.Sequence();
      seq.AppendInterval(0.5f);
      // Waits 0.5 s, then moves in world space to the icon over 2 s, so OnComplete runs at 2.5 s.
      seq.Append(flyingSafe.transform.DOMove(finalPos.position, 2f).SetEase(Ease.InOutCubic));
      seq.OnComplete(()=> {
        OnSafeFinished(safeItem, flyingSafe);
      });

      // The punch scale runs on its own, outside seq, and starts immediately.
      flyingSafe.transform.DOPunchScale(new Vector3(1.5f, 1.5f, 1.5f), 1.4f, 2, 0.5f);
    }


  }

  /// <summary>
  /// Removes the flying copy and restores the slot that Launch switched to inactive.
  /// </summary>
  void OnSafeFinished(SafeItem safeItem, GameObject flyingSafe)
  {
    Destroy(flyingSafe);
    safeItem.transform.Find("Active").gameObject.SetActive(true);
    safeItem.transform.Find("Inactive").gameObject.SetActive(false);
  }


}
