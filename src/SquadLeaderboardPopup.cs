using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The squads' ranking by wins for the month, the week or all time, with the player's own squad
// pinned below.
public class SquadLeaderboardPopup : SmartContentAdapter
{
    public enum Filter { Month, Week, Total }

    // The server's type key of each filter.
    public static readonly Dictionary<string, Filter> filterMap = new Dictionary<string, Filter>
    {
        { "month", Filter.Month },
        { "week", Filter.Week },
        { "total", Filter.Total }
    };

    public class PlayerInfo
    {
        public string name;
        public int rank;
        public int cards;
        public int wins;
        public int level;
        public string userid;
        public int cash;

        public PlayerInfo(string name, int rank, int cards, int wins, int level, string userid, int cash, Filter filter, bool me)
        {
            Update(name, rank, cards, wins, level, userid, cash, filter, me);
        }

        public void Update(string name, int rank, int cards, int wins, int level, string userid, int cash, Filter filter, bool me)
        {
            this.name = name;
            this.rank = rank;
            this.cards = cards;
            this.wins = wins;
            this.level = level;
            this.userid = userid;
            this.cash = cash;
        }
    }

    private const int LIMIT = 100;

    public GameObject leaderboardElement;
    public Color odd = Color.white;
    public Color even = Color.white;
    public Color myColor = Color.white;

    private Filter filter = Filter.Month;
    private List<PlayerInfo> players = new List<PlayerInfo>();
    private ScrollRectEx scroller;
    private SmartScrollContent scrollContent;
    private SquadLeaderboardItem myObject;
    private GameObject spinner;

    private void Awake()
    {
        scroller = transform.FindDeepChild("ScrollList").GetComponent<ScrollRectEx>();
        scrollContent = transform.FindDeepChild("Content").GetComponentInChildren<SmartScrollContent>();
        myObject = transform.FindDeepChild("MyLeaderboardElement").GetComponent<SquadLeaderboardItem>();
        spinner = transform.FindDeepChild("Spinner").gameObject;
        scrollContent.Init(this, leaderboardElement);
    }

    private void OnEnable()
    {
        foreach (Transform btn in transform.FindDeepChild("TopButtons"))
        {
            btn.GetComponent<SquadLeaderboardSwitcherElement>().onFilterSelected += SetFilter;
        }
        SetFilter(filter);
    }

    private void OnDisable()
    {
        foreach (Transform btn in transform.FindDeepChild("TopButtons"))
        {
            btn.GetComponent<SquadLeaderboardSwitcherElement>().onFilterSelected -= SetFilter;
        }
    }

    public void SetFilter(Filter filter)
    {
        this.filter = filter;
        players.Clear();
        scrollContent.Reset();
        myObject.gameObject.SetActive(false);
        spinner.SetActive(true);
        Singleton<GameContext>.Instance.Network.QuerySquadLeaderboard(filterMap.First(f => f.Value == filter).Key, 1, LIMIT);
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
        item.GetComponent<SquadLeaderboardItem>().SetPlayer(players[index], index % 2 == 0 ? even : odd);
    }

    // The server's answer: "type" (the filter's key), "list" of squads, the player's own in "player".
    // An answer for a filter no longer shown is dropped.
    public void OnLeaderboard(JSONObject data)
    {
        string type = "month";
        data.GetField(ref type, "type");
        if (filterMap[type] != filter)
        {
            return;
        }

        players.Clear();
        foreach (JSONObject entry in data["list"].list)
        {
            players.Add(CreatePlayerInfo(entry, false));
        }
        players.Sort((a, b) => a.rank.CompareTo(b.rank));

        spinner.SetActive(false);
        scroller.verticalNormalizedPosition = 1;
        scrollContent.OnListUpdate();

        JSONObject me = data["player"];
        myObject.gameObject.SetActive(me != null);
        if (me != null)
        {
            myObject.SetPlayer(CreatePlayerInfo(me, true), myColor);
        }
    }

    private PlayerInfo CreatePlayerInfo(JSONObject data, bool me)
    {
        string name = me ? Singleton<GameContext>.Instance.Player.name : data["name"].str;
        return new PlayerInfo(name, (int)data["position"].n, (int)data["cards"].n, (int)data["wins"].n,
            (int)data["level"].n, data["userid"].str, (int)data["cash"].n, filter, me);
    }
}
