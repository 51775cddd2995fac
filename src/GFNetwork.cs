/*
 * Sends and receives gang, godfather-notification and chat messages over a Socket.IO connection.
 * Outgoing calls build a JSONObject and emit a named event. SetupCallbacks routes each incoming
 * event to an On handler, which writes into the player's GodfatherUtil state from GameContext and
 * refreshes the UI when one exists. Initialize must supply the socket before SetupCallbacks or any
 * send. A gang info reply triggers a player-state request through Network, and
 * OnReceivedGangUserStates refetches notifications and reparses the gang data.
 */
using System.Collections.Generic;
using Common;
using SocketIO;
using UnityEngine;

public class GFNetwork
{
    /// <summary>
    /// Member names are sent as the notification "type" string and compared against incoming ones,
    /// so renaming a member changes the value on the wire.
    /// </summary>
    public enum Notifications
    {
        GangInvite,
        GangRequestAccepted,
        GangRequestCanceled,
        GangRequestUnable,
        GangJoined,
        GangNotJoined,
        GangLeft,
        GangRequest,
        GangInviteCanceled,
        GangInviteUnable,
        GangMemberJoined,
        GangMemberNotJoined,
        GangMemberLeft,
        GangFull,
        GangTax,
        GiftCards,
        ChatMsg,
    }
    /// <summary>
    /// Cached type strings that OnNotification uses to keep tax and gift-card notifications out of
    /// the unseen count and the log popup.
    /// </summary>
    public static readonly string GANG_TAX_TYPE = Notifications.GangTax.ToString();
    public static readonly string GIFT_CARDS_TYPE = Notifications.GiftCards.ToString();

    private SocketIOComponent socket;
    private Network network;

    public GFNetwork (Network network) {
        this.network = network;
    }

    public void Initialize ( SocketIOComponent socket ) {
        this.socket = socket;
    }

    /// <summary>
    /// Wraps one user in a single-element array, with no remote-notification type and no
    /// replacements.
    /// </summary>
    public void PostNotification ( string userId, Notifications type, JSONObject payload = null ) {
        this.PostNotification(new [] { userId }, type, payload, 0);
    }

    public void PostNotification(IEnumerable<string> userIds, Notifications type, JSONObject payload = null, int rnType = 0, IEnumerable < string > rnReplacements = null ) {
        JSONObject json = new JSONObject();
        json.AddField("userids", JSONExtensions.FromEnumerable(userIds));
        json.AddField("type", type.ToString());

        // The payload is serialized to JSON text and passed through EncodeBase64 before being
        // added, rather than being nested as a JSON object.
        if (payload != null)
            json.AddField("payload", payload.ToString().EncodeBase64());
        if (rnReplacements != null)
            json.AddField("rnreplacements", JSONExtensions.FromEnumerable(rnReplacements));
        // rnType 0 is the default and adds no rntype field; negative values are left out as well.
        if (rnType > 0)
            json.AddField("rntype", rnType);

        this.socket.Emit("postNotification", json);
    }

    public void OnNotificationPosted(JSONObject data)
    {

    }

    public void GetNotifications ()
    {
        this.socket.Emit("getNotifications");
    }

    public void OnNotifications( JSONObject data )
    {
        // Replaces the whole stored notification list with a copy of data["list"]. Clear empties
        // the old list object itself, so anything else holding that list sees it empty. The tax
        // check and the dismissal of old entries run after the replacement, and the state is then
        // marked dirty.
        var gf = Singleton<GameContext>.Instance.Player.gf;
        gf.notifications.Clear();
        gf.notifications = new List<JSONObject>(data["list"].list);

        gf.CheckShowUnclaimedCashTaxOnLogin();
        gf.DismissOldNotifications();
        gf.MarkDirty();

        if (Singleton<GameContext>.Instance.ui != null)
        {
            Singleton<GameContext>.Instance.ui.godfatherUI.UpdateUnseenNotifications();
            Singleton<GameContext>.Instance.ui.Refresh();
        }
    }

    public void OnNotification ( JSONObject data )
    {
        // Stamps the arrival time from GameContext.Time, as a string under "ts", before storing
        // the notification.
        data.AddField("ts", Singleton<GameContext>.Instance.Time.ToString());
        Singleton<GameContext>.Instance.Player.gf.notifications.Add(data);

        if ( Singleton<GameContext>.Instance.ui != null )
        {
            string type = data["type"].str;
            // Gang tax and gift-card notifications never reach the log popup or the unseen
            // counter, although the button is still refreshed. Other types go straight into an
            // open log popup, together with a fresh player-state request, or else count as unseen.
            if (type != GANG_TAX_TYPE && type != GIFT_CARDS_TYPE)
            {
                Popup godfatherLog = PopupController.main.GetFirstPopup(PopupType.GodfatherLog);
                if (godfatherLog != null && godfatherLog.gameObject.activeInHierarchy)
                {
                    godfatherLog.GetComponent<GodfatherLogPopup>().AddNotification(data);
                    Singleton<GameContext>.Instance.Player.gf.RequestNotificationsPlayerStates();
                }
                else
                {
                    Singleton<GameContext>.Instance.ui.godfatherUI.numUnseenNotifications++;
                }
            }
            Singleton<GameContext>.Instance.ui.godfatherUI.RefreshNotificationsButton();
        }

        Singleton<GameContext>.Instance.Player.gf.MarkDirty();
    }

