using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The reputation ranking of one game type (set by LeaderboardButton before the popup is shown):
// worldwide or among friends, with the player's own entry pinned below.
public class LeaderboardsPopup : SmartContentAdapter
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

    private const int LIMIT = 100;

    public GameObject leaderboardElement;
    public Color odd = Color.white;
    public Color even = Color.white;
    public Color myColor = Color.white;
    public MatchController.GameType type = MatchController.GameType.Versus;

    private Filter filter = Filter.Global;
    private List<PlayerInfo> players = new List<PlayerInfo>();
    private ScrollRectEx scroller;
    private SmartScrollContent scrollContent;
    private LeaderboardsItem myObject;
    private GameObject spinner;

    private void Awake()
    {
        scroller = transform.FindDeepChild("ScrollList").GetComponent<ScrollRectEx>();
        scrollContent = transform.FindDeepChild("Content").GetComponentInChildren<SmartScrollContent>();
        myObject = transform.FindDeepChild("MyLeaderboardElement").GetComponent<LeaderboardsItem>();
        spinner = transform.FindDeepChild("Spinner").gameObject;
        scrollContent.Init(this, leaderboardElement);
    }

    private void OnEnable()
    {
        foreach (Transform btn in transform.FindDeepChild("TopButtons"))
        {
            btn.GetComponent<ReputationSwitcherElement>().onFilterSelected += SetFilter;
        }
        Query();
    }

    private void OnDisable()
    {
        foreach (Transform btn in transform.FindDeepChild("TopButtons"))
        {
            btn.GetComponent<ReputationSwitcherElement>().onFilterSelected -= SetFilter;
        }
    }

    public void SetFilter(Filter filter)
    {
        this.filter = filter;
        Query();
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
        item.GetComponent<LeaderboardsItem>().SetPlayer(players[index], index % 2 == 0 ? even : odd);
    }

    // The server's answer for the last query: "list" of entries and the player's own in "player".
    public void OnLeaderboards(JSONObject data)
    {
        players.Clear();
        foreach (JSONObject entry in data["list"].list)
        {
            players.Add(CreatePlayerInfo(entry));
        }
        players.Sort((a, b) => a.rank.CompareTo(b.rank));

        spinner.SetActive(false);
        scroller.verticalNormalizedPosition = 1;
        scrollContent.OnListUpdate();

        JSONObject me = data["player"];
        myObject.gameObject.SetActive(me != null);
        if (me != null)
        {
            PlayerInfo myInfo = CreatePlayerInfo(me);
            myInfo.name = Singleton<GameContext>.Instance.Player.name;
            myObject.SetPlayer(myInfo, myColor);
        }
    }

    private void Query()
    {
        players.Clear();
        scrollContent.Reset();
        myObject.gameObject.SetActive(false);
        spinner.SetActive(true);

        Network network = Singleton<GameContext>.Instance.Network;
        switch (filter)
        {
            case Filter.Global:
                network.QueryLeaderboards(1, LIMIT, (int)type);
                break;
            case Filter.Friends:
                network.QueryFriendsLeaderboards(1, LIMIT, (int)type);
                break;
        }
    }

    private static PlayerInfo CreatePlayerInfo(JSONObject data)
    {
        PlayerInfo info = new PlayerInfo();
        info.name = data["name"].str;
        info.rank = (int)data["position"].n;
        info.rep = (int)data["rating"].n;
        info.level = (int)data["level"].n;
        info.userid = data["userid"].str;
        return info;
    }
}
