/*
 * UpdateInfo rewrites only the child widgets whose flag is set in updateTypes, so subclasses
 * narrow the refresh by changing that field. card must be assigned before UpdateInfo runs, since
 * every branch reads it.
 */
using System;
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

// Shows a card on its card object: the parts named in updateTypes (icon, rarity paper, count
// towards the next upgrade, level with the upgrade mark and the "new" badge).
public class BasicCardInfo : MonoBehaviour
{
    /// <summary>
    /// Each flag is a single bit so they combine; All sets all four bits and None sets none.
    /// </summary>
    [Flags]
    public enum UpdateTypes
    {
        None = 0,
        Image = 1 << 0,
        Rarity = 1 << 1,
        Count = 1 << 2,
        Level = 1 << 3,
        All = Image | Rarity | Count | Level
    }

    public Card card;

    protected UpdateTypes updateTypes = UpdateTypes.All;

    public virtual void UpdateInfo()
    {
        if ((updateTypes & UpdateTypes.Image) != 0)
        {
            transform.FindDeepChild("UnitImage").GetComponent<Image>().sprite = card.GetIcon();
        }
        if ((updateTypes & UpdateTypes.Rarity) != 0)
        {
            transform.FindDeepChild("PaperBackground").GetComponent<Image>().sprite =
                new Spritesheet(Spritesheet.Name.Cards).GetSprite(card.data.rarity.GetPaperBackground());
        }
        if ((updateTypes & UpdateTypes.Count) != 0)
        {
            // When GetUpgCount is zero or less, only the count is shown, such as "7"; otherwise it
            // reads like "7/10".
            int needed = card.GetUpgCount();
            transform.FindDeepChild("CountText").GetComponent<Text>().text = needed > 0 ? card.count + "/" + needed : card.count.ToString();
        }
        if ((updateTypes & UpdateTypes.Level) != 0)
        {
            transform.FindDeepChild("LevelText").GetComponent<Text>().text = "Level {0}".T("CARD_LEVEL", card.level);
            transform.FindDeepChild("UpgradeMark").gameObject.SetActive(card.CanUpgrade());
            transform.FindDeepChild("NewBadge").gameObject.SetActive(card.isNew);
        }
    }

    public virtual void OnDeselect()
    {
        // Selection is shown only through the animator's Selected flag: CardInfo.OnClick sets it
        // and this method clears it.
        GetComponent<Animator>().SetBool("Selected", false);
    }
}
