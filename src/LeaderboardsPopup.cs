/*
 * Supplies the reputation rows for the generic ranking popup. The tab's ReputationSwitcherElement
 * changes the filter, which sends a new query at once. Ask requests the first limit entries of the
 * global or the friends board for the current game type. The server's reply arrives through
 * OnLeaderboards and is handed to Show. CreatePlayerInfo, GetRank and SetRow are the overrides
 * that map one entry to a row.
 */
using UnityEngine;

// The reputation ranking of one game type (set by LeaderboardButton before the popup is shown):
// worldwide or among friends, with the player's own entry pinned below.
public class LeaderboardsPopup : RankingPopup<LeaderboardsPopup.PlayerInfo, LeaderboardsItem>
{
    public enum Filter { Global, Friends }

    public class PlayerInfo
    {
        public string name;
        public int rank;
        public int rep;
        public int level;
        public string userid;
    }

    public MatchController.GameType type = MatchController.GameType.Versus;

    /// <summary>
    /// Defaults to Global, and every change queries again immediately.
    /// </summary>
    private Filter filter = Filter.Global;

    public void SetFilter(Filter filter)
    {
        this.filter = filter;
        Query();
    }

    // The server's answer for the last query.
    public void OnLeaderboards(JSONObject data)
    {
        Show(data);
    }

    protected override void Listen(Transform tab, bool listen)
    {
        ReputationSwitcherElement element = tab.GetComponent<ReputationSwitcherElement>();
        // Removing the handler first keeps it from being attached twice when Listen(true) repeats;
        // Listen(false) only removes it.
        element.onFilterSelected -= SetFilter;
        if (listen)
        {
            element.onFilterSelected += SetFilter;
        }
    }

    protected override void Ask(int limit)
    {
        Network network = Singleton<GameContext>.Instance.Network;
        switch (filter)
        {
            case Filter.Global:
                // Position 1 is the start of the range, and the game type is sent as its enum
                // number.
                network.QueryLeaderboards(1, limit, (int)type);
                break;
            case Filter.Friends:
                network.QueryFriendsLeaderboards(1, limit, (int)type);
                break;
        }
    }

    protected override PlayerInfo CreatePlayerInfo(JSONObject data, bool me)
    {
        PlayerInfo info = new PlayerInfo();
        // The player's own entry shows the local name rather than the one the server sent.
        info.name = me ? Singleton<GameContext>.Instance.Player.name : data["name"].str;
        info.rank = (int)data["position"].n;
        info.rep = (int)data["rating"].n;
        info.level = (int)data["level"].n;
        info.userid = data["userid"].str;
        return info;
    }

    protected override int GetRank(PlayerInfo info)
    {
        return info.rank;
    }

    protected override void SetRow(LeaderboardsItem item, PlayerInfo info, Color color)
    {
        item.SetPlayer(info, color);
    }
}
