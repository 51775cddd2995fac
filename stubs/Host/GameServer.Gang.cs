// Stand-in for the game server's gangs: notifications between players, gang membership (a goon's godfather),
// the gang chats and the user search, kept with the users it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using SocketIO;

namespace Host;

public partial class GameServer
{
    public class Note { public string type, id, userid, ts, payload; }
    public class ChatMsg { public string userid, name, msg, ts; }
    // A user's gang: the godfather's id, the notifications addressed to the user, the chat of the user's own squad.
    public class Gang
    {
        public string gfid = "";
        public List<Note> notes = new();
        public List<ChatMsg> chat = new();
    }

    const int MaxGoons = 16;

    partial void AddGangHandlers()
    {
        handlers["postNotification"] = (socket, user, data) =>
        {
            if (user == null) return;
            var ids = new JSONObject(JSONObject.Type.ARRAY);
            foreach (var to in data?["userids"]?.list ?? new List<JSONObject>())
                if (to.str != null && Users.TryGetValue(to.str, out var u)) ids.Add(Notify(u, Str(data, "type"), user, Str(data, "payload")));
            Save();
            socket.Deliver("notificationPosted", Obj(("ids", ids)));
        };
        handlers["getNotifications"] = (socket, user, data) =>
        {
            if (user == null) return;
            var list = new JSONObject(JSONObject.Type.ARRAY);
            foreach (var n in user.gang.notes) list.Add(NoteJson(n, true));
            socket.Deliver("notifications", Obj(("list", list)));
        };
        handlers["dismissNotifications"] = (socket, user, data) =>
        {
            var ids = data?["ids"]?.list?.Select(i => i.str).ToHashSet();
            if (user == null || ids == null) return;
            user.gang.notes.RemoveAll(n => ids.Contains(n.id));
            Save();
        };
        handlers["joinGang"] = (socket, user, data) => Answer(user, Str(data, "id"), true);
        handlers["rejectGang"] = (socket, user, data) => Answer(user, Str(data, "id"), false);
        handlers["getGangInfo"] = (socket, user, data) =>
        {
            string id = Str(data, "userid");
            var of = id == null ? user : Users.GetValueOrDefault(id);
            if (user != null && of != null) socket.Deliver("gangInfo", GangInfo(of, id != null));
        };
        handlers["leftGang"] = (socket, user, data) =>
        {
            if (user == null) return;
            string id = Str(data, "userid");
            var goon = id == null ? user : Users.GetValueOrDefault(id);
            // A goon leaves the godfather, or the godfather kicks a goon of the gang.
            if (goon == null || goon.gang.gfid.Length == 0 || (id != null && goon.gang.gfid != user.userid)) return;
            var gf = Users.GetValueOrDefault(goon.gang.gfid);
            goon.gang.gfid = "";
            Notify(goon, "GangLeft", gf ?? user, null);
            if (gf != null) Notify(gf, "GangMemberLeft", goon, null);
            Save();
            socket.Deliver("leftGang", Obj(("userid", goon.userid)));
            PushGangInfo(goon, gf);
        };
        handlers["getChatMsgs"] = (socket, user, data) =>
        {
            var owner = ChatOwner(user, Str(data, "chatid"));
            if (owner == null) return;
            var list = new JSONObject(JSONObject.Type.ARRAY);
            // Newest first.
            for (int i = owner.gang.chat.Count - 1; i >= 0; i--) list.Add(ChatJson(owner, owner.gang.chat[i]));
            socket.Deliver("chatMsgs", Obj(("chatid", owner.userid), ("list", list)));
        };
        handlers["sendChatMsg"] = (socket, user, data) =>
        {
            var owner = ChatOwner(user, Str(data, "chatid"));
            string text = Str(data, "msg");
            if (owner == null || string.IsNullOrEmpty(text)) return;
            var msg = new ChatMsg { userid = user.userid, name = Name(user), msg = text, ts = Now() };
            owner.gang.chat.Add(msg);
            Save();
            socket.Deliver("chatMsgPosted", ChatJson(owner, msg));
            foreach (var member in Users.Values.Where(u => u == owner || u.gang.gfid == owner.userid))
                foreach (var s in Sockets(member)) s.Deliver("chatMsg", ChatJson(owner, msg));
        };
        handlers["getUsersInfo"] = (socket, user, data) =>
        {
            if (user == null) return;
            string phrase = Str(data, "phrase");
            float from = data?["from_rep"]?.n ?? 0, to = data?["to_rep"]?.n ?? 0;
            var found = Users.Values.Where(u => u.state.ContainsKey("name")
                && (phrase == null || Name(u).Contains(phrase, StringComparison.OrdinalIgnoreCase) || u.code == phrase.ToUpperInvariant())
                && (from >= to || (Num(u, "reputation") >= from && Num(u, "reputation") <= to))
                && (data?["ex_gf"] == null || !data["ex_gf"].b || u.gang.gfid.Length == 0)).ToList();
            if (data?["rnd"] != null && data["rnd"].b) found = found.OrderBy(_ => Random.Shared.Next()).ToList();
            if (data?["limit"] != null) found = found.Take((int)data["limit"].n).ToList();
            var list = new JSONObject(JSONObject.Type.ARRAY);
            foreach (var u in found)
            {
                var o = Obj(("userid", u.userid), ("name", Name(u)));
                o.AddField("reputation", Num(u, "reputation"));
                o.AddField("level", Num(u, "level"));
                list.Add(o);
            }
            socket.Deliver("usersInfo", Obj(("list", list)));
        };
        handlers["postRN"] = (socket, user, data) =>
            Console.WriteLine("server: remote notification " + data?["type"]?.n + " to " + data?["userids"]);
    }

