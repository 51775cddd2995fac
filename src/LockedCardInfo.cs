/*
 * Fills a locked card's view with its icon and a translated note naming the arena that matches the
 * card's city.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockedCardInfo : CardInfo {
	public override void UpdateInfo() {
		UpdateImage (card.data.icon);
		UpdateArena (card.data.city);
	}

	private void UpdateImage(Sprite sprite) {
		transform.Find("UnitImage").GetComponent<Image> ().sprite = sprite;
	}

	private void UpdateArena(int city) {
		transform.Find ("LevelText").GetComponent<Text>().text = "Unlocks at {0}".T("CREW_UNLOCKS_AT_ARENA", ArenaUtil.GetArena (city).name);
	}
}
