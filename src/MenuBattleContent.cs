/*
 * Battle menu page that, on top of the base alpha toggle, turns its dust particles and every
 * safe's particles off when hidden and back on when shown.
 */
using UnityEngine;

public class MenuBattleContent : MenuContent
{
  private GameObject particles;

  protected override void Awake()
  {
    base.Awake();
    particles = transform.FindDeepChild("ParticlesDust").gameObject;
  }

  public override void Hide()
  {
    base.Hide();
    particles.SetActive(false);
    GameContext.Instance.Player.safeController.SwitchAllSafeParticles(false);
  }

  public override void Show()
  {
    base.Show();
    particles.SetActive(true);
    GameContext.Instance.Player.safeController.SwitchAllSafeParticles(true);
  }
}
