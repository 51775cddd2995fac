/*
 * Offers cash for chips. SetValue stores the cash amount and the chip price and labels the button
 * with the price, and OnClick pays and credits only if the player has the chips.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotEnoughCashPopup : MonoBehaviour
{
    Text btnText;
    int chipsPrice;
    int cash;

    void Awake()
    {
        btnText = transform.FindDeepChild("ContentFitting/PrimaryText").GetComponent<Text>();
    }

    public void SetValue(int value, int price)
    {
        cash = value;
        chipsPrice = price;
        btnText.text = chipsPrice.ToString();
    }

    public void OnClick()
    {
        Player player = Singleton<GameContext>.Instance.Player;
        if (player.HaveChips(chipsPrice, true))
        {
            player.PayChips(chipsPrice);
            player.AddCash(cash);
        }

        // The popup hides and the top HUD refreshes whether or not the purchase went through.
        PopupController.main.Hide(GetComponent<Popup>().type);
        Singleton<GameContext>.Instance.ui.RefreshTopHud();


    }
}
