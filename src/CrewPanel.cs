/*
 * Runs the crew screen. The active deck's cards go into crew slots, the other enabled unlocked
 * cards into a sortable collection grid, and locked cards into their own panel, all rebuilt from
 * the player's decks and cards. Tapping a card opens a selection overlay, and using it starts
 * swapping mode, where the next tapped card is replaced in the active deck by the selected one. A
 * long press shows a copy of the card with stats over a dimmed background and opens the info popup
 * at full pressure. Rebuilds go through ResetCollection, which clears the overlay and selection
 * before it destroys and recreates every card object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CrewPanel : CrewController {
	/// <summary>
	/// Count is the modulus OnSort uses to wrap the cycle, so it is never chosen as an order; any
	/// new order must be declared before it.
	/// </summary>
	public enum Sort { Name, Rarity, Cost, Count }

	public GameObject selectionLayoutPrefab;
	public ScrollRectEx crewScrollRect;
	private GameObject crewGrid;
	private GameObject collectionPanel, selectionPanel, lockedPanel, cardSwapPanel;
	private Image cardSwapPanelImage;
	/// <summary>
	/// Holds the enabled, unlocked cards that are not in the active deck, in the current sort
	/// order; collectionObjects maps each of them to its grid Transform so Rearrange can reorder
	/// siblings.
	/// </summary>
	private List<Card> collection = new List<Card>();
	private Dictionary<Card, Transform> collectionObjects = new Dictionary<Card, Transform>();

	private CanvasGroup collectionGroup;
	/// <summary>
	/// The card whose overlay is open; in swapping mode it is also the card being added to the
	/// deck. It is null when nothing is selected.
	/// </summary>
	private BasicCardInfo selectedCard;
	private Button[] deckButtons = new Button[3];
	private Text avarageCostText, cardCountText;
	private Text sortText;
	private Sort sortBy;

	/// <summary>
	/// While true, OnCardSelection completes a swap with the tapped card instead of opening a
	/// selection overlay.
	/// </summary>
	private bool cardSwappingMode;

	void Awake() {
		cardPopup = GameObject.Find("Popups").transform.Find("UnitInfoPopup").gameObject;
		crewGrid = transform.FindDeepChild ("CrewGrid").gameObject;
		collectionPanel = transform.FindDeepChild ("CollectionPanel").gameObject;
		lockedPanel = transform.FindDeepChild ("LockedCollectionPanel").gameObject;
		cardSwapPanel = transform.FindDeepChild ("CardSwapPanel").gameObject;
		cardSwapPanelImage = cardSwapPanel.transform.Find ("CardIcon").GetComponent<Image> ();
		collectionGroup = transform.FindDeepChild ("CollectionGroup").GetComponent<CanvasGroup> ();
		avarageCostText = transform.FindDeepChild ("AvarageCostTitle").GetComponent<Text> ();
		cardCountText = transform.FindDeepChild ("FoundNumber").GetComponent<Text> ();
		sortText = transform.FindDeepChild ("SortBtn/Text").GetComponent<Text> ();
		sortText.text = sortText.text.T ("CREW_SORT_BY_NAME");

		// The buttons are named "1Button" to "3Button" and stored at indices 0 to 2, so activeDeck
		// indexes deckButtons directly and has to stay within 0..2.
		for (int i = 1; i < deckButtons.Length+1; i++) {
			deckButtons[i-1] = transform.FindDeepChild (i+"Button").GetComponent<Button> ();
		}
		deckButtons [GameContext.Instance.Player.activeDeck].gameObject.GetComponent<Animator>().Play ("Selected");
		deckButtons [GameContext.Instance.Player.activeDeck].interactable = false;
	}

	/// <summary>
	/// The overlay and selection are cleared first because the rebuild destroys the card objects
	/// they point at.
	/// </summary>
	public void ResetCollection() {
		HideSelection ();
		Deselect ();
		UpdateCollection ();
	}

	public void Refresh(bool reset = false) {
		if (reset) {
			ResetCollection ();
		} else {
			// Without reset, the existing card objects only refresh their info in place; nothing
			// is resorted, and the locked panel is left alone.
			foreach (Transform slot in crewGrid.transform) {
				foreach (Transform card in slot.transform) {
					card.GetComponent<CardInfo> ().UpdateInfo ();
				}
			}
			foreach (Transform card in collectionPanel.transform) {
				card.GetComponent<CardInfo> ().UpdateInfo ();
			}
		}
	}

	public void OnDeckSelection(int deck) {
		// Any pending swap is cancelled first so it cannot be applied to the newly chosen deck.
		OnCancel ();
		GameContext.Instance.Player.activeDeck = deck;
		UpdateButtonStates ();
		ResetCollection ();
		GameContext.Instance.ui.SetDirty ();
	}

	public override void OnCardSelection (BasicCardInfo info) {
		if (cardSwappingMode) {
			FinishCardSwapping (info);
		} else {
			ShowSelectionLayout (info);
		}
	}

	/**
	 * Handle scaling of card as we press it
	 */
	public override void OnLongPressStart(BasicCardInfo info) {
		GameObject dimBG = transform.FindDeepChild ("DimBG").gameObject;
		dimBG.SetActive (true);
		// Start with a fully transparent background
		dimBG.GetComponent<Image> ().color = new Color (0, 0, 0, 0);

		// Copy, and bring it to the front in hierarchy
		GameObject previewObj = GameObject.Instantiate (info.gameObject, dimBG.transform, true);

		// Kill the buttons on it
		GameObject.Destroy(previewObj.GetComponent<Button> ());
		GameObject.Destroy(previewObj.GetComponent<PressureButton> ());
		
		// Enable hidden stats
		GameObject stats = previewObj.transform.FindDeepChild ("Stats").gameObject;
		stats.SetActive (true);
		// The original card's CardStats is given the copy's stats object; OnLongPressEnd passes
		// null to release it.
		info.GetComponent<CardStats>().SetStats(stats);

		// Allow touches to pass through image
		previewObj.transform.Find ("PaperBackground").GetComponent<Image> ().raycastTarget = false;
	}

	public override void OnLongPressEnd(BasicCardInfo info) {
		GameObject dimBG = transform.FindDeepChild ("DimBG").gameObject;
		dimBG.SetActive (false);

		info.GetComponent<CardStats>().SetStats(null);
		// Every child of DimBG is one of the preview copies made in OnLongPressStart.
		foreach (Transform t in dimBG.transform) {
			GameObject.Destroy (t.gameObject);
		}
	}

	public override void OnLongPressUpdate(BasicCardInfo info, float pressure) {
		Image dimBG = transform.FindDeepChild ("DimBG").GetComponent<Image> ();
		Debug.Log ("Pressure: " + pressure);

		float animThreshold = 0.7f;

		// Alpha ramps from 0 at pressure 0.7 up to 0.5 at 1.0; for example, 0.85 gives
		// (0.15/0.3)*0.5 = 0.25. Below the threshold the colour is left as it was.
		if (pressure > animThreshold) {
			dimBG.color = new Color (0, 0, 0, ((pressure - animThreshold)/(1 - animThreshold)) * 0.5f);
		}

		// The info popup and haptic bump fire once when pressure reaches 0.99; while the popup is
		// shown, later updates at that pressure leave it be.
		if (pressure >= 0.99f && PopupController.main.currentPopup != PopupType.UnitInfo) {
			this.OnInfo(info);
			HapticFeedback.instance.Execute(HapticFeedbackMode.STRONG_BUMP);
		}
	}

	public void ScrollTo(GameObject obj) {
		// Gets the card's position in the scroll view's local space; the viewport centre is y = 0,
		// so a card already there returns early.
		Vector3 posInScroll = crewScrollRect.transform.InverseTransformPoint(obj.transform.position);

		float height = crewScrollRect.content.GetComponent<RectTransform>().rect.height;
		float innerHeight = crewScrollRect.GetComponent<RectTransform>().rect.height;

		if (posInScroll.y == 0) {
			return;
		}

		// Turns the card's offset into a fraction of the scrollable distance, which is content
		// height minus viewport height. For example, with content 2000, viewport 1000, card height
		// 200 and y 300: (300+500-100)/1000 = 0.7.
		float adjust = (((posInScroll.y + innerHeight/2) - obj.GetComponent<RectTransform>().rect.height/2) / (height - innerHeight));

		// Changes of 1% or less are skipped to avoid jittery tweens.
		if (Mathf.Abs(adjust) <= 0.01) {
			return;
		}

		// The target is clamped to the valid 0..1 range and tweened over 0.5 s with DOTween.
		crewScrollRect.DOVerticalNormalizedPos(Mathf.Max(0, Mathf.Min(1, crewScrollRect.verticalNormalizedPosition + adjust)), 0.5f);
	}

	public override void OnUse() {
		if (selectedCard) {
			StartCardSwapping();
		}
	}

	public override void OnInfo (BasicCardInfo card) {
		HideSelection ();
		cardPopup.GetComponent<CrewInfoPopup> ().SetCard (card, true);
		PopupController.main.Show (PopupType.UnitInfo);
	}

	public void OnCancel() {
		if (cardSwappingMode) {
			FinishCardSwapping (null);
		}
	}
	
	public void OnSort(bool animate = true) {
		// Cycles Name, then Rarity, then Cost, then back to Name.
		sortBy = (Sort)(((int)sortBy + 1) % (int)Sort.Count);
		sortText.text = sortBy.GetSortByText();
		SortCrew (animate);
	}

	public void SortCrew(bool animate = true, bool rearrange = true) {
		// OrderBy is a stable sort, so cards with equal keys keep their previous relative order.
		switch (sortBy) {
		case Sort.Name: {
			collection =  collection.OrderBy(o => o.GetName()).ToList();
		} break;
		case Sort.Rarity: {
			collection = collection.OrderBy(o => o.data.rarity).ToList();
		} break;
		case Sort.Cost: {
			collection = collection.OrderBy(o => o.GetSummonCost()).ToList();
		} break;
		default: {
			collection = collection.OrderBy(o => o.data.rarity).ToList();
		} break;
		}

		// CreateCollection passes false because the grid objects do not exist yet and Rearrange
		// indexes collectionObjects.
		if (rearrange) {
			Rearrange (animate);
		}
	}

	private void UpdateButtonStates() {
		Player player = GameContext.Instance.Player;
		foreach (Button btn in deckButtons) {
			btn.gameObject.GetComponent<Animator>().SetBool ("Selected", false);
			btn.gameObject.GetComponent<Animator>().SetBool ("NewSelection", true);
			btn.interactable = true;
		}
		deckButtons [player.activeDeck].gameObject.GetComponent<Animator>().SetBool ("NewSelection", false);
		deckButtons [player.activeDeck].gameObject.GetComponent<Animator>().SetBool ("Selected", true);
		deckButtons [player.activeDeck].interactable = false;
	}

	private void Rearrange(bool animate = true) {
		// Making the sibling index equal to the list index puts the children in sorted order;
		// LooseGridLayout then moves them into place.
		for (int i = 0; i < collection.Count; i++) {
		collectionObjects[collection [i]].SetSiblingIndex (i);
		}
		collectionPanel.GetComponent<LooseGridLayout> ().UpdateChildren(animate);
		// The overlay is closed because the selected card may have moved away from under it.
		HideSelection ();
		Deselect ();
	}

	/**
	 * Collection Grid Manipulations
	 */

	private void CreateCollection() {
		Player player = GameContext.Instance.Player;
		// Build active deck slots
		for (int i = 0; i < player.decks.GetLength(1); i++) {
			CreateCrewCard(player.cards[player.decks[player.activeDeck, i]], unlockedCardPrefab, crewGrid.transform.Find("BattleCrewSlot"+i), true);
		}

		UpdateAvarageCost ();
		UpdateCardCount ();

		// Create a list of objects
		List<Card> locked = new List<Card> ();
		foreach( KeyValuePair<string, Card> card in player.cards ) {
			// If its not in active, put it in other
			bool cardIsInCrew = false;
			// A card counts as in the crew if its key matches any slot of the active deck.
			for (int i = 0; i < player.decks.GetLength(1); i++) {
				if (player.decks [player.activeDeck, i] == card.Key) {
					cardIsInCrew = true;
					break;
				}
			}
			// Populate crew
			if (!cardIsInCrew && card.Value.enabled) {
				if (card.Value.unlocked) {
					collection.Add(card.Value);
				} else {
					locked.Add(card.Value);
				}
			}
		}
		
		// Sorting before objects are created means they are created in sorted order, so no
		// rearrange is needed.
		SortCrew (false, false);

		// Disabled cards are left out of collection above, so each card here gets an object that
		// Rearrange finds.
		foreach( Card c in collection ) {
			if (c.enabled) {
				CreateCrewCard(c, unlockedCardPrefab, collectionPanel.transform, false);
				// The last child of collectionPanel is taken as the object CreateCrewCard just
				// added.
				collectionObjects[c] = collectionPanel.transform.GetChild(collectionPanel.transform.childCount - 1);
			}
		}

		foreach( Card c in locked ) {
			if (c.enabled) {
				CreateLockedCard (c);
			}
		}
		// The dirty flag makes the grid layout recompute positions for the new children.
		collectionPanel.GetComponent<LooseGridLayout> ().dirty = true;
	}

	private void UpdateCollection() {
		ClearGrids ();
		CreateCollection ();
	}

	// Clear all cards so we can rebuild
	private void ClearGrids() {
		// Unity's Destroy takes effect after the current update, so the old children still exist
		// while CreateCollection appends the new ones after them.
		foreach( Transform slot in crewGrid.transform ) {
			foreach (Transform card in slot.transform) {
				GameObject.Destroy (card.gameObject);
			}
		}
		foreach( Transform card in collectionPanel.transform ) {
			GameObject.Destroy (card.gameObject);
		}
		foreach( Transform card in lockedPanel.transform ) {
			GameObject.Destroy (card.gameObject);
		}
		collection.Clear();
		collectionObjects.Clear ();
	}

	private void UpdateAvarageCost() {
		float totalCost = 0f;

		Player player = GameContext.Instance.Player;
		for (int i = 0; i < player.decks.GetLength(1); i++) {
			totalCost += player.cards[player.decks[player.activeDeck, i]].data.summonCost.ToInt();
		}
		// Rounds to one decimal place; for example, costs 3, 4 and 4 give 11/3 = 3.667, which
		// becomes 37/10 = 3.7.
		avarageCostText.text = "Avarage bullet cost:".T("CREW_AVERAGE_BULLET")+" " + Mathf.Round((totalCost / player.decks.GetLength(1)) * 10f) / 10f;
	}

	private void UpdateCardCount()
	{
		int count = 0;
		Player player = GameContext.Instance.Player;
		foreach (KeyValuePair<string, Card> card in player.cards) {
			if (card.Value.unlocked) {
				count++;
			}
		}
		// Shown as unlocked count over total cards; disabled cards count toward both numbers.
		cardCountText.text = "Found:".T("CREW_FOUND")+" " + count + "/"+player.cards.Count;
	}

	private GameObject CreateLockedCard(Card card) {
		return CreateCrewCard (card, lockedCardPrefab, lockedPanel.transform, false);
	}

	private void ShowSelectionLayout(BasicCardInfo info) {
		if (selectionPanel) {
			// Tapping the card whose overlay is already open closes the overlay and deselects it,
			// so a tap acts as a toggle.
			bool clicked = selectionPanel.GetComponent<SelectionLayout>().originalCardObj == info.gameObject; // Clicked same thing
			HideSelection ();
			// User clicked the same card they originally selected
			if (clicked) {
				Deselect ();
				return;
			}
		}
		Deselect ();

		// Create our new selection
		selectedCard = info;
		selectionPanel = GameObject.Instantiate (selectionLayoutPrefab);
		// SelectionLayout moves itself onto the card in its own Start, so the local position is
		// kept here.
		selectionPanel.transform.SetParent (gameObject.transform, false);
		selectionPanel.GetComponent<SelectionLayout> ().SetCardObject (info.gameObject);

		ScrollTo (info.gameObject);
	}

	public override void Deselect() {
		if (selectedCard) {
			selectedCard.OnDeselect ();
		}
		selectedCard = null;
	}

	private void HideSelection() {
		GameObject.Destroy (selectionPanel);
		selectionPanel = null;
	}

	private void StartCardSwapping() {
		// The collection is hidden only through alpha, and the view scrolls to the top where the
		// crew slots are.
		collectionGroup.alpha = 0f;
		crewScrollRect.verticalNormalizedPosition = 1f;
		cardSwapPanel.GetComponent<Image> ().sprite = new Spritesheet (Spritesheet.Name.Cards).GetSprite (selectedCard.card.data.rarity.GetPaperBackground ());
		cardSwapPanel.GetComponent<Image> ().preserveAspect = false;
		cardSwapPanel.GetComponent<Image> ().color = Color.white;
		cardSwapPanelImage.sprite = selectedCard.card.data.icon;
		cardSwapPanelImage.preserveAspect = true;
		cardSwapPanelImage.color = Color.white;
		cardSwapPanel.transform.SetAsLastSibling ();
		// HideSelection leaves selectedCard set, and FinishCardSwapping still needs it.
		HideSelection ();
		foreach(BattleCrewSlotAnimator slotAnimator in crewGrid.transform.GetComponentsInChildren<BattleCrewSlotAnimator>()) {
			slotAnimator.StartAnim ();
		}
		this.cardSwappingMode = true;
	}

	private void FinishCardSwapping(BasicCardInfo selected) {
		// A null argument means cancel, so only the visuals and mode are restored.
		if (selected) {
			SwapCards (selectedCard.card.id, selected.card.id);
		}
		collectionGroup.alpha = 1f;
		cardSwapPanel.GetComponent<Image> ().color = Color.clear;
		cardSwapPanelImage.color = Color.clear;
		cardSwapPanel.transform.SetAsFirstSibling ();
		this.cardSwappingMode = false;
		Deselect ();
		foreach(BattleCrewSlotAnimator slotAnimator in crewGrid.transform.GetComponentsInChildren<BattleCrewSlotAnimator>()) {
			slotAnimator.StopAnim ();
		}
	}

	private void SwapCards(string cardToAdd, string cardToRemove) {
		Player player = GameContext.Instance.Player;
		// Only the first slot holding cardToRemove is replaced. If the tapped card is not in the
		// active deck, nothing changes and no rebuild happens.
		for (int i = 0; i < player.decks.GetLength(1); i++) {
			if (player.decks[player.activeDeck, i] == cardToRemove) {
				player.decks[player.activeDeck, i] = cardToAdd;
				ResetCollection();
				GameContext.Instance.ui.SetDirty ();
				break;
			}
		}
	}
}
