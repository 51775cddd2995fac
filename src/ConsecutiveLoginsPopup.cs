/*
 * Closing grants the consecutive-login reward through the controller found in Awake, then pops
 * this popup.
 */
using UnityEngine;


public class ConsecutiveLoginsPopup : MonoBehaviour
{
    ConsecutiveLoginsController controller;

    void Awake()
    {
        controller = FindObjectOfType<ConsecutiveLoginsController>();
    }

    public void Close()
    {
        controller.GrantReward();
        GetComponent<Popup>().Pop();
    }
}
