/*
 * Base for shop panels: holds content entries and an item prefab, with empty virtual hooks for
 * subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shop : MonoBehaviour {
  
  public List<ShopItem.Content> content = new List<ShopItem.Content>();

  protected Object shopItem;
  
  [HideInInspector]
  public GameObject popup;
  
  protected virtual void AddItems() {}

  public virtual void Refresh() {}

  public virtual void OnClick(ShopItem item) {}
}
