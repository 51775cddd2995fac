/*
 * Fills a popup that describes one safe. SetSafe stores the optional SafeBase, and PrepareSafeData
 * chooses which widgets show, the chip price, the image, arena and title, then rebuilds the
 * minimum-card grid. There are three layouts: no safe object, priced by type and city with the
 * shop notice; a Skull safe, with a progress slider and no unlock button; and any other owned
 * safe, which changes when another safe is already unlocking. SetAction binds the unlock button,
 * and LateUpdate follows the stored safe's status to swap the unlock and open-now buttons. Clicks
 * and closing clear safeItem, which ends that following.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;
using LocalizedString;

public class SafePopup : MonoBehaviour
{
  [HideInInspector]
  public SafeBase safeItem;
  /// <summary>
  /// Last status seen by LateUpdate. It is reset to None on each PrepareSafeData, so the next
  /// LateUpdate refreshes the buttons unless the safe's status is None.
  /// </summary>
  private Safe.Status currentStatus;

  Image  safeImage;
  Text   arenaText;
  Text   titleText;
  Text   cashMinText;
  Text   unlockBtnText;
  Text   unlockBtnSecondaryText;
  Text   unlockBtnSecondaryTextInstantOpen;
  Text   crackingTimeText;
  Text   skullText;
  Text   anotherUnlockText;
  Button unlockBtn;
  Button openNowBtn;

  GameObject skullSlider;
  GameObject chips;
  GameObject cracking;
  GameObject shopNotice;

  Transform firstRow;
  Transform secondRow;

  UnityEngine.Object gridItem;

  /// <summary>
  /// Layout position of the safe image taken in Awake, restored for non-Skull types after
  /// SetSafeImageState has moved it.
  /// </summary>
  Vector3 normalPosition;
  /// <summary>
  /// Price text, Outline and Shadow colors that UpdatePrice picks from, depending on whether the
  /// player has enough chips.
  /// </summary>
  Color notEnoughTextColor = new Color(0.945f, 0.455f, 0.447f);
  Color notEnoughOutlineColor = new Color(0.42f, 0.09f, 0.02f);
  Color enoughOutlineColor = new Color(0.03f, 0.38f, 0.19f);

  private void Awake()
  {
    safeImage = transform.FindDeepChild("SafeImage").GetComponent<Image>();
    arenaText = transform.FindDeepChild("ArenaText").GetComponent<Text>();
    titleText = transform.FindDeepChild("TitleText").GetComponent<Text>();
    cashMinText = transform.FindDeepChild("Cash/ValueText").GetComponent<Text>();
    crackingTimeText = transform.FindDeepChild("CrackingTimeText").GetComponent<Text>();

    unlockBtnText = transform.FindDeepChild("UnlockButton/Container/PrimaryText").GetComponent<Text>();
    unlockBtnSecondaryText = transform.FindDeepChild("UnlockButton/SecondaryText").GetComponent<Text>();
    unlockBtnSecondaryTextInstantOpen = transform.FindDeepChild("UnlockButton/SecondaryTextInstantOpen").GetComponent<Text>();
    unlockBtn = transform.FindDeepChild("UnlockButton").GetComponent<Button>();
    openNowBtn = transform.FindDeepChild("OpenNowButton").GetComponent<Button>();

    skullSlider = transform.FindDeepChild("SkullSlider").gameObject;
    skullText = transform.FindDeepChild("SkullSlider/SkullText").GetComponent<Text>();
    anotherUnlockText = transform.FindDeepChild("AnotherUnlockText").GetComponent<Text>();

    chips = transform.FindDeepChild("Chips").gameObject;
    cracking = transform.FindDeepChild("Cracking").gameObject;
    shopNotice = transform.FindDeepChild("ShopUnlockText").gameObject;

    firstRow = transform.FindDeepChild("Row0");
    secondRow = transform.FindDeepChild("Row1");
    normalPosition = safeImage.GetComponent<RectTransform>().localPosition;

    // Prefab instantiated once for each rarity with a non-zero count in AddRarityCardsStat.
    gridItem = GSResources.Load("Prefabs/UI/AtLeastGridItem");

    // Closing the popup drops safeItem, so LateUpdate stops changing the buttons.
    GetComponent<Popup>().Close += this.OnClose;
  }

  public SafePopup SetAction(UnityEngine.Events.UnityAction action)
  {
    // Old listeners are removed so the unlock button keeps only the action from the latest call.
    unlockBtn.onClick.RemoveAllListeners();
    unlockBtn.onClick.AddListener(action);
    return this;
  }

  /// <summary>
  /// Returns this so calls chain. A null safeObj means a safe that is not owned, priced through
  /// SafeUtils.GetSafePrice.
  /// </summary>
  public SafePopup SetSafe(Safe.Type safeType, int city, SafeBase safeObj = null)
  {
    AudioManager.Instance.PlaySound(AudioManager.SoundClip.SelectCard);

    this.safeItem = safeObj;
    PrepareSafeData(safeType, city);

    return this;
  }

  private void PrepareSafeData(Safe.Type type, int city)
  {
    // Defaults that the branches below override only in part: the secondary text shows, while the
    // instant-open text and the another-unlock notice stay hidden.
    currentStatus = Safe.Status.None;
    unlockBtnSecondaryText.gameObject.SetActive(true);
    unlockBtnSecondaryTextInstantOpen.gameObject.SetActive(false);
    anotherUnlockText.gameObject.SetActive(false);

    int chipsAmount = 0;

    if (safeItem != null)
    {
      // Skull safes get no cracking info and no unlock button; the slider below shows their
      // progress instead.
      cracking.gameObject.SetActive(!(type == Safe.Type.Skull));
      unlockBtn.gameObject.SetActive(!(type == Safe.Type.Skull));
      openNowBtn.gameObject.SetActive(false);

      shopNotice.SetActive(false);

      if (type == Safe.Type.Skull)
      {
        chips.SetActive(true);
        chips.transform.Find("ValueText").GetComponent<Text>().text = "4";

        int numSkulls = Singleton<GameContext>.Instance.Player.skulls;
        this.skullSlider.SetActive(true);
        // While unlocking, the slider is the remaining time over the full Skull unlock time, so
        // half the time left gives 0.5. Otherwise it is skulls owned over skulls needed.
        // chipsAmount stays 0 in this branch, so the hidden unlock text reads 0.
        if (safeItem.safe.status == Safe.Status.Unlocking)
        {
          this.skullSlider.GetComponent<Slider>().value =      (float)safeItem.safe.GetRemainingUnlockTime() / SafeUtils.UnlockTimes[Safe.Type.Skull];
          this.skullText.text = SafeUtils.GetPrettyTime(safeItem.safe.GetRemainingUnlockTime());
        }
        else
        {
          this.skullSlider.GetComponent<Slider>().value = numSkulls / (float)SafeUtils.GetNumSkullsToUnlock();
          this.skullText.text = $"{numSkulls}/{SafeUtils.GetNumSkullsToUnlock()}";
        }
      }
      else if (Singleton<GameContext>.Instance.Player.safeController.IsUnlockingASafe() && this.safeItem.safe.status != Safe.Status.Unlocking)
      {
        cracking.gameObject.SetActive(false);
        this.anotherUnlockText.gameObject.SetActive(true);
        this.unlockBtnSecondaryText.gameObject.SetActive(false);
        this.unlockBtnSecondaryTextInstantOpen.gameObject.SetActive(true);

        chipsAmount = safeItem.safe.GetChipsUnlockCost();
        this.skullSlider.SetActive(false);
        chips.SetActive(false);
      }
      else
      {
        this.crackingTimeText.gameObject.SetActive(true);
        this.crackingTimeText.text = SafeUtils.GetFormattedTime(SafeUtils.UnlockTimes[type]);

        chipsAmount = safeItem.safe.GetChipsUnlockCost();
        this.skullSlider.SetActive(false);
        chips.SetActive(false);
      }
    }
    else
    {
      // Unowned safe: the price comes from type and city, the unlock button shows, and the shop
      // notice replaces the cracking details.
      chipsAmount = SafeUtils.GetSafePrice(type, city);
      this.unlockBtn.gameObject.SetActive(true);
      this.openNowBtn.gameObject.SetActive(false);
      this.skullSlider.SetActive(false);
      chips.SetActive(false);
      cracking.SetActive(false);
      this.crackingTimeText.gameObject.SetActive(false);

      shopNotice.SetActive(true);
    }

    safeImage.sprite = new Spritesheet(Spritesheet.Name.UI).GetSprite(SafeBase.Icons[type]);
    arenaText.text = ArenaUtil.Arenas[city].name;
    // The localized type name followed by the localized word Safe. The key is built from the
    // upper-cased type name, so a type named X uses SAFE_TYPE_X.
    titleText.text = $"{type.ToString().T($"SAFE_TYPE_{type.ToString().ToUpper()}")} {"Safe".T("SAFE")}";
    cashMinText.text = SafeUtils.GetGoldMinString(type, city);

    UpdatePrice(type, city, chipsAmount);

    this.SetSafeImageState(type);
    this.AddRarityCardsStat(type, city);
  }

  private void UpdatePrice(Safe.Type type, int city, int chipAmount)
  {
    Outline outline = this.unlockBtnText.GetComponent<Outline>();
    Shadow shadow = this.unlockBtnText.GetComponent<Shadow>();

    // HaveChips chooses between white text with enoughOutlineColor effects and the notEnough
    // colors; the number is written in both cases.
    if (Singleton<GameContext>.Instance.Player.HaveChips(chipAmount))
    {
      this.unlockBtnText.color = Color.white;      
      outline.effectColor = enoughOutlineColor;
      shadow.effectColor = enoughOutlineColor;
    }
    else
    {
      this.unlockBtnText.color = notEnoughTextColor;
      outline.effectColor = notEnoughOutlineColor;
      shadow.effectColor = notEnoughOutlineColor;
    }

    this.unlockBtnText.text = chipAmount.ToString();
  }

  protected void AddRarityCardsStat(Safe.Type safeType, int city)
  {
    // Old grid items are destroyed before the rebuild. Destroy takes effect at the end of the
    // frame, so they still exist while the new ones are added.
    foreach (Transform child in this.firstRow)
      Destroy(child.gameObject);
    foreach (Transform child in this.secondRow)
      Destroy(child.gameObject);

    Dictionary<Rarity, int> cardSlots = SafeUtils.GetMinimumCards(safeType, city);
    foreach (KeyValuePair<Rarity, int> slot in cardSlots)
    {
      // Rarities that need zero cards get no entry. Legendary and Epic go to the first row, and
      // every other rarity goes to the second.
      if (slot.Value > 0)
      {
        var gridItem = Instantiate(this.gridItem) as GameObject;
        gridItem.transform.Find("CrewImage").GetComponent<Image>().color = CardDisplayUtil.GetRarityColor(slot.Key);
        gridItem.transform.Find("NumberText").GetComponent<Text>().text = slot.Value.ToString();
        gridItem.transform.Find("RarityText").GetComponent<Text>().text = CardDisplayUtil.GetRarityName(slot.Key);
        gridItem.transform.Find("RarityText").GetComponent<Text>().color = CardDisplayUtil.GetRarityColor(slot.Key);

        gridItem.transform.SetParent(slot.Key == Rarity.Legendary || slot.Key == Rarity.Epic ? this.firstRow : this.secondRow, false);
      }
    }
  }

  public void SetSafeImageState(Safe.Type safeType)
  {
    Transform imageTransform = this.safeImage.transform;
    if (safeType == Safe.Type.Skull)
    {
      // Skull safes move to a fixed y of 22, with x shifted by 7.8, and are scaled by 1.25 on x
      // and y. Scale is reset to one first, so repeated calls don't compound.
      imageTransform.localPosition = new Vector3(normalPosition.x + 7.8f, 22, normalPosition.z);
      imageTransform.localScale = Vector3.one;
      imageTransform.localScale = new Vector3(imageTransform.localScale.x * 1.25f, imageTransform.localScale.y * 1.25f, imageTransform.localScale.z);
    }
    else
    {
      imageTransform.localPosition = normalPosition;
      imageTransform.localScale = Vector3.one;
    }
  }

  public void OnClick()
  {
    if (safeItem != null)
    {
      // Only a SafeItem acts; any other SafeBase is ignored and stays stored. After acting,
      // safeItem is cleared so LateUpdate no longer follows this safe.
      if (safeItem is SafeItem)
      {
        (safeItem as SafeItem).OnOpenNow();
        this.safeItem = null;
      }
    }
  }

  public void ClickOpen()
  {
    if (safeItem != null)
    {
      if (safeItem is SafeItem)
      {
        (safeItem as SafeItem).OnClick();
        this.safeItem = null;
      }
    }
  }

  public void OnClose()
  {
    safeItem = null;
  }

  public void LateUpdate()
  {
    if (safeItem == null)
      return;

    if (safeItem.safe == null)
      return;

    // The buttons change only when the status differs from the last frame; Skull safes keep the
    // layout set by PrepareSafeData.
    if (this.currentStatus != safeItem.safe.status)
    {
      if (safeItem.safe.type != Safe.Type.Skull)
      {
        bool isUnlocked = safeItem.safe.status == Safe.Status.Unlocked;
        this.unlockBtn.gameObject.SetActive(!isUnlocked);
        this.openNowBtn.gameObject.SetActive(isUnlocked);
      }
    }

    // The popup swaps to "open now" for an unlocked safe, and once the timer finishes while it is
    // shown.
    this.currentStatus = safeItem.safe.status;
  }
}
