/*
 * Availability compares the period of the server clock with the period of the player's last
 * collection, so the chips return once a new period starts, however long ago they were taken.
 * TakeFreeGreenChips credits the amount, doubled on request, stamps the collection time and saves.
 * Update shows the popup only after the Slots tutorial part is done, and at most once per period
 * for this component.
 */
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

// Free green chips once per period: periods of "slots_free_reset_interval" hours, shifted by
// "slots_free_reset_offset" hours (the reset NotificationCenter reminds of). While enabled, it shows
// the FreeGreenChips popup once a period when the chips are there to take.
public class FreeGreenChipsTracker : MonoBehaviour
{
    private int shownPeriod = -1;

    private static Config Config
    {
        get { return Singleton<GameContext>.Instance.Config; }
    }

    /// <summary>
    /// Hours become seconds, and the offset shifts the boundaries. Example: interval 24 and offset
    /// 2 turn time 79200 into (79200+7200)/86400 = 1, which is already a new period.
    /// </summary>
    private static int Period(int time)
    {
        int interval = Config.GetCustomInt("slots_free_reset_interval") * 3600;
        return (time + Config.GetCustomInt("slots_free_reset_offset") * 3600) / interval;
    }

    private bool IsFreeGreenChipsAvailable()
    {
        return Period(Singleton<GameContext>.Instance.Time) > Period(Singleton<GameContext>.Instance.Player.lastFreeGreenChipsCollection);
    }

    public int GetFreeGreenChipsAmount()
    {
        return Config.GetCustomInt("slots_free_green_chips_amount");
    }

    /// <summary>
    /// Returns the seconds left to the next shifted boundary, or 0 before the config is loaded.
    /// Example: interval 24 with a shifted time of 90000 gives 86400 - 3600 = 82800.
    /// </summary>
    public int GetTimeUntilNextFreeGreenChips()
    {
        if (!Config.isInitialized)
            return 0;

        int interval = Config.GetCustomInt("slots_free_reset_interval") * 3600;
        int time = Singleton<GameContext>.Instance.Time + Config.GetCustomInt("slots_free_reset_offset") * 3600;
        return interval - time % interval;
    }

    public void TakeFreeGreenChips(bool doubled)
    {
        Player player = Singleton<GameContext>.Instance.Player;
        // This check is repeated here because after stamping, the periods match, so a second call
        // in the same period adds nothing.
        if (!IsFreeGreenChipsAvailable())
            return;

        player.AddGreenChips(GetFreeGreenChipsAmount() * (doubled ? 2 : 1));
        player.lastFreeGreenChipsCollection = Singleton<GameContext>.Instance.Time;
        player.SaveState();
        if (Singleton<GameContext>.Instance.ui != null)
            Singleton<GameContext>.Instance.ui.Refresh();
    }

    void Update()
    {
        Player player = Singleton<GameContext>.Instance.Player;
        if (!Config.isInitialized || player == null || !player.IsInitialized() || PopupController.main == null)
            return;
        if (!Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Slots) || !IsFreeGreenChipsAvailable())
            return;

        int period = Period(Singleton<GameContext>.Instance.Time);
        // shownPeriod keeps the popup from reopening every frame while the chips stay untaken.
        if (period == shownPeriod)
            return;

        FreeGreenChips[] popups = PopupController.main.GetComponentsInChildren<FreeGreenChips>(true);
        if (popups.Length == 0)
            return;

        // The first FreeGreenChips found, inactive ones included, is the one shown. The double
        // button appears only when the video placement is ready.
        shownPeriod = period;
        FreeGreenChips popup = popups[0];
        PopupController.main.Show(popup.GetComponent<Popup>().type);

        int amount = GetFreeGreenChipsAmount();
        popup.transform.FindDeepChild("Amount").GetComponent<Text>().text = amount.ToString();
        popup.transform.FindDeepChild("Next").GetComponent<Text>().text = "Next {0}".T("FREE_GREEN_CHIPS_NEXT", amount);
        TapjoyManager tjm = FindObjectOfType<TapjoyManager>();
        popup.SetDoubleButtonVisible(tjm != null && tjm.IsPlacementReady(tjm.doubleFreeBlueChipsPlacement));
    }
}
