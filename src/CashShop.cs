using UnityEngine;
using UnityEngine.UI;

// Shop of cash packs paid for with chips at the config's "cash_per_chip"; buying goes through the
// resource confirmation popup.
public class CashShop : Shop {
  public int[] chipPacks = { 10, 50, 250 };

  private Transform grid;
  private Transform pricePlateGrid;
  private Object pricePlate;

  private void Awake() {
    grid = transform.FindDeepChild("ShopCashGrid");
    pricePlateGrid = transform.FindDeepChild("CashGridPlates");

    shopItem = GSResources.Load("Prefabs/UI/Shop/ShopCashItem");
    pricePlate = GSResources.Load("Prefabs/UI/Shop/PricePlates/PricePlateContainerChip");
  }

  private void Clear() {
    foreach (Transform t in grid) {
      Destroy(t.gameObject);
    }
    foreach (Transform t in pricePlateGrid) {
      Destroy(t.gameObject);
    }
  }

  protected override void AddItems() {
    for (int i = 0; i < content.Count; i++) {
      GameObject price = Instantiate(pricePlate) as GameObject;
      price.transform.SetParent(pricePlateGrid, false);
      price.transform.FindDeepChild("PriceText").GetComponent<Text>().text = content[i].price;

      GameObject item = Instantiate(shopItem) as GameObject;
      item.transform.SetParent(grid, false);
      item.transform.FindDeepChild("CashImage").GetComponent<Image>().sprite = new Spritesheet(Spritesheet.Name.Shop).GetSprite(content[i].imagePath);
      item.transform.FindDeepChild("TitleText").GetComponent<Text>().text = content[i].title;
      item.GetComponent<ShopItem>().Init(this, content[i]);
    }
  }

  public override void Refresh() {
    Clear();
    InitDefaultItems();
    AddItems();
  }

  public override void OnClick(ShopItem item) {
    AudioManager.Instance.PlaySound(AudioManager.SoundClip.SelectCard);
    PopupController.main.GetFirstPopup(PopupType.ResourceConfirmation).GetComponent<ResourceConfirmationPopup>().Init(item.GetContent());
    PopupController.main.Show(PopupType.ResourceConfirmation);
  }

  private void InitDefaultItems() {
    content.Clear();

    int cashPerChip = Singleton<GameContext>.Instance.Config.GetCustomInt("cash_per_chip");
    for (int i = 0; i < chipPacks.Length; i++) {
      int cash = chipPacks[i] * cashPerChip;
      content.Add(new ShopItem.Content("cash_" + (i + 1), "{0} Cash".T("CASH_SHOP_PACK_TITLE", cash),
        "Get {0} cash for {1} chips".T("CASH_SHOP_PACK_DESCRIPTION", cash, chipPacks[i]), cash,
        chipPacks[i].ToString(), chipPacks[i], "cash_pack_" + (i + 1)));
    }
  }
}
