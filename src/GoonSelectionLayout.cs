/*
 * Places an overlay at a goon card's position and rotation when enabled, or disables itself if no
 * card is set. Its search and invite buttons open the user-search popup or the share action, then
 * ask the owning panel to deselect.
 */
using UnityEngine;

public class GoonSelectionLayout : MonoBehaviour {
	[HideInInspector]
	public GoonCard card;

	private Transform invBtn, searchBtn;
	private GoonsPanel panel;

	void OnEnable() {
		if (card) {
			transform.position = card.transform.position;
			transform.rotation = card.transform.rotation;
		} else {
			gameObject.SetActive (false);
		}
	}
	
	public void SetPanel(GoonsPanel panel) {
		this.panel = panel;
	}
	

	public void OnSearch() {
		PopupController.main.Show (PopupType.SearchForUser).GetComponent<SearchUserPopup>().SetSearchTarget(true);
		Dismiss ();
	}
	public void OnInvite() {
		GameContext.Instance.ui.Share ();
		Dismiss ();
	}
	public void Dismiss() {
		if (panel) {
			panel.Deselect ();
		}
	}
}
