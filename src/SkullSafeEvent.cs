/*
 * Plays a punch-scale on the skull safe and its progress bar, then uses up one delayed skull and
 * refreshes the safe's display.
 */
using UnityEngine;
using DG.Tweening;

public class SkullSafeEvent : MonoBehaviour {

  GameObject skullSafe;
  GameObject skullProgressBar;

  void Awake() {
    GameObject battle = GameObject.Find("BattleBG/Battle");
    skullSafe = battle.transform.Find("SkullSafe").gameObject;
    skullProgressBar = battle.transform.Find("SkullSafeBottom").gameObject;
  }

  public void GiveSkull() {
    // Completing any running tween first keeps rapid calls from stacking scale offsets.
    skullSafe.transform.DOKill(true);
    skullSafe.transform.DOPunchScale(new Vector3(0.05f, 0.05f, 1f), 0.2f, 1, 1f);
    skullProgressBar.transform.DOKill(true);
    skullProgressBar.transform.DOPunchScale(new Vector3(0.05f, 0.05f, 1f), 0.2f, 1, 1f);
    
    // Clamped so the count never goes below zero.
    Singleton<GameContext>.Instance.Player.delayedSkulls = Mathf.Max(Singleton<GameContext>.Instance.Player.delayedSkulls - 1, 0);
    skullSafe.GetComponent<SafeSkull>().Refresh();
  }
}
