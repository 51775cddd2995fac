/*
 * Fills a popup's title, description and button label from caller strings. The three Text children
 * are cached in Awake, so Setup must run after it.
 */
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;


public class GenericPopup : MonoBehaviour
{
    Text btnText;
    Text titleText;
    Text descriptionText;

    void Awake()
    {
        btnText = transform.FindDeepChild("PrimaryText").GetComponent<Text>();
        titleText = transform.FindDeepChild("TitleText").GetComponent<Text>();
        descriptionText = transform.FindDeepChild("DescriptionText").GetComponent<Text>();
    }

    public void Setup(string title, string description, string button = null)
    {
        titleText.text = title;
        descriptionText.text = description;
        // Only null falls back to the localized Ok label, so an empty string leaves the button
        // blank.
        if (button != null)
        {
            btnText.text = button;
        }
        else
        {
            btnText.text = "Ok".T("GENERIC_BUTTON_OK");
        }
    }
}
