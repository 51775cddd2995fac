/*
 * Wraps a panel's activation so listeners hear when it is shown or hidden, lets callers raise a
 * close request, and forwards popping to the shared PopupController.
 */
using System;

using UnityEngine;

public class ExPanel : MonoBehaviour {

	public event Action OnPanelShown;
	public event Action  OnPanelHide;
	public delegate void OnClose();
	public event OnClose Close;

	public void SetActive(bool a) {
		// Returning on an unchanged state means the shown and hide events fire only on a real
		// transition, never twice in a row.
		if(gameObject.activeSelf == a) {
			return;
		}

		gameObject.SetActive(a);

		if(a) {
			OnShown();
		} else {
			OnHide();
		}
	}

	private void OnShown() {
		if(OnPanelShown != null) {
			OnPanelShown();
		}
	}

	private void OnHide() {
		if(OnPanelHide != null) {
			OnPanelHide();
		}
	}

	public void Remove() {
		if(Close != null) {
			Close();
		}
	}

	public void Pop() {
		PopupController.main.Pop();
	}

}
