/*
 * Fills a chip shop tile's icon, title and amount label from its content; the base Init calls
 * UpdateItem after storing that content.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChipShopItem : ShopItem {
  public override void UpdateItem() {
    Image img = transform.Find("ChipIapImage").GetComponent<Image>();
    img.sprite = new Spritesheet(Spritesheet.Name.Shop).GetSprite(content.imagePath);

    Text title = transform.Find("TitleText").GetComponent<Text>();
    title.text = content.title;

    Text cost = transform.Find("CostText").GetComponent<Text>();
    cost.text = content.value.ToString();
  }
}
