/*
 * Ranks squads for one of three filters as a RankingPopup, supplying its hooks: Ask sends the
 * query, CreatePlayerInfo builds entries, GetRank and SetRow place and draw them. A tab element's
 * filter choice calls SetFilter, which stores the filter and queries again. OnLeaderboard shows
 * only answers whose "type" maps to the current filter. The own entry takes its name from the
 * local Player rather than the server data.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The squads' ranking by wins for the month, the week or all time, with the player's own squad
// pinned below.
public class SquadLeaderboardPopup : RankingPopup<SquadLeaderboardPopup.PlayerInfo, SquadLeaderboardItem>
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

    /// <summary>
    /// Starts on Month, the same filter that an answer without a "type" maps to.
    /// </summary>
    private Filter filter = Filter.Month;

    public void SetFilter(Filter filter)
    {
        this.filter = filter;
        Query();
    }

    // The server's answer: "type" (the filter's key), "list" of squads, the player's own in "player".
    // An answer for a filter no longer shown is dropped.
    public void OnLeaderboard(JSONObject data)
    {
        // An answer without "type" counts as "month"; a type missing from filterMap throws
        // KeyNotFoundException.
        string type = "month";
        data.GetField(ref type, "type");
        if (filterMap[type] == filter)
        {
            Show(data);
        }
    }

    protected override void Listen(Transform tab, bool listen)
    {
        SquadLeaderboardSwitcherElement element = tab.GetComponent<SquadLeaderboardSwitcherElement>();
        // Unsubscribing first keeps repeated Listen(true) calls from subscribing SetFilter twice.
        element.onFilterSelected -= SetFilter;
        if (listen)
        {
            element.onFilterSelected += SetFilter;
        }
    }

    protected override void Ask(int limit)
    {
        // Reverse lookup of filterMap gives the server key, e.g. Week sends "week"; the query
        // starts at 1 with the given limit.
        Singleton<GameContext>.Instance.Network.QuerySquadLeaderboard(filterMap.First(f => f.Value == filter).Key, 1, limit);
    }

    protected override PlayerInfo CreatePlayerInfo(JSONObject data, bool me)
    {
        // The own entry uses the local player's name, not the server's "name".
        string name = me ? Singleton<GameContext>.Instance.Player.name : data["name"].str;
        return new PlayerInfo(name, (int)data["position"].n, (int)data["cards"].n, (int)data["wins"].n,
            (int)data["level"].n, data["userid"].str, (int)data["cash"].n, filter, me);
    }

    protected override int GetRank(PlayerInfo info)
    {
        return info.rank;
    }

    protected override void SetRow(SquadLeaderboardItem item, PlayerInfo info, Color color)
    {
        item.SetPlayer(info, color);
    }
}
