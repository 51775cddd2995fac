/*
 * A switcher entry that carries a leaderboard filter and raises onFilterSelected with it when
 * clicked. It tints its BGImage with enabledColor or disabledColor as its active state changes.
 */
using UnityEngine.UI;

public class ReputationSwitcherElement : SwitcherElement
{
  public LeaderboardsPopup.Filter filter;

  public delegate void OnFilterSelected(LeaderboardsPopup.Filter filter);
  public event OnFilterSelected onFilterSelected;

  public UnityEngine.Color enabledColor;
  public UnityEngine.Color disabledColor;
  Image bg;

  public override void Init()
  {
    bg = transform.Find("BGImage").GetComponent<Image>();
  }

  public override void OnClick()
  {
    // Moved to the last sibling so it draws above its siblings.
    this.transform.SetAsLastSibling();
    base.OnClick();
    onFilterSelected(filter);
  }

  public override void SetActive(bool active)
  {
    base.SetActive(active);
    bg.color = active ? enabledColor : disabledColor;
  }
}
