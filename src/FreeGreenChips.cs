/*
 * Popup for claiming free green chips, with an optional doubling step. The double button shows a
 * placement, UpdateDoubleReward sets the bonus flag and shows twice the tracker's amount, and
 * Close passes that flag to the tracker before popping. Both flags reset each time the popup is
 * enabled.
 */
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;

public class FreeGreenChips : MonoBehaviour
{
	public bool isUnclaimed;
	public bool bonusDoubled;

	FreeGreenChipsTracker tracker;

	void Awake()
	{
		tracker = Singleton<GameContext>.Instance.ui.mainMenu.transform.FindDeepChild("SlotsBG").GetComponent<FreeGreenChipsTracker>();
	}

	void OnEnable()
	{
		isUnclaimed = true;
		bonusDoubled = false;
	}

	public void SetDoubleButtonVisible(bool visible)
	{
		transform.FindDeepChild("Double").gameObject.SetActive(visible);
	}

	public void OnDoubleButton()
	{
		TapjoyManager tjm = FindObjectOfType<TapjoyManager>();
		if (tjm != null)
		{
			tjm.ShowPlacement(tjm.doubleFreeBlueChipsPlacement);
		}
	}

	public void UpdateDoubleReward()
	{
		bonusDoubled = true;
		int greenAmount = FindObjectOfType<FreeGreenChipsTracker>().GetFreeGreenChipsAmount();
		// For example, a tracker amount of 50 shows 100 in both the amount label and the next
		// label.
		int doubledAmount = greenAmount * 2;
		transform.FindDeepChild("Amount").GetComponent<Text>().text = doubledAmount.ToString();
		transform.FindDeepChild("Next").GetComponent<Text>().text = "Next {0}".T("FREE_GREEN_CHIPS_NEXT", doubledAmount);
		SetDoubleButtonVisible(false);
	}

	public void Close()
	{
		isUnclaimed = false;
		tracker.TakeFreeGreenChips(bonusDoubled);
		bonusDoubled = false;
		GetComponent<Popup>().Pop();
	}
}
