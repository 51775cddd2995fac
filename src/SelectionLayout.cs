/*
 * Overlay placed over a tapped card. SetCardObject has to run before Start, which uses
 * originalCardObj for placement and button setup. Use and info presses are forwarded to the card's
 * controller.
 */
using UnityEngine;

public class SelectionLayout : MonoBehaviour {
	public GameObject useBtn;
	[HideInInspector]
	public GameObject originalCardObj;

	void Start () {
		transform.position = originalCardObj.transform.position;
		ConfigureButtons ();
	}

	public void SetCardObject(GameObject originalObj) {
		AudioManager.Instance.PlaySound (AudioManager.SoundClip.SelectCard);
		originalCardObj = originalObj;
	}

	private void ConfigureButtons() {
		Player player = GameContext.Instance.Player;
		CardInfo card = originalCardObj.GetComponent<CardInfo> ();
		// A card already in the active deck gets animation value 1 and the use button is hidden;
		// any other card gets 2 with the button shown.
		for (int i = 0; i < player.decks.GetLength(1); i++) {
			if (player.decks[player.activeDeck, i] == card.card.id) {
				card.SetAnimationValue ("buttons", 1);
				useBtn.SetActive(false);
				return;
			}
		}
		card.SetAnimationValue ("buttons", 2);
		useBtn.SetActive(true);
	}

	public void OnUse() {
		CardInfo card = originalCardObj.GetComponent<CardInfo> ();
		card.controller.OnUse ();
	}

	public void OnInfo() {
		CardInfo card = originalCardObj.GetComponent<CardInfo> ();
		card.controller.OnInfo (card);
	}
}