    public void OnChatMessages ( JSONObject data ) {
        GodfatherUtil gf = Singleton<GameContext>.Instance.Player.gf;

        // The reply's list replaces that chat's stored messages and is then reversed, so a
        // received [c, b, a] is stored as [a, b, c].
        var chatMessages = gf.GetChatMessageListForMessage(data);
        chatMessages.Clear();
        chatMessages.AddRange(data [ "list" ].list);
        chatMessages.Reverse();
        gf.UpdateChatNotifications();
    }

    public void OnChatMessage(JSONObject data)
    {
        GodfatherUtil gf = Singleton<GameContext>.Instance.Player.gf;

        var chatMessages = gf.GetChatMessageListForMessage(data);
        chatMessages.Add(data);

        if ( Singleton<GameContext>.Instance.ui != null )
        {
            if ( Singleton<GameContext>.Instance.ui.godfatherUI.isChatOpen )
                Singleton<GameContext>.Instance.ui.godfatherUI.chat.OnRealtimeMessage( data );

            // Unread counters rise only when the message is not on screen. A squad message counts
            // when chat is closed or the GF chat is showing. Any other message counts toward the
            // GF unread total when chat is closed or a non-GF chat is showing.
            if ( Singleton<GameContext>.Instance.Player.gf.IsChatMessageMySquadChat( data ) )
            {
                if ( !Singleton<GameContext>.Instance.ui.godfatherUI.isChatOpen
                     || Singleton<GameContext>.Instance.ui.godfatherUI.chat.IsGfChat )
                {
                    Singleton<GameContext>.Instance.Player.gf.numUnreadChatMessages++;
                    Singleton<GameContext>.Instance.ui.godfatherUI.UpdateChatNotifications();
                }
            }
            else
            {
                if ( !Singleton<GameContext>.Instance.ui.godfatherUI.isChatOpen
                     || !Singleton<GameContext>.Instance.ui.godfatherUI.chat.IsGfChat )
                {
                    Singleton<GameContext>.Instance.Player.gf.numUnreadGFChatMessages++;
                    Singleton<GameContext>.Instance.ui.godfatherUI.UpdateChatNotifications();
                }
            }
        }
    }

    public void DismissNotifications ( List<string> ids )
    {
        JSONObject data = new JSONObject();
        JSONObject idsArray = new JSONObject( JSONObject.Type.ARRAY );
        // Each id becomes a string element; an empty list still emits an empty array.
        ids.ForEach( ( s ) => idsArray.Add( JSONObject.CreateStringObject( s ) ) );
        data.AddField( "ids", idsArray );
        this.socket.Emit( "dismissNotifications", data );
    }

    public void JoinGang( string gangNotificationId ) {
        var json = new JSONObject();
        json.AddField("id", gangNotificationId);

        this.socket.Emit("joinGang", json);
    }

    public void RejectGang( string gangNotificationId ) {
        var json = new JSONObject();
        json.AddField("id", gangNotificationId);

        this.socket.Emit("rejectGang", json);
    }

    public void GetGangInfo( string userid = null ) {

        // With no userid the event is emitted with a null payload, and OnGangInfo treats a reply
        // without "userid" as the local player's.
        JSONObject json = null;
        if (userid != null )
        {
            json = new JSONObject();
            json.AddField("userid", userid);
        }

        this.socket.Emit("getGangInfo", json);
    }

    public void OnGangInfo ( JSONObject data ) {
        string userId = Singleton<GameContext>.Instance.Network.GetCredentials().userid;
        if ( data.HasField( "userid" ) )
            userId = data[ "userid" ].str;

        var gf = Singleton<GameContext>.Instance.Player.gf;

        // The player's own info replaces the godfather id, both gang id collections and the GF
        // chat. Info for the current godfather only refreshes godfathersGangIds. Info for any
        // other user is ignored.
        if ( userId == Singleton<GameContext>.Instance.Network.GetCredentials().userid ) {
            string gfId = data["gfid"].str;
            if (gfId != gf.GetGodfatherId()) {
                gf.SetGodfatherId(gfId);
            }

            gf.gangIds.Clear();
            gf.gangIds.ToCollection( data [ "gang" ] );

            gf.godfathersGangIds.Clear();
            gf.godfathersGangIds.ToCollection( data [ "gfgang" ] );

            // Gang members, godfather-gang members and the godfather id are gathered into one
            // HashSet and sent as a single player-state request.
            var gangReqList = new HashSet<JSONObject>();
            gangReqList.UnionWith(data["gang"].list);
            gangReqList.UnionWith(data["gfgang"].list);

            if (gfId != null && gfId.Length > 0) {
                gangReqList.Add(JSONObject.CreateStringObject(gfId));
            }

            var reqListArray = new JSONObject(JSONObject.Type.ARRAY);
            reqListArray.list = new List<JSONObject>(gangReqList);

            this.network.RequestPlayerGangStates(reqListArray);

            // chats
            if ( !string.IsNullOrEmpty( gfId ) ) {
                this.GetChatMessages( gfId );
            }
            else {
                gf.gfChatMessages.Clear();
            }

            // The data is passed on to a GFTesting object only when one exists in the scene.
            var gfTesting = UnityEngine.Object.FindObjectOfType<GFTesting>();
            if (gfTesting)
            {
                gfTesting.UpdateGangInfo(data);
            }
        }
        else if ( userId == Singleton<GameContext>.Instance.Player.gf.GetGodfatherId() ) {
            gf.godfathersGangIds.Clear();
            gf.godfathersGangIds.ToCollection( data [ "gang" ] );
            gf.CheckUnsentChipsGift();
        }
    }

