/*
 * Binds one seat's card slots to its match player. Init must run first: it finds one child per
 * entry of the player's hand and fills the energy text. Select and Deselect keep at most one slot
 * selected and tell the previous slot to deselect. ShowHand sets isHandShown after a delay, and
 * HideHand cancels a pending show.
 */
using Lockstep;
using UnityEngine;
using UnityEngine.UI;

// A seat's hand on "Panel_Player_N": the cards "Card0".."Card3" (Draggable), the next card, the energy shown.
public class HandController : MonoBehaviour
{
    public bool isHandShown;

    private Draggable[] hand = new Draggable[0];
    private MatchProcessor player;
    /// <summary>
    /// -1 means no slot is selected.
    /// </summary>
    private int selected = -1;

    public void Init(MatchProcessor player, int playerId)
    {
        this.player = player;
        // One slot per hand entry; a child named "Card" plus the index must exist for each one.
        hand = new Draggable[player.hand.Length];
        for (int i = 0; i < hand.Length; i++)
        {
            hand[i] = transform.Find("Card" + i).GetComponent<Draggable>();
            hand[i].handIndex = i;
            hand[i].Init(this, player, playerId);
        }
        OnEnergyGained(0);
    }

    public Draggable[] GetHand()
    {
        return hand;
    }

    public void ShowHand(float delay)
    {
        // Cancelling first restarts the delay when ShowHand is called again, instead of queuing
        // two shows.
        CancelInvoke("Show");
        Invoke("Show", delay);
    }

    public void HideHand()
    {
        CancelInvoke("Show");
        Deselect();
        isHandShown = false;
    }

    public void UpdateHand(int handId)
    {
        hand[handId].UpdateCard();
    }

    public void Next(Card card)
    {
        transform.Find("NextCard").GetComponent<Image>().sprite = card.GetIcon();
    }

    public void Select(int handIndex)
    {
        // Selecting the slot that is already selected does not deselect it.
        if (selected >= 0 && selected != handIndex)
            hand[selected].OnDeselected();
        selected = handIndex;
    }

    public void Deselect()
    {
        if (selected >= 0)
            hand[selected].OnDeselected();
        selected = -1;
    }

    public void OnEnergyGained(long energy)
    {
        OnEnergyUsed(energy);
    }

    public void OnEnergyUsed(long energy)
    {
        // The argument is ignored; the text always shows the player's current available energy,
        // converted from fixed point with ToInt.
        transform.Find("EnergyText").GetComponent<Text>().text = player.GetAvailableEnergy().ToInt().ToString();
    }

    public void OnPlayerDestroyed()
    {
        HideHand();
        gameObject.SetActive(false);
    }

    private void Show()
    {
        isHandShown = true;
    }
}
