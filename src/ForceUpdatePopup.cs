/*
 * The button sends the player to the shop through the scene's Startup, and the popup stays open.
 */
using UnityEngine;
using UnityEngine.UI;


public class ForceUpdatePopup : MonoBehaviour
{
    public void OnButtonClick()
    {
        FindObjectOfType<Startup>().GoToShop();
    }
}
