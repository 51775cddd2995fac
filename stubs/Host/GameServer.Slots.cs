// Stand-in game server, slots part: the 5-reel machine draws its stops from the config's reel strips and
// pays by the table below; the server holds the jackpots and each user's golden chips (DATA/slots.json). IAP
// verification answers unpaid: the stand-in can check no store receipt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using SocketIO;

namespace Host;

public partial class GameServer
{
    // Rows of the 3x5 window (0 top, 1 middle, 2 bottom) per reel, for lines 1 to 9.
    static readonly int[][] SlotLines =
    {
        new[] { 1, 1, 1, 1, 1 }, new[] { 0, 0, 0, 0, 0 }, new[] { 2, 2, 2, 2, 2 }, new[] { 0, 1, 2, 1, 0 }, new[] { 2, 1, 0, 1, 2 },
        new[] { 0, 0, 1, 2, 2 }, new[] { 2, 2, 1, 0, 0 }, new[] { 1, 0, 0, 0, 1 }, new[] { 1, 2, 2, 2, 1 }
    };

    // Per symbol id, what 3, 4 and 5 of it in a row from the left pay (before the bet multiplier); "jackpot" pays
    // the jackpot in chips.
    static readonly string[][] SlotPay =
    {
        new[] { "cash 20", "cash 60", "cash 200" }, new[] { "card_common 2", "card_common 4", "card_common 8" },
        new[] { "gchips 1", "gchips 3", "gchips 10" }, new[] { "rchips 2", "rchips 5", "rchips 15" },
        new[] { "card_rare 1", "card_rare 2", "card_rare 4" }, new[] { "safe_regular 1", "safe_reinforced 1", "safe_titanium 1" },
        new[] { "card_epic 1", "card_legendary 1", "jackpot" }
    };
    static readonly string[][] GoldenSlotPay =
    {
        new[] { "cash 100", "cash 300", "cash 1000" }, new[] { "card_rare 2", "card_rare 4", "card_rare 8" },
        new[] { "rchips 5", "rchips 15", "rchips 50" }, new[] { "card_epic 1", "card_epic 2", "card_epic 4" },
        new[] { "safe_titanium 1", "safe_golden 1", "safe_golden 2" }, new[] { "card_legendary 1", "card_legendary 1", "card_legendary 2" },
        new[] { "card_unique 1", "card_unique 1", "jackpot" }
    };
    static readonly Dictionary<string, int> JackpotSeeds = new() { ["slot5"] = 5000 };

    public class SlotsData
    {
        public Dictionary<string, int> jackpots = new(JackpotSeeds), goldenChips = new();
    }

    public SlotsData Slots;
    public Random SlotRandom = new();

    string SlotsFile => Path.Combine(Path.GetDirectoryName(file), "slots.json");
    int GoldenChipsOf(User user) => user != null && Slots.goldenChips.TryGetValue(user.userid, out var g) ? g : 0;
    static int SlotInt(JSONObject data, string key) => data?[key] == null ? 0 : (int)data[key].n;

    partial void AddSlotsHandlers()
    {
        Slots = File.Exists(SlotsFile) ? JsonSerializer.Deserialize<SlotsData>(File.ReadAllText(SlotsFile), Json) : new SlotsData();
        handlers["spinRoll5"] = SpinRoll5;
        handlers["getJP"] = (socket, user, data) =>
        {
            var reply = new JSONObject();
            reply.AddField("amount", Slots.jackpots["slot5"]);
            socket.Deliver("jackpot", reply);
        };
        handlers["getGChips"] = (socket, user, data) =>
        {
            var reply = new JSONObject();
            reply.AddField("gchips", GoldenChipsOf(user));
            socket.Deliver("gChips", reply);
        };
        handlers["iap"] = (socket, user, data) =>
        {
            var reply = Obj(("product_id", Str(data?["transaction"], "product_id") ?? ""));
            reply.AddField("success", false);
            socket.Deliver("iapVerified", reply);
        };
    }

    string SlotCustom(string key) => JsonNode.Parse(configText)["custom"][key]["value"].GetValue<string>();
    int[] SlotStrip(string key) => JsonNode.Parse(SlotCustom(key)).AsArray().Select(n => (int)n).ToArray();