    // Accepting or declining an invite (the sender would be the godfather) or a request (the sender would be a goon).
    void Answer(User user, string id, bool accept)
    {
        var note = user?.gang.notes.Find(n => n.id == id && (n.type == "GangInvite" || n.type == "GangRequest"));
        if (note == null || !Users.TryGetValue(note.userid, out var sender)) return;
        user.gang.notes.Remove(note);
        bool invite = note.type == "GangInvite";
        var (goon, gf) = invite ? (user, sender) : (sender, user);
        if (!accept)
            Notify(sender, invite ? "GangInviteCanceled" : "GangRequestCanceled", user, null);
        else if (Users.Values.Count(u => u.gang.gfid == gf.userid) >= MaxGoons || goon == gf)
        {
            Notify(goon, invite ? "GangNotJoined" : "GangRequestUnable", gf, null);
            Notify(gf, invite ? "GangInviteUnable" : "GangMemberNotJoined", goon, null);
        }
        else
        {
            if (Users.TryGetValue(goon.gang.gfid, out var old) && old != gf) Notify(old, "GangMemberLeft", goon, null);
            goon.gang.gfid = gf.userid;
            Notify(goon, invite ? "GangJoined" : "GangRequestAccepted", gf, null);
            Notify(gf, "GangMemberJoined", goon, null);
            PushGangInfo(goon, gf);
        }
        Save();
    }

    JSONObject Notify(User to, string type, User from, string payload)
    {
        var note = new Note { type = type, id = Hex(8), userid = from.userid, ts = Now(), payload = payload };
        to.gang.notes.Add(note);
        foreach (var s in Sockets(to)) s.Deliver("notification", NoteJson(note, false));
        return JSONObject.CreateStringObject(note.id);
    }

    // The live message carries no ts: the client stamps it on arrival.
    static JSONObject NoteJson(Note n, bool withTs)
    {
        var o = Obj(("type", n.type), ("id", n.id), ("userid", n.userid));
        if (withTs) o.AddField("ts", n.ts);
        if (n.payload != null) o.AddField("payload", n.payload);
        return o;
    }

    JSONObject GangInfo(User u, bool withId)
    {
        var o = withId ? Obj(("userid", u.userid)) : new JSONObject();
        o.AddField("gfid", u.gang.gfid);
        o.AddField("gang", Ids(u.userid));
        o.AddField("gfgang", Ids(u.gang.gfid));
        return o;
    }

    JSONObject Ids(string gfid)
    {
        var list = new JSONObject(JSONObject.Type.ARRAY);
        if (gfid.Length > 0) foreach (var u in Users.Values.Where(u => u.gang.gfid == gfid)) list.Add(u.userid);
        return list;
    }

    // Gang changes reach the players online at once.
    void PushGangInfo(params User[] users)
    {
        foreach (var u in users.Where(u => u != null))
            foreach (var s in Sockets(u)) s.Deliver("gangInfo", GangInfo(u, false));
    }

    IEnumerable<SocketIOComponent> Sockets(User u) => sessions.Where(kv => kv.Value == u && kv.Key != null).Select(kv => kv.Key).ToList();

    // The squad chat a user may read: the own squad's (no chatid) or the godfather's squad's.
    User ChatOwner(User user, string chatid)
    {
        if (user == null) return null;
        if (chatid == null || chatid == user.userid) return user;
        return chatid == user.gang.gfid ? Users.GetValueOrDefault(chatid) : null;
    }

    static JSONObject ChatJson(User owner, ChatMsg m) =>
        Obj(("chatid", owner.userid), ("userid", m.userid), ("name", m.name), ("msg", m.msg), ("ts", m.ts));

    static string Name(User u) => u.state["name"]?.GetValue<string>() ?? "";
    static float Num(User u, string key) => u.state[key] is JsonValue v && v.TryGetValue<double>(out var d) ? (float)d : 0;
}
