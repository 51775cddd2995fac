// Stand-in for the game server's services part: the video-ads currency a user has earned and not yet consumed (the ad
// service's callback credits what the config's "tapjoy_currency" gives for a watched video's placement), and the push
// tokens devices register.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using SocketIO;

namespace Host;

public partial class GameServer
{
    static readonly string[] TapjoyCurrencies = { "cash", "chips", "bluechips" };
    readonly Dictionary<string, Dictionary<string, int>> tapjoyCurrency = new();
    public readonly Dictionary<string, string> PushTokens = new();

    Dictionary<string, int> TapjoyCurrencyOf(User user)
    {
        if (!tapjoyCurrency.TryGetValue(user.userid, out var held))
        {
            tapjoyCurrency[user.userid] = held = new Dictionary<string, int>();
            foreach (var c in TapjoyCurrencies) held[c] = 0;
        }
        return held;
    }

    // The ad service's callback for a video watched to its end, with the user id the client set (its userid or code).
    public void TapjoyVideoWatched(string tapjoyUserId, string placement)
    {
        var user = Users.Values.FirstOrDefault(u => u.userid == tapjoyUserId || u.code == tapjoyUserId);
        var earned = JsonNode.Parse(configText)["tapjoy_currency"]?[placement]?.AsObject();
        if (user == null || earned == null) return;
        foreach (var (currency, amount) in earned) TapjoyCurrencyOf(user)[currency] += (int)amount;
    }

    public int TapjoyCurrencyHeld(string userid, string currency) => TapjoyCurrencyOf(Users[userid])[currency];

    partial void AddServicesHandlers()
    {
        handlers["getTapjoyCurrency"] = (socket, user, data) =>
        {
            if (user == null) return;
            var answer = new JSONObject();
            foreach (var held in TapjoyCurrencyOf(user)) answer.AddField(held.Key, held.Value);
            socket.Deliver("tapjoyCurrency", answer);
        };
        handlers["consumeTapjoyCurrency"] = (socket, user, data) =>
        {
            string currency = Str(data, "currency");
            if (user == null || currency == null || !TapjoyCurrencyOf(user).ContainsKey(currency) || data["amount"] == null) return;
            var held = TapjoyCurrencyOf(user);
            held[currency] = Math.Max(0, held[currency] - (int)data["amount"].n);
        };
        handlers["registerRemoteNotification"] = (socket, user, data) =>
        {
            if (user != null && Str(data, "token") != null) PushTokens[user.userid] = Str(data, "token");
        };
    }
}
