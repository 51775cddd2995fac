/*
 * Keeps the client's gang state: the server's notifications, which ids are claimed or seen, the
 * chips gift still to send, when the double reward ends, and week totals for each member.
 * Claimable tax and gifts are picked from notifications by type, payload field, sender, claimed
 * set and age. Claiming marks the ids locally, removes them from the list, asks the server to
 * dismiss them and pays out, doubled while the double reward runs. Week totals come from each
 * member's cached player state, whose sentTaxes array is the one AddSentTaxEntry keeps on the
 * sender's side. A dirty flag rebuilds the week data on the next query after a change, and
 * Serialize and Deserialize persist what must outlive a restart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lockstep;
using UnityEngine;

// The player's gang: godfather and goons, notifications (tax, gifts, log), chats, week figures
// and the bonuses a godfather's reputation gives.
public class GodfatherUtil
{
    /// <summary>
    /// Week totals for one gang member: the cash and chips found in that member's sentTaxes for the
    /// current week, and whether an unclaimed chips gift from that member is waiting.
    /// </summary>
    public class GoonWeekData
    {
        public int cash;
        public int chips;
        public bool gift;
    }

    const int DAY = 86400;
    const int WEEK = 7 * DAY;
    // As the unclaimed tax popup tells: cash gifts expire in 24 h, chips gifts in 8 h.
    const int CASH_TAX_LIFETIME = DAY;
    const int CHIPS_GIFT_LIFETIME = 8 * 3600;
    const int LOG_LIFETIME = WEEK;

    /// <summary>
    /// These are defaults until ReadConfig overrides them; being static, they are shared by every
    /// instance and by the static bonus methods.
    /// </summary>
    static int cutPercent = 10;
    static int doubleRewardTime = 4 * 3600;
    // Rows of {reputation, battle power %, cash %}, by reputation.
    static List<float[]> repBonuses = new List<float[]>();

    public List<string> gangIds = new List<string>();
    public List<string> godfathersGangIds = new List<string>();
    public List<JSONObject> notifications = new List<JSONObject>();
    public HashSet<string> claimedNotifications = new HashSet<string>();
    public HashSet<string> seenNotifications = new HashSet<string>();
    public List<JSONObject> chatMessages = new List<JSONObject>();
    public List<JSONObject> gfChatMessages = new List<JSONObject>();
    public int numUnreadChatMessages;
    public int numUnreadGFChatMessages;
    public FakeGoonController fakeGoonController = new FakeGoonController();

    string godfatherId = string.Empty;
    JSONObject sentTaxes = new JSONObject(JSONObject.Type.ARRAY);
    int unsentChipsGift;
    int doubleRewardEnd;
    /// <summary>
    /// Starts true, so the first week data query builds the dictionaries.
    /// </summary>
    bool dirty = true;
    bool cashTaxCheckedOnLogin;
    /// <summary>
    /// The sender whose chips popup is open; OnClaimChipsTax claims only that sender's gifts and
    /// then clears it.
    /// </summary>
    string chipsGiftSender;
    int unclaimedCashTax;
    Dictionary<string, int> chipsGifts = new Dictionary<string, int>();
    Dictionary<string, GoonWeekData> gangWeekData = new Dictionary<string, GoonWeekData>();
    Dictionary<string, GoonWeekData> gfGangWeekData = new Dictionary<string, GoonWeekData>();

    static GameContext Context { get { return Singleton<GameContext>.Instance; } }

    public void ReadConfig()
    {
        Config config = Context.Config;
        // Without an initialized config, the current values are kept.
        if (!config.isInitialized) return;
        cutPercent = config.GetCustomInt("godfather_cut_percent", cutPercent);
        doubleRewardTime = config.GetCustomInt("goon_double_reward_time", doubleRewardTime);
        // Clearing first means that a config without the key leaves no rows, so every rep bonus
        // becomes 0.
        repBonuses.Clear();
        if (config.ContainsCustomKey("godfather_rep_bonuses"))
        {
            foreach (JSONObject row in new JSONObject(config.GetCustom("godfather_rep_bonuses")).list)
            {
                repBonuses.Add(new float[] { row["rep"].n, row["power"].n, row["cash"].n });
            }
            // Ascending order matters, because RepBonus takes the last row whose rep is reached.
            repBonuses.Sort((a, b) => a[0].CompareTo(b[0]));
        }
    }

    public JSONObject Serialize()
    {
        JSONObject data = new JSONObject();
        data.AddField("gfid", godfatherId);
        data.AddField("sentTaxes", sentTaxes);
        data.AddField("claimed", JSONExtensions.FromEnumerable(claimedNotifications));
        data.AddField("seen", JSONExtensions.FromEnumerable(seenNotifications.Where(id => id != null)));
        data.AddField("unsentChipsGift", unsentChipsGift);
        // Stored as a string and read back with GetIntAsString in Deserialize.
        data.AddIntAsString("doubleRewardEnd", doubleRewardEnd);
        return data;
    }

    public void Deserialize(JSONObject data)
    {
        claimedNotifications.Clear();
        seenNotifications.Clear();
        sentTaxes = new JSONObject(JSONObject.Type.ARRAY);
        // The sets and sentTaxes reset even when data is null; godfatherId, unsentChipsGift and
        // doubleRewardEnd then keep their current values.
        if (data == null) return;
        data.GetField(ref godfatherId, "gfid");
        // A missing or non-array value leaves the empty array in place.
        if (data["sentTaxes"] != null && data["sentTaxes"].IsArray) sentTaxes = data["sentTaxes"];
        AddStrings(claimedNotifications, data["claimed"]);
        AddStrings(seenNotifications, data["seen"]);
        data.GetField(ref unsentChipsGift, "unsentChipsGift");
        data.GetIntAsString(ref doubleRewardEnd, "doubleRewardEnd");
        MarkDirty();
    }

    public string GetGodfatherId()
    {
        return godfatherId;
    }

    public void SetGodfatherId(string id)
    {
        // Null becomes empty, so HasGodfather stays false. The godfather chat is cleared because
        // its messages are matched against the previous godfatherId.
        godfatherId = id ?? string.Empty;
        gfChatMessages.Clear();
        numUnreadGFChatMessages = 0;
        MarkDirty();
    }

    public bool HasGodfather()
    {
        return !string.IsNullOrEmpty(godfatherId);
    }

    public void MarkDirty()
    {
        dirty = true;
    }

    // Bonuses from a godfather's reputation.
    public static int GetGodfatherCut(int amount)
    {
        // Integer math truncates: 95 at 10% gives 950 / 100 = 9.
        return amount * cutPercent / 100;
    }

    public static float GetCashMultiplierFromRep(int rep)
    {
        // A cash bonus of 12.5 gives a multiplier of 1.125.
        return 1f + RepBonus(rep, 2) / 100f;
    }

    public static string GetCashMultiplierPercentFromRep(int rep)
    {
        return RepBonus(rep, 2).ToString("0.#", CultureInfo.InvariantCulture);
    }

    public static long GetBattlePowerMultiplierFromRep(int rep)
    {
        // Fixed-point result: a power bonus of 5 gives One plus 0.05 in FixedMath units.
        return FixedMath.One + FixedMath.Create(RepBonus(rep, 1) / 100.0);
    }

    public static string GetBattlePowerMultiplierPercentFromRep(int rep)
    {
        return RepBonus(rep, 1).ToString("0.#", CultureInfo.InvariantCulture);
    }

    public static string GetBoostString(long boost)
    {
        // Reverses the battle power multiplier: One plus 0.05 gives 0.05 × 100 = 5, printed as
        // "+5%". One decimal is kept, so 0.125 shows as "+12.5%".
        return "+" + Math.Round((boost - FixedMath.One).ToDouble() * 100, 1).ToString(CultureInfo.InvariantCulture) + "%";
    }

    static float RepBonus(int rep, int column)
    {
        // Every row whose threshold is reached overwrites bonus, so the last one wins. With rows
        // {0,0,0}, {100,5,10} and {500,10,20}, rep 300 gives 5 power and 10 cash. A rep below
        // every threshold, or an empty table, gives 0.
        float bonus = 0;
        foreach (float[] row in repBonuses)
        {
            if (row[0] <= rep) bonus = row[column];
        }
        return bonus;
    }

    // Notifications.
    public void RequestNotificationsPlayerStates()
    {
        List<string> ids = new List<string>();
        foreach (JSONObject n in notifications)
        {
            string id = Sender(n);
            // Only senders whose state is not cached yet are collected, so a single request covers
            // all of them.
            if (!string.IsNullOrEmpty(id) && !Context.Network.playerStates.ContainsKey(id))
            {
                ids.Add(id);
            }
        }
        if (ids.Count > 0)
        {
            Context.Network.RequestPlayerBasicStates(ids);
        }
    }

    // Claimed and expired notifications are dismissed on the server; ids the server no longer
    // holds are forgotten.
    public void DismissOldNotifications()
    {
        int now = Context.Time;
        List<string> ids = new List<string>();
        HashSet<string> present = new HashSet<string>();
        notifications.RemoveAll(n =>
        {
            string id = Id(n);
            // Notifications without an id are kept and are never dismissed.
            if (id == null) return false;
            // Ids are recorded before removal, so claimed and seen entries of notifications
            // dropped in this pass survive it. They are forgotten on a later call, once the list
            // no longer holds them.
            present.Add(id);
            if (!claimedNotifications.Contains(id) && !IsExpired(n, now)) return false;
            ids.Add(id);
            return true;
        });
        // The claimed and seen sets shrink to ids still present, so they don't grow without end.
        claimedNotifications.IntersectWith(present);
        seenNotifications.IntersectWith(present);
        if (ids.Count > 0)
        {
            Context.Network.gfNetwork.DismissNotifications(ids);
        }
    }

    public void ParseDataFromNotifications()
    {
        // Sums every unclaimed, unexpired cash tax, whoever sent it.
        unclaimedCashTax = Sum(Gifts("cash", null), "cash");
        chipsGifts.Clear();
        // Chips gifts are keyed by sender; BuildWeekData only checks which senders appear.
        foreach (JSONObject n in Gifts("chips", null))
        {
            chipsGifts.Increment(Sender(n), (int)Payload(n)["chips"].n);
        }
        // Set so the week data rebuilds; ParseGfGangData clears it again after rebuilding.
        dirty = true;
    }

    public void ParseGfGangData()
    {
        ParseDataFromNotifications();
        // Own goons count entries addressed to this player's user id, while the godfather's gang
        // counts entries addressed to godfatherId.
        gangWeekData = BuildWeekData(gangIds, Context.Network.GetCredentials().userid);
        gfGangWeekData = BuildWeekData(godfathersGangIds, godfatherId);
        // This must come after ParseDataFromNotifications, which sets dirty.
        dirty = false;
    }

    public Dictionary<string, GoonWeekData> GetGangWeekData(bool refresh)
    {
        // refresh forces a rebuild even without a change, which also re-reads the current week and
        // the expiry times that depend on Context.Time.
        if (refresh || dirty) ParseGfGangData();
        return gangWeekData;
    }

    public Dictionary<string, GoonWeekData> GetGFGangWeekData()
    {
        // Both dictionaries are rebuilt together, so this also refreshes gangWeekData.
        if (dirty) ParseGfGangData();
        return gfGangWeekData;
    }

    // Taxes and gifts this player sent, read by the godfather from this state for the week figures.
    public void AddSentTaxEntry(int cash, int chips)
    {
        int now = Context.Time;
        JSONObject kept = new JSONObject(JSONObject.Type.ARRAY);
        foreach (JSONObject e in sentTaxes.list)
        {
            // Entries from other weeks are dropped, so sentTaxes only holds the current week, the
            // only one BuildWeekData counts.
            if (Week(Int(e, "ts")) == Week(now)) kept.Add(e);
        }
        JSONObject entry = new JSONObject();
        entry.AddField("gfid", godfatherId);
        entry.AddIntAsString("ts", now);
        entry.AddField("cash", cash);
        entry.AddField("chips", chips);
        kept.Add(entry);
        sentTaxes = kept;
    }

    // The cash tax from goons is shown once a session, after the tutorial.
    public void CheckShowUnclaimedCashTaxOnLogin()
    {
        // Returning before the flag is set lets a call made before the UI exists, or before the
        // tutorial ends, try again later.
        if (cashTaxCheckedOnLogin || Context.ui == null || !Singleton<FtueFlow>.Instance.IsFtueFinished()) return;
        // Set before the check, so it counts as done even when no tax is waiting.
        cashTaxCheckedOnLogin = true;
        CheckUnclaimedCashTax();
    }

    public void CheckUnclaimedCashTax()
    {
        ParseDataFromNotifications();
        // No popup appears when nothing is unclaimed or when no PopupController exists.
        UnclaimedCashTaxPopup popup = unclaimedCashTax > 0 ? ShowTaxPopup() : null;
        if (popup != null)
        {
            popup.SetupCash(WithDoubleReward(unclaimedCashTax));
        }
    }

    public void OnClaimCashTax()
    {
        // Gifts are read again at claim time, so gifts that expired since the popup opened don't
        // pay, and the doubling is judged now.
        List<JSONObject> gifts = Gifts("cash", null);
        int cash = WithDoubleReward(Sum(gifts, "cash"));
        // Claims run even when the total is 0, which still marks the week data dirty.
        Claim(gifts);
        if (cash > 0)
        {
            Context.Player.AddCash(cash);
            AfterClaim();
        }
    }

    public bool CheckUnclaimedChipsTaxFromPlayer(string userId)
    {
        List<JSONObject> gifts = Gifts("chips", userId);
        UnclaimedCashTaxPopup popup = gifts.Count > 0 ? ShowTaxPopup() : null;
        // Returns false when this sender has nothing waiting or no popup could be shown;
        // chipsGiftSender then keeps its old value.
        if (popup == null) return false;
        chipsGiftSender = userId;
        string name = userId;
        // The popup uses the first gift's payload name and falls back to the user id.
        Payload(gifts[0]).GetField(ref name, "name");
        popup.SetupChips(WithDoubleReward(Sum(gifts, "chips")), name);
        return true;
    }

    public bool CheckUnclaimedChipsTaxFromGodfatherGang()
    {
        if (!HasGodfather()) return false;
        // The godfather's gift is offered first, then his gang members in list order, skipping
        // this player. The first popup shown ends the search, so only one shows at a time.
        if (CheckUnclaimedChipsTaxFromPlayer(godfatherId)) return true;
        string me = Context.Network.GetCredentials().userid;
        foreach (string id in godfathersGangIds)
        {
            if (id != me && CheckUnclaimedChipsTaxFromPlayer(id)) return true;
        }
        return false;
    }

    public void OnClaimChipsTax()
    {
        // Nothing happens when no chips popup was opened for a sender.
        if (chipsGiftSender == null) return;
        List<JSONObject> gifts = Gifts("chips", chipsGiftSender);
        int chips = WithDoubleReward(Sum(gifts, "chips"));
        Claim(gifts);
        // Cleared before paying, so a second call claims nothing.
        chipsGiftSender = null;
        if (chips > 0)
        {
            Context.Player.AddChips(chips);
            AfterClaim();
        }
    }

    public bool DoHaveGiftFromGodfather()
    {
        return HasGodfather() && Gifts("chips", godfatherId).Count > 0;
    }

    // Cards sent by gang members are added to the collection on the next visit of the gang page.
    public void CheckUnclaimedCardsGift()
    {
        Player player = Context.Player;
        // Card gifts never expire in IsExpired, so every unclaimed one is found whatever its age.
        List<JSONObject> gifts = notifications.FindAll(n => Type(n) == GFNetwork.GIFT_CARDS_TYPE && !IsClaimed(n));
        foreach (JSONObject n in gifts)
        {
            JSONObject p = Payload(n);
            string card = p != null && p["card"] != null ? p["card"].str : null;
            // Gifts with no payload, no card, or a card the collection lacks add nothing, yet they
            // are claimed below with the rest.
            if (card != null && player.cards.ContainsKey(card))
            {
                int amount = (int)p["amount"].n;
                string name = Sender(n);
                // A payload name takes the place of the sender id.
                p.GetField(ref name, "name");
                player.cards[card].AddCards(amount);
                if (Context.ui != null)
                {
                    Context.ui.ShowMessage("{0} sent you {1} {2}!".T("GIFT_CARDS_RECEIVED", name, amount, player.cards[card].GetName()));
                }
            }
        }
        if (gifts.Count > 0)
        {
            Claim(gifts);
            AfterClaim();
        }
    }

    // Chips gifts (a share of bought chips) go to the godfather, his gang and the own goons.
    public void SetUnsentChipsGift(int amount)
    {
        // Amounts add up until they are sent, and Serialize saves the pending total, so a gift
        // outlives a restart.
        unsentChipsGift += amount;
        if (HasGodfather())
        {
            // With a godfather, only a gang info request is made here; the amount stays in
            // unsentChipsGift until CheckUnsentChipsGift runs.
            Context.Network.gfNetwork.GetGangInfo(godfatherId);
        }
        else
        {
            CheckUnsentChipsGift();
        }
    }

    public void CheckUnsentChipsGift()
    {
        if (unsentChipsGift <= 0) return;
        string me = Context.Network.GetCredentials().userid;
        List<string> receivers = new List<string>(gangIds);
        if (HasGodfather())
        {
            receivers.Add(godfatherId);
            receivers.AddRange(godfathersGangIds);
        }
        // Empty ids, this player and duplicates are removed. Own goons {a, b}, godfather g and his
        // gang {me, a} give {a, b, g}.
        receivers = receivers.Where(id => !string.IsNullOrEmpty(id) && id != me).Distinct().ToList();
        // With nobody to receive it, the amount stays pending for a later call.
        if (receivers.Count == 0) return;
        Context.Network.gfNetwork.SendChipsGifts(unsentChipsGift, receivers, 0, null);
        AddSentTaxEntry(0, unsentChipsGift);
        unsentChipsGift = 0;
        Context.Player.SaveState();
    }

    // Double goon rewards after a video: claimed tax and gifts count twice for a while.
    public void GrantDoubleGoonReward()
    {
        // The timer restarts from now instead of extending: with the default 4 h, a grant at time
        // t ends at t + 14400 even if time was left.
        doubleRewardEnd = Context.Time + doubleRewardTime;
        Context.Player.SaveState();
        if (Context.ui != null) Context.ui.Refresh(UI.RefreshTypes.Godfather);
    }

    public int GetNumSecondsDoubleRewardRemaining()
    {
        // Clamped to 0 after the end; WithDoubleReward doubles only while this is above 0.
        return Math.Max(0, doubleRewardEnd - Context.Time);
    }

    // Chats: a message or list whose chatid is the godfather's belongs to his gang's chat.
    public List<JSONObject> GetChatMessageListForMessage(JSONObject data)
    {
        return IsChatMessageMySquadChat(data) ? chatMessages : gfChatMessages;
    }

    public bool IsChatMessageMySquadChat(JSONObject data)
    {
        // A message without a chatid, or any message while there is no godfather, goes to the own
        // squad chat.
        JSONObject chat = data["chatid"];
        return chat == null || !HasGodfather() || chat.str != godfatherId;
    }

    public void UpdateChatNotifications()
    {
        // Unread counts are capped at the list lengths, so a shortened list never shows more
        // unread than it holds.
        numUnreadChatMessages = Mathf.Min(numUnreadChatMessages, chatMessages.Count);
        numUnreadGFChatMessages = Mathf.Min(numUnreadGFChatMessages, gfChatMessages.Count);
        if (Context.ui != null) Context.ui.godfatherUI.UpdateChatNotifications();
    }

    Dictionary<string, GoonWeekData> BuildWeekData(List<string> ids, string gfId)
    {
        Dictionary<string, GoonWeekData> result = new Dictionary<string, GoonWeekData>();
        int week = Week(Context.Time);
        foreach (string id in ids)
        {
            GoonWeekData data = new GoonWeekData();
            JSONObject state;
            // A member with no cached state, or no godfather section, counts as 0 cash and 0
            // chips.
            if (Context.Network.playerStates.TryGetValue(id, out state) && state != null && state["godfather"] != null)
            {
                JSONObject taxes = state["godfather"]["sentTaxes"];
                for (int i = 0; taxes != null && i < taxes.list.Count; i++)
                {
                    JSONObject e = taxes.list[i];
                    // Only entries addressed to gfId in the current week count; entries sent to an
                    // earlier godfather are ignored.
                    if (e["gfid"] != null && e["gfid"].str == gfId && Week(Int(e, "ts")) == week)
                    {
                        data.cash += (int)e["cash"].n;
                        data.chips += (int)e["chips"].n;
                    }
                }
            }
            // Flags members with a waiting chips gift, using chipsGifts as filled by
            // ParseDataFromNotifications.
            data.gift = chipsGifts.ContainsKey(id);
            result[id] = data;
        }
        return result;
    }

    // Unclaimed, unexpired gang tax notifications whose payload holds field, from sender (any when null).
    List<JSONObject> Gifts(string field, string sender)
    {
        int now = Context.Time;
        return notifications.FindAll(n =>
        {
            if (Type(n) != GFNetwork.GANG_TAX_TYPE || IsClaimed(n) || IsExpired(n, now)) return false;
            JSONObject p = Payload(n);
            return p != null && p.HasField(field) && Sender(n) != null && (sender == null || Sender(n) == sender);
        });
    }

    void Claim(List<JSONObject> gifts)
    {
        List<string> ids = new List<string>();
        foreach (JSONObject n in gifts)
        {
            string id = Id(n);
            if (id != null)
            {
                // The id is kept locally, so IsClaimed excludes the notification until
                // DismissOldNotifications finds it gone.
                claimedNotifications.Add(id);
                ids.Add(id);
            }
            // Removed whether or not it has an id, so an id-less gift can't be claimed twice from
            // this list.
            notifications.Remove(n);
        }
        if (ids.Count > 0) Context.Network.gfNetwork.DismissNotifications(ids);
        MarkDirty();
    }

    void AfterClaim()
    {
        Context.Player.SaveState();
        if (Context.ui != null) Context.ui.Refresh(UI.RefreshTypes.TopHud | UI.RefreshTypes.Crew | UI.RefreshTypes.Godfather);
    }

    int WithDoubleReward(int amount)
    {
        return GetNumSecondsDoubleRewardRemaining() > 0 ? amount * 2 : amount;
    }

    static UnclaimedCashTaxPopup ShowTaxPopup()
    {
        // Returns null when no PopupController exists, which callers treat as nothing shown.
        if (PopupController.main == null) return null;
        return PopupController.main.Show(PopupType.UnclaimedCashTax).GetComponent<UnclaimedCashTaxPopup>();
    }

    bool IsClaimed(JSONObject n)
    {
        string id = Id(n);
        return id != null && claimedNotifications.Contains(id);
    }

    static bool IsExpired(JSONObject n, int now)
    {
        string type = Type(n);
        // Card gifts never expire, a gang tax lasts 8 h with a chips payload and 24 h otherwise,
        // and every other type lasts a week.
        if (type == GFNetwork.GIFT_CARDS_TYPE) return false;
        int lifetime = LOG_LIFETIME;
        if (type == GFNetwork.GANG_TAX_TYPE)
        {
            JSONObject p = Payload(n);
            lifetime = p != null && p.HasField("chips") ? CHIPS_GIFT_LIFETIME : CASH_TAX_LIFETIME;
        }
        // The comparison is strict, so a cash tax exactly 86400 s old is still live. A missing or
        // unreadable ts reads as 0, which makes the age equal to now.
        return now - Int(n, "ts") > lifetime;
    }

    static int Sum(List<JSONObject> gifts, string field)
    {
        int sum = 0;
        // Payloads are decoded again here; gifts returned by Gifts always hold field, so every
        // lookup finds it.
        foreach (JSONObject n in gifts) sum += (int)Payload(n)[field].n;
        return sum;
    }

    static JSONObject Payload(JSONObject n)
    {
        JSONObject p = n["payload"];
        // The payload is a base64 string of JSON; a missing or empty one yields null.
        if (p == null || string.IsNullOrEmpty(p.str)) return null;
        return JSONObject.Create(NetworkUtils.DecodeBase64(p.str));
    }

    static string Type(JSONObject n) { return n["type"] != null ? n["type"].str : null; }
    static string Id(JSONObject n) { return n["id"] != null ? n["id"].str : null; }
    static string Sender(JSONObject n) { return n["userid"] != null ? n["userid"].str : null; }
    /// <summary>
    /// Counts whole weeks after a three-day shift: timestamps 4×86400 − 1 and 4×86400 give weeks 0
    /// and 1. A new week therefore starts at 4 days plus whole weeks, not at multiples of 604800.
    /// </summary>
    static int Week(int ts) { return (ts + 3 * DAY) / WEEK; }

    static int Int(JSONObject o, string field)
    {
        int value = 0;
        // Ints are stored as strings by AddIntAsString; a missing or unparsable value gives 0.
        if (o[field] != null) int.TryParse(o[field].str, out value);
        return value;
    }

    static void AddStrings(HashSet<string> set, JSONObject array)
    {
        // Anything other than an array adds nothing.
        if (array == null || !array.IsArray) return;
        foreach (JSONObject s in array.list) set.Add(s.str);
    }
}
