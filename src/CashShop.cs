/*
 * Turns each chip pack into a cash offer worth the pack's chips times cash_per_chip. A click
 * passes the offer to the resource confirmation popup rather than charging here.
 */
using UnityEngine;
using UnityEngine.UI;

// Shop of cash packs paid for with chips at the config's "cash_per_chip"; buying goes through the
// resource confirmation popup.
public class CashShop : PlateShop {
  public int[] chipPacks = { 10, 50, 250 };

  private void Awake() {
    Load("ShopCashGrid", "CashGridPlates", "Prefabs/UI/Shop/ShopCashItem", "Prefabs/UI/Shop/PricePlates/PricePlateContainerChip");
  }

  protected override void ShowItem(GameObject item, ShopItem.Content offer) {
    item.transform.FindDeepChild("CashImage").GetComponent<Image>().sprite = new Spritesheet(Spritesheet.Name.Shop).GetSprite(offer.imagePath);
  }

  public override void OnClick(ShopItem item) {
    AudioManager.Instance.PlaySound(AudioManager.SoundClip.SelectCard);
    // Init runs before Show so the popup opens with this offer's content.
    PopupController.main.GetFirstPopup(PopupType.ResourceConfirmation).GetComponent<ResourceConfirmationPopup>().Init(item.GetContent());
    PopupController.main.Show(PopupType.ResourceConfirmation);
  }

  protected override void InitDefaultItems() {
    int cashPerChip = Singleton<GameContext>.Instance.Config.GetCustomInt("cash_per_chip");
    for (int i = 0; i < chipPacks.Length; i++) {
      // With cash_per_chip set to 20, the 50-chip pack gives 1000 cash.
      int cash = chipPacks[i] * cashPerChip;
      // Ids and image names count from 1, so the first pack is cash_1 and uses cash_pack_1.
      content.Add(new ShopItem.Content("cash_" + (i + 1), "{0} Cash".T("CASH_SHOP_PACK_TITLE", cash),
        "Get {0} cash for {1} chips".T("CASH_SHOP_PACK_DESCRIPTION", cash, chipPacks[i]), cash,
        chipPacks[i].ToString(), chipPacks[i], "cash_pack_" + (i + 1)));
    }
  }
}
