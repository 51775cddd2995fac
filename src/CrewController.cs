using UnityEngine;

// Base of the crew screen: makes the card objects, whose taps, long presses and buttons
// (SelectionLayout) come back here.
public abstract class CrewController : MonoBehaviour
{
    protected GameObject cardPopup;

    private GameObject unlockedPrefab;
    private GameObject lockedPrefab;

    protected GameObject unlockedCardPrefab
    {
        get
        {
            if (!unlockedPrefab)
            {
                unlockedPrefab = GSResources.Load<GameObject>("Prefabs/UI/Crew/UnlockedCrewCard");
            }
            return unlockedPrefab;
        }
    }

    protected GameObject lockedCardPrefab
    {
        get
        {
            if (!lockedPrefab)
            {
                lockedPrefab = GSResources.Load<GameObject>("Prefabs/UI/Crew/LockedCrewCard");
            }
            return lockedPrefab;
        }
    }

    public abstract void OnCardSelection(BasicCardInfo info);

    public abstract void OnLongPressStart(BasicCardInfo info);

    public abstract void OnLongPressEnd(BasicCardInfo info);

    public abstract void OnLongPressUpdate(BasicCardInfo info, float pressure);

    public abstract void OnInfo(BasicCardInfo card);

    public abstract void OnUse();

    public abstract void Deselect();

    // A card object under parent; a card of the deck sits in a crew slot, whose animation stops.
    protected GameObject CreateCrewCard(Card card, GameObject prefab, Transform parent, bool inCrew)
    {
        GameObject cardObject = Instantiate(prefab, parent, false);
        CardInfo info = prefab == lockedPrefab ? cardObject.GetComponent<LockedCardInfo>() : cardObject.GetComponent<CardInfo>();
        info.SetCard(card, this, inCrew);
        if (inCrew)
        {
            parent.GetComponent<BattleCrewSlotAnimator>().StopAnim();
        }
        return cardObject;
    }
}
