/*
 * Runs the safe-opening window that shows the loot as a deck of cards. Show takes the loot map and
 * safe type, builds one card per reward under DeckRoot and swaps in that type's safe artwork. The
 * first tap sets the Animator's Open flag; StartAnimatingCards fans the deck out and
 * SetReadyForReveal lets each card be revealed. Later taps reveal cards one at a time, and OnClick
 * moves the earlier card into RevealedCardList. Once every card is dismissed, the next tap closes
 * the window and destroys all cards. The previous and opened fields carry this progress from tap
 * to tap.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SafeLootPopup : MonoBehaviour
{
    public GameObject cardPrefab;

    /// <summary>
    /// Sprite names per safe type, in the order body, inner door, outer door. SwapSafe uses index 3
    /// as the handle only when present; no entry here has one, so the handle gets the empty
    /// texture.
    /// </summary>
    public static readonly Dictionary<Safe.Type, string[]> safeImages = new Dictionary<Safe.Type, String[]>()
    {
        { Safe.Type.Regular,    new[] { "safe_regular",     "safe_black_inside",    "safe_regular_door_d"   } },
        { Safe.Type.Reinforced, new[] { "safe_reinforced",  "safe_black_inside",    "safe_reinforced_door_d" } },
        { Safe.Type.Titanium,   new[] { "safe_titanium",    "safe_black_inside",    "safe_titanium_door_d"  } },
        { Safe.Type.Golden,     new[] { "safe_golden",      "safe_black_inside",    "safe_golden_door_d"    } },
        { Safe.Type.Skull,      new[] { "safe_skull",       "safe_skull_door_black","safe_skull_door_d"     } },
        { Safe.Type.Emerald,    new[] { "safe_emerald",     "safe_black_inside",    "safe_emerald_door_d"   } }
    };

    private Dictionary<string, int> loot;
    private Transform deckRoot;
    private Transform revealedList;
    private GameObject tapToDismiss;
    /// <summary>
    /// Reward keys in the loot dictionary's enumeration order; SetupCards builds one card per key
    /// in this order.
    /// </summary>
    private List<string> rewards = new List<string>();
    private Image image;

    /// <summary>
    /// Card shown by the last reveal; it stays in the deck until the next tap moves it to the
    /// revealed list.
    /// </summary>
    private SafeOpeningCard previous;
    /// <summary>
    /// False until the first tap opens the safe; ClosePopup sets it back so the next Show starts
    /// closed.
    /// </summary>
    private bool opened;
    private Safe.Type safeType;
    /// <summary>
    /// Card count taken when the fan animation starts, passed to each card's Dismiss.
    /// </summary>
    private int numItems;

    private void Awake()
    {
        deckRoot = transform.FindDeepChild("DeckRoot");
        revealedList = transform.FindDeepChild("RevealedCardList");
        tapToDismiss = transform.Find("TapText").gameObject;
    }

    /// <summary>
    /// Any safe type missing from safeImages makes the dictionary lookup throw
    /// KeyNotFoundException. The image field ends up pointing at the glow image.
    /// </summary>
    private void SwapSafe()
    {
        Spritesheet ss = new Spritesheet(Spritesheet.Name.UI);
        image = transform.FindDeepChild("Safe").GetComponent<Image>();
        image.sprite = ss.GetSprite(safeImages[safeType][0]);

        image = transform.FindDeepChild("SafeDoorA").GetComponent<Image>();
        image.sprite = ss.GetSprite(safeImages[safeType][1]);

        image = transform.FindDeepChild("SafeDoorD").GetComponent<Image>();
        image.sprite = ss.GetSprite(safeImages[safeType][2]);

        image = transform.FindDeepChild("SafeHandle").GetComponent<Image>();
        if (safeImages[safeType].Length > 3)
        {
            image.sprite = ss.GetSprite(safeImages[safeType][3]);
        }
        else
        {
            image.sprite = GSResources.Load<Sprite>("Textures/empty");
        }

        image = transform.FindDeepChild("SafeGlow").GetComponent<Image>();
        image.sprite = ss.GetSprite(SafeBase.Icons[safeType]);
    }

    /// <summary>
    /// Clears previous and rewards but not opened, which ClosePopup resets. The tap hint stays
    /// hidden until an animation event or reveal calls SetText.
    /// </summary>
    public void Show(Dictionary<string, int> loot, Safe.Type type)
    {
        WindowController.main.Show(WindowType.SafeOpenWindow);
        safeType = type;
        this.loot = loot;
        previous = null;
        rewards.Clear();
        rewards.AddRange(loot.Keys);

        SetupCards();
        SwapSafe();

        tapToDismiss.SetActive(false);
    }

    public void OnDismiss()
    {
        // The first tap after Show plays the open animation and sound; no card is touched yet.
        if (!opened)
        {
            opened = true;

            GetComponent<Animator>().SetBool("Open", opened);
            AudioManager.Instance.PlaySound(AudioManager.SoundClip.OpenSafe);
            tapToDismiss.SetActive(false);
        }
        else
        {
            // Finds the first undismissed card in deck order. With no card on show it is revealed
            // directly. Otherwise OnClick(null) dismisses the shown card and clears previous, so
            // reveal and put-away taps alternate.
            foreach (Transform child in deckRoot)
            {
                var card = child.GetComponentInChildren<SafeOpeningCard>();
                if (!card.GetComponentInChildren<SafeOpeningCard>().IsDismissed())
                {
                    // Show next card, make sure that we highlight card reveal
                    if (previous == null)
                    {
                        card.OnClick();
                        HapticFeedback.instance.Execute(HapticFeedbackMode.STRONG_BUMP);
                    }
                    else
                    {
                        // Move last animated card to back of stack
                        OnClick(null);
                    }

                    return;
                }
            }

            // Reached only when every card in the deck is dismissed.
            ClosePopup();
        }
    }

    public void ClosePopup()
    {
        opened = false;
        GetComponent<Animator>().SetBool("Open", opened);
        WindowController.main.Pop();

        // Cards in both lists are destroyed so the next Show starts with empty containers.
        foreach (Transform child in deckRoot)
            Destroy(child.gameObject);

        foreach (Transform child in revealedList)
            Destroy(child.gameObject);
        
        Singleton<GameContext>.Instance.ui.UpdateSpeedUpSafeButton();
    }

    /// <summary>
    /// Dismisses the card shown earlier into revealedList and remembers the new one; a null
    /// argument only clears it.
    /// </summary>
    public void OnClick(SafeOpeningCard animatedCard)
    {
        if (previous != null)
        {
            previous.Dismiss(revealedList, numItems);
        }

        previous = animatedCard;

        tapToDismiss.SetActive(false);
        ShowTapToCloseText();
    }

    /// <summary>
    /// Cards fan alternately: dir is 1 for even i and 0 for odd i, and c grows by dir after each
    /// card. For four cards, card 0 stays at the centre, card 1 goes left to (-55,-25) turned 10
    /// degrees, card 2 right to (55,-25) turned -10 degrees, and card 3 left to (-110,-50) turned
    /// 20 degrees.
    /// </summary>
    public void StartAnimatingCards()
    {
        var c = 0;

        var openDelay = 0.4f; // Length of the "open" animation in the animator
        var shuffleDelay = 0.05f;
        var angle = 10f;
        var xOffset = 55f;
        var yOffset = 25f;

        numItems = deckRoot.childCount;
        for (int i = 0; i < deckRoot.childCount; i++)
        {
            var child = deckRoot.GetChild(i).gameObject;
            child.SetActive(true);

            var dir = (i + 1) % 2;
            if(dir == 0)
            {
                child.transform.DOLocalMove(new Vector3(c * -xOffset, c * -yOffset, child.transform.localPosition.z), openDelay);
                child.transform.DOLocalRotate(new Vector3(0, 0, c * angle), openDelay + shuffleDelay).SetEase(Ease.OutCirc);
            }
            else
            {
                child.transform.DOLocalMove(new Vector3(c * xOffset, c * -yOffset, child.transform.localPosition.z), openDelay);
                child.transform.DOLocalRotate(new Vector3(0, 0, c * -angle), openDelay + shuffleDelay).SetEase(Ease.OutCirc);
            }
            c = c + dir;
        }

        // Cards can be revealed only after the fan tweens end, 0.45 seconds after the start.
        DOVirtual.DelayedCall(openDelay + shuffleDelay, SetReadyForReveal);

        foreach (Transform child in deckRoot)
        {
            child.SetAsFirstSibling();
        }
    }

    public void SetReadyForReveal()
    {
        SetText("Tap to reveal cards".T("SAFE_LOOT_POPUP_TAP_TO_REVEAL"), 50);
        foreach (Transform child in deckRoot)
        {
            var card = child.GetComponentInChildren<SafeOpeningCard>();
            card.SetReadyForReveal();
        }
    }

    /// <summary>
    /// Only the first card is active until StartAnimatingCards turns on every card in the deck.
    /// </summary>
    void SetupCards()
    {
        for (var i = 0; i < rewards.Count; i++)
        {
            var reward = rewards[i];
            var card = Instantiate(cardPrefab, deckRoot, false);
            var opening = card.GetComponentInChildren<SafeOpeningCard>();
            opening.SetItem(this, reward, loot[reward]);
            card.SetActive(i == 0);
        }
    }

    public void PlaySafeHitGroundSound()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundClip.TapSafe);
        HapticFeedback.instance.Execute(HapticFeedbackMode.STRONG_BUMP);
        SetText("Tap to open".T("SAFE_LOOT_POPUP_TAP_TO_OPEN"), 0);
    }

    public void PlaySafeDoorOpenSound()
    {
        HapticFeedback.instance.Execute(HapticFeedbackMode.STRONG_BUMP);
    }

    /// <summary>
    /// Applies only when the player has a godfather: the cut plays from the card's position and is
    /// taken off the shown quantity, so a value of 100 with a cut of 10 shows 90.
    /// </summary>
    public void PlayTaxAnimation(SafeOpeningCard card)
    {
        if (!Singleton<GameContext>.Instance.Player.gf.HasGodfather())
            return;

        var value = card.GetValue();
        var tax = GodfatherUtil.GetGodfatherCut(value);
        var trigger = transform.FindDeepChild("GodfatherTax").GetComponent<GodfatherTaxTrigger>();
        trigger.Play(tax, card.transform.position, new Vector3(3.0f, 3.0f, 3.0f));
        card.UpdateQuantity(value - tax);
    }

    /// <summary>
    /// Returns early while any card is still undismissed, so the close hint appears only after the
    /// last card is put away.
    /// </summary>
    public void ShowTapToCloseText()
    {
        foreach (Transform child in deckRoot)
        {
            var card = child.GetComponentInChildren<SafeOpeningCard>();
            if (!card.GetComponentInChildren<SafeOpeningCard>().IsDismissed())
                return;
        }

        SetText("Tap to close".T("SAFE_LOOT_POPUP_TAP_TO_DISMISS"));
    }

    /// <summary>
    /// The offset raises the hint from its base y of -100, so 50 puts it at -50. Each call restarts
    /// a one-second fade-in from fully transparent.
    /// </summary>
    void SetText(string text, float offset = 0)
    {
        tapToDismiss.SetActive(true);
        tapToDismiss.GetComponent<Text>().text = text;
        tapToDismiss.transform.localPosition = new Vector2(0, -100 + offset);

        var group = tapToDismiss.GetComponent<CanvasGroup>();
        group.alpha = 0;
        group.DOFade(1, 1);
    }
}
