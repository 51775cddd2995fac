using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A ranking the server sends: its rows in a scrolled list (a spinner while it is asked for), the player's own row
// pinned below, and the tabs of "TopButtons" that pick what it ranks.
public abstract class RankingPopup<TInfo, TItem> : SmartContentAdapter where TItem : SmartContentItem
{
    private const int LIMIT = 100;

    public GameObject leaderboardElement;
    public Color odd = Color.white;
    public Color even = Color.white;
    public Color myColor = Color.white;

    private List<TInfo> players = new List<TInfo>();
    private ScrollRectEx scroller;
    private SmartScrollContent scrollContent;
    private TItem myObject;
    private GameObject spinner;

    private void Awake()
    {
        scroller = transform.FindDeepChild("ScrollList").GetComponent<ScrollRectEx>();
        scrollContent = transform.FindDeepChild("Content").GetComponentInChildren<SmartScrollContent>();
        myObject = transform.FindDeepChild("MyLeaderboardElement").GetComponent<TItem>();
        spinner = transform.FindDeepChild("Spinner").gameObject;
        scrollContent.Init(this, leaderboardElement);
    }

    private void OnEnable()
    {
        foreach (Transform tab in transform.FindDeepChild("TopButtons"))
        {
            Listen(tab, true);
        }
        Query();
    }

    private void OnDisable()
    {
        foreach (Transform tab in transform.FindDeepChild("TopButtons"))
        {
            Listen(tab, false);
        }
    }

    public override int GetCount()
    {
        return players.Count;
    }

    public override ScrollRect GetRect()
    {
        return scroller;
    }

    public override void UpdateItem(int index, SmartContentItem item)
    {
        SetRow(item.GetComponent<TItem>(), players[index], index % 2 == 0 ? even : odd);
    }

    // A tab's selection, followed or left.
    protected abstract void Listen(Transform tab, bool listen);

    // Asks the server for the first LIMIT rows.
    protected abstract void Ask(int limit);

    protected abstract TInfo CreatePlayerInfo(JSONObject data, bool me);

    protected abstract int GetRank(TInfo info);

    protected abstract void SetRow(TItem item, TInfo info, Color color);

    // Empties the list and asks again.
    protected void Query()
    {
        players.Clear();
        scrollContent.Reset();
        myObject.gameObject.SetActive(false);
        spinner.SetActive(true);
        Ask(LIMIT);
    }

    // The server's answer: "list" of rows by rank, the player's own in "player".
    protected void Show(JSONObject data)
    {
        players.Clear();
        foreach (JSONObject entry in data["list"].list)
        {
            players.Add(CreatePlayerInfo(entry, false));
        }
        players.Sort((a, b) => GetRank(a).CompareTo(GetRank(b)));

        spinner.SetActive(false);
        scroller.verticalNormalizedPosition = 1;
        scrollContent.OnListUpdate();

        JSONObject me = data["player"];
        myObject.gameObject.SetActive(me != null);
        if (me != null)
        {
            SetRow(myObject, CreatePlayerInfo(me, true), myColor);
        }
    }
}
