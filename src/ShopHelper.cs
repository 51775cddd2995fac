using LocalizedString;
using UnityEngine;

// Balance checks that can send the player to buy what is missing: cash for chips through the
// not-enough-cash popup, chips in the shop.
public class ShopHelper
{
    public bool HaveCash(int amount, bool showNotEnough)
    {
        Player player = Singleton<GameContext>.Instance.Player;
        if (player.HaveCash(amount))
            return true;

        if (showNotEnough)
            ShowNotEnoughCash(amount - player.cash);
        return false;
    }

    public bool HaveChips(int amount, bool showNotEnough)
    {
        if (Singleton<GameContext>.Instance.Player.HaveChips(amount))
            return true;

        UI ui = Singleton<GameContext>.Instance.ui;
        if (showNotEnough && ui != null)
        {
            ui.ShowMessage("Not enough chips, Boss!".T("NOT_ENOUGH_CHIPS"));
            ui.GoToChips();
        }
        return false;
    }

    // Offers the missing cash, rounded up to whole chips at the config's "cash_per_chip".
    private void ShowNotEnoughCash(int missing)
    {
        if (PopupController.main == null)
            return;

        NotEnoughCashPopup[] popups = PopupController.main.GetComponentsInChildren<NotEnoughCashPopup>(true);
        if (popups.Length == 0)
            return;

        int cashPerChip = Singleton<GameContext>.Instance.Config.GetCustomInt("cash_per_chip");
        int price = Mathf.CeilToInt(missing / (float)cashPerChip);
        PopupController.main.Show(popups[0].GetComponent<Popup>().type);
        popups[0].SetValue(price * cashPerChip, price);
    }

    public JSONObject Serialize()
    {
        return new JSONObject(JSONObject.Type.OBJECT);
    }

    public void Deserialize(JSONObject data)
    {
    }
}
