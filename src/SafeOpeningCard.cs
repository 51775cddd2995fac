/*
 * Drives one card in a safe-opening reveal. It fills in the card's name, quantity and icons from
 * the reward it holds, advances a reveal state on clicks, and when finished clones its visible
 * face into a row of revealed cards. SetItem has to run before the object is enabled, because
 * setup on enable does nothing while no item id is set. The state goes from None to ReadyForReveal
 * through SetReadyForReveal, then to Revealed on a click, then to Dismissed through Dismiss.
 * Dismiss also stores the parent and item count that OnFinished later uses for layout. Ids found
 * in the player's card collection are treated as crew cards; any other id is chips when it equals
 * the chips reward value, and cash otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using LocalizedString;

public class SafeOpeningCard : MonoBehaviour {

	Text nameText;
	Text quantityText;
	string itemId;
	int itemValue;
	AnimState state = AnimState.None;
	SafeLootPopup popup;
	Transform dismissParent;
	GameObject revealedCard;
	Animator animator;
	int numItems;
	GameObject godfatherBonus;

	private enum AnimState {
		None,
		ReadyForReveal,
		Revealed,
		Dismissed
	}

    /// <summary>
    /// Caches child widgets by name; RunSetup and UpdateQuantity write through these references.
    /// </summary>
    void Awake() {
		nameText = transform.Find("CardNameText").GetComponent<Text>();
		quantityText = transform.Find("QuantityText").GetComponent<Text>();
        godfatherBonus = transform.FindDeepChild("GodfatherBonus").gameObject;

		animator = GetComponent<Animator>();
    }

	void OnEnable() {
		RunSetup();
	}

	public void SetItem(SafeLootPopup parent, string item, int value) {
		popup = parent;
		itemId = item;
		itemValue = value;
	}

	/// <summary>
	/// The popup hears about every click in any state, but only a card in ReadyForReveal moves on
	/// to Revealed; later clicks change nothing here.
	/// </summary>
	public void OnClick() {
		popup.OnClick(this);
		if (state == AnimState.ReadyForReveal) {
			transform.parent.localPosition = Vector3.zero;
			transform.parent.eulerAngles = Vector3.zero;
			if (GameContext.Instance.Player.cards.ContainsKey(itemId)) {
				Card card = GameContext.Instance.Player.cards[itemId];
				// Collection cards set the animator type to their rarity plus one, while chips and
				// cash use 6, so the animator can tell them apart.
				animator.SetInteger("Type", (int)card.data.rarity + 1);
				if (card.justUnclocked) {
					animator.Play("UnlockedCard", 1);					
				}
			}
			else {
				animator.SetInteger("Type", 6);
			}
			state = AnimState.Revealed;
		}
	}

	public void SetReadyForReveal() {
		state = AnimState.ReadyForReveal;
	}

	/// <summary>
	/// Ignored unless the card is Revealed, so a repeat call cannot retrigger the animation or
	/// overwrite the stored parent and count.
	/// </summary>
	public void Dismiss(Transform newParent, int numItems) {
		if (state == AnimState.Revealed) {
			state = AnimState.Dismissed;
			GetComponent<Animator>().SetTrigger("Dismiss");
			dismissParent = newParent;
			this.numItems = numItems;
		}
	}

	public bool IsDismissed() {
		return state == AnimState.Dismissed;
	}

	/// <summary>
	/// Reads dismissParent and numItems, which only Dismiss sets, so Dismiss has to come first.
	/// </summary>
	public void OnFinished() {
		GetComponent<Animator>().SetBool("Finished", true);

		
		string path = "Prefabs/UI/SafeOpening/RevealedCard";
		// The new entry is parented here, before childCount is read below, so that count already
		// includes it.
		GameObject revealed = UnityEngine.Object.Instantiate(GSResources.Load(path) as GameObject, dismissParent, false);
		revealed.GetComponentInChildren<Text>().text = (GameContext.Instance.Player.cards.ContainsKey(itemId) ? "x" : "") + itemValue;
		GameObject revealedCard;
		if (GameContext.Instance.Player.cards.ContainsKey(itemId)) {
			revealedCard = UnityEngine.Object.Instantiate(transform.Find("UnlockedCrewCard").gameObject, revealed.transform, false);
			revealedCard.GetComponent<CardInfo>().UpdateInfo();
		}
		else {
			revealedCard = UnityEngine.Object.Instantiate(transform.Find("RevealedItemCard").gameObject, revealed.transform, false);
		}
		float scale = 0.75f;
		revealedCard.SetActive(true);
		revealedCard.transform.localScale = new Vector3(scale, scale, scale);
		revealedCard.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		revealedCard.transform.FindDeepChild("DuctTape").GetComponent<RectTransform>().anchoredPosition = Vector2.zero; 
		// When the parent holds only revealed entries, they alternate right and left of centre.
		// For 3 items at offset 110 they land at 0, 110 and -110. For 4 items evenOffset is -55,
		// giving -55, 55, -165 and 165.
		int index = dismissParent.childCount/2;
		int odd = dismissParent.childCount %2;
		int offset = 110;
		if (numItems >= 6) {
			offset = 91;	
		}
		int evenOffset = 0;
		if (numItems % 2 == 0) {
			evenOffset = -offset/2;
		}
		if (odd == 0) { // if parent has even items add it to the END
			revealed.transform.DOLocalMoveX(index * offset + evenOffset, 1f).SetEase(Ease.OutExpo);				
		}
		else { // Otherwise add it to the FRONT
			revealed.transform.DOLocalMoveX(index * -offset + evenOffset, 1f).SetEase(Ease.OutExpo);				
		}

		// change parent of the quantity text
		Transform quantity = revealed.transform.Find("QuantityText");
		quantity.SetParent(revealedCard.transform);
		quantity.transform.localPosition = new Vector3(0, -224, 0);

		// As the first sibling, this entry is drawn before its siblings, so they render over it.
		revealed.transform.SetAsFirstSibling();
	}
	private void RunSetup() {
		// SetItem does not call this itself, so a newly set item only shows on the next enable.
		if (itemId == null) {
			return;
		}
		transform.Find("CardNameText").gameObject.SetActive(false);
		transform.Find("QuantityText").gameObject.SetActive(false);
		// The collection lookup is checked first, so an id that is both a card and the chips or
		// cash value is shown as a card.
		if (GameContext.Instance.Player.cards.ContainsKey(itemId)) {
			Card card = GameContext.Instance.Player.cards[itemId];
			nameText.text = card.GetName();
			quantityText.text = "x" + itemValue;
			transform.GetComponentInChildren<CardInfo>(true).SetCard(card);
		}
		else if (itemId == SafeReward.Chips.Value) {
            nameText.text = "Chips".T("CHIPS");
            quantityText.text = itemValue.ToString();
            transform.FindDeepChild("IconImageChips").gameObject.SetActive(true);
            transform.FindDeepChild("IconImageCash").gameObject.SetActive(false);
        }
        else {
            nameText.text = "Cash".T("CASH");
            quantityText.text = itemValue.ToString();
            transform.FindDeepChild("IconImageChips").gameObject.SetActive(false);
            transform.FindDeepChild("IconImageCash").gameObject.SetActive(true);

            GodfatherUtil gf = GameContext.Instance.Player.gf;
            if (gf.HasGodfather()) {
                Text godfatherBonusText = transform.FindDeepChild("GodfatherBonusText").GetComponent<Text>();

                JSONObject gfState = GameContext.Instance.Network.playerStates[gf.GetGodfatherId()];
                int bonus = 0;
                if (gfState != null) {
                    int gfRep = (int)gfState["reputation"].n;
                    float gfBonusPercent = GodfatherUtil.GetCashMultiplierFromRep(gfRep) - 1;
                    // The bonus is only the extra share of the multiplier: a multiplier of 1.2 on
                    // 500 cash gives round(500 * 0.2) = 100, shown as +100. With no stored state
                    // for the godfather it shows +0.
                    bonus = Mathf.RoundToInt(itemValue * gfBonusPercent);
                }
                godfatherBonusText.text = "+" + bonus;
            }
		}
	}

    public void PlaySwooshSound() {
        AudioManager.SoundClip[] clips = new AudioManager.SoundClip[4];
        clips[0] = AudioManager.SoundClip.Swoosh1;
        clips[1] = AudioManager.SoundClip.Swoosh2;
        clips[2] = AudioManager.SoundClip.Swoosh3;
        clips[3] = AudioManager.SoundClip.Swoosh4;

        // The clip is chosen from indices 0 to 3.
        AudioManager.Instance.PlaySound(clips[Rand.Range(0, 4)]);
    }

    public void PlayCardFlip() {
        AudioManager.Instance.PlaySound(AudioManager.SoundClip.CardFlip);
    }

    public void ShowProtectionBonus() {
        // Only cash shows the bonus badge, and only while the player has a godfather, which is the
        // same case in which RunSetup fills the bonus text.
        if (itemId == SafeReward.Cash.Value) {
            godfatherBonus.SetActive(GameContext.Instance.Player.gf.HasGodfather());
        }
    }

    // happens when this card has revealed and stop animating (not just for cash)
    public void OnRevealedResource() {
        if (itemId == SafeReward.Cash.Value) {
            popup.PlayTaxAnimation(this);
        }
    }

    public int GetValue() {
        return itemValue;
    }

    /// <summary>
    /// Writes the plain number, without the x prefix that collection cards use.
    /// </summary>
    public void UpdateQuantity(int value) {
        itemValue = value;
        quantityText.text = itemValue.ToString();
    }
}
