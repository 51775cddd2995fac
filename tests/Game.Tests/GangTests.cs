/*
 * Tests gang features by running two devices against one GameServer and driving each device's UI
 * through the host's text commands ("click", "type", "tree", "call", "wait") on hierarchy paths.
 * The checks read the on-screen text, the live Player and the server's user records (gang notes,
 * gfid, chat). Two builds Ann and Bob, each with its own data folder, and AsAnn/AsBob restart the
 * session on one of those folders. Context, Player and Gf read the singleton when they are called,
 * so they always belong to whichever device started last, and the order of AsAnn/AsBob calls
 * decides whose data a line touches. Session.Settle is called after an action whose result must be
 * on the server before another device starts or a record is read.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

// J32-J37: the gang page, joining and leaving, tax and gifts, sending cards, the chat, double goon rewards.
public class GangTests
{
    /// <summary>
    /// G is the root of the gang page; the other gang paths in this file are built from it.
    /// </summary>
    const string G = "Canvas/MainMenu/ScrollView/Content/GodfatherBG/Godfather";
    /// <summary>
    /// Has no "#k" index, so it names the row Resolve finds, which the tests use when only one row
    /// matters.
    /// </summary>
    const string Row = G + "/Content/NotificationsLog/Viewport/Content/logMessagePrefab(Clone)";
    const string ToGangPage = "click Canvas/HudBottomLayout/CoopButton";
    /// <summary>
    /// These three read the singleton on each call, so after AsAnn or AsBob they refer to the
    /// device that was just started.
    /// </summary>
    static GameContext Context => Singleton<GameContext>.Instance;
    static Player Player => Context.Player;
    static GFNetwork Gf => Context.Network.gfNetwork;
    /// <summary>
    /// Resolve returning null makes GetComponent throw, so a missing path fails the test here
    /// instead of giving empty text.
    /// </summary>
    static string TextAt(string path) => HostSession.Resolve(path).GetComponent<Text>().text;
    // The host's path of an object, with "#k" for the k-th of its active siblings of that name.
    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name + "#" +
        t.parent.Cast<Transform>().Where(c => c.gameObject.activeSelf && c.name == t.name).ToList().IndexOf(t);

    // Two devices of one server, Ann and Bob, past the tutorial; AsAnn / AsBob start that device again.
    sealed class Two : IDisposable
    {
        /// <summary>
        /// GameRun's constructor starts Ann's device, so Ann is the only user the server holds when
        /// the constructor body runs.
        /// </summary>
        public readonly GameRun Run = new GameRun();
        /// <summary>
        /// Bob's own folder, separate from Run.DataDir so the two devices keep separate saved data;
        /// Dispose deletes it.
        /// </summary>
        readonly string bobDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        public readonly GameServer.User Ann, Bob;

        public Two()
        {
            // Single throws unless exactly one user exists, which holds only before Bob's device
            // has started.
            Ann = Run.Server.Users.Values.Single();
            // Passing Run.Server makes Bob's device register on the same server as Ann instead of
            // a new one.
            Run.Session.Start(bobDir, false, Run.Server);
            // Bob is found as the only user that is not Ann.
            Bob = Run.Server.Users.Values.Single(u => u != Ann);
            // Both users skip the tutorial and get fixed names in their server-side state, which
            // the asserts on "Ann" and "Bob" depend on.
            foreach (var (u, name) in new[] { (Ann, "Ann"), (Bob, "Bob") })
            {
                u.state["currentFtuePart"] = (int)FtueFlow.FtuePart.Finished;
                u.state["name"] = name;
            }
        }

        /// <summary>
        /// Restarts on the same folder and server, so the device keeps its saved data and sees what
        /// the other device left on the server.
        /// </summary>
        public void AsAnn() => Run.Session.Start(Run.DataDir, false, Run.Server);
        public void AsBob() => Run.Session.Start(bobDir, false, Run.Server);
        public string Do(string command) => Run.Do(command);
        /// <summary>
        /// The newest note is last in the list; Last throws when the user has no notes.
        /// </summary>
        public GameServer.Note LastNote(GameServer.User u) => u.gang.notes.Last();

        // Ann asks for Bob's protection and Bob accepts; Bob's device is on.
        public Two Join()
        {
            // Ann's device has to be active here because Gf belongs to the device started last.
            AsAnn();
            // Ann posts the request to Bob's userid, which adds a note to Bob's gang record.
            Gf.PostNotification(Bob.userid, GFNetwork.Notifications.GangRequest);
            AsBob();
            // Bob's device accepts by the id of that request note, the last one on Bob's record.
            Gf.JoinGang(LastNote(Bob).id);
            // Settles before returning so the join is on the server when the test goes on; Bob's
            // device stays active.
            Run.Session.Settle();
            return this;
        }

        public void Dispose()
        {
            // Run.Dispose removes Ann's folder; Bob's folder is removed next, with an IOException
            // ignored in the same way.
            Run.Dispose();
            try { Directory.Delete(bobDir, true); } catch (IOException) { }
        }
    }

    // Ann, a goon, opens a safe: the godfather's cut goes to Bob as tax; returns the cut.
    static int OpenSafeWithCut(Two two)
    {
        // Ann has to be active so that Player is the goon whose cash changes.
        two.AsAnn();
        int cash = Player.cash;
        Player.safeController.OpenSafe(new Safe(Safe.Type.Regular, 1, Safe.Status.Unlocked));
        // The state is saved and settled so the tax note reaches Bob's record before LastNote
        // reads it.
        Player.SaveState();
        two.Run.Session.Settle();
        var tax = two.LastNote(two.Bob);
        Assert.Equal("GangTax", tax.type);
        // The note payload is Base64 JSON whose "cash" field is the cut.
        int cut = (int)JSONObject.Create(NetworkUtils.DecodeBase64(tax.payload))["cash"].n;
        // Ann's net gain plus the cut gives the safe's full cash, and the cut must equal
        // GetGodfatherCut of that total; for example, a gain of 90 with a cut of 10 means
        // GetGodfatherCut(100) must be 10.
        Assert.Equal(GodfatherUtil.GetGodfatherCut(Player.cash - cash + cut), cut);
        return cut;
    }

    [Fact]
    public void J32_GangPageShowsSquadProtectorAndLogWithBadges()
    {
        using var two = new Two().Join();
        two.AsBob();
        // Bob's bottom bar shows a badge of "1" for the single join note.
        Assert.Equal("1", TextAt("Canvas/HudBottomLayout/CoopButton/Notifs/Text"));
        two.Do(ToGangPage);
        Assert.Contains("\"Ann\"", two.Do("tree " + G + "/GoonsPanel"));
        two.Do("click " + G + "/ButtonLog");
        Assert.Equal("Joined your gang!", TextAt(Row + "/Message"));
        // A join row has no Yes/No buttons, unlike a pending request or invite row.
        Assert.Null(HostSession.Resolve(Row + "/Buttons"));
        two.Do("click " + G + "/ButtonMyGoons");
        // Opening My Goons clears the badge; Assert.False relies on Unity's bool conversion, which
        // is false for a missing object.
        Assert.False(HostSession.Resolve("Canvas/HudBottomLayout/CoopButton/Notifs"));

        // From Ann's side the same gang shows Bob as her protector.
        two.AsAnn();
        two.Do(ToGangPage);
        two.Do("click " + G + "/ButtonMyGF");
        Assert.Equal("My Protector", TextAt(G + "/GodfatherFrame/TitleNote/Text"));
        Assert.Equal("Bob", TextAt(G + "/GodfatherFrame/NamePlate/NameText"));
    }

    [Fact]
    public void SortedSquadRefreshedShowsItsCardsInTheStatsOrder()
    {
        using var two = new Two().Join();
        // Two fake goons are added on Bob's device, the one Join leaves active, so the squad has
        // three members.
        foreach (string name in new[] { "Zed", "Moe" }) Player.gf.fakeGoonController.AddFakeGoon(name, "", 1, 0);
        two.Do(ToGangPage);
        // Sorts the squad before the cards are shown, so the grid is filled from the sorted order.
        two.Do("call " + G + "/GoonsPanel GoonsPanel.OnSort true");
        two.Do("click " + G + "/ButtonMyGoons");
        var panel = HostSession.Resolve(G + "/GoonsPanel").transform;
        // Grid slots without a goon are dropped so that only real cards are compared.
        var cards = panel.FindDeepChild("GoonsGrid").Cast<Transform>().Select(t => t.GetComponent<GoonCard>().GetGoon()).Where(g => g != null);
        var stats = panel.FindDeepChild("StatsGrid").Cast<Transform>().Select(t => t.GetComponent<GoonStat>().GetGoon());
        // The stats order the test expects puts the fake goons before Ann.
        Assert.Equal(new[] { "Zed", "Moe", "Ann" }, stats.Select(g => g.name));
        Assert.Equal(stats.Select(g => g.name), cards.Select(g => g.name));
    }

    [Fact]
    public void NotificationOfAnUnknownTypeGetsARowWithoutText()
    {
        using var two = new Two().Join();
        var joined = two.LastNote(two.Bob);
        // A note of a type the log has no text for, timestamped 10 seconds before the join note;
        // ts is a string of Unix seconds, so it is parsed and written back as text.
        two.Bob.gang.notes.Add(new GameServer.Note { type = "GangParty", id = "party", userid = two.Ann.userid, ts = (long.Parse(joined.ts) - 10).ToString() });
        two.AsBob();
        two.Do(ToGangPage);
        two.Do("click " + G + "/ButtonLog");
        var rows = HostSession.Resolve(G + "/Content/NotificationsLog/Viewport/Content").transform.Cast<Transform>();
        // The newer join row comes first and the unknown note still gets a row, with empty text.
        Assert.Equal(new[] { "Joined your gang!", "" }, rows.Select(r => r.GetComponent<LogMessage>().message.text));
        // With rows present, the empty-log text stays hidden.
        Assert.False(HostSession.Resolve(G + "/Content/NotificationsLog/Viewport/NoMessageText"));
    }

    [Fact]
    public void J33_SearchRequestProtectionAcceptAndLeave()
    {
        using var two = new Two();
        two.AsAnn();
        two.Do(ToGangPage);
        two.Do("click " + G + "/ButtonMyGF");
        two.Do("click " + G + "/GodfatherFrame");
        // Typing only "bo" checks that a partial name finds Bob.
        two.Do("type Canvas/Popups/SearchUserPopup/InputField bo");
        two.Do("click Canvas/Popups/SearchUserPopup/SearchButton");
        Assert.Equal("Bob", TextAt("Canvas/Popups/SearchUserPopup/Content/SearchResult(Clone)/NameText"));
        two.Do("click Canvas/Popups/SearchUserPopup/Content/SearchResult(Clone)/Button");
        Assert.Equal("Bob", TextAt("Canvas/Popups/PlayerProfilePopup/NicknameText"));
        two.Do("click Canvas/Popups/PlayerProfilePopup/ButtonPanel/Request");
        // The request arrives on Bob's record as a GangRequest from Ann.
        Assert.Equal(("GangRequest", two.Ann.userid), (two.LastNote(two.Bob).type, two.LastNote(two.Bob).userid));

        two.AsBob();
        two.Do(ToGangPage);
        two.Do("click " + G + "/ButtonLog");
        // Accepting the request row makes Bob Ann's godfather on the server and on Bob's device.
        two.Do("click " + Row + "/Buttons/Yes");
        Assert.Equal(two.Bob.userid, two.Ann.gang.gfid);
        Assert.Equal(new[] { two.Ann.userid }, Player.gf.gangIds);
        // Ann is told through a GangRequestAccepted note on her own record.
        Assert.Equal("GangRequestAccepted", two.LastNote(two.Ann).type);

        two.AsAnn();
        // After a restart Ann's device reads Bob as her godfather.
        Assert.Equal(two.Bob.userid, Player.gf.GetGodfatherId());
        two.Do(ToGangPage);
        two.Do("click " + G + "/ButtonMyGF");
        two.Do("click " + G + "/GodfatherFrame");
        two.Do("click Canvas/Popups/PlayerProfilePopup/LeaveButtonsPanel/LeaveGang");
        Assert.False(Player.gf.HasGodfather());
        // Leaving resets the server's gfid to an empty string, and Bob gets a GangMemberLeft note.
        Assert.Equal("", two.Ann.gang.gfid);
        Assert.Equal("GangMemberLeft", two.LastNote(two.Bob).type);
    }

    [Fact]
    public void DeclinedInviteMakesNoGangAndTellsTheSender()
    {
        using var two = new Two();
        two.AsBob();
        // Bob's device sends the invite, so the note lands on Ann's record.
        Gf.PostNotification(two.Ann.userid, GFNetwork.Notifications.GangInvite);
        two.AsAnn();
        two.Do(ToGangPage);
        two.Do("click " + G + "/ButtonLog");
        Assert.Equal("Asks if you want certain protection... :)))", TextAt(Row + "/Message"));
        two.Do("click " + Row + "/Buttons/No");
        Assert.Equal("", two.Ann.gang.gfid);
        // Declining removes the invite from Ann's notes instead of leaving an answered row.
        Assert.Empty(two.Ann.gang.notes);
        Assert.Equal("GangInviteCanceled", two.LastNote(two.Bob).type);
    }

    [Fact]
    public void GodfatherKicksAGoon()
    {
        using var two = new Two().Join();
        // Bob's device is still active after Join, so the goon card shown is Ann's.
        two.Do(ToGangPage);
        two.Do("click " + G + "/GoonsPanel/GoonsGridPanel/GoonsGrid/goonPrefab(Clone)/BG");
        two.Do("click Canvas/Popups/PlayerProfilePopup/LeaveButtonsPanel/Kick");
        Assert.Empty(Player.gf.gangIds);
        Assert.Equal("", two.Ann.gang.gfid);
        // The kicked goon is told with a GangLeft note on her own record.
        Assert.Equal("GangLeft", two.LastNote(two.Ann).type);
    }

    [Fact]
    public void J34_GodfathersCutOfSafeCashIsClaimedAsTax()
    {
        using var two = new Two().Join();
        int cut = OpenSafeWithCut(two);
        two.AsBob();
        // Restarting Bob's device raises the unclaimed-tax popup showing the cut.
        Assert.Equal(cut.ToString(), TextAt("Canvas/Popups/UnclaimedCashTaxPopup/AmountPanel/AmountText"));
        int cash = Player.cash;
        two.Do("click Canvas/Popups/UnclaimedCashTaxPopup/ClaimButton");
        Assert.Equal(cash + cut, Player.cash);
        // Claiming adds the cut to Bob's cash and removes the tax note from the server.
        Assert.DoesNotContain(two.Bob.gang.notes, n => n.type == "GangTax");
        two.Do(ToGangPage);
        // The claimed cut then counts toward the per-week cash shown on the gang page.
        Assert.Equal(cut.ToString(), TextAt(G + "/PerWeekGoons/CashIcon/CashText"));
    }

    [Fact]
    public void ChipsGiftOfAPurchaseIsClaimedFromTheGoonsCard()
    {
        using var two = new Two().Join();
        two.AsAnn();
        // Ann's device records a 50-chip gift, and Settle sends it on before Bob starts.
        Player.gf.SetUnsentChipsGift(50);
        two.Run.Session.Settle();
        two.AsBob();
        two.Do(ToGangPage);
        // The gift puts a badge on My Goons, checked through Unity's bool conversion.
        Assert.True(HostSession.Resolve(G + "/ButtonMyGoons/Notifs"));
        // The gift is claimed from Ann's goon card, not from a popup at start.
        two.Do("click " + G + "/GoonsPanel/GoonsGridPanel/GoonsGrid/goonPrefab(Clone)/BG");
        Assert.Equal("Ann shared with you:", TextAt("Canvas/Popups/UnclaimedCashTaxPopup/DescriptionText"));
        int chips = Player.chips;
        two.Do("click Canvas/Popups/UnclaimedCashTaxPopup/ClaimButton");
        Assert.Equal(chips + 50, Player.chips);
    }

    [Fact]
    public void ExpiredCashTaxIsNotOfferedAndIsDismissed()
    {
        using var two = new Two().Join();
        OpenSafeWithCut(two);
        // Moves the tax note's timestamp 25 hours back, so it is older than a day when Bob's
        // device starts.
        two.LastNote(two.Bob).ts = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 25 * 3600).ToString();
        two.AsBob();
        // No popup is offered for the old tax, and the note is gone from the server as well.
        Assert.Null(HostSession.Resolve("Canvas/Popups/UnclaimedCashTaxPopup"));
        Assert.DoesNotContain(two.Bob.gang.notes, n => n.type == "GangTax");
    }

    [Fact]
    public void J35_SendCardsToAGangMemberRewardsAndStartsCooldown()
    {
        using var two = new Two().Join();
        two.AsAnn();
        // The first unlocked common card gets 12 copies, so the send can be checked by the count
        // that remains.
        var card = Player.cards.Values.First(c => c.unlocked && c.data.rarity == Rarity.Common);
        card.count = 12;
        int cash = Player.cash;
        two.Do(ToGangPage);
        two.Do("click " + G + "/ButtonMyGF");
        two.Do("click " + G + "/GodfatherFrame");
        two.Do("click Canvas/Popups/PlayerProfilePopup/LeaveButtonsPanel/SendCards");
        // "Ready" means no send cooldown is running yet.
        Assert.Equal("Ready", TextAt(G + "/SendCardsPanel/InfoPanel/TimerText"));
        var cards = HostSession.Resolve(G + "/SendCardsPanel").GetComponentsInChildren<CardInfo>().ToList();
        // PathOf adds "#k" indexes, so the click hits this card and not another clone of the same
        // name.
        two.Do("click " + PathOf(cards.Single(i => i.card == card).transform));
        two.Do("click " + PathOf(HostSession.Resolve(G + "/SendCardsPanel").transform.FindDeepChild("SelectedCardContainer").GetChild(0)) + "/SendButton");
        // 12 copies go down to 2, so one send moves 10 common cards, and the sender is paid 10
        // cash for it.
        Assert.Equal(2, card.count);
        Assert.Equal(cash + 10, Player.cash);
        // The cooldown starts just under 8 hours, so the timer shows 7h 59m.
        Assert.StartsWith("7h 59m", TextAt(G + "/SendCardsPanel/InfoPanel/TimerText"));
        // While the cooldown runs, every SendButton in the card list is disabled.
        Assert.All(HostSession.Resolve(G + "/SendCardsPanel/Cards").GetComponentsInChildren<Button>().Where(b => b.name == "SendButton"), b => Assert.False(b.interactable));
        Assert.Equal("GiftCards", two.LastNote(two.Bob).type);

        two.AsBob();
        // The count is read before the gang page opens, because opening it is what adds the gifted
        // cards.
        int held = Player.cards[card.id].count;
        two.Do(ToGangPage);
        // Bob receives the same 10 copies that Ann lost.
        Assert.Equal(held + 10, Player.cards[card.id].count);
    }

    // The first of two selected cards is sent; the cooldown holds the second one's send button too.
    [Fact]
    public void CooldownHoldsTheSendButtonOfEverySelectedCard()
    {
        using var two = new Two().Join();
        two.AsAnn();
        // Two unlocked commons with 12 copies each, both selected before anything is sent.
        var commons = Player.cards.Values.Where(c => c.unlocked && c.data.rarity == Rarity.Common).Take(2).ToList();
        foreach (var c in commons) c.count = 12;
        two.Do(ToGangPage);
        two.Do("click " + G + "/ButtonMyGF");
        two.Do("click " + G + "/GodfatherFrame");
        two.Do("click Canvas/Popups/PlayerProfilePopup/LeaveButtonsPanel/SendCards");
        var cards = HostSession.Resolve(G + "/SendCardsPanel").GetComponentsInChildren<CardInfo>().ToList();
        foreach (var c in commons) two.Do("click " + PathOf(cards.Single(i => i.card == c).transform));
        var selected = HostSession.Resolve(G + "/SendCardsPanel").transform.FindDeepChild("SelectedCardContainer");
        two.Do("click " + PathOf(selected.GetChild(0)) + "/SendButton");
        // This second send is ignored because the cooldown started by the first send disables its
        // button.
        two.Do("click " + PathOf(selected.GetChild(1)) + "/SendButton");
        // Only the first card lost 10 copies; the second still has all 12.
        Assert.Equal((2, 12), (commons[0].count, commons[1].count));
    }

    [Fact]
    public void J36_GangChatReachesTheSquad()
    {
        using var two = new Two().Join();
        // Bob, the godfather, opens the chat first.
        two.Do(ToGangPage);
        two.Do("click " + G + "/ChatBtn");
        // The text is quoted so the command keeps it as one argument with a space.
        two.Do("type " + G + "/Chat/InputField \"hello goons\"");
        two.Do("click " + G + "/Chat/SendButton");
        Assert.Contains("MessageText (Text) \"hello goons\"", two.Do("tree " + G + "/Chat"));

        two.AsAnn();
        two.Do(ToGangPage);
        two.Do("click " + G + "/ButtonMyGF");
        two.Do("click " + G + "/ChatBtn");
        two.Do("type " + G + "/Chat/InputField \"yes boss\"");
        two.Do("click " + G + "/Chat/SendButton");
        var lines = HostSession.Resolve(G + "/Chat/Content").GetComponentsInChildren<Text>();
        // Ann sees Bob's message under his name and her own under "You", oldest first.
        Assert.Equal(new[] { "Bob", "hello goons", "You", "yes boss" }, lines.Where(t => t.name is "NameText" or "MessageText").Select(t => t.text));
        // Both messages are stored on Bob's gang record, the godfather's, not on Ann's.
        Assert.Equal(new[] { "hello goons", "yes boss" }, two.Bob.gang.chat.Select(m => m.msg));
    }

    [Fact]
    public void J37_DoubleGoonRewardDoublesClaimedTax()
    {
        using var two = new Two().Join();
        int cut = OpenSafeWithCut(two);
        two.AsBob();
        // The menu's entry video first, then the one that doubles.
        two.Do("wait 4");
        two.Do(ToGangPage);
        // Starts the double-goon reward from the gang page, then waits for its video to finish.
        two.Do("click " + G + "/DoubleRewardsPanel/TapJoyDoubleGoonsReward");
        two.Do("wait 4");
        // The double reward runs for about four hours, so its timer starts at "3:59:".
        Assert.StartsWith("3:59:", TextAt(G + "/DoubleRewardsPanel/RemainingTime"));
        int cash = Player.cash;
        two.Do("click Canvas/Popups/UnclaimedCashTaxPopup/ClaimButton");
        // While the double reward is active, claiming the same tax pays twice the cut.
        Assert.Equal(cash + 2 * cut, Player.cash);
    }
}
