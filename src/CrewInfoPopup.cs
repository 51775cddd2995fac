/*
 * SetCard stores the card and whether upgrading is allowed, then fills the texts, icon, count and
 * button through UpdateInfo. The stats rows are rebuilt separately by UpdateStats, on enable and
 * after an upgrade. OnUpgrade checks the next level's cash, upgrades, refreshes the crew and top
 * HUD, saves, redraws, and then fills the level-up popup from the upgraded card.
 */
using LocalizedString;
using Lockstep;
using UnityEngine;
using UnityEngine.UI;

// A card's details: name, description, rarity, level, cards towards the next upgrade and its
// stats. From the player's own crew it offers the upgrade, which takes the cards and cash
// (Card.Upgrade) and shows the card's level-up popup.
public class CrewInfoPopup : MonoBehaviour
{
    private BasicCardInfo info;
    private bool allowUpgrade;

    public void SetCard(BasicCardInfo info, bool allowUpgrade)
    {
        this.info = info;
        this.allowUpgrade = allowUpgrade;
        UpdateInfo();
    }

    private void UpdateInfo()
    {
        Card card = info.card;
        SetText("NameText", card.GetName());
        SetText("DescriptionText", card.data.description.T(card.data.descriptionKey));
        SetText("RarityText", CardDisplayUtil.GetRarityName(card.data.rarity));
        transform.FindDeepChild("RarityText").GetComponent<Text>().color = CardDisplayUtil.GetRarityColor(card.data.rarity);
        SetText("LevelText", "Level {0}".T("CARD_LEVEL", card.level));
        SetText("CostText", card.GetSummonCost().ToInt().ToString());
        transform.FindDeepChild("UnitImage").GetComponent<Image>().sprite = card.GetIcon();

        // A needed count of zero or less means no next count: the count shows alone and the slider
        // is full. Example: 7 of 10 cards gives "7/10" and 0.7, and 15 of 10 gives "15/10" with
        // the slider capped at 1.
        int needed = card.GetUpgCount();
        SetText("CountText", needed > 0 ? card.count + "/" + needed : card.count.ToString());
        transform.FindDeepChild("CountSlider").GetComponent<Slider>().value = needed > 0 ? Mathf.Min(1f, (float)card.count / needed) : 1f;

        UpgradeUtils.Upgrade next = card.GetUpgrade(card.level + 1);
        Button upgradeButton = transform.FindDeepChild("UpgradeButton").GetComponent<Button>();
        // The button shows only for an unlocked card that has a next level, and only when upgrades
        // are allowed. Interactable follows CanUpgrade on its own, so a shown button can be greyed
        // out.
        upgradeButton.gameObject.SetActive(allowUpgrade && card.unlocked && next != null);
        upgradeButton.interactable = card.CanUpgrade();
        if (next != null)
        {
            // The cost label is set only when a next level exists, and the button is hidden
            // otherwise.
            SetText("UpgradeButton/CostText", next.reqCash.ToString());
        }
    }

    // The stats panel is filled when the popup shows.
    void OnEnable()
    {
        // info is null until the first SetCard, so an enable before that skips the stats.
        if (info != null)
        {
            UpdateStats();
        }
    }

    private void UpdateStats()
    {
        GameObject stats = transform.FindDeepChild("Stats").gameObject;
        // Old rows are destroyed before CardStats adds new ones, so repeated calls do not stack
        // rows.
        foreach (Transform row in stats.transform)
        {
            Destroy(row.gameObject);
        }
        GetComponent<CardStats>().UpdateStats(stats, info.card);
    }

    public void OnUpgrade()
    {
        Card card = info.card;
        Player player = Singleton<GameContext>.Instance.Player;
        // The next level's required cash is checked first, and on failure nothing changes.
        if (!player.HaveCash(card.GetUpgrade(card.level + 1).reqCash, true))
        {
            return;
        }

        card.Upgrade();
        AudioManager.Instance.PlaySound(AudioManager.SoundClip.GettingCardFanfares);
        UI ui = Singleton<GameContext>.Instance.ui;
        // Crew and top HUD are refreshed and the notifications updated before the save, so the
        // stored state includes the upgrade.
        ui.Refresh(UI.RefreshTypes.Crew | UI.RefreshTypes.TopHud);
        ui.GetMenuButtons().UpdateNotifications();
        player.SaveState();
        // The redraw shows the new level, count and next cost before the level-up popup opens.
        UpdateInfo();

        Popup levelUp = PopupController.main.Show(PopupType.UnitLevelUp);
        levelUp.transform.FindDeepChild("NameText").GetComponent<Text>().text = card.GetName();
        levelUp.transform.FindDeepChild("LevelText").GetComponent<Text>().text = "Level {0}".T("CARD_LEVEL", card.level);
        levelUp.transform.FindDeepChild("UnitImage").GetComponent<Image>().sprite = card.GetIcon();
        UpdateStats();
    }

    private void SetText(string child, string text)
    {
        transform.FindDeepChild(child).GetComponent<Text>().text = text;
    }
}
