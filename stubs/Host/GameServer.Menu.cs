// Stand-in for the game server's menu part: social accounts linked to users (connectSocnet), the leaderboards of the
// users it holds (reputation by game type; goons and squads by wins, then tax paid in the period), dropping a socket
// that asks to disconnect, and logging out a user's earlier device when the user logs in again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using SocketIO;

namespace Host;

public partial class GameServer
{
    partial void AddMenuHandlers()
    {
        // A social account ("fb:123") belongs to one user; another user asking for it is offered that user's login.
        handlers["connectSocnet"] = (socket, user, data) =>
        {
            if (user == null) return;
            string key = Str(data, "type") + ":" + Str(data, "uid");
            var owner = Users.Values.FirstOrDefault(u => u.socnets.Contains(key));
            if (owner != null && owner != user && !(data?["force"]?.b ?? false))
            {
                var signature = Obj(("name", Name(owner)));
                signature.AddField("level", (int)Num(owner, "level"));
                socket.Deliver("reloginSocnet", Obj(("stateSignature", signature),
                    ("credentials", Obj(("userid", owner.userid), ("secret", owner.secret)))));
                return;
            }
            owner?.socnets.Remove(key);
            if (!user.socnets.Contains(key)) user.socnets.Add(key);
            Save();
            socket.Deliver("socnetConnected", Obj(("uid", Str(data, "uid")), ("type", Str(data, "type"))));
        };
        // The server knows no friends and no places: friends are the player alone, local is everyone.
        handlers["getLeaderboard"] = (socket, user, data) => Leaderboard(socket, user, data, Users.Values);
        handlers["getFriendsLeaderboard"] = (socket, user, data) => Leaderboard(socket, user, data, new[] { user });
        handlers["getGoonLeaderboard"] = (socket, user, data) => Ranking(socket, user, data, "goonLeaderboard", u => u.userid);
        // A squad is a godfather and the goons whose godfather he is.
        handlers["getSquadLeaderboard"] = (socket, user, data) =>
            Ranking(socket, user, data, "squadLeaderboard", u => u.gang.gfid.Length > 0 ? u.gang.gfid : u.userid);
        handlers["disconnect"] = (socket, user, data) =>
        {
            sessions.Remove(socket);
            socket.Drop();
        };
    }

    // Called on login: the user's other sockets are told and forgotten.
    void LogOutOtherDevices(SocketIOComponent socket, User user)
    {
        foreach (var other in sessions.Where(kv => kv.Value == user && kv.Key != socket).Select(kv => kv.Key).ToList())
        {
            sessions.Remove(other);
            if (other != null) other.Deliver("loggedInOtherDevice", new JSONObject());
        }
    }

    static IEnumerable<T> Page<T>(List<T> ranked, JSONObject data)
    {
        int from = Math.Max(1, (int)(data?["position"]?.n ?? 1)), limit = (int)(data?["limit"]?.n ?? 100);
        return ranked.Skip(from - 1).Take(limit);
    }

    // Reputation of the game type asked (1 versus, 2 coop, 3 deathmatch), highest first.
    void Leaderboard(SocketIOComponent socket, User user, JSONObject data, IEnumerable<User> among)
    {
        if (user == null) return;
        int type = (int)(data?["type"]?.n ?? 1);
        string key = type == 2 ? "reputationCoop" : type == 3 ? "reputationDm" : "reputation";
        var ranked = among.Where(u => u.state.ContainsKey("name")).OrderByDescending(u => Num(u, key)).ToList();
        JSONObject Entry(User u)
        {
            var o = Obj(("name", Name(u)), ("userid", u.userid));
            o.AddField("position", ranked.IndexOf(u) + 1);
            o.AddField("rating", (int)Num(u, key));
            o.AddField("level", (int)Num(u, "level"));
            return o;
        }
        var list = new JSONObject(JSONObject.Type.ARRAY);
        foreach (var u in Page(ranked, data)) list.Add(Entry(u));
        socket.Deliver("leaderboard", Obj(("list", list), ("player", Entry(user))));
    }

    // Users grouped by the key (a user, or a squad's godfather), ranked by wins, then by tax paid in the period
    // ("week" the last 7 days, "month" the last 30, else all time); cards are the unlocked cards.
    void Ranking(SocketIOComponent socket, User user, JSONObject data, string ev, Func<User, string> group)
    {
        if (user == null) return;
        string type = Str(data, "type") ?? "month";
        long since = type == "week" ? long.Parse(Now()) - 7 * 86400 : type == "month" ? long.Parse(Now()) - 30 * 86400 : 0;
        var ranked = Users.Values.Where(u => u.state.ContainsKey("name")).GroupBy(group).Where(g => Users.ContainsKey(g.Key))
            .Select(g => (head: Users[g.Key], wins: g.Sum(u => (int)Num(u, "wins")), cards: g.Sum(u => (int)Num(u, "unlockedCards")),
                cash: g.Sum(u => TaxPaid(u, since))))
            .OrderByDescending(r => r.wins).ThenByDescending(r => r.cash).ToList();
        JSONObject Entry(int i)
        {
            var r = ranked[i];
            var o = Obj(("name", Name(r.head)), ("userid", r.head.userid));
            foreach (var (k, v) in new[] { ("position", i + 1), ("wins", r.wins), ("cards", r.cards), ("cash", r.cash), ("level", (int)Num(r.head, "level")) })
                o.AddField(k, v);
            return o;
        }
        var list = new JSONObject(JSONObject.Type.ARRAY);
        foreach (int i in Page(Enumerable.Range(0, ranked.Count).ToList(), data)) list.Add(Entry(i));
        var reply = Obj(("type", type), ("list", list));
        int mine = ranked.FindIndex(r => r.head.userid == group(user));
        if (mine >= 0) reply.AddField("player", Entry(mine));
        socket.Deliver(ev, reply);
    }

    static int TaxPaid(User u, long since) =>
        (u.state["godfather"]?["sentTaxes"] as JsonArray ?? new JsonArray())
            .Where(e => long.TryParse(e?["ts"]?.ToString(), out var ts) && ts >= since).Sum(e => e["cash"] is JsonValue v && v.TryGetValue<int>(out var c) ? c : 0);
}
