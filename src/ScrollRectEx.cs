/*
 * A ScrollRect that passes a drag along an axis it cannot scroll to every ancestor component
 * handling the same drag event, and that can animate to a normalized position. OnBeginDrag picks
 * the route from the first delta and OnEndDrag resets it. isDragEnabled blocks the begin, drag and
 * end callbacks. SetTargetScroll starts a linear lerp that Update advances each frame.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectEx : ScrollRect
{
  /// <summary>
  /// Set in OnBeginDrag and read by OnDrag and OnEndDrag, so one whole gesture goes one way.
  /// </summary>
  private bool routeToParent;

  [Tooltip("When reseting scroller we use this values to set vertical and horizontal normalized positions (0 - 1)")]
  public Vector2 defaultPosition = new Vector2(0.0f, 1f);

  [HideInInspector]
  public bool isDragEnabled = true;

  Vector2 start  = new Vector2(0, 0);
  Vector2 target = new Vector2(0, 0);

  float time     = 0;
  float progress = 0;

  private void Update()
  {
    AutoScrollUpdate();
  }

  private void AutoScrollUpdate()
  {
    // Runs while progress < time, so with time 0 it never runs. With t = 2 at 60 fps, each frame
    // moves about 1/120 of the way. The last step can pass 1, but Mathf.Lerp clamps it.
    if (progress < time)
    {
      progress += Time.deltaTime;
      this.horizontalNormalizedPosition = Mathf.Lerp(start.x, target.x, progress / time);
      this.verticalNormalizedPosition   = Mathf.Lerp(start.y, target.y, progress / time);
    }
  }

  private void DoForParents<T>(Action<T> action) where T : IEventSystemHandler
  {
    for (Transform parent = this.transform.parent; parent != null; parent = parent.parent)
    {
      foreach (Component component in parent.GetComponents<Component>())
      {
        // Every ancestor level is searched, so each matching component up to the root receives the
        // event.
        if (component is T)
          action((T)(IEventSystemHandler)component);
      }
    }
  }

  public override void OnInitializePotentialDrag(PointerEventData eventData)
  {
    // Parents are always initialized, because the route is only decided in OnBeginDrag.
    this.DoForParents<IInitializePotentialDragHandler>(parent => parent.OnInitializePotentialDrag(eventData));
    base.OnInitializePotentialDrag(eventData);
  }

  public override void OnDrag(PointerEventData eventData)
  {
    if (!isDragEnabled)
      return;
    if (this.routeToParent)
      this.DoForParents<IDragHandler>(parent => parent.OnDrag(eventData));
    else
      base.OnDrag(eventData);
  }

  public override void OnBeginDrag(PointerEventData eventData)
  {
    if (!isDragEnabled)
      return;
    // Motion mostly along an axis this view can't scroll goes to the parents. Equal deltas stay
    // here.
    if (!this.horizontal && Math.Abs(eventData.delta.x) > Math.Abs(eventData.delta.y))
      this.routeToParent = true;
    else if (!this.vertical && Math.Abs(eventData.delta.x) < Math.Abs(eventData.delta.y))
      this.routeToParent = true;
    else
      this.routeToParent = false;
    if (this.routeToParent)
      this.DoForParents<IBeginDragHandler>(parent => parent.OnBeginDrag(eventData));
    else
      base.OnBeginDrag(eventData);
  }

  public override void OnEndDrag(PointerEventData eventData)
  {
    if (!isDragEnabled)
      return;
    if (this.routeToParent)
      this.DoForParents<IEndDragHandler>(parent => parent.OnEndDrag(eventData));
    else
      base.OnEndDrag(eventData);
    this.routeToParent = false;
  }

  public void ResetPosition()
  {
    // Ends any running animation before jumping to defaultPosition.
    this.progress = this.time;
    this.horizontalNormalizedPosition = this.defaultPosition.x;
    this.verticalNormalizedPosition = this.defaultPosition.y;
  }

  public void SetTargetScroll(Vector2 normalizedPosition, float t = 1f)
  {
    this.progress = 0f;
    this.time = t;

    this.start = new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
    this.target = normalizedPosition;
  }
}
