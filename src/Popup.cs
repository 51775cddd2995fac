/*
 * A panel tagged with a popup type; dismissable lets DismissQueue hide it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup : ExPanel {

	public PopupType type;

	[Tooltip("Check if this popup is dismissible on global actions (like go to shop)")]
	public bool dismissable = true;

}
