/*
 * A tab in a Switcher that, on click, selects its own sibling slot in the parent Switcher and
 * reports its goon tab to listeners, swapping its on and off visuals.
 */
using UnityEngine;
using UnityEngine.UI;

public class GFSwitcherElement : SwitcherElement {
	public GoonsPanel.GoonTabs tab;

	public event OnTabSelected onTabSelected;

	public delegate void OnTabSelected(GoonsPanel.GoonTabs tab);

	public GameObject onElement;
	public GameObject offElement;

    public override void OnClick() {
        GetComponentInParent<Switcher>().SwitchTo(transform.GetSiblingIndex());
        onTabSelected(this.tab);

	}

    public override void SetActive(bool active) {
		base.SetActive(active);

        onElement.SetActive(active);
        offElement.SetActive(!active);
        // The selected tab's button is disabled, so it can't be clicked again while active.
        btn.interactable = !active;
    }
}
