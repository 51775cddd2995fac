/*
 * Base for a menu page that hides by dropping its CanvasGroup alpha to zero and tracks that state
 * for Enabled; subclasses add to Show and Hide.
 */
using UnityEngine;
public class MenuContent : MonoBehaviour
{
  [HideInInspector]
  public bool Enabled
  {
    get
    {
      return !hidden;
    }
  }

  protected bool hidden;
  private CanvasGroup canvasGroup;

  protected virtual void Awake()
  {
    canvasGroup = GetComponent<CanvasGroup>();
  }

  public virtual void Hide()
  {
    canvasGroup.alpha = 0f;
    hidden = true;
  }

  public virtual void Show()
  {
    canvasGroup.alpha = 1f;
    hidden = false;
  }
}
