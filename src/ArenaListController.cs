/*
 * Rebuilds the arena list from ArenaUtil.Arenas on each scroll request and marks the player's
 * current index as current and every later one as locked. It then tweens the scroll view toward
 * the requested city.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// The arenas window: every city with the reputation that opens it and the player's current one
// marked, scrolled to a city (Player.CheckForCityChange shows it when the player's city changes).
public class ArenaListController : MonoBehaviour
{
    public float scrollTime = 1f;

    public void ScrollToCity(int city)
    {
        Fill();
        ScrollRect scroll = transform.FindDeepChild("ScrollList").GetComponent<ScrollRect>();
        int count = ArenaUtil.Arenas.Count;
        // Normalized position 1 is the top, so city 0 is at the top and the last city at the
        // bottom. With 5 arenas, city 2 gives 0.5, and a single arena stays at the top.
        scroll.DOVerticalNormalizedPos(count > 1 ? 1f - (float)city / (count - 1) : 1f, scrollTime);
    }

    private void Fill()
    {
        Transform content = transform.FindDeepChild("Content");
        foreach (Transform item in content)
        {
            // Old rows are removed first so repeated calls don't pile up duplicates. Destroy takes
            // effect at the end of the frame, so the old rows still exist during this one.
            Destroy(item.gameObject);
        }

        GameObject prefab = GSResources.Load<GameObject>("Prefabs/UI/ArenaListItem");
        int current = Singleton<GameContext>.Instance.Player.GetCurrentCity();
        for (int i = 0; i < ArenaUtil.Arenas.Count; i++)
        {
            ArenaUtil.Arena arena = ArenaUtil.Arenas[i];
            Transform item = Instantiate(prefab, content, false).transform;
            item.FindDeepChild("NameText").GetComponent<Text>().text = arena.name;
            item.FindDeepChild("ReputationText").GetComponent<Text>().text = arena.reputation.ToString();
            item.FindDeepChild("ArenaImage").GetComponent<Image>().sprite = arena.GetIcon();
            item.FindDeepChild("Current").gameObject.SetActive(i == current);
            item.FindDeepChild("Locked").gameObject.SetActive(i > current);
        }
    }
}
