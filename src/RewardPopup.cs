/*
 * Shows a reward popup, fills it for the reward type, animates it in and out, and hands the reward
 * to the parent WinSummary once. OnEnable resets the timers, saves the content and card slot
 * positions, and picks the child object for cash, chips, cards or a safe. Update then scales it in
 * over displayAnimationTime and holds it for displayTime. Next it hands the reward over and
 * shrinks it toward the summary position, and finally it deactivates itself. OnDisable restores
 * the layout and covers popups closed before handover; hasBeenRewarded is the shared flag that
 * stops a double handover.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Controls the popup message that shows up when the player wins a reward.
/// </summary>
public class RewardPopup : MonoBehaviour 
{
	/// <summary>
	/// Indices into rewardCards and the two card position arrays; totalCardSlots sets how many
	/// slots the save and restore loops cover.
	/// </summary>
	private const int CardSlot1st = 0;
	private const int CardSlot2nd = 1;
	private const int totalCardSlots = 2;
	
	/// <summary>
	/// The reward.
	/// </summary>
	public LineReward reward;

	/// <summary>
	/// The cards if reward is card.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, int> cards;

	/// <summary>
	/// The safe if reward is safe.
	/// </summary>
	public Safe safe;


	// Variables used for the animations
	public float displayAnimationTime = 0.2f;
	/// <summary>
	/// Per-phase timers reset in OnEnable; Update advances one phase at a time: display animation,
	/// then hold, then hide.
	/// </summary>
	private float displayAnimationTimeElapsed;

	// This is the time for the popup to stay on screen after the animation in is complete.
	public float displayTime = 0.5f;
	private float displayTimeElapsed;
	
	public float hideAnimationTime = 0.1f;
	private float hideAnimationTimeElapsed;
	
	/// <summary>
	/// True while scaling in; once false, Update runs the hold timer and then the hide animation.
	/// </summary>
	private bool isRunningDisplayAnimation;

	// Reward UI elements
	private Image background;
	private RectTransform content;
	private GameObject rewardContent;

	/// <summary>
	/// Set when Update hands the reward to WinSummary, checked in OnDisable for popups closed
	/// early, and cleared on each enable.
	/// </summary>
	private bool hasBeenRewarded;

	/// <summary>
	/// Saved on enable and restored on disable, because the hide animation moves the content and
	/// card slots toward the summary.
	/// </summary>
	private Vector3 startingPosition = Vector3.zero;
	private Vector3 endPosition = Vector3.zero;

	private Vector3[] cardsStartingPosition = new Vector3[2];
	private Vector3[] cardsEndPosition = new Vector3[2];
	private Transform[] rewardCards = new Transform[2];

	// Use this for initialization
	void Awake () 
	{ 
		content = transform.Find("Content").GetComponent<RectTransform>();

		rewardCards[CardSlot1st] = content.FindDeepChild("Cards1st");
		rewardCards[CardSlot2nd] = content.FindDeepChild("Cards2nd");
	}
	
	/// <summary>
	/// Sets up the animation for the popup to be shown
	/// </summary>
	void OnEnable()
	{
		isRunningDisplayAnimation = true;
		displayAnimationTimeElapsed = 0;
		displayTimeElapsed = 0f;
		hideAnimationTimeElapsed = 0;

		this.startingPosition = this.content.transform.position;
		for (int i = 0; i < totalCardSlots; ++i){
			cardsStartingPosition[i] = rewardCards[i].position;
		}


		// Starts almost invisible; Update grows it linearly to full size over
		// displayAnimationTime.
		content.localScale = new Vector3(0.01f, 0.01f, 1f);

		// Initial values so both variables are definitely assigned; each card or safe case below
		// overwrites the one its branch uses.
		Rarity rarity = Rarity.Unique;
		Safe.Type safeType = Safe.Type.Golden;

		SlotsRewardProvider.RewardType type = LineReward.GetRewardType(reward.reward);

		switch(type)
		{
			case SlotsRewardProvider.RewardType.Cash:
				// Currency rewards show the total on the Amount text; the incrementer block
				// further down may reset it from 0.
				rewardContent = content.transform.Find("Cash").gameObject;
				rewardContent.transform.FindDeepChild("Amount").GetComponent<Text>().text = reward.GetTotalAmount().ToString();
				break;
			
			case SlotsRewardProvider.RewardType.Chips:
				rewardContent = content.transform.Find("Chips").gameObject;
				rewardContent.transform.FindDeepChild("Amount").GetComponent<Text>().text = reward.GetTotalAmount().ToString();
				break;

			case SlotsRewardProvider.RewardType.GoldenChips:
				rewardContent = content.transform.Find("GoldenChips").gameObject;
				rewardContent.transform.FindDeepChild("Amount").GetComponent<Text>().text = reward.GetTotalAmount().ToString();
				break;
			
			case SlotsRewardProvider.RewardType.CommonCard:
				rarity = Rarity.Common;
				break;

			case SlotsRewardProvider.RewardType.RareCard:
				rarity = Rarity.Rare;
				break;
			
			case SlotsRewardProvider.RewardType.EpicCard:
				rarity = Rarity.Epic;
				break;

			case SlotsRewardProvider.RewardType.LegendaryCard:
				rarity = Rarity.Legendary;
				break;

			case SlotsRewardProvider.RewardType.UniqueCard:
				rarity = Rarity.Unique;
				break;

			case SlotsRewardProvider.RewardType.RegularSafe:
				safeType = Safe.Type.Regular;
				break;
			
			case SlotsRewardProvider.RewardType.ReinforcedSafe:
				safeType = Safe.Type.Reinforced;
				break;
			
			case SlotsRewardProvider.RewardType.TitaniumSafe:
				safeType = Safe.Type.Titanium;
				break;
			
			case SlotsRewardProvider.RewardType.GoldenSafe:
				safeType = Safe.Type.Golden;
				break;
			
			default:
				break;
		}

		if (type == SlotsRewardProvider.RewardType.CommonCard
				|| type == SlotsRewardProvider.RewardType.RareCard
				|| type == SlotsRewardProvider.RewardType.EpicCard
				|| type == SlotsRewardProvider.RewardType.LegendaryCard
				|| type == SlotsRewardProvider.RewardType.UniqueCard)
		{
			// More than one distinct card uses the two-slot Cards layout, otherwise the single
			// Card layout.
			if (reward.numUniqueCards > 1) {
				rewardContent = content.transform.Find("Cards").gameObject;
			} else {
				rewardContent = content.transform.Find("Card").gameObject;
			}
			rewardContent.SetActive(true);
		
			SetCardReward(rarity);
		}
		else if (type == SlotsRewardProvider.RewardType.RegularSafe
				|| type == SlotsRewardProvider.RewardType.ReinforcedSafe
				|| type == SlotsRewardProvider.RewardType.TitaniumSafe
				|| type == SlotsRewardProvider.RewardType.GoldenSafe)
		{
			// The safe icon comes from the UI spritesheet through the SafeBase.Icons entry for the
			// chosen safe type.
			Spritesheet spritesheet = new Spritesheet(Spritesheet.Name.UI);
			Sprite safeIcon = spritesheet.GetSprite(SafeBase.Icons[safeType]);

			rewardContent = content.transform.Find("Safe").gameObject;
			rewardContent.transform.Find("Safe Icon").GetComponent<Image>().sprite = safeIcon;
		}

		// Cleared on each enable so a reused popup hands over its new reward.
		this.hasBeenRewarded = false;
		this.rewardContent.SetActive(true);

        // Increment the chip
        if (
			type != SlotsRewardProvider.RewardType.UniqueCard && 
			type != SlotsRewardProvider.RewardType.CommonCard && 
		 	type != SlotsRewardProvider.RewardType.RareCard && 
		 	type != SlotsRewardProvider.RewardType.EpicCard && 
			type != SlotsRewardProvider.RewardType.LegendaryCard)
		{
            // For non-card rewards, an Amount child with a TextIncrementer is reset to 0 and given
            // the total; card amounts get the same treatment per slot in SetCardUnit.
            Transform child = rewardContent.transform.FindDeepChild("Amount");
			if (child)
            {
                TextIncrementer incrementer = child.GetComponent<TextIncrementer>();
				if (incrementer)
                {
                    Text amountText = rewardContent.transform.FindDeepChild("Amount").GetComponent<Text>();
                    incrementer.SetCurrentValue(0);
                    incrementer.AddValue(amountText, reward.GetTotalAmount(), 0.5f);
                }
            }
        }
	}

	void OnDisable()
	{
        // Undoes the enable-time scale and position changes so the next OnEnable starts from the
        // original layout.
        rewardContent.SetActive(false);
        content.localScale = Vector3.one;
		this.content.transform.position = startingPosition;
		for (int i = 0; i<totalCardSlots; ++i) {
			rewardCards[i].position = cardsStartingPosition[i];
		}

		SlotsRewardProvider5Reels slots = GetComponentInParent<SlotsRewardProvider5Reels>();
		if (slots == null) { return; }

		// While the win animation is rushing, pending safes are processed and no reward is added
		// here. Otherwise a popup closed before its hold ended still hands its reward to
		// WinSummary once.
		if (slots.isRushing)
		{
			slots.ProcessSafesQueue();
		}
		else if (!hasBeenRewarded)
		{
			// This is here in case the popup was skipped:
			// We give it the rewards
			GetComponentInParent<WinSummary>().AddReward(reward);
		}  
	}

	void UpdateEndPosition(bool isCardReward) 
	{
		// Asks WinSummary where the reward flies to. Cards get one target each, in the reward's
		// card enumeration order. A single card's target also becomes endPosition; with two cards
		// each slot keeps its own target.
		WinSummary winSummary = GetComponentInParent<WinSummary>();

		if (isCardReward) {
			int i = 0;
			foreach (KeyValuePair<string, int> card in reward.cards) {
				cardsEndPosition[i++] = winSummary.GetCardRewardPosition(reward.rewardType, card.Key);
			}
			if (i == 1) {
				endPosition = cardsEndPosition[0];
			}
		} else {
			endPosition = winSummary.GetRewardPosition(reward);
		}
	}

	void UpdatePosition(bool isTwoCardsReward, float factor) 
	{
		// Moves from start at factor 1 to end at factor 0; a factor of 0.25 puts it three quarters
		// of the way. Two-card rewards move each slot, anything else moves the whole content.
		if (isTwoCardsReward) {
			for (int i = 0; i < totalCardSlots; ++i) {
				rewardCards[i].position = cardsStartingPosition[i] + (cardsEndPosition[i] - cardsStartingPosition[i]) * (1 - factor);
			}
		} else {
			this.content.transform.position = startingPosition + (endPosition - startingPosition) * (1 - factor);
		}
	}

	// Update is called once per frame
	void Update () 
	{
		if (isRunningDisplayAnimation)
		{
			// Scale grows linearly: with displayAnimationTime 0.2, a frame at 0.1 s elapsed gives
			// 0.5. The frame that reaches the duration ends this phase and fires a strong haptic
			// bump.
			displayAnimationTimeElapsed += Time.deltaTime;
			
			float scale = 1f / displayAnimationTime * displayAnimationTimeElapsed;
			Vector3 newScale = new Vector3(scale, scale, 1f);
			
			if (displayAnimationTimeElapsed >= displayAnimationTime) {
				isRunningDisplayAnimation = false;
				HapticFeedback.instance.Execute(HapticFeedbackMode.STRONG_BUMP);
			}

			content.localScale = newScale;
		} 
		else 
		{
			displayTimeElapsed += Time.deltaTime;
			// After the hold, the first such frame hands the reward over and fixes the end
			// positions; later frames only advance the hide animation.
			if (displayTimeElapsed >= displayTime) 
			{ 
				bool isCardReward = reward.IsCardReward();
				bool isTwoCardsReward = isCardReward && reward.numUniqueCards > 1;
				if (!hasBeenRewarded) {
					// Reward rolled, sending to summary
					GetComponentInParent<WinSummary>().AddReward(reward);
					UpdateEndPosition(isCardReward);

					hasBeenRewarded = true;
				}
				
				hideAnimationTimeElapsed += Time.deltaTime;
				
				// Hide scale counts down from 1: with hideAnimationTime 0.1, 0.05 s elapsed gives
				// 0.5, which as the factor also puts the content halfway to its end.
				float scale = 1f - 1f / hideAnimationTime * hideAnimationTimeElapsed;
				Vector3 newScale = new Vector3(scale, scale, 1f);
				
				content.localScale = newScale;

				UpdatePosition(isTwoCardsReward, scale);

				if (hideAnimationTimeElapsed >= hideAnimationTime){
					// Deactivating triggers OnDisable, which restores the layout; hasBeenRewarded
					// is already true, so nothing is added again.
					gameObject.SetActive(false);
				}

			}
		}

	}
	
	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		// SetCardReward reads cards, so it must be set again before the next card popup is
		// enabled.
		safe = null;
		cards = null;
	}

	
	/// <summary>
	/// This is called when the close button is pressed
	/// </summary>
	public void OnClose()
	{
        // Deactivating first lets OnDisable hand over an unclaimed reward before the parent win
        // animation, if present, is told to rush.
        gameObject.SetActive(false);
		if (GetComponentInParent<SlotsWinAnimation>()) { 
			GetComponentInParent<SlotsWinAnimation>().Rush(); 
		}
    }

	/// <summary>
	/// Sets up a card reward popup.
	/// </summary>
	/// <param name="rarity">Card rarity.</param>
	private void SetCardReward(Rarity rarity)
	{
		// Two slots when more than one distinct card is won, otherwise the whole Card object is
		// the slot; cards fill slots in the dictionary's enumeration order.
		GameObject [] cardSlots = null;
		if (reward.numUniqueCards > 1) {
			cardSlots = new GameObject[2];
			cardSlots[0] = rewardContent.transform.Find("Cards1st").gameObject;
			cardSlots[1] = rewardContent.transform.Find("Cards2nd").gameObject;
		} else {
			cardSlots = new GameObject[1];
			cardSlots[0] = rewardContent;
		}

		int i = 0;
		foreach (KeyValuePair<string, int> card in this.cards) {
			SetCardUnit(cardSlots[i++], rarity, card.Key, card.Value, reward.multiplier);
		}
	}

	private void SetCardUnit(GameObject card, Rarity rarity, string cardName, int amount, int multiplier) {
		// Each slot gets its rarity colour, the icon of the player's card with this name, and an
		// amount reset to 0 and then given the count. A multiplier label such as x3 appears only
		// when the multiplier exceeds 1.
		card.transform.Find("Background").GetComponent<Image>().color = CardDisplayUtil.GetRarityColor(rarity);

		Player player = GameContext.Instance.Player;
		card.transform.FindDeepChild("UnitImage").GetComponent<Image>().sprite = player.cards[cardName].GetIcon();
		
		TextIncrementer incrementer = card.transform.Find("Amount").GetComponent<TextIncrementer>();
		Text amountText = card.transform.Find("Amount").GetComponent<Text>();
		incrementer.SetCurrentValue(0);
		incrementer.AddValue(amountText, amount, 0.5f);

		GameObject multiplierText = card.transform.Find("Multiplier").gameObject;
		if (multiplier > 1) {
			multiplierText.GetComponent<Text>().text = "x"+multiplier.ToString();
			multiplierText.SetActive(true);
		} else {
			multiplierText.SetActive(false);
		}
	}
}
