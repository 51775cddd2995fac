using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Shop of single cards for cash: the player's unlocked cards, at their rarity's card-to-cash value.
public class CardShop : Shop {
  private Transform grid;
  private Transform pricePlateGrid;
  private Object pricePlate;

  private void Awake() {
    grid = transform.FindDeepChild("ShopCardGrid");
    pricePlateGrid = transform.FindDeepChild("CardGridPlates");

    shopItem = GSResources.Load("Prefabs/UI/Shop/ShopCardItem");
    pricePlate = GSResources.Load("Prefabs/UI/Shop/PricePlates/PricePlateContainer");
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
    Player player = Singleton<GameContext>.Instance.Player;
    for (int i = 0; i < content.Count; i++) {
      GameObject price = Instantiate(pricePlate) as GameObject;
      price.transform.SetParent(pricePlateGrid, false);
      price.transform.FindDeepChild("PriceText").GetComponent<Text>().text = content[i].price;

      GameObject item = Instantiate(shopItem) as GameObject;
      item.transform.SetParent(grid, false);
      Card card = player.cards[content[i].id];
      item.transform.FindDeepChild("CardImage").GetComponent<Image>().sprite = card.GetIcon();
      item.transform.FindDeepChild("TitleText").GetComponent<Text>().text = content[i].title;
      item.transform.FindDeepChild("RarityText").GetComponent<Text>().text = content[i].description;
      item.GetComponent<ShopItem>().Init(this, content[i]);
    }
  }

  public override void Refresh() {
    Clear();
    InitDefaultItems();
    AddItems();
  }

  public override void OnClick(ShopItem item) {
    Player player = Singleton<GameContext>.Instance.Player;
    ShopItem.Content offer = item.GetContent();
    int price = (int)offer.priceValue;
    if (!player.HaveCash(price, true)) {
      return;
    }

    AudioManager.Instance.PlaySound(AudioManager.SoundClip.BuyCard);
    player.DeductCash(price);
    player.cards[offer.id].AddCards(offer.value);
    Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Cards, "Bought", offer.id, offer.value);
    Singleton<GameContext>.Instance.ui.ShowMessage("{0} joined your crew!".T("CARD_SHOP_BOUGHT", offer.title));
    Singleton<GameContext>.Instance.ui.SetDirty();
    Singleton<GameContext>.Instance.ui.Refresh();
  }

  private void InitDefaultItems() {
    content.Clear();

    Player player = Singleton<GameContext>.Instance.Player;
    foreach (Card card in player.cards.Values.Where(c => c.enabled && c.unlocked).OrderBy(c => c.id)) {
      int price = UpgradeUtils.CardToCashConversion[card.data.rarity];
      content.Add(new ShopItem.Content(card.id, card.GetName(), CardDisplayUtil.GetRarityName(card.data.rarity), 1,
        price.ToString(), price, card.id));
    }
  }
}
