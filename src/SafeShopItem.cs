/*
 * Shows a safe shop tile's icon and a localized name built from the safe type plus the word Safe.
 */
using UnityEngine;
using UnityEngine.UI;
using LocalizedString;

public class SafeShopItem : ShopItem {
  public override void UpdateItem() {
    Safe.Type type = SafeUtils.IdMap[content.id];

    Image img = transform.Find("SafeIapImage").GetComponent<Image>();
    img.sprite = new Spritesheet(Spritesheet.Name.UI).GetSprite(content.imagePath);

    // Example: type Golden looks up key SAFE_TYPE_GOLDEN with fallback "Golden", then adds a space
    // and the SAFE text.
    string text = type.ToString().T("SAFE_TYPE_" + type.ToString().ToUpper()) + " " + "Safe".T("SAFE");
    Text title = transform.Find("SafeNameText").GetComponent<Text>();
    title.text = text;
  }
}
