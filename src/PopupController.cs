/*
 * A single controller, reached through main, that indexes every child Popup by type at Awake and
 * shows one type at a time. Show pushes a type onto the front of a queue; hiding or popping
 * removes it and falls back to the next queued type or Default. Each change activates only popups
 * of the current type and raises onPopupChanged.
 */
using System.Collections.Generic;

using UnityEngine;

public class PopupController : PanelController {

	public static PopupController main;

	public PopupType currentPopup;

	/// <summary>
	/// Several popups may share a type; they are toggled together, and GetFirstPopup returns the
	/// one registered first.
	/// </summary>
	private Dictionary<PopupType, List<Popup>> popups = new Dictionary<PopupType, List<Popup> >();

	/// <summary>
	/// The front entry is the shown type; a type can be queued more than once when it is shown
	/// again while another type is current.
	/// </summary>
	private LinkedList<PopupType> popupQueue = new LinkedList<PopupType>();

	public delegate void PopupChangedDelegate(PopupType type);

	public event PopupChangedDelegate onPopupChanged;

	void Awake() {
		main = this;
		UpdateWindows();
	}

	protected override void UpdateWindows() {
		// Passing true includes inactive children, so popups hidden in the scene are still
		// registered.
		foreach(var p in GetComponentsInChildren<Popup>(true)) {
			if(popups.ContainsKey(p.type)) {
				popups[p.type].Add(p);
			} else {
				var list = new List<Popup>();
				list.Add(p);

				popups.Add(p.type, list);
			}
		}
	}

	public Popup Show(PopupType type) {
        // Showing the current type again neither requeues it nor raises onPopupChanged.
        if (currentPopup == type) {
            return GetFirstPopup(type);
        }
        
		currentPopup = type;
		popupQueue.AddFirst(type);
		ShowCurrent();
 
		return GetFirstPopup(type);
	}

	public void Hide(PopupType w) {
		if(popupQueue.Contains(w)) {
			popupQueue.Remove(w);
			HandleRemove(w);
		}

		ShowNext();
	}

	public override void Pop() {
		if(popupQueue.First != null) {
			var type = popupQueue.First.Value;
			Hide(type);
			ShowNext();
		}
	}

	public override void HideAll() {
		foreach(var type in popups.Keys) {
			foreach(var e in popups[type]) {
				e.SetActive(false);
			}
		}
		popupQueue.Clear();
		currentPopup = PopupType.Default;
	}

	public void DismissQueue() {
		// Next is saved before Hide, since Hide can unlink nodes from the list.
		var node = popupQueue.First;

		while(node != null) {
			var next = node.Next;

			var dismissable = true;

			// A queued type stays if any one of its popups is not dismissable.
			foreach(var p in popups[node.Value]) {
				if(!p.dismissable) {
					dismissable = false;
				}
			}

			if(dismissable) {
				Hide(node.Value);
			}

			node = next;
		}
	}

	protected override void ShowNext() {
		if(popupQueue.Count > 0) {
			currentPopup = popupQueue.First.Value;
		} else {
			currentPopup = PopupType.Default;
		}

		ShowCurrent();
	}

	protected override void ShowCurrent() {
		foreach(var keyValue in popups) {
			foreach(var p in keyValue.Value) {
				p.SetActive(currentPopup == p.type);
			}
		}

		if (onPopupChanged != null) {
			onPopupChanged(currentPopup);
		}
	}

	public Popup GetFirstPopup(PopupType type) {
		// Throws KeyNotFoundException if no popup of that type was registered.
		return popups[type][0];
	}

	private void HandleRemove(PopupType type) {
		foreach(var p in popups[type]) {
			p.Remove();
		}
	}
}
