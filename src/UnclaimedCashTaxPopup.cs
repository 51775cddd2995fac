/*
 * A popup for a shared cash or chips gift. SetupCash or SetupChips fills in the amount, localized
 * description, icon and expiry text, and records the kind in isCash. OnClick pops the popup, then
 * calls the matching claim on the player's gf.
 */
using UnityEngine;
using UnityEngine.UI;
using LocalizedString;
using SimpleJSON;

public class UnclaimedCashTaxPopup : MonoBehaviour
{
  Image currencyImage;
  Text amountText;
  Text descriptionText;
  Text expireText;
  /// <summary>
  /// Starts as false, so a click before either setup runs claims chips.
  /// </summary>
  bool isCash = false;

  private void Awake()
  {
    amountText = this.transform.FindDeepChild("AmountPanel/AmountText").GetComponent<Text>();
    descriptionText = this.transform.FindDeepChild("DescriptionText").GetComponent<Text>();
    currencyImage = this.transform.FindDeepChild("AmountPanel/CurrencyImage").GetComponent<Image>();
    expireText = this.transform.FindDeepChild("ExpireText").GetComponent<Text>();
  }

  public void SetupCash(int amount)
  {
    amountText.text = amount.ToString();
    descriptionText.text = "Your goon squad shared with you:".T("GOONS_PAYMENT_POPUP_CASH_DESCRIPTION_TEXT");
    currencyImage.sprite = new Spritesheet(Spritesheet.Name.UI).GetSprite("cash");
    expireText.text = "Goon squad gifts expire in 24 h.".T("GOONS_PAYMENT_POPUP_CASH_EXPIRE_TEXT");

    isCash = true;
  }

  public void SetupChips(int amount, string senderName)
  {
    amountText.text = amount.ToString();
    // senderName fills {0} in the localized text.
    descriptionText.text = "{0} shared with you:".T("GOONS_PAYMENT_POPUP_CHIPS_DESCRIPTION_TEXT", senderName);
    currencyImage.sprite = new Spritesheet(Spritesheet.Name.UI).GetSprite("chips");
    expireText.text = "Goon squad gifts expire in 8 h.".T("GOONS_PAYMENT_POPUP_CHIPS_EXPIRE_TEXT");

    isCash = false;
  }

  public void OnClick()
  {
    // The player is fetched before Pop, and the claim runs after the popup is removed.
    var player = Singleton<GameContext>.Instance.Player;

    PopupController.main.Pop();
    if (isCash)
      player.gf.OnClaimCashTax();
    else
      player.gf.OnClaimChipsTax();
  }
}
