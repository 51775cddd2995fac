using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Shop of single cards for cash: the player's unlocked cards, at their rarity's card-to-cash value.
public class CardShop : PlateShop {
  /// <summary>
  /// Lists the player's enabled, unlocked cards, sorted by id, as single-card offers priced by
  /// rarity. A click takes the price from the player's cash and adds to the card's count. Load
  /// names the grid, plate and prefab paths that the base PlateShop builds from.
  /// </summary>
  private void Awake() {
    Load("ShopCardGrid", "CardGridPlates", "Prefabs/UI/Shop/ShopCardItem", "Prefabs/UI/Shop/PricePlates/PricePlateContainer");
  }

  protected override void ShowItem(GameObject item, ShopItem.Content offer) {
    item.transform.FindDeepChild("CardImage").GetComponent<Image>().sprite = Singleton<GameContext>.Instance.Player.cards[offer.id].GetIcon();
    item.transform.FindDeepChild("RarityText").GetComponent<Text>().text = offer.description;
  }

  public override void OnClick(ShopItem item) {
    Player player = Singleton<GameContext>.Instance.Player;
    ShopItem.Content offer = item.GetContent();
    // priceValue is truncated to an int before it is used for both the check and the deduction.
    int price = (int)offer.priceValue;
    // If HaveCash refuses, nothing is deducted and no card is granted.
    if (!player.HaveCash(price, true)) {
      return;
    }

    AudioManager.Instance.PlaySound(AudioManager.SoundClip.BuyCard);
    // Cash is deducted before the cards are added, and both happen within this one call.
    player.DeductCash(price);
    player.cards[offer.id].AddCards(offer.value);
    Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Cards, "Bought", offer.id, offer.value);
    Singleton<GameContext>.Instance.ui.ShowMessage("{0} joined your crew!".T("CARD_SHOP_BOUGHT", offer.title));
    Singleton<GameContext>.Instance.ui.SetDirty();
    Singleton<GameContext>.Instance.ui.Refresh();
  }

  protected override void InitDefaultItems() {
    Player player = Singleton<GameContext>.Instance.Player;
    foreach (Card card in player.cards.Values.Where(c => c.enabled && c.unlocked).OrderBy(c => c.id)) {
      int price = UpgradeUtils.CardToCashConversion[card.data.rarity];
      // The value 1 is the card count that OnClick passes to AddCards; the price goes in both as
      // display text and as the number charged.
      content.Add(new ShopItem.Content(card.id, card.GetName(), CardDisplayUtil.GetRarityName(card.data.rarity), 1,
        price.ToString(), price, card.id));
    }
  }
}
