/*
 * Shows one goon as a row in the stats grid: name, cash, chips, rep, level and the time elapsed
 * since the goon's timestamp. Init caches the Text references once, and UpdateGoon calls it first,
 * so a redraw works whether SetGoon runs before or after Awake. SetGoon stores the goon, gives it
 * a back-reference for reordering and redraws at once. With no goon, UpdateGoon leaves the texts
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Godfather;

public class GoonStat : MonoBehaviour {
    private GoonsPanel.Goon goon;
    private Text chips;
    private Text cash;
    private Text nameText;
	private Text time;
    private Text rep;
    private Text level;
    private GameObject gift;
    /// <summary>
    /// Guards Init so the child lookups run only once, however often UpdateGoon is called.
    /// </summary>
    private bool initialized = false;

    #region MonoBehaviour INTERFACE
    private void Awake()
    {
        Init();
        UpdateGoon();
    }
    #endregion MonoBehaviour INTERFACE

    public void Init()
    {
        if (!initialized) {
            this.cash = this.transform.FindDeepChild("Cash/Text").GetComponent<Text>();
            this.chips = this.transform.FindDeepChild("Chip/Text").GetComponent<Text>();
            this.nameText = this.transform.FindDeepChild("Name").GetComponent<Text>();
            this.rep = this.transform.FindDeepChild("Rep/Text").GetComponent<Text>();
            this.level = this.transform.FindDeepChild("LevelText").GetComponent<Text>();
            this.time = this.transform.FindDeepChild("TimeText").GetComponent<Text>();
            this.initialized = true;
        }
    }

    public void SetGoon(GoonsPanel.Goon goon) {
        this.goon = goon;
        // The back-reference lets the panel move this row when it sorts.
        if (goon != null) goon.SetStatRef(this);
        UpdateGoon();
    }

    public GoonsPanel.Goon GetGoon() {
        return this.goon;
    }

    public void UpdateGoon()
    {
        Init();

        if (goon != null) {
            this.nameText.text = goon.name;
            this.cash.text = goon.cash.ToString();
            this.chips.text = goon.chips.ToString();
            this.level.text = goon.level.ToString();
            this.rep.text = goon.rep.ToString();
            long timestamp = 0;
            // The default timestamp "" and any text that isn't a whole number leave the time
            // blank.
            if (long.TryParse(goon.timestamp, out timestamp))
            {
                long currentTimestamp = GameContext.Instance.Time;
                // The difference is cast to int before formatting; for example 1000 - 400 gives
                // 600.
                time.text = SafeUtils.GetHighestFormattedTime((int)(currentTimestamp - timestamp));
            }
            else
            {
                time.text = string.Empty;
            }
        }
    }
}
