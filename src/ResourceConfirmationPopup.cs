/*
 * Confirms spending chips on cash for one content entry, showing its title, description, image and
 * price when enabled. Init must be called before enabling. OnPurchase always closes the popup
 * first; it then pays and grants cash only if the player has enough chips, and otherwise nothing
 * else happens.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceConfirmationPopup : MonoBehaviour {
  private ShopItem.Content content;

  private void OnEnable() {
    UpdateInfo();
  }

  public void Init(ShopItem.Content content) {
    this.content = content;
  }

  public void OnPurchase() {
    Player player = Singleton<GameContext>.Instance.Player;

    PopupController.main.Pop();

    // The cast truncates priceValue toward zero, so 9.99 is checked and charged as 9.
    if (player.HaveChips((int)content.priceValue)) {
      
      Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Cash, "Buy", content.value.ToString(), 1);

      Singleton<GameContext>.Instance.Player.PayChips((int)content.priceValue);
      Singleton<GameContext>.Instance.Player.AddCash(content.value);
      // Marks the UI dirty before refreshing it, so the new cash and chip totals are redrawn.
      Singleton<GameContext>.Instance.ui.SetDirty();
      Singleton<GameContext>.Instance.ui.Refresh();
    }
  }

  private void UpdateInfo() {
    if (content != null) {
      transform.FindDeepChild("TitleText").GetComponent<Text>().text      = content.title;
      transform.FindDeepChild("DescriptionText").GetComponent<Text>().text = content.description;
      transform.FindDeepChild("IllustrationImage").GetComponent<Image>().sprite = new Spritesheet(Spritesheet.Name.Shop).GetSprite(content.imagePath);
      transform.FindDeepChild("PrimaryText").GetComponent<Text>().text    = content.price;
    }
  }
}
