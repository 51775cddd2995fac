/*
 * Builds the chip-purchase shop from the in-app config. Refresh clears the four grids, rebuilds
 * the content list from enabled, purchasable store products, then creates one item prefab and one
 * price plate per entry. InitDefaultItems must run before AddItems, because it fills both content
 * and shopItems, which AddItems reads by the same index. The first three entries go to the top
 * grids and the rest to the bottom ones. Clicking an item passes its content to the IAP
 * confirmation popup.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using LocalizedString;

public class ChipShop : Shop {
  private Transform topGrid;
  private Transform bottomGrid;
  private Transform topGridPlates;
  private Transform bottomGridPlates;
  private GameObject pricePlate;
  
  /// <summary>
  /// One loaded prefab per content entry, in the same order as content; entry i uses prefab
  /// ShopChipItem(i+1).
  /// </summary>
  private System.Collections.ArrayList shopItems = new System.Collections.ArrayList();
  
  public bool itemsCreated;

  private void Awake() {
    topGrid = transform.FindDeepChild("TopChipGrid");
    bottomGrid = transform.FindDeepChild("BottomChipGrid");
    
    topGridPlates = transform.FindDeepChild("TopChipGridPlates");
    bottomGridPlates = transform.FindDeepChild("BottomChipGridPlates");

    pricePlate = GSResources.Load("Prefabs/UI/Shop/PricePlates/PricePlateContainer") as GameObject;

    shopItem = GSResources.Load("Prefabs/UI/Shop/ShopChipItem");
    popup = GameObject.Find("Popups").transform.Find("IAPConfirmationPopup").gameObject;
  }

  /// <summary>
  /// Destroy is deferred to the end of the frame, so the old children are still present while
  /// AddItems appends the new ones.
  /// </summary>
  private void Clear() {
    foreach (Transform t in topGrid) {
      Destroy(t.gameObject);
    }
    foreach (Transform t in bottomGrid) {
      Destroy(t.gameObject);
    }
    foreach (Transform t in topGridPlates) {
      Destroy(t.gameObject);
    }
    foreach (Transform t in bottomGridPlates) {
      Destroy(t.gameObject);
    }
  }

  protected override void AddItems() {
    // If the config was null, content has just been cleared, so this loop does not run and the
    // stale shopItems are never read.
    for (int i = 0; i < content.Count; i++) {
      var plate = Instantiate(pricePlate);
      var itemObject = Instantiate(shopItems[i] as GameObject);

      // Example: with five entries, indices 0 to 2 go to the top grid and plates, and 3 and 4 go
      // to the bottom ones. Each plate is parented in step with its item, so plate i lines up with
      // item i.
      if (i < 3) {
        plate.transform.SetParent(topGridPlates, false);
        itemObject.transform.SetParent(topGrid, false);
      } else {
        plate.transform.SetParent(bottomGridPlates, false);
        itemObject.transform.SetParent(bottomGrid, false);
      }
      var priceText = plate.transform.FindDeepChild("PriceText").GetComponent<Text>();
      priceText.text = content[i].price;
      var item = itemObject.GetComponent<ChipShopItem>();
      item.Init(this, content[i]);
    }
  }

  public override void Refresh() {
    Clear();
    InitDefaultItems();
    AddItems();
  }
  
  public override void OnClick(ShopItem item) {
    AudioManager.Instance.PlaySound(AudioManager.SoundClip.SelectCard);

    if (popup) {
      popup.GetComponent<IAPConfirmationPopup>().Init(item.GetContent());
      PopupController.main.Show(PopupType.IAP);
    }
  }

  private void InitDefaultItems() {
    // Cleared before the config check, so a missing config leaves the shop empty.
    content.Clear();

    var jsonConfig = Singleton<GameContext>.Instance.Config.GetInappConfig();
    if (jsonConfig != null) {
      var inappConfigs = Singleton<GameContext>.Instance.Config.GetInappConfig().list;
      foreach (JSONObject sku in inappConfigs) {
        // Only the exact string "true" enables an entry; any other value skips it.
        if (sku["enabled"].str != "true") {
          continue;
        }
        
        var id = sku["id"].str;
        var product = Singleton<GameContext>.Instance.InappController.GetProduct(id);
        // Products the store cannot return or cannot sell are skipped, so content positions may
        // differ from config positions.
        if (product == null || !product.availableToPurchase) {
          continue;
        }

        // The amount is parsed from a config string, and int.Parse throws on non-numeric text. The
        // store title is cut at '(' by the Content constructor.
        content.Add(new ShopItem.Content(
          id,            
          product.metadata.localizedTitle,
          product.metadata.localizedDescription,
          int.Parse(sku["amount"].str),         
          product.metadata.localizedPriceString,
          (float)product.metadata.localizedPrice,
          sku["icon"].str));
      }

      // Rebuilt after content, with one prefab per kept entry.
      shopItems.Clear();
      for (int i = 0; i < content.Count; i++) {
        shopItems.Add(
          GSResources.Load("Prefabs/UI/Shop/ShopChip/ShopChipItem" + (i + 1))
        );
      }
    }
  }
}