    void SpinRoll5(SocketIOComponent socket, User user, JSONObject data)
    {
        bool golden = data?["golden"] != null && data["golden"].b;
        int lines = SlotInt(data, "lines"), multiplier = SlotInt(data, "multiplier");
        string prefix = golden ? "golden_slots_" : "slots_";
        int cost = lines * multiplier * int.Parse(SlotCustom(prefix + "line_cost"));
        string refused = user == null ? "Not logged in" : lines < 1 || lines > SlotLines.Length || multiplier < 1 ? "Invalid bet"
            : golden && GoldenChipsOf(user) < cost ? "You haven't golden chips" : null;
        if (refused != null)
        {
            SlotRefuse(socket, "spinRoll5", refused);
            return;
        }
        if (golden) Slots.goldenChips[user.userid] = GoldenChipsOf(user) - cost;
        Slots.jackpots["slot5"] += lines * multiplier;

        var window = new int[3][];
        for (int row = 0; row < 3; row++) window[row] = new int[5];
        for (int reel = 0; reel < 5; reel++)
        {
            int[] strip = SlotStrip(prefix + "wheel" + (reel + 1));
            int stop = SlotRandom.Next(strip.Length);
            for (int row = 0; row < 3; row++) window[row][reel] = strip[(stop + row - 1 + strip.Length) % strip.Length];
        }

        var wins = new JSONObject(JSONObject.Type.ARRAY);
        for (int line = 0; line < lines; line++)
        {
            int[] rows = SlotLines[line];
            int symbol = window[rows[0]][0], count = 1;
            while (count < 5 && window[rows[count]][count] == symbol) count++;
            if (count >= 3 && symbol >= 0 && symbol < SlotPay.Length)
                wins.Add(SlotWin(user, golden ? GoldenSlotPay : SlotPay, symbol, count, line + 1, multiplier, "slot5", SlotInt(data, "city")));
        }

        var reply = new JSONObject();
        reply.AddField("won", wins.Count > 0);
        reply.AddField("multiplier", multiplier);
        reply.AddField("wins", wins);
        var wheels = new JSONObject(JSONObject.Type.ARRAY);
        foreach (int[] row in window) wheels.Add(SlotNumbers(row));
        reply.AddField("wheels", wheels);
        reply.AddField("current_jp", Slots.jackpots["slot5"]);
        if (golden) reply.AddField("gchips", GoldenChipsOf(user));
        SaveSlots();
        socket.Deliver("spinRoll5", reply);
    }

    // One won line. The client multiplies every amount by the bet multiplier, so a jackpot is sent divided by it. A card
    // pays at most the best rarity the city gives.
    JSONObject SlotWin(User user, string[][] table, int symbol, int count, int line, int multiplier, string jackpot, int city)
    {
        string[] pay = table[symbol][count - 3].Split(' ');
        string key = pay[0] == "jackpot" ? "rchips" : pay[0];
        if (key.StartsWith("card_")) key = "card_" + CardRarities[Math.Min(Array.IndexOf(CardRarities, key.Substring(5)), CityRarity(city))];
        int amount = pay[0] == "jackpot" ? Math.Max(1, Slots.jackpots[jackpot] / multiplier) : int.Parse(pay[1]);
        if (pay[0] == "jackpot") Slots.jackpots[jackpot] = JackpotSeeds[jackpot];
        if (key == "gchips") Slots.goldenChips[user.userid] = GoldenChipsOf(user) + amount * multiplier * (SlotDoubleDue(user) ? 2 : 1);
        var won = new JSONObject();
        won.AddField(key, amount);
        var win = new JSONObject();
        win.AddField("line", line);
        win.AddField("symbolid", symbol);
        win.AddField("won", won);
        return win;
    }

    // The daily double, which the client gives every line of a spin, is due as the user's pushed state shows it: the
    // tutorial done, and the config's interval passed since the last double.
    bool SlotDoubleDue(User user) => (int?)user.state["currentFtuePart"] == (int)FtueFlow.FtuePart.Finished
        && long.Parse((string)user.state["lastDoubleSlotsRewardTimestamp"] ?? "0") + int.Parse(SlotCustom("slots_double_reward_interval")) <= long.Parse(Now());

    static readonly string[] CardRarities = { "common", "rare", "epic", "legendary", "unique" };

    // The best card rarity a city gives: the best its safes can hold (the config's drop tables, one a city).
    int CityRarity(int city) => JsonNode.Parse(configText)["contents_safes"].AsObject()
        .Select(type => type.Value.AsArray()).Where(cities => cities.Count > 0)
        .SelectMany(cities => cities[Math.Clamp(city, 0, cities.Count - 1)]["content"]?.AsArray() ?? new JsonArray())
        .SelectMany(drop => drop["cards"].AsArray()).Where(card => (string)card["max"] != "0")
        .Max(card => Array.IndexOf(CardRarities, (string)card["rarity"]));

    static JSONObject SlotNumbers(IEnumerable<int> numbers)
    {
        var list = new JSONObject(JSONObject.Type.ARRAY);
        foreach (int n in numbers) list.Add(n);
        return list;
    }

    static void SlotRefuse(SocketIOComponent socket, string ev, string reason)
    {
        var reply = Obj(("reason", reason));
        reply.AddField("reject", 1);
        socket.Deliver(ev, reply);
    }

    void SaveSlots() => File.WriteAllText(SlotsFile, JsonSerializer.Serialize(Slots, Json));
}
