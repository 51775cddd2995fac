/*
 * Turns a GameObject's activation into events: enabling raises onFtuePopupShown, and disabling
 * raises onFtuePopupHid. An optional countdown deactivates the object by itself.
 */
using UnityEngine;

public class FtuePopup : MonoBehaviour {
    public delegate void FtuePopupShownDelegate( FtuePopup popup ); public event FtuePopupShownDelegate onFtuePopupShown;
    public delegate void FtuePopupHidDelegate( FtuePopup popup ); public event FtuePopupHidDelegate onFtuePopupHid;

	public int popupId;
    [Tooltip("Seconds after which this popup disables itself. Functionality disabled if negative")]
    public float autoDisableTimer = -1.0f;

    void Start() {
	}

	void Update() {
        // The timer counts only while positive and is never reset, so 3.0 hides the popup once
        // after about three seconds, and re-enabling it does not restart the countdown.
        if (autoDisableTimer > 0.0f) {
            autoDisableTimer -= Time.deltaTime;
            if (autoDisableTimer <= 0.0f) {
                this.gameObject.SetActive(false);
            }
        }
	}

    void OnEnable()
    {
        if (onFtuePopupShown != null)
             onFtuePopupShown.Invoke(this);
    }

    void OnDisable()
    {
        if (onFtuePopupHid != null)
            onFtuePopupHid.Invoke(this);
    }

	/// <summary>
	/// Drops every subscriber, so enabling or disabling the popup afterwards notifies nobody.
	/// </summary>
	public void ClearDelegates() {
		this.onFtuePopupShown = null;
		this.onFtuePopupHid = null;
	}
}
