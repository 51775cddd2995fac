// Stand-in for the game's server: answers the client's socket events in the same process, from the request and the
// users it holds. Users persist in DATA/server.json so a second start with the same data folder logs the same user in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using SocketIO;

namespace Host;

public partial class GameServer : ISocketServer
{
    public class User
    {
        public string userid, secret, code, deviceid, ts = "0";
        public JsonObject state = new JsonObject();
        public Gang gang = new Gang();
        public List<string> socnets = new();
    }

    static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, IncludeFields = true };

    readonly string configText, file;
    public readonly Dictionary<string, User> Users = new();
    readonly Dictionary<SocketIOComponent, User> sessions = new();
    public readonly List<(string ev, JSONObject data)> Received = new();
    // Handlers of the other areas (GameServer.<Area>.cs): the event, the asking socket and its user, the request.
    readonly Dictionary<string, Action<SocketIOComponent, User, JSONObject>> handlers = new();
    partial void AddMatchHandlers();
    partial void AddSlotsHandlers();
    partial void AddGangHandlers();
    partial void AddMenuHandlers();
    partial void AddOnlineHandlers();
    partial void AddServicesHandlers();

    public GameServer(string configText, string dataDir)
    {
        this.configText = configText;
        file = Path.Combine(dataDir, "server.json");
        if (File.Exists(file))
            foreach (var u in JsonSerializer.Deserialize<List<User>>(File.ReadAllText(file), Json)) Users[u.userid] = u;
        AddMatchHandlers();
        AddSlotsHandlers();
        AddGangHandlers();
        AddMenuHandlers();
        AddOnlineHandlers();
        AddServicesHandlers();
    }

    void Save() => File.WriteAllText(file, JsonSerializer.Serialize(Users.Values, Json));

    // The host's clock: the real time at the server's start plus the host's time since (frames run, time in the background).
    readonly long started = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    readonly double startedAt = UnityEngine.EngineHost.HostTime;
    string Now() => (started + (long)(UnityEngine.EngineHost.HostTime - startedAt)).ToString();
    static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
    static string Hex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
    static string Str(JSONObject data, string key) => data == null || data[key] == null ? null : data[key].str;

    static JSONObject Obj(params (string key, object value)[] fields)
    {
        var o = new JSONObject();
        foreach (var (k, v) in fields)
        {
            if (v is JSONObject j) o.AddField(k, j);
            else o.AddField(k, (string)v);
        }
        return o;
    }

    public void OnEmit(SocketIOComponent socket, string ev, JSONObject data)
    {
        Received.Add((ev, data));
        sessions.TryGetValue(socket, out var user);
        switch (ev)
        {
            case "register":
                user = new User { userid = Hex(12), secret = Hex(16), deviceid = Str(data, "deviceid") };
                do user.code = Hex(3).ToUpperInvariant(); while (Users.Values.Any(u => u.code == user.code));
                Users[user.userid] = user;
                Save();
                socket.Deliver("credentials", Obj(("userid", user.userid), ("secret", user.secret)));
                break;
            case "login":
                if (!Users.TryGetValue(Str(data, "userid") ?? "", out user) || user.secret != Str(data, "secret"))
                {
                    socket.Deliver("err", Obj(("type", "InvalidCreds")));
                    break;
                }
                LogOutOtherDevices(socket, user);
                sessions[socket] = user;
                socket.Deliver("loggedIn", Obj(("config", Obj(("data", B64(configText)))), ("current_ts", Now()),
                    ("userData", Obj(("code", user.code)))));
                break;
            case "pullState":
            case "pushState":
            case "getStates":
                if (user == null)
                {
                    socket.Deliver("err", Obj(("type", "InvalidAuth"), ("call", ev)));
                    break;
                }
                if (ev == "pullState") socket.Deliver("state", Obj(("data", B64(user.state.ToJsonString(Json)))));
                else if (ev == "pushState") PushState(socket, user, data);
                else GetStates(socket, data);
                break;
            case "getTs":
                socket.Deliver("ts", Obj(("ts", Now())));
                break;
            case "purifyPhrase":
                var phrase = Str(data, "phrase") ?? "";
                socket.Deliver("phrasePurified", Obj(("phrase", phrase.Length > 32 ? phrase.Substring(0, 32) : phrase)));
                break;
            default:
                if (handlers.TryGetValue(ev, out var handle)) handle(socket, user, data);
                else Console.WriteLine("server: unhandled " + ev);
                break;
        }
    }

    void PushState(SocketIOComponent socket, User user, JSONObject data)
    {
        string b64 = Str(data, "data") ?? "";
        string sum = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(b64 + "BOO"))).ToLowerInvariant();
        if (sum != Str(data, "checksum"))
            Console.WriteLine("server: pushState checksum mismatch, state not stored");
        else
        {
            try
            {
                user.state = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(b64))).AsObject();
                user.ts = Now();
                Save();
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidOperationException)
            {
                Console.WriteLine("server: pushState data unreadable, state not stored: " + e.Message);
            }
        }
        socket.Deliver("statePushed", new JSONObject());
    }

    void GetStates(SocketIOComponent socket, JSONObject data)
    {
        var filter = data?["filter"]?.list?.Select(f => f.str).ToList();
        var list = new JSONObject(JSONObject.Type.ARRAY);
        foreach (var id in data?["userids"]?.list ?? new List<JSONObject>())
        {
            if (id.str == null || !Users.TryGetValue(id.str, out var u)) continue;
            var state = (JsonObject)u.state.DeepClone();
            if (!state.ContainsKey("userCode")) state["userCode"] = u.code;
            if (filter != null && filter.Count > 0)
            {
                var picked = new JsonObject();
                foreach (var path in filter) Pick(state, picked, path.Split('.'), 0);
                state = picked;
            }
            list.Add(Obj(("userid", u.userid), ("data", B64(state.ToJsonString(Json))), ("ts", u.ts)));
        }
        socket.Deliver("states", list);
    }

    static void Pick(JsonObject from, JsonObject to, string[] path, int i)
    {
        if (!from.TryGetPropertyValue(path[i], out var v)) return;
        if (i == path.Length - 1) { to[path[i]] = v?.DeepClone(); return; }
        if (v is not JsonObject sub) return;
        if (to[path[i]] is not JsonObject next) to[path[i]] = next = new JsonObject();
        Pick(sub, next, path, i + 1);
    }
}
