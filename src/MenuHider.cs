/*
 * Hides menu pages scrolled out of view and shows those in view, based on the ScrollRectEx
 * horizontal position. Start collects the pages from Content's direct children in order, so each
 * list index matches the page's position.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuHider : MonoBehaviour
{
  private ScrollRectEx scroll;
  private RectTransform content;

  private List<MenuContent> menus = new List<MenuContent>();

  void Awake()
  {
    scroll = GetComponent<ScrollRectEx>();
    content = transform.FindDeepChild("Content").GetComponent<RectTransform>();
  }

  void Start()
  {
    foreach (RectTransform rect in content)
    {
      menus.Add(rect.GetComponent<MenuContent>());
    }
  }

  /// <summary>
  /// Showing every page on disable keeps none of them invisible.
  /// </summary>
  void OnDisable()
  {
    foreach (MenuContent menu in menus)
      menu.Show();
  }

  void Update()
  {
    int index = 0;
    float pos = scroll.horizontalNormalizedPosition;

    foreach (MenuContent menu in menus)
    {
      // Position times 4 maps the range 0 to 1 onto pages 0 to 4, and the 0.0075 margin hides a
      // barely visible neighbour. At 0.6 the values are floor(2.43) = 2 and ceil(2.37) = 3, so
      // pages 2 and 3 show; at 0.502 both give 2, so only page 2 shows.
      bool enable = (index == Mathf.FloorToInt((pos + 0.0075f) * 4)) || (index == Mathf.CeilToInt((pos - 0.0075f) * 4));
      if (enable && !menu.Enabled)
        menu.Show();
      else if (!enable && menu.Enabled)
        menu.Hide();
      ++index;
    }
  }
}
