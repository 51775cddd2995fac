/*
 * Base for items in a Switcher: a click selects this sibling slot in the nearest Switcher, and
 * becoming active plays a sound. Subclasses extend SetActive for their visuals.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitcherElement : MonoBehaviour {
	protected Button btn;

	// Use this for initialization
	void Awake() {
		Init();
	}

	public virtual void OnClick() {
		GetComponentInParent<Switcher>().SwitchTo(transform.GetSiblingIndex());
	}

	public virtual void Init() {
		// The Button is kept so subclasses can change its interactable state.
		btn = GetComponent<Button>();
	}

	public virtual void SetActive(bool active) {
        if(active) {
            PlaySound();
        }
    }

    public virtual void PlaySound() {
        AudioManager.Instance.PlaySound(AudioManager.SoundClip.Stats);
    }
}
