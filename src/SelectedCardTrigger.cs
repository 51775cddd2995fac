/*
 * Acts as the selected copy of a card, linked to the card it was picked from through
 * unselectedCard. Deselecting removes the copy and shows that card's paper background and tape
 * again. Exchanging or sending copies the linked card's data here and runs the bank or send
 * controller. It then refreshes the linked card's image, rarity and count, and destroys it once
 * the count is 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectedCardTrigger : MonoBehaviour 
{
	[HideInInspector]
	public GameObject unselectedCard;

	public void Deselect () 
	{
		// Destroy takes effect at the end of the frame, so the rest of this method still runs.
		gameObject.SetActive(false);
		Destroy(gameObject);

		if (unselectedCard != null) {
			unselectedCard.transform.Find("PaperBackground").gameObject.SetActive(true);
			unselectedCard.transform.Find("DuctTape").gameObject.SetActive(true);
		}
	}

	public void OnExchangeCards(int numCards)
	{
		if (unselectedCard != null) {
			GetComponent<CardInfo>().card = unselectedCard.GetComponent<CardInfo>().card;
		} else {
			Debug.LogError("This shouldn't happen, i think...");
		}

		GreenChipsController controller = GameObject.Find("GreenChipsBank").GetComponent<GreenChipsController>();
		controller.OnExchangeCards(numCards);

		Card card = GetComponent<CardInfo>().card;

		Transform button = transform.Find("ExchangeButton2");
		// Fewer than 10 copies disables exchange; the linked card's button is then set to match.
		if (card.count < 10) {
			button.GetComponent<Button>().interactable = false;
		}
		if (unselectedCard != null) {
			CardInfo unselectedInfo = unselectedCard.GetComponent<CardInfo>();
			unselectedInfo.SetCard(card, null, false, BasicCardInfo.UpdateTypes.Image
																				| BasicCardInfo.UpdateTypes.Rarity
																				| BasicCardInfo.UpdateTypes.Count);
			unselectedCard.transform.Find("ExchangeButton2").GetComponent<Button>().interactable = button.GetComponent<Button>().interactable;
			if (card.count == 0) {
				Destroy(unselectedCard);
			}
		}
	}

	public void OnSendCards()
	{
		if (unselectedCard != null) {
			GetComponent<CardInfo>().card = unselectedCard.GetComponent<CardInfo>().card;
		} else {
			Debug.LogError("This shouldn't happen, i think...");
		}

		SendCardsController controller = GameContext.Instance.ui.godfatherUI.sendCardsController;
		controller.OnSendCards();


		Card card = GetComponent<CardInfo>().card;

		if (unselectedCard != null) {
			CardInfo unselectedInfo = unselectedCard.GetComponent<CardInfo>();
			unselectedInfo.SetCard(card, null, false, BasicCardInfo.UpdateTypes.Image
																				| BasicCardInfo.UpdateTypes.Rarity
																				| BasicCardInfo.UpdateTypes.Count);
			if (card.count == 0) {
				Destroy(unselectedCard);
			}
		}
	}	
}
