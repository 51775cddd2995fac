/*
 * Keeps separate month and week player lists and feeds the selected one to a SmartScrollContent
 * list. Choosing a filter resets the list, shows the spinner and sends a network query.
 * OnLeaderboard parses a JSON response into PlayerInfo entries and removes duplicate userids. When
 * the response matches the current filter and the popup is active, it sorts by rank, scrolls to
 * the top, refreshes the rows and shows the player's own row, which hides the spinner. The
 * wasClosed flag forces a fresh query the first time the popup is enabled after its Popup raises
 * Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GoonLeaderboardPopup : SmartContentAdapter
{
	/// <summary>
	/// Row template passed to scrollContent.Init in Init.
	/// </summary>
	public GameObject leadearboardElement;
	
	/// <summary>
	/// The player's own entry joins the shared list only when its position is from 1 to 199.
	/// </summary>
	private const int _LIMIT = 200;

    private Transform content;
    /// <summary>
    /// Parsed from the "player" field of each response and updated in place by CreatePlayerInfo, so
    /// its reference stays the same across responses.
    /// </summary>
    private SquadLeaderboardPopup.PlayerInfo myStats;
    private SquadLeaderboardItem myObject;
    private GameObject invButton;
    private ScrollRectEx scroller;
    private GameObject spinner;
    private SmartScrollContent scrollContent;
    public Color odd = Color.white;
    public Color even = Color.white;
    public Color myColor = Color.white;

    /// <summary>
    /// GetCount and UpdateItem index leaderboards by this value, so it must always have a key; Init
    /// creates the Month and Week keys.
    /// </summary>
    private SquadLeaderboardPopup.Filter filter = SquadLeaderboardPopup.Filter.Month;

    /// <summary>
    /// Starts true so the first OnEnable forces a query even though filter already equals Month.
    /// </summary>
    private bool wasClosed = true;

    private Dictionary<SquadLeaderboardPopup.Filter, List<SquadLeaderboardPopup.PlayerInfo>> leaderboards = new Dictionary<SquadLeaderboardPopup.Filter, List<SquadLeaderboardPopup.PlayerInfo>>();

    private void Awake()
    {
        content = transform.FindDeepChild("Content");
        scrollContent = content.GetComponentInChildren<SmartScrollContent>();
        scroller = transform.FindDeepChild("ScrollList").GetComponent<ScrollRectEx>();


        myObject = transform.FindDeepChild("MyLeaderboardElement").GetComponent<SquadLeaderboardItem>();
        myObject.gameObject.SetActive(false);

        invButton = transform.FindDeepChild("InviteBtn").gameObject;
        invButton.gameObject.SetActive(false);


        spinner = transform.FindDeepChild("Spinner").gameObject;        
        // Init needs scrollContent, so it must run after the lookups above.
        Init();
    }

    private void OnEnable()
    {
        // Every child of TopButtons must carry a SquadLeaderboardSwitcherElement. OnDisable
        // removes the same handlers, so re-enabling never double-subscribes.
        foreach (Transform btn in transform.FindDeepChild("TopButtons"))
        {
            var element = btn.GetComponent<SquadLeaderboardSwitcherElement>();
            element.onFilterSelected += SetFilter;
        }

        GetComponent<Popup>().Close += OnClose;

        // With force false, SetFilter returns early for the same filter, so reopening without a
        // Close keeps the cached list on screen.
        SetFilter(filter, wasClosed);
        wasClosed = false;        
    }

    void OnDisable()
    {
        foreach (Transform btn in transform.FindDeepChild("TopButtons"))
        {
            var element = btn.GetComponent<SquadLeaderboardSwitcherElement>();
            element.onFilterSelected -= SetFilter;
        }

        GetComponent<Popup>().Close -= OnClose;
    }

    private void OnClose()
    {
        wasClosed = true;
    }

    public void Init()
    {
        leaderboards[SquadLeaderboardPopup.Filter.Month] = new List<SquadLeaderboardPopup.PlayerInfo>();
        leaderboards[SquadLeaderboardPopup.Filter.Week] = new List<SquadLeaderboardPopup.PlayerInfo>();

        scrollContent.Init(this, leadearboardElement);
    }

    #region ListInterface
    public override int GetCount()
    {
        return leaderboards[filter].Count;
    }

    public override ScrollRect GetRect()
    {
        return scroller;
    }

    public override void UpdateItem(int index, SmartContentItem item)
    {
        if (item is SquadLeaderboardItem)
        {
            // Index 0 gets even, 1 gets odd, 2 gets even again.
            Color color = index % 2 <= 0 ? even : odd;
            (item as SquadLeaderboardItem).SetPlayer(leaderboards[filter][index], color);
        }
    }
    #endregion

    public void OnLeaderboard(JSONObject data)
    {
        // Falls back to "month" when the response has no type. An unknown type makes the filterMap
        // lookup throw.
        string type = "month";
        data.GetField(ref type, "type");

        SquadLeaderboardPopup.Filter currentFilter = SquadLeaderboardPopup.filterMap[type];

        if (leaderboards.ContainsKey(currentFilter))
        {
            leaderboards[currentFilter].Clear();
        }
        else
        {
            leaderboards[currentFilter] = new List<SquadLeaderboardPopup.PlayerInfo>();
        }

        // Own stats are parsed before the list, so the own entry is added first and survives the
        // de-duplication in UpdateFilter. A response without a position for the player sets
        // myStats to null.
        myStats = CreatePlayerInfo(data.GetField("player"), currentFilter, true);
        if (myStats != null)
        {
            Singleton<GameContext>.Instance.Player.wins = myStats.wins;
        }

        foreach (var player in data.GetField("list").list)
        {
            CreatePlayerInfo(player, currentFilter);
        }

        UpdateFilter(currentFilter);
    }

    public void AddMe()
    {
        if(myStats != null)
        {
            myObject.gameObject.SetActive(true);
            myObject.SetPlayer(myStats, myColor);
        }

        spinner.SetActive(false);
    }

    public void SetFilter(SquadLeaderboardPopup.Filter filter)
    {
        SetFilter(filter, false);
    }

    public void UpdateFilter(SquadLeaderboardPopup.Filter filter)
    {
        // GroupBy keeps groups in first-seen order and First takes the earliest entry for each
        // userid. For [me:u1, u2, u1], the result is [me:u1, u2].
        leaderboards[filter] = leaderboards[filter].GroupBy(x => x.userid).Select(x => x.First()).ToList();
        // A response for another filter or an inactive popup is only stored and not shown.
        if (this.filter == filter && gameObject.activeSelf)
        {
            leaderboards[filter].Sort((a, b) => a.rank.CompareTo(b.rank));
            AddUsers();
        }
    }

    public void SetFilter(SquadLeaderboardPopup.Filter filter, bool force)
    {
        if (this.filter == filter && !force)
            return;
        // The list is reset before the filter changes, so it never reads a list that belongs to
        // the old filter.
        this.scrollContent.Reset();
        this.filter = filter;
        QueryLeaderboard();
    }

    private void QueryLeaderboard()
    {
        spinner.SetActive(true);

        // Reverse lookup of the filter's string key in filterMap; First throws if the filter has
        // no key.
        var type = SquadLeaderboardPopup.filterMap.Where(t => t.Value == filter).First().Key;
        Singleton<GameContext>.Instance.Network.QueryGoonLeaderboard(type, 1, 100);
    }

    private void AddUsers()
    {
        // A value of 1 is the top of a ScrollRect.
        scroller.verticalNormalizedPosition = 1;
        scrollContent.OnListUpdate();
        AddMe();
    }

    private SquadLeaderboardPopup.PlayerInfo CreatePlayerInfo(JSONObject data, SquadLeaderboardPopup.Filter filter, bool me = false)
    {
        // Entries without a position are skipped and return null, so nothing is added to the list.
        if (data == null || !data.HasField("position"))
        {
            return null;
        }

        string name = "MISSING NAME";
        // The name keeps its placeholder when the field is absent; for the player's own entry it
        // is replaced by the local player's name.
        if (data.GetField("name"))
            data.GetField(ref name, "name");
        if (me)
        {
            name = Singleton<GameContext>.Instance.Player.name;
        }
        int position = (int)data["position"].n;
        int wins = (int)data["wins"].n;
        int cards = (int)data["cards"].n;
        int cash = (int)data["cash"].n;
        string userid = data.GetField("userid").str;
        int level = 1;
        // Level starts at 1; the callback given to GetField assigns the local player's level
        // instead.
        data.GetField(ref level, "level", (a) =>
        {
            level = Singleton<GameContext>.Instance.Player.level;
        });

        SquadLeaderboardPopup.PlayerInfo pInfo;

        if (me)
        {
            // Updating the existing object keeps myObject and any earlier list references on the
            // same instance.
            if (myStats != null)
            {
                myStats.Update(name, position, cards, wins, level, userid, cash, filter, me);
            }
            else
            {
                myStats = new SquadLeaderboardPopup.PlayerInfo(name, position, cards, wins, level, userid, cash, filter, me);
            }
            pInfo = myStats;
            if (position > 0 && position < _LIMIT)
                leaderboards[filter].Add(pInfo);
        }
        else
        {
            pInfo = new SquadLeaderboardPopup.PlayerInfo(name, position, cards, wins, level, userid, cash, filter, me);
            leaderboards[filter].Add(pInfo);
        }

        return pInfo;
    }
}
