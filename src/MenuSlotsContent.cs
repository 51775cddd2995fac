/*
 * Slots page that stops its lights animator and button animators while hidden and restarts them
 * when shown, on top of the base alpha toggle.
 */
using UnityEngine;

public class MenuSlotsContent : MenuContent
{
  private Animator lights;
  private Animator[] buttons;

  protected override void Awake()
  {
    base.Awake();
    lights = transform.FindDeepChild("Slots/Box/Frame/Lights").GetComponent<Animator>();
    buttons = transform.FindDeepChild("Slots/Box/Buttons").GetComponentsInChildren<Animator>();
  }

  public override void Hide()
  {
    base.Hide();
    lights.enabled = false;
    foreach (Animator b in buttons)
      b.enabled = false;
  }

  public override void Show()
  {
    base.Show();
    lights.enabled = true;
    foreach (Animator b in buttons)
      b.enabled = true;
  }
}
