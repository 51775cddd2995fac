// Stand-in for the game server's matches without the relay: a fake match against AI seats (getFakeMatch),
// leaving a search (leftMatch) and the results a client saves (saveMatch).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using SocketIO;

namespace Host;

public partial class GameServer
{
    // Saved match results by match id: the players' entries the client sent and its data.
    public readonly Dictionary<string, JSONObject> SavedMatches = new();

    partial void AddMatchHandlers()
    {
        // The player's seat is drawn; the other seats are AI players near the player's level, rating and cards.
        handlers["getFakeMatch"] = (socket, user, data) =>
        {
            if (user == null) return;
            int type = data?["type"] == null ? 1 : (int)data["type"].n;
            int seats = type == 1 ? 2 : 4, mine = Random.Shared.Next(seats);
            var players = new JSONObject(JSONObject.Type.ARRAY);
            var initdata = new JSONObject();
            var me = Seat(user, type);
            for (int i = 0; i < seats; i++)
            {
                string id = i == mine ? user.userid : "ai" + Hex(8);
                players.Add(id);
                initdata.AddField(id, i == mine ? me : AISeatData(me, (int?)user.state["currentCity"] ?? 0));
            }
            var info = new JSONObject();
            info.AddField("status", 1);
            info.AddField("matchid", Hex(12));
            info.AddField("type", type);
            info.AddField("players", players);
            info.AddField("created_ts", Now());
            info.AddField("initdata", initdata);
            socket.Deliver("fakeMatchInfo", info);
        };
        // The player's waiting search is dropped.
        handlers["leftMatch"] = (socket, user, data) => { if (user != null) Searching.Remove(user.userid); };
        // Kept as sent: the client changes its object after the emit.
        handlers["saveMatch"] = (socket, user, data) =>
        {
            string id = Str(data, "matchid");
            if (user != null && id != null) SavedMatches[id] = data.Copy();
        };

        // An AI seat like the player: the same level, a rating within 50, eight cards of the player's city and those before at the player's card levels.
        JSONObject AISeatData(JSONObject me, int city)
        {
            var rnd = Random.Shared;
            string[] names = { "Vito", "Sal", "Nicky", "Carmine", "Frankie", "Rocco", "Tony", "Luca", "Paulie", "Benny" };
            int rating = Math.Max(0, (int)me["rating"].n + rnd.Next(-50, 51)), level = (int)me["level"].n;
            var mine = me["cards"].list;
            int cardLevel = mine.Count == 0 ? 1 : (int)mine.Average(c => c["level"].n);
            var pool = JsonNode.Parse(configText)["cards"]?.AsArray().Where(c => (string)c["enabled"] != "false"
                && int.Parse((string)c["city"] ?? "0") <= city).Select(c => (string)c["id"]).ToList() ?? new List<string>();
            var cards = new JSONObject(JSONObject.Type.ARRAY);
            foreach (var id in pool.OrderBy(_ => rnd.Next()).Take(8))
            {
                var card = Obj(("id", id));
                card.AddField("level", cardLevel);
                cards.Add(card);
            }
            var o = Obj(("name", names[rnd.Next(names.Length)] + rnd.Next(10, 100)), ("cards", cards));
            o.AddField("level", level);
            o.AddField("rating", rating);
            return o;
        }
    }
}