    public void OnReceivedGangUserStates()
    {
        // Refetches notifications and reparses the godfather gang data. With a UI present, it also
        // refreshes the UI and tells an open log popup that player states changed.
        this.GetNotifications();
        Singleton<GameContext>.Instance.Player.gf.ParseGfGangData();

        if ( Singleton<GameContext>.Instance.ui != null )
        {
            Singleton<GameContext>.Instance.ui.Refresh();

            Popup godfatherLog = PopupController.main.GetFirstPopup(PopupType.GodfatherLog);
            if ( godfatherLog != null && godfatherLog.gameObject.activeInHierarchy )
            {
                godfatherLog.GetComponent<GodfatherLogPopup>().OnPlayerStatesUpdated();
            }
        }
    }

    public void LeftGang( string userid = null ) {

        JSONObject json = null;
        if (userid != null )
        {
            json = new JSONObject();
            json.AddField("userid", userid);
        }

        this.socket.Emit("leftGang", json);

        // Requests the local player's gang info right after leaving, so that OnGangInfo replaces
        // the godfather id and the gang lists.
        this.GetGangInfo();
    }

    public void OnLeftGang ( JSONObject data ) {
    }

    public void SendGangTax( int cash ) {
        // Non-positive amounts are dropped, and without a godfather nothing is recorded or sent.
        if (cash <= 0) {
            return;
        }

        var gf = Singleton<GameContext>.Instance.Player.gf;
        string gfId = gf.GetGodfatherId();

        if ( gfId != null && gfId.Length > 0 ) {
            JSONObject json = new JSONObject();
            json.AddField("cash", cash);

            // The sent entry is recorded locally before posting. For cash 50, the godfather
            // receives a GangTax notification whose payload encodes {"cash":50}.
            gf.AddSentTaxEntry(cash, 0);

            this.PostNotification( gfId, Notifications.GangTax, json );
        }
    }

    public void SendChipsGifts( int chips, IEnumerable< string > receivers, int rnType, IEnumerable< string > rnreplacements )
    {
        JSONObject json = new JSONObject();
        json.AddField( "chips", chips );
        json.AddField( "name", Singleton<GameContext>.Instance.Player.name );
        // Chip gifts reuse the GangTax type, so receivers handle them like tax in OnNotification.
        // The payload carries chips and the sender's name in place of cash.
        this.PostNotification( receivers, Notifications.GangTax, json, rnType, rnreplacements );
    }

    public void GetChatMessages( string chatId = null ) {
        JSONObject json = null;

        // A null chatId leaves out "chatid" and emits a null payload.
        if ( chatId != null ) {
            json = new JSONObject();
            json.AddField("chatid", chatId);
        }

        this.socket.Emit( "getChatMsgs", json );
    }

    public void SendChatMessage( string msg, string chatId = null ) {
        JSONObject json = null;

        json = new JSONObject();
        json.AddField("msg", msg);
        // Without a chatId the message carries no "chatid" field.
        if ( chatId != null ) {
            json.AddField("chatid", chatId);
        }

        this.socket.Emit( "sendChatMsg", json );
    }

    public void SendCards( string card, int amount, string userId )
    {
        JSONObject json = new JSONObject();
        json.AddField("card", card);
        json.AddField("amount", amount);
        json.AddField("name", Singleton<GameContext>.Instance.Player.name);

        // Posts a GiftCards notification to one user, carrying the card id, the amount and the
        // sender's name.
        this.PostNotification(userId, GFNetwork.Notifications.GiftCards, json);
    }

    public void SetupCallbacks () {
        // Each server event name maps to one handler; the notificationPosted and leftGang handlers
        // have empty bodies, so those replies change nothing.
        this.socket.On( "notificationPosted", e => this.OnNotificationPosted( e.data ) );
        this.socket.On( "notifications", e => this.OnNotifications( e.data ) );
        this.socket.On( "notification", e => this.OnNotification( e.data ) );
        this.socket.On( "gangInfo", e => this.OnGangInfo( e.data ) );
        this.socket.On( "leftGang", e => this.OnLeftGang( e.data ) );
        this.socket.On( "chatMsgs", e => this.OnChatMessages( e.data ) );
        this.socket.On( "chatMsg", e => this.OnChatMessage( e.data ) );
        this.socket.On( "chatMsgPosted", e => {} ); // fires when you send chat
    }
}
