using UnityEngine;

// Counts the days in a row the player logs in (server days) and, once a day, shows the
// ConsecutiveLoginsPopup; closing it grants that day's chips from "consecutive_logins_rewards"
// (the last entry for every day past the list).
public class ConsecutiveLoginsController : MonoBehaviour
{
    private int shownDay = -1;

    private static int Today
    {
        get { return Singleton<GameContext>.Instance.Time / 86400; }
    }

    void Update()
    {
        GameContext context = Singleton<GameContext>.Instance;
        Player player = context.Player;
        if (!context.Config.isInitialized || player == null || !player.IsInitialized() || PopupController.main == null)
            return;
        if (!Singleton<FtueFlow>.Instance.IsFtueFinished() || Today == player.loginLastDay || Today == shownDay)
            return;

        ConsecutiveLoginsPopup[] popups = PopupController.main.GetComponentsInChildren<ConsecutiveLoginsPopup>(true);
        if (popups.Length == 0)
            return;

        shownDay = Today;
        PopupController.main.Show(popups[0].GetComponent<Popup>().type);
    }

    public void GrantReward()
    {
        GameContext context = Singleton<GameContext>.Instance;
        Player player = context.Player;
        int today = Today;
        if (today == player.loginLastDay)
            return;

        player.loginConsecutiveDays = today == player.loginLastDay + 1 ? player.loginConsecutiveDays + 1 : 1;
        player.loginLastDay = today;

        JSONObject rewards = new JSONObject(context.Config.GetCustom("consecutive_logins_rewards"));
        player.AddChips((int)rewards.list[Mathf.Min(player.loginConsecutiveDays, rewards.Count) - 1].n);
        player.SaveState();
        if (context.ui != null)
            context.ui.Refresh();
    }
}
