/*
 * A reward popup that shows an amount and picks a currency icon from the currency value. A
 * currency not covered by the switch keeps the previous sprite. Clicking pops the top popup.
 */
using UnityEngine;
using UnityEngine.UI;
using LocalizedString;

public class TapjoyCurrencyRewardPopup : MonoBehaviour
{
  Image currencyImage;
  Text amountText;

  private void Awake()
  {
    this.amountText = this.transform.FindDeepChild("AmountPanel/AmountText").GetComponent<Text>();
    this.currencyImage = this.transform.FindDeepChild("AmountPanel/CurrencyImage").GetComponent<Image>();
  }

  public void Setup(TapjoyNetwork.Currency currency, int amount)
  {
    this.amountText.text = amount.ToString();
    // Blue chips take their sprite from the Slots sheet; cash and chips take theirs from the UI
    // sheet.
    switch (currency)
    {
      case TapjoyNetwork.Currency.Cash:
        this.currencyImage.sprite = new Spritesheet(Spritesheet.Name.UI).GetSprite("cash");
        break;
      case TapjoyNetwork.Currency.Chips:
        this.currencyImage.sprite = new Spritesheet(Spritesheet.Name.UI).GetSprite("chips");
        break;
      case TapjoyNetwork.Currency.BlueChips:
        this.currencyImage.sprite = new Spritesheet(Spritesheet.Name.Slots).GetSprite("reel_green_chip");
        break;
    }
  }

  public void OnClick()
  {
    PopupController.main.Pop();
  }
}
