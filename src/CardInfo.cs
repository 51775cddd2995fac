using UnityEngine;

// A card object of the crew screen and the card lists. With a controller (the crew screen) a tap
// selects the card and a long press shows its stats; selecting clears the card's "new" mark.
public class CardInfo : BasicCardInfo
{
    public CrewController controller;

    private bool statsReady;

    public void SetCard(Card card, CrewController controller = null, bool inCrew = false, UpdateTypes types = UpdateTypes.All)
    {
        this.card = card;
        this.controller = controller;
        updateTypes = types;
        statsReady = false;
        GetComponent<Animator>().SetBool("InCrew", inCrew);

        if (controller != null && card.unlocked)
        {
            PressureButton press = GetComponent<PressureButton>();
            press.onClick.RemoveAllListeners();
            press.onLongPressStart.RemoveAllListeners();
            press.onLongPressEnd.RemoveAllListeners();
            press.onLongPressUpdate.RemoveAllListeners();
            press.onClick.AddListener(OnClick);
            press.onLongPressStart.AddListener(OnLongPressStart);
            press.onLongPressEnd.AddListener(OnLongPressEnd);
            press.onLongPressUpdate.AddListener(OnLongPressUpdate);
        }
        UpdateInfo();
    }

    public void SetAnimationValue(string name, int value)
    {
        GetComponent<Animator>().SetInteger(name, value);
    }

    public void OnClick()
    {
        GetComponent<Animator>().SetBool("Selected", true);
        if (card.isNew)
        {
            card.isNew = false;
            UpdateInfo();
            UI ui = Singleton<GameContext>.Instance.ui;
            ui.GetMenuButtons().UpdateNotifications();
            ui.SetDirty();
        }
        controller.OnCardSelection(this);
    }

    // The stats panel is filled on the first long press, before the controller copies the card.
    public void OnLongPressStart()
    {
        CardStats stats = GetComponent<CardStats>();
        if (!statsReady)
        {
            GameObject panel = transform.FindDeepChild("Stats").gameObject;
            foreach (Transform row in panel.transform)
            {
                Destroy(row.gameObject);
            }
            panel.SetActive(false);
            stats.Init(panel, card);
            statsReady = true;
        }
        stats.OnLongPressStart();
        controller.OnLongPressStart(this);
    }

    public void OnLongPressEnd()
    {
        GetComponent<CardStats>().OnLongPressEnd();
        controller.OnLongPressEnd(this);
    }

    public void OnLongPressUpdate(float pressure)
    {
        GetComponent<CardStats>().OnLongPressUpdate(pressure);
        controller.OnLongPressUpdate(this, pressure);
    }
}
