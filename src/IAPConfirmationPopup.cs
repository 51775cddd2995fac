/*
 * Shows an in-app purchase confirmation for one shop content entry and starts the purchase. Init
 * must be called before the popup is enabled, because OnEnable fills the labels from the stored
 * content and does nothing while content is null. In the editor or in non-mobile debug builds,
 * chips are granted directly; otherwise the spinner is shown and a store purchase starts.
 */
using UnityEngine;
using UnityEngine.UI;
using LocalizedString;

public class IAPConfirmationPopup : MonoBehaviour {
  private ShopItem.Content content;

  private void OnEnable() {
    UpdateInfo();
  }

  public void Init(ShopItem.Content content) {
    this.content = content;
  }
  
  public void OnPurchase() {
    if (Application.isEditor || (Debug.isDebugBuild && !Application.isMobilePlatform)) {
      
      Player player = Singleton<GameContext>.Instance.Player;
      player.AddChips(content.value);

      // The gift is 5% of the chips, rounded: 1000 chips give 50, and 30 chips give 2.
      int amount = Mathf.RoundToInt(content.value * 0.05f);     
      Singleton<GameContext>.Instance.Player.gf.SetUnsentChipsGift(amount);
      
      Singleton<GameContext>.Instance.ui.Refresh();
      PopupController.main.Pop();
    } else {
      Singleton<GameContext>.Instance.ui.ShowSpinner();
      Singleton<GameContext>.Instance.InappController.BuyProductID(content.id);
    }
  }

  private void UpdateInfo() {
    if (content != null) {
      transform.FindDeepChild("TitleText").GetComponent<Text>().text = content.title;
      transform.FindDeepChild("DescriptionText").GetComponent<Text>().text = content.description;
      transform.FindDeepChild("IllustrationImage").GetComponent<Image>().sprite = new Spritesheet(Spritesheet.Name.Shop).GetSprite(content.imagePath);
      transform.FindDeepChild("PrimaryText").GetComponent<Text>().text = content.price;
    }
  }
}
