/*
 * Wires the attached Button in Start so each click resets the first Profile popup's user id to an
 * empty string and its profile to null, then shows that popup.
 */
using UnityEngine;
using UnityEngine.UI;
using LocalizedString;

public class ProfileButton : MonoBehaviour
{
  private Button btn;

  private void Start()
  {
    this.btn = base.gameObject.GetComponent<Button>();
    this.btn.onClick.AddListener(() =>
    {
      PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(string.Empty).SetProfile(null);
      PopupController.main.Show(PopupType.Profile);
    });
  }
}
