/*
 * A single shop tile bound to its shop and its content. Init stores both and then calls
 * UpdateItem, so subclasses fill visuals from set content; OnClick passes the tile to its shop.
 * Content is the data record shared by shop tiles and the confirmation popups.
 */
using System;
using UnityEngine;

public class ShopItem : MonoBehaviour {
  public class Content {
    public string id;  
    public string title;
    public string description;
    public int value;
    public string price;
    public float priceValue;
    public string imagePath;
    
    public Content(
            string id,
            string title,
            string description,
            int amount, 
            string price, 
            float priceValue, 
            string imagePath) {    
      this.id = id;
      // Keeps text before the first '(': "500 Chips (Game)" becomes "500 Chips " with its trailing
      // space. A title without '(' is unchanged, and a null title throws.
      this.title = title.Split(new []{'('})[0];
      this.description = description;
      // value holds the granted amount, such as chips or cash; priceValue is the numeric cost.
      this.value = amount;
      this.price = price;
      this.priceValue = priceValue;
      this.imagePath = imagePath;
    }
  }
  
  protected Shop shop;
  
  protected Content content;

  public virtual void Init(Shop shop, Content content) {
    this.shop = shop;
    this.content = content;
    UpdateItem();
  }

  public virtual void OnClick() {
    shop.OnClick(this);
  }

  public Content GetContent() {
    return content;
  }

  public virtual string GetImagePath() {
    return content.imagePath;
  }

  public virtual void UpdateItem() {}
}
