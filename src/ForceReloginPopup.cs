/*
 * The button asks the scene's Startup to force a login, then hides this popup.
 */
using UnityEngine;
using UnityEngine.UI;


public class ForceReloginPopup : MonoBehaviour
{
    public void OnButtonClick()
    {
        FindObjectOfType<Startup>().ForceLogin();
        gameObject.SetActive(false);
    }
}
