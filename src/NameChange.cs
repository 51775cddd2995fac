/*
 * Name change popup. OnEnable fills the field with the current name but clears strName, so only an
 * edit reported through SetName counts. Focus on the field is deferred to the next Update.
 * OnConfirm accepts names of three or more characters.
 */
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

public class NameChange : MonoBehaviour
{
    bool focus = false;
    InputField input;
    string strName = string.Empty;

    void Awake()
    {
        input = transform.FindDeepChild("InputField").GetComponent<InputField>();
    }

    void Update()
    {
        if (focus)
        {
            input.Select();
            input.ActivateInputField();
            focus = false;
        }
    }

    void OnEnable()
    {
        strName = string.Empty;
        input.text = Singleton<GameContext>.Instance.Player.name;
        focus = true;

    }

    public void SetName(string strName)
    {
        this.strName = strName;
    }

    public void OnConfirm()
    {
        // Empty input refocuses the field, "Al" (2 characters) shows the minimum length message,
        // and "Bob" (3) changes the name and pops.
        if (strName.Length > 0)
        {
            if (strName.Length > 2)
            {
                Singleton<GameContext>.Instance.Player.ChangeName(strName);
                PopupController.main.Pop();
            }
            else
            {
                Singleton<GameContext>.Instance.ui.ShowMessage("Name should be at least 3 characters".T("MIN_NAME_LENGTH"));
            }
        }
        else
        {
            input.Select();
            input.ActivateInputField();
        }
    }
}
