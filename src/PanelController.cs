/*
 * Contract for controllers that stack panels: popping the top one, hiding all, and refreshing
 * which one shows.
 */
using UnityEngine;

public abstract class PanelController : MonoBehaviour {

	public abstract void Pop();
	public abstract void HideAll();

	protected abstract void UpdateWindows();
	protected abstract void ShowNext();
	protected abstract void ShowCurrent();
}
