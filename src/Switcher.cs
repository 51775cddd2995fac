using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tabs can nest: a child Switcher counts as a single element at its sibling index.
/// </summary>
public class Switcher : MonoBehaviour {
    private int activeIdx = 0;

	/// Changes switcher element state based on index
	public void SwitchTo(int index)
	{
		this.activeIdx = index;
        SwitchParent();
	}

	/// Recursive switcher element state changing
	public void Switch(bool active) {
		foreach(Transform t in transform) {
			var switcher = t.GetComponent<Switcher>();
			var element = t.GetComponent<SwitcherElement>();

			if(switcher != null) {
				// A nested switcher deactivates all its elements unless its branch is both active
				// and selected.
				switcher.Switch(active && t.GetSiblingIndex() == activeIdx);
			} else if(element != null) {
				element.SetActive(active && t.GetSiblingIndex() == activeIdx);
			}
		}
	}

    /// Change states of only switcher & all element(s) that is the parent(s) of this object
    public void SwitchParent() {
        // Walks up to the top switcher first, so the whole tree is refreshed from the root.
        // transform.parent must exist.
        var parentSwitcher = transform.parent.GetComponent<Switcher>();

        if(parentSwitcher) {
            parentSwitcher.SwitchTo(transform.GetSiblingIndex());
        } else {
            Switch(true);
        }
    }
}
