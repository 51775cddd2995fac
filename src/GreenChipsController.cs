/*
 * Runs the green-chips exchange screen, where the player trades safes and cards for green chips.
 * Each OnEnable rebuilds the safe list, its exchange buttons and the card grid from player state,
 * sizes the scroll content and shows the balance. Safe items and their buttons sit in two parallel
 * panels with matching sibling indices, and removal depends on that. Exchanges go through the
 * shared GreenChipsBank, and the displayed balance then animates from shownGreenChips to the new
 * total. Clicking a card copies it into a selected container as a highlight.
 */
using DG.Tweening;
using LocalizedString;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GreenChipsController : MonoBehaviour
{
  GameObject safesPanel;
  GameObject selectedCardContainer;
  GameObject safeExchangeButtonsPanel;
  GameObject cardsPanel;
  Object safeItemPrefab;
  Object safeExchangeButtonPrefab;
  Object cardItemPrefab;
  GridLayoutGroup cardsLayout;

  GreenChipsBank greenChipsBank;
  Transform content;
  Text greenChipsAmount;
  /// <summary>
  /// Last balance shown on screen; it is the start value for the count-up animation, so increments
  /// begin from what the player already sees.
  /// </summary>
  int shownGreenChips;

  public void OnExchangeChips(int chips)
  {
    greenChipsBank.ExchangeChips(chips);
    UpdateGreenChipsAmountIncr();
  }

  /// <summary>
  /// A click on an original card in the grid clones it into selectedCardContainer, marks the clone
  /// selected, links it back through unselectedCard, and hides the paper and tape on the original.
  /// A click on a clone that is already selected only clears the selection.
  /// </summary>
  public void OnCardClick()
  {
    var card = EventSystem.current.currentSelectedGameObject;
    // A clone that is no longer selected is hidden and destroyed. The click is then treated as a
    // click on its original, which gets a fresh clone below.
    if (card.transform.parent.gameObject == selectedCardContainer &&
        !card.GetComponent<Animator>().GetBool("IsSelected")) 
    {
      card.SetActive(false);
      var unselectedCard = card.GetComponent<SelectedCardTrigger>().unselectedCard;
      Destroy(card);
      card = unselectedCard;
    }

    // Clears the selection on every clone, including one destroyed above, which stays a child
    // until the frame ends.
    for (var i = 0; i < selectedCardContainer.transform.childCount; ++i)
    {
      selectedCardContainer.transform.GetChild(i).GetComponent<Animator>().SetBool("IsSelected", false);
    }

    // Only originals get a clone, so a click on a selected clone stops here and leaves it
    // unselected.
    if (card.transform.parent.gameObject != selectedCardContainer)
    {
      // Passing true keeps the clone's world position rather than its local offset.
      var selectedCard = Instantiate(card, selectedCardContainer.transform, true);

      selectedCard.transform.Find("PaperBackground").gameObject.SetActive(true);
      selectedCard.transform.Find("DuctTape").gameObject.SetActive(true);
      selectedCard.GetComponent<Button>().onClick.AddListener(OnCardClick);

      var animator = selectedCard.GetComponent<Animator>();
      animator.SetBool("IsSelected", true);
      selectedCard.GetComponent<SelectedCardTrigger>().unselectedCard = card;

      card.transform.Find("PaperBackground").gameObject.SetActive(false);
      card.transform.Find("DuctTape").gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Removes the matching button by the same index, because both panels are built in the same
  /// order. Only the safes panel's child count is checked.
  /// </summary>
  public void RemoveSafe(int index)
  {
    if (safesPanel == null)
      return;

    if (index < safesPanel.transform.childCount)
    {
      Destroy(safesPanel.transform.GetChild(index).gameObject);
      Destroy(safeExchangeButtonsPanel.transform.GetChild(index).gameObject);
    }    
  }

  void Awake()
  {    
    safesPanel = transform.FindDeepChild("Safes").gameObject;
    safeExchangeButtonsPanel = transform.FindDeepChild("SafeExchangeButtons").gameObject;
    cardsPanel = transform.FindDeepChild("Cards").gameObject;
    selectedCardContainer = transform.FindDeepChild("SelectedCardContainer").gameObject;

    safeItemPrefab = GSResources.Load("Prefabs/UI/Slots/GreenChipsExchange/SafeItem");
    safeExchangeButtonPrefab = GSResources.Load("Prefabs/UI/Slots/GreenChipsExchange/SafeExchangeButton");
    cardItemPrefab = GSResources.Load("Prefabs/UI/Slots/GreenChipsExchange/ExchangeCard");

    content = transform.FindDeepChild("Content");

    cardsLayout = cardsPanel.GetComponent<GridLayoutGroup>();

    greenChipsAmount = transform.FindDeepChild("GreenChipsAmount").GetComponent<Text>();
    
    transform.FindDeepChild("TopHUD/BuyForChips/BuyLayout/Amount").GetComponent<Text>().text = "5";
  }

  void OnEnable()
  {    
    for (int i = 0; i < selectedCardContainer.transform.childCount; ++i)
    {
      Destroy(selectedCardContainer.transform.GetChild(i).gameObject);
    }

    greenChipsBank = Singleton<GameContext>.Instance.ui.slots5Reels.greenChipsBank;

    for (int i = 0; i < safesPanel.transform.childCount; ++i)
    {
      Destroy(safesPanel.transform.GetChild(i).gameObject);
    }
    // Destroy is deferred, so DetachChildren is what drops childCount to zero right away. Without
    // it, new safes would be appended after doomed children, and the sibling indices used by the
    // exchange handler would be offset.
    safesPanel.transform.DetachChildren();

    for (int i = 0; i < safeExchangeButtonsPanel.transform.childCount; ++i)
    {
      Destroy(safeExchangeButtonsPanel.transform.GetChild(i).gameObject);
    }
    safeExchangeButtonsPanel.transform.DetachChildren();

    PopulateSafes();

    for (int i = 0; i < cardsPanel.transform.childCount; ++i)
    {
      Destroy(cardsPanel.transform.GetChild(i).gameObject);
    }
    cardsPanel.transform.DetachChildren();

    PopulateCards();

    // Integer division: 8 or 9 cards both give 3 rows. Example: cell height 200, spacing 10 and 3
    // rows give 696 + 600 + 60 = 1356, or the screen height if that is larger.
    var numRows = cardsPanel.transform.childCount / 4 + 1;
    var desiredHeight = Mathf.Max(
       698f - 2 + cardsLayout.cellSize.y * numRows + cardsLayout.spacing.y * 2 * numRows,
      Screen.currentResolution.height);
    content.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, desiredHeight);

    UpdateGreenChipsAmount();
  }

  /// <summary>
  /// Refreshes the reels' glow after the screen closes, but only while the UI still exists.
  /// </summary>
  void OnDisable()
  {
    if (Singleton<GameContext>.Instance.ui != null)
    {
      Singleton<GameContext>.Instance.ui.slots5Reels.UpdateMoreGreenChipsGlow();
    }
  }

  void PopulateSafes()
  {
    foreach (var safe in Singleton<GameContext>.Instance.Player.safeController.safes)
    {
      // Safes that are still unlocking are not offered for exchange.
      if (safe.status == Safe.Status.Unlocking)
        continue;

      var item = (GameObject)Instantiate(safeItemPrefab, safesPanel.transform, false);
      var img = item.transform.Find("SafeImage").GetComponent<Image>();
      img.sprite = new Spritesheet(Spritesheet.Name.UI).GetSprite(SafeBase.Icons[safe.type]);
      
      var safeExchangeButton = (GameObject)Instantiate(safeExchangeButtonPrefab, safeExchangeButtonsPanel.transform, false);
      safeExchangeButton.GetComponent<GreenChipsSafeItem>().safe = safe;
      safeExchangeButton.transform.FindDeepChild("BuyLayout/Amount").GetComponent<Text>().text = greenChipsBank.GetSafeExchangeRate(safe).ToString();
      
      // The handler reads the safe from the clicked button's GreenChipsSafeItem. It then removes
      // the safe item at the button's sibling index, which matches only because both panels were
      // rebuilt in the same order.
      safeExchangeButton.GetComponent<Button>().onClick.AddListener(() =>
      {
        var exchangeButton = EventSystem.current.currentSelectedGameObject;
        var s = exchangeButton.GetComponent<GreenChipsSafeItem>().safe;        
        Singleton<GameContext>.Instance.ui.RemoveSafe(s);
        // Exchanges a single safe, then animates the balance.
        greenChipsBank.ExchangeSafe(s, 1);
        UpdateGreenChipsAmountIncr();
        var index = exchangeButton.transform.GetSiblingIndex();
        Destroy(exchangeButton);
        Destroy(safesPanel.transform.GetChild(index).gameObject);
      });
    }
  }

  void PopulateCards()
  {
    foreach (var kv in Singleton<GameContext>.Instance.Player.cards)
    {
      // Only cards the player owns at least one of are listed.
      if (kv.Value.count > 0)
      {
        GameObject cardItem = (GameObject)Instantiate(cardItemPrefab, cardsPanel.transform, false);
        cardItem.transform.localScale = Vector3.one;

        var cardInfo = cardItem.GetComponent<CardInfo>();
        cardInfo.SetCard(kv.Value, null, false, 
                         BasicCardInfo.UpdateTypes.Image |
                         BasicCardInfo.UpdateTypes.Rarity |
                         BasicCardInfo.UpdateTypes.Count);

        cardItem.GetComponent<Button>().onClick.AddListener(OnCardClick);

        var exchangeButton = cardItem.transform.Find("ExchangeButton");
        var exchangeRateTxt1 = exchangeButton.transform.FindDeepChild("BuyLayout/Amount").GetComponent<Text>();
        var exchangeRate1 = greenChipsBank.GetCardExchangeRate(kv.Value);
        exchangeRateTxt1.text = exchangeRate1.ToString();
        var sellTxt1 = exchangeButton.Find("SellText").GetComponent<Text>();
        sellTxt1.text = "Sell {0}".T("GREEN_CHIPS_SELL", 1);

        var exchangeButton2 = cardItem.transform.Find("ExchangeButton2");
        var exchangeRateTxt2 = exchangeButton2.transform.FindDeepChild("BuyLayout/Amount").GetComponent<Text>();
        // The bulk rate is ten times the single rate; for example, a rate of 3 shows 30.
        var exchangeRate2 = greenChipsBank.GetCardExchangeRate(kv.Value) * 10;
        exchangeRateTxt2.text = exchangeRate2.ToString();
        var sellTxt2 = exchangeButton2.Find("Text").GetComponent<Text>();
        sellTxt2.text = "Sell {0}".T("GREEN_CHIPS_SELL", 10);

        // The ten-card button is disabled when fewer than ten copies are owned.
        if (kv.Value.count < 10)
        {
          exchangeButton2.GetComponent<Button>().interactable = false;
        }
      }
    }
  }

  /// <summary>
  /// Sets the balance without animation and records it as the shown value.
  /// </summary>
  void UpdateGreenChipsAmount()
  {
    var chips = Singleton<GameContext>.Instance.Player.greenChips;
    greenChipsAmount.text = chips.ToString();
    shownGreenChips = chips;
  }

  void UpdateGreenChipsAmountIncr()
  {
    var chips = Singleton<GameContext>.Instance.Player.greenChips;
    var txtInc = greenChipsAmount.GetComponent<TextIncrementer>();
    // Starts the count from the last shown value, not from the new player total.
    txtInc.SetCurrentValue(shownGreenChips);
    txtInc.AddValue(greenChipsAmount, chips, 0.5f, "+0");
    shownGreenChips = chips;
  }

  /// <summary>
  /// The clicked button must be a direct child of a card item holding CardInfo; otherwise the
  /// method returns without exchanging. The card tile is destroyed once its count reaches zero.
  /// </summary>
  public void OnExchangeCards(int numCards)
  {
    var exchangeButton = EventSystem.current.currentSelectedGameObject;
    if (exchangeButton == null)
      return;
    var cardInfo = exchangeButton.transform.parent.GetComponent<CardInfo>();
    if (cardInfo == null)
      return;
    greenChipsBank.ExchangeCard(cardInfo.card, numCards);
    cardInfo.UpdateInfo();
    UpdateGreenChipsAmountIncr();
    if (cardInfo.card.count == 0)
    {
      Destroy(cardInfo.gameObject);
    }
  }
}
