/*
 * Offers three fixed safe types for chips, priced by the player's current city. Refresh clears
 * both grids, rebuilds content with prices from SafeUtils, then creates an item and a price plate
 * for each entry. Clicking an item opens a SafePopup for that type, and its action calls OnBuy.
 * OnBuy recomputes the price, charges chips, creates and opens an unlocked safe in the loot
 * window, then saves, logs and refreshes the UI.
 */
using UnityEngine;
using UnityEngine.UI;
using LocalizedString;

public class SafeShop : Shop {
  private Transform grid;
  private Transform pricePlateGrid;
  
  Object pricePlate;

  private void Awake() {
    grid = transform.FindDeepChild("ShopSafeGrid");
    pricePlateGrid = transform.FindDeepChild("SafeGridPlates");
    
    shopItem = GSResources.Load("Prefabs/UI/Shop/ShopSafeItem");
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

  /// <summary>
  /// Plates and items go to separate grids in the same index order, so plate i lines up with item
  /// i.
  /// </summary>
  protected override void AddItems() {
    for (int i = 0; i < content.Count; i++) {
      var itemObject = Instantiate(shopItem) as GameObject;
      GameObject plate = Instantiate(pricePlate) as GameObject;
      plate.transform.SetParent(pricePlateGrid, false);
      var priceText = plate.transform.FindDeepChild("PriceText").GetComponent<Text>();
      priceText.text = content[i].price;
      
      itemObject.transform.SetParent(grid, false);
      
      var item = itemObject.GetComponent<SafeShopItem>();
      item.Init(this, content[i]);
    }
  }

  public override void Refresh() {
    Clear();
    InitDefaultItems();
    AddItems();
  }

  public override void OnClick(ShopItem item) {
    // The id must be a key in IdMap; otherwise the dictionary indexer throws.
    Safe.Type safeType = SafeUtils.IdMap[item.GetContent().id];
    int currentCity = Singleton<GameContext>.Instance.Player.currentCity;
    
    PopupController.main.Show(PopupType.SafePopup)
        .GetComponent<SafePopup>()
        .SetSafe(safeType, currentCity)
        .SetAction(() => OnBuy(item));
  }

  private void InitDefaultItems() {
    // The list is rebuilt on each refresh, so prices follow the city current at that moment.
    content.Clear();
    
    content.Add(CreateContent("safe_titanium", "Titanium", "Get Titanium safe", 1));
    content.Add(CreateContent("safe_emerald",  "Emerald",  "Get Emerald safe",  1));
    content.Add(CreateContent("safe_golden",   "Golden",   "Get Golden safe",   1));
  }

  /// <summary>
  /// The price is recomputed at buy time, so it uses the current city even if the city changed
  /// after the shop was built. Without enough chips nothing happens and the popup stays open.
  /// </summary>
  private void OnBuy(ShopItem item) {
    Player player = Singleton<GameContext>.Instance.Player;
    Safe.Type type = SafeUtils.IdMap[item.GetContent().id];
    int currentCity = Singleton<GameContext>.Instance.Player.currentCity;
    int price = SafeUtils.GetSafePrice(type, currentCity);
    
    if (player.HaveChips(price)) {
      AudioManager.Instance.PlaySound(AudioManager.SoundClip.BuySafe);
  
      // Closes the popup before charging and showing the loot window.
      PopupController.main.Pop();
      player.PayChips(price);
  
      SafeLootPopup lootPopup = GameObject.Find("Canvas").transform.FindDeepChild("SafeOpeningWindow").GetComponent<SafeLootPopup>();
      Safe safe = player.safeController.CreateSafe(type, currentCity, Safe.Status.Unlocked);
      // The new safe is opened right away, and what Open(1) returns is passed to the loot window.
      lootPopup.Show(safe.Open(1), type);
  
      Singleton<GameContext>.Instance.Player.SaveState();
  
      Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Safes, "Bought", type.ToString(), 1);
      Singleton<GameContext>.Instance.Player.infoStats.numSafesBought.Increment(type);
      Singleton<GameContext>.Instance.ui.Refresh();
    }
  }

  private int GetPriceFromId(string id) {
    Safe.Type type = SafeUtils.IdMap[id];
    int currentCity = Singleton<GameContext>.Instance.Player.currentCity;
    return SafeUtils.GetSafePrice(type, currentCity);
  }

  /// <summary>
  /// The city price is used twice: as the display string and as the numeric price value. Each
  /// safe's amount is 1.
  /// </summary>
  private ShopItem.Content CreateContent(string id, string title, string description, int amount) {
    return new ShopItem.Content(
      id, 
      title, 
      description, 
      amount, 
      GetPriceFromId(id).ToString(),
      GetPriceFromId(id),
      SafeBase.Icons[SafeUtils.IdMap[id]]
    );
  }
}
