// Stand-in for the game server's online matches: getMatch seats the player beside idle seats on the UDP match relay
// (MatchRelay.cs), back in the player's running match, or answers the saved result of the player's match (with no
// opponents, a new search waits); getMatchStatus;
// a saved match (SavedMatches, GameServer.Match.cs) ends on the relay.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using SocketIO;

namespace Host;

public partial class GameServer
{
    public MatchRelay Relay { get; private set; }
    // The host's --no-opponents: no one to pair, so a search waits unanswered until the player leaves it (leftMatch).
    public bool NoOpponents;
    public readonly HashSet<string> Searching = new();

    partial void AddOnlineHandlers()
    {
        MatchRelay.Current?.Dispose();
        handlers["getMatch"] = (socket, user, data) =>
        {
            if (user == null) return;
            Relay ??= new MatchRelay();
            var m = Relay.Running(user.userid);
            string active = (string)user.state["activeMatchId"] ?? "";
            if (m == null && Relay.Matches.TryGetValue(active, out var ended) && SavedMatches.TryGetValue(active, out var saved))
            {
                var done = Obj(("data", saved["data"].str));
                done.AddField("status", 2);
                done.AddField("type", ended.type);
                socket.Deliver("matchInfo", done);
                return;
            }
            if (m == null && NoOpponents)
            {
                Searching.Add(user.userid);
                return;
            }
            if (m == null)
            {
                int type = data?["type"] != null ? (int)data["type"].n : 1;
                var players = new string[type == 1 ? 2 : 4];
                var initdata = new JSONObject();
                for (int i = 0; i < players.Length; i++)
                {
                    var seat = Seat(user, type);
                    players[i] = i == 0 ? user.userid : Hex(12);
                    if (i > 0) seat.SetField("name", JSONObject.CreateStringObject("Seat " + (i + 1)));
                    initdata.AddField(players[i], seat);
                }
                m = Relay.Open(Hex(12), type, players, Now(), initdata);
            }
            var info = Obj(("udp", "127.0.0.1:" + Relay.Port), ("matchid", m.id));
            info.AddField("status", m.started ? 1 : 0);
            info.AddField("type", m.type);
            var list = new JSONObject(JSONObject.Type.ARRAY);
            foreach (var p in m.players) list.Add(p);
            info.AddField("players", list);
            info.AddField("created_ts", m.created);
            info.AddField("initdata", m.initdata);
            socket.Deliver("matchInfo", info);
        };
        handlers["getMatchStatus"] = (socket, user, data) =>
        {
            MatchRelay.Match m = null;
            Relay?.Matches.TryGetValue(Str(data, "matchid") ?? "", out m);
            var status = new JSONObject();
            status.AddField("status", m == null ? 3 : m.saved ? 2 : m.over ? 3 : m.started ? 1 : 0);
            socket.Deliver("matchStatus", status);
        };
        handlers.TryGetValue("saveMatch", out var save);
        handlers["saveMatch"] = (socket, user, data) =>
        {
            save?.Invoke(socket, user, data);
            Relay?.Finish(Str(data, "matchid"));
        };
    }

    // A seat's initdata from the player's pushed state: the active deck's cards and levels, level, rating, name, godfather.
    JSONObject Seat(User user, int type)
    {
        var s = user.state;
        var cards = new JSONObject(JSONObject.Type.ARRAY);
        var deck = s["decks"]?[(int?)s["activeDeck"] ?? 0]?.AsArray() ?? new JsonArray();
        foreach (var id in deck.Select(c => (string)c))
        {
            var card = Obj(("id", id));
            card.AddField("level", (int?)s["cards"]?[id]?["level"] ?? 1);
            cards.Add(card);
        }
        var seat = Obj(("name", (string)s["name"] ?? ""));
        seat.AddField("cards", cards);
        seat.AddField("level", (int?)s["level"] ?? 1);
        seat.AddField("rating", (int?)s[type == 2 ? "reputationCoop" : type == 3 ? "reputationDm" : "reputation"] ?? 0);
        string gf = (string)s["godfather"]?["gfid"];
        if (gf != null && Users.TryGetValue(gf, out var boss))
        {
            var godfather = new JSONObject();
            godfather.AddField("reputation", (int?)boss.state["reputation"] ?? 0);
            seat.AddField("godfather", godfather);
        }
        return seat;
    }
}
