/*
 * Exercises the menu's slot machines, safes, shop and green chips bank through UI clicks against
 * the test server, comparing balances before and after each action. Veteran saves a player who is
 * past the tutorial and returns a second run over the same data, so each test starts from a loaded
 * save. Slot tests first register for spinRoll5 answers with Answers, then spin through
 * SpinUntilWon until a winning answer arrives, and check each payout as Won added to what Held
 * read before. Mute wraps the server to leave spins unanswered or to refuse them. Safe tests
 * receive safes from the safe controller, move server time forward and tap through the loot window
 * with TapThroughLoot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using SocketIO;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

// J21-J28: the slot machines, safes, shops and the green chips exchange.
public class SlotsSafesTests
{
    const string SlotsPath = "Canvas/MainMenu/ScrollView/Content/SlotsBG/Slots";
    /// <summary>
    /// SafesPath is the first safe slot, the clone suffixed 0.
    /// </summary>
    const string BattlePath = "Canvas/MainMenu/ScrollView/Content/BattleBG/Battle", SafesPath = BattlePath + "/SafePanel/SafeItem(Clone)0";
    const string ShopPath = "Canvas/MainMenu/ScrollView/Content/ShopBG/Shop/ViewPort/Content";
    /// <summary>
    /// Chips is the first chip pack item in the shop's top chip grid.
    /// </summary>
    const string LootPath = "Canvas/Windows/SafeOpeningWindow", Chips = ShopPath + "/Chips/TopChipGrid/ShopChipItem1(Clone)";
    /// <summary>
    /// Machine leaves a quoted path open for a button name and its closing quote, as Spin shows;
    /// the button names contain spaces.
    /// </summary>
    const string Machine = "click \"" + SlotsPath + "/Box/Buttons/", Spin = Machine + "Spin Now Btn\"";
    static GameContext Context => Singleton<GameContext>.Instance;
    static Player Player => Context.Player;
    static Slots5Reels Slots => Context.ui.slots5Reels;

    // A player past the tutorial, started again.
    static GameRun Veteran()
    {
        // The first run marks the tutorial finished and saves and settles its state, and then a
        // second run loads the same data directory.
        var first = new GameRun();
        Singleton<FtueFlow>.Instance.currentPart = FtueFlow.FtuePart.Finished;
        Player.SaveState();
        first.Session.Settle();
        return new GameRun(first.DataDir);
    }

    /// <summary>
    /// Fails the test whenever the host's output for the command contains "error:".
    /// </summary>
    static void Do(GameRun run, string command) => Assert.DoesNotContain("error:", run.Do(command));
    static GameObject At(string path) => HostSession.Resolve(path);
    static string TextAt(string path) => At(path).GetComponent<Text>().text;

    // What the player holds of a slot reward key.
    static int Held(string key) => key switch
    {
        "cash" => Player.cash,
        "rchips" => Player.chips,
        "gchips" => Slots.goldenChips,
        _ when key.StartsWith("card_") => Player.cards.Values.Where(c => c.data.rarity.ToString().ToLower() == key.Substring(5)).Sum(c => c.count),
        _ => Player.safeController.safes.Count(s => s.type.ToString().ToLower() == key.Substring(5)),
    };

    /// <summary>
    /// Registers a socket listener and returns a list that it fills with each answer's data for ev.
    /// Call it before spinning, because answers that arrive before registration are not captured.
    /// </summary>
    static List<JSONObject> Answers(string ev)
    {
        var answers = new List<JSONObject>();
        Context.Network.socket.On(ev, e => answers.Add(e.data));
        return answers;
    }

    // Spins (with the double reward used up unless kept, as the server is told) until the server's answer has a won line
    // (of key, if given); returns the answer and what the player held of each won key when it came.
    static (JSONObject answer, Dictionary<string, int> before) SpinUntilWon(GameRun run, List<JSONObject> answers, bool doubled = false, int minWins = 1,
        string key = null)
    {
        while (true)
        {
            var before = new Dictionary<string, int>();
            // Each pass sets the double-reward timestamp: 0 leaves the daily double available,
            // while the current time marks it used. The player state is saved before the spin.
            Player.lastDoubleSlotsRewardTimestamp = doubled ? 0 : Context.Time;
            Player.SaveState();
            Do(run, Spin);
            // The answer is read right after the click, with no wait. Held is read for each won
            // key before the reward is credited, which the callers' later waits then allow.
            var answer = answers.Last();
            foreach (var w in answer["wins"].list) before[w["won"].keys[0]] = Held(w["won"].keys[0]);
            // Returns once enough lines won and, if a key was given, one of them paid that key.
            // Otherwise it waits six seconds and spins again.
            if (answer["wins"].Count >= minWins && (key == null || before.ContainsKey(key))) return (answer, before);
            Do(run, "wait 6");
        }
    }

    /// <summary>
    /// Sums the key's amount over the winning lines that pay it and scales by the answer's
    /// multiplier. For example, lines paying 5 and 3 with multiplier 10 give 80.
    /// </summary>
    static int Won(JSONObject answer, string key) =>
        (int)answer["multiplier"].n * answer["wins"].list.Where(w => w["won"][key] != null).Sum(w => (int)w["won"][key].n);

    [Fact]
    public void J21_SpinChargesStopsOnServerWheelsGivesRewardsAndNeedsChips()
    {
        using var run = Veteran();
        var answers = Answers("spinRoll5");
        // Seeded randomness on the server makes the spins and their wins repeatable.
        run.Server.SlotRandom = new System.Random(1);
        Do(run, Machine + "Max Bet Btn\"");
        int green = Player.greenChips, cash = Player.cash, xp = Player.xp;
        var (answer, before) = SpinUntilWon(run, answers);
        Do(run, "wait 8");

        Assert.True(Slots.isSpinDone);
        // Max bet sends 9 lines and multiplier 10 (checked below), and each spin costs 9 × 10 × 10
        // = 900 green chips, so three spins take 2700.
        Assert.Equal(green - answers.Count * 9 * 10 * 10, Player.greenChips);
        Assert.True(Player.cash > cash && Player.xp != xp);
        var request = run.Server.Received.Last(r => r.ev == "spinRoll5").data;
        Assert.Equal((9, 10, 1), ((int)request["lines"].n, (int)request["multiplier"].n, (int)request["city"].n));
        // answer["wheels"] is indexed [row][reel]; each reel must show that row's item at position
        // row + 1.
        var reels = Slots.GetComponentsInChildren<SlotReel>();
        for (int row = 0; row < 3; row++)
            for (int reel = 0; reel < 5; reel++)
                Assert.True(reels[reel].IsItem((int)answer["wheels"][row][reel].n, row + 1));
        // Every key won changes by exactly Won, since the daily double was marked used for this
        // spin.
        foreach (var key in before.Keys) Assert.Equal(before[key] + Won(answer, key), Held(key));

        // With 10 green chips the spin is stopped on the client: the popup shows, nothing is
        // charged and no further spinRoll5 reaches the server.
        Player.greenChips = 10;
        Do(run, Spin);
        Assert.True(At(SlotsPath + "/NotEnoughChipsPopup").activeSelf);
        Assert.Equal(10, Player.greenChips);
        Assert.Equal(answers.Count, run.Server.Received.Count(r => r.ev == "spinRoll5"));
    }

    [Fact]
    public void J22_GoldenMachineSpendsTheServersGoldenChipsAndShowsTheJackpot()
    {
        using var run = Veteran();
        // The server has a single user, whose id keys its golden chips balance.
        string user = run.Server.Users.Keys.Single();
        var answers = Answers("spinRoll5");
        Do(run, "wait 1");
        Assert.Equal("5000", TextAt(SlotsPath + "/Jackpot Info/Jackpot Amount Label"));
        Do(run, Machine + "Switch Type\"");
        // The server's balance is set and then requested, so the label reads 50 from the server's
        // answer.
        run.Server.Slots.goldenChips[user] = 50;
        Context.Network.GetGoldenChips();
        run.Session.Settle();
        Assert.Equal("50", TextAt(SlotsPath + "/Golden Balance Info/Amount"));

        int green = Player.greenChips;
        Do(run, Spin);
        Do(run, "wait 8");
        Assert.True(run.Server.Received.Last(r => r.ev == "spinRoll5").data["golden"].b);
        // A golden spin takes 3 golden chips on both sides, for example 50 to 47, and no green
        // chips. The jackpot label then shows the answer's current_jp.
        Assert.Equal(47, run.Server.Slots.goldenChips[user]);
        Assert.Equal(47, Slots.goldenChips);
        Assert.Equal(green, Player.greenChips);
        Assert.Equal(((int)answers.Last()["current_jp"].n).ToString(), TextAt(SlotsPath + "/Jackpot Info/Jackpot Amount Label"));

        // With 1 golden chip the server refuses with a reason and the popup shows. The client
        // balance stays 1 and the machine is ready again.
        run.Server.Slots.goldenChips[user] = 1;
        Do(run, Spin);
        Do(run, "wait 6");
        Assert.Equal("You haven't golden chips", answers.Last()["reason"].str);
        Assert.True(At(SlotsPath + "/NotEnoughGoldenChipsPopup").activeSelf);
        Assert.Equal(1, Slots.goldenChips);
        Assert.True(Slots.isSpinDone);
    }

    [Fact]
    public void CardLinesPayOnlyRaritiesThePlayersCityGives()
    {
        using var run = Veteran();
        var answers = Answers("spinRoll5");
        run.Server.SlotRandom = new System.Random(84); // the first golden spin has four unique cards in a row
        // Gives the single user enough golden chips for a max-bet golden spin, and the daily
        // double is marked used so the payout is single.
        run.Server.Slots.goldenChips[run.Server.Users.Keys.Single()] = 100;
        Context.Network.GetGoldenChips();
        Do(run, Machine + "Switch Type\"");
        Do(run, Machine + "Max Bet Btn\"");
        Player.lastDoubleSlotsRewardTimestamp = Context.Time;
        int epics = Held("card_epic");
        Do(run, Spin);
        Do(run, "wait 8");
        Assert.Equal(1, Player.currentCity);
        // The winning line whose symbolid is 6 must pay card_epic while the player is in city 1,
        // and the epic count must rise by exactly Won.
        Assert.Equal("card_epic", answers.Last()["wins"].list.Single(w => (int)w["symbolid"].n == 6)["won"].keys[0]);
        Assert.Equal(epics + Won(answers.Last(), "card_epic"), Held("card_epic"));
    }

    [Fact]
    public void LinesAndBetAreKeptAcrossStarts()
    {
        using var first = Veteran();
        // From the defaults, two Lines Plus and one Bet Plus give 5 lines and bet 20, so the total
        // after a restart reads 100 (5 × 20). Max bet followed by one step down on each gives 8
        // lines and 50, stored in prefs as 8 and 2.
        Do(first, Machine + "Lines Btn Plus\"");
        Do(first, Machine + "Lines Btn Plus\"");
        Do(first, Machine + "Bet Btn Plus\"");
        using var run = new GameRun(first.DataDir);
        Assert.Equal(("5", "20", "100"), (TextAt(SlotsPath + "/Lines Indicator/Number"), TextAt(SlotsPath + "/Bet Indicator/Number"), TextAt(SlotsPath + "/TotalBet")));
        Do(run, Machine + "Max Bet Btn\"");
        Do(run, Machine + "Bet Btn Minus\"");
        Do(run, Machine + "Lines Btn Minus\"");
        Assert.Equal(("8", "50"), (TextAt(SlotsPath + "/Lines Indicator/Number"), TextAt(SlotsPath + "/Bet Indicator/Number")));
        Assert.Equal((8, 2), (PlayerPrefs.GetInt("slots_num_lines"), PlayerPrefs.GetInt("slots_num_bets")));
    }

    [Fact]
    public void DailyDoubleRewardDoublesTheWinOnceADay()
    {
        using var run = Veteran();
        var answers = Answers("spinRoll5");
        run.Server.SlotRandom = new System.Random(1);
        Do(run, Machine + "Max Bet Btn\"");
        Assert.True(Slots.IsDoubleRewardAvailable());
        // doubled: true leaves the daily double unused, and the key gchips waits for a golden
        // chips win so the server's balance can be checked too.
        var (answer, before) = SpinUntilWon(run, answers, doubled: true, key: "gchips");
        Do(run, "wait 8");
        foreach (var key in before.Keys) Assert.Equal(before[key] + 2 * Won(answer, key), Held(key));
        // The server credits the golden chips doubled too: its balance, asked again, keeps them.
        Context.Network.GetGoldenChips();
        run.Session.Settle();
        Assert.Equal(before["gchips"] + 2 * Won(answer, "gchips"), Slots.goldenChips);
        // The double is marked used at the time of the spin, which is 8 to 10 seconds before now
        // after the waits, and it is not available again.
        Assert.InRange(Context.Time - Player.lastDoubleSlotsRewardTimestamp, 8, 10);
        Assert.False(Slots.IsDoubleRewardAvailable());
    }

    // Swallows the spins, as a server that does not answer, or refuses them for Reason.
    class Mute : ISocketServer
    {
        /// <summary>
        /// The wrapped server, which gets every event except spinRoll5.
        /// </summary>
        public ISocketServer Server;
        /// <summary>
        /// When null, spins go unanswered; otherwise this is the text of a reject answer.
        /// </summary>
        public string Reason;
        public void OnEmit(SocketIOComponent socket, string ev, JSONObject data)
        {
            // A refusal is delivered straight back on the socket as a spinRoll5 answer with reason
            // and reject set.
            if (ev != "spinRoll5") Server.OnEmit(socket, ev, data);
            else if (Reason != null) socket.Deliver(ev, JSONObject.Create("{\"reason\":\"" + Reason + "\",\"reject\":1}"));
        }
    }

    [Fact]
    public void UnansweredSpinRefundsItsCostAfterTheTimeout()
    {
        using var run = Veteran();
        int green = Player.greenChips;
        // Installs the wrapper so the spin goes unanswered. The default bet's 30 chips leave on
        // the click and return once the timeout popup has shown within 8 s.
        SocketIOComponent.server = new Mute { Server = run.Server };
        Do(run, Spin);
        Assert.Equal(green - 30, Player.greenChips);
        Do(run, "wait 8");
        Assert.True(At(SlotsPath + "/TimeoutPopup").activeSelf);
        Assert.Equal(green, Player.greenChips);
        Assert.True(Slots.isSpinDone);
    }

    [Fact]
    public void RefusedSpinRefundsItsCost()
    {
        using var run = Veteran();
        int green = Player.greenChips;
        // This time the spin is refused with a reason, which shows the rejection popup and returns
        // the chips.
        SocketIOComponent.server = new Mute { Server = run.Server, Reason = "Invalid bet" };
        Do(run, Spin);
        Do(run, "wait 6");
        Assert.True(At(SlotsPath + "/SpinRejectionPopup").activeSelf);
        Assert.Equal(green, Player.greenChips);
        Assert.True(Slots.isSpinDone);
    }

    [Fact]
    public void SpinningDuringTheWinAnimationRushesItAndSpinsAgain()
    {
        using var run = Veteran();
        var answers = Answers("spinRoll5");
        run.Server.SlotRandom = new System.Random(3);
        Do(run, Machine + "Max Bet Btn\"");
        // minWins 2 waits for an answer with at least two winning lines before the rush is tried.
        var (answer, before) = SpinUntilWon(run, answers, minWins: 2);
        bool started = false;
        // Polls in tenths of a second until the reward animation starts, then spins again. All
        // pending rewards must be credited at once, the rush summary must show, and exactly one
        // more spin must reach the server.
        Slots.GetComponent<SlotsWinAnimation>().OnStartRewardAnimation += r => started = true;
        while (!started) Do(run, "wait 0.1");
        int spins = answers.Count;
        Do(run, Spin);
        foreach (var key in before.Keys) Assert.Equal(before[key] + Won(answer, key), Held(key));
        Assert.True(At(SlotsPath + "/RushSummary").activeSelf);
        Assert.Equal(spins + 1, answers.Count);
    }

    [Fact]
    public void J23_FreeGreenChipsOncePerIntervalDoubledAfterAVideo()
    {
        using var run = Veteran();
        const string Popup = "Canvas/Popups/FreeGreenChipsPopup";
        int green = Player.greenChips;
        // The menu's entry video first, then the one that doubles.
        Do(run, "wait 4");
        Do(run, "click " + Popup + "/Double");
        Do(run, "wait 4");
        // After the doubling video the amount reads 200 and the Double button is gone. Claiming
        // adds 200, and the server stores the same collection timestamp.
        Assert.Equal("200", TextAt(Popup + "/Amount"));
        Assert.Null(At(Popup + "/Double"));
        Do(run, "click " + Popup + "/ClaimButton");
        Assert.Equal(green + 200, Player.greenChips);
        Assert.Equal(Player.lastFreeGreenChipsCollection, (int)run.Server.Users.Values.Single().state["lastFreeGreenChipsCollection"]);
        // Taking the chips again inside the interval changes nothing.
        Do(run, "call Canvas/MainMenu/ScrollView/Content/SlotsBG FreeGreenChipsTracker.TakeFreeGreenChips false");
        Assert.Equal(green + 200, Player.greenChips);
        int next = At("Canvas/MainMenu/ScrollView/Content/SlotsBG").GetComponent<FreeGreenChipsTracker>().GetTimeUntilNextFreeGreenChips();
        // Moving server time forward by the reported wait makes the next claim available, and that
        // claim adds 100, undoubled.
        Context.SetServerTime(Context.Time + next);
        Do(run, "wait 1");
        Do(run, "click " + Popup + "/ClaimButton");
        Assert.Equal(green + 300, Player.greenChips);
    }

    [Fact]
    public void J25_SafeStartsUnlockingOpensNowForChipsAndRevealsItsLoot()
    {
        using var run = Veteran();
        // The received safe shows in slot 0, and a click on it starts its unlock.
        var safe = Player.safeController.ReceiveRandomSafe(1);
        var item = At(SafesPath).GetComponent<SafeItem>();
        Assert.Same(safe, item.safe);
        Do(run, "click " + SafesPath);
        Assert.Equal(Safe.Status.Unlocking, safe.status);
        // After 60 s the slot's UnlockTime text must equal the formatted remaining time.
        Context.SetServerTime(Context.Time + 60);
        Do(run, "wait 1");
        Assert.Equal(SafeUtils.GetPrettyTime(safe.GetRemainingUnlockTime()), item.safeProgress.transform.FindDeepChild("UnlockTime").GetComponent<Text>().text);

        // Opening now costs GetChipsUnlockCost chips and marks the safe Unlocked. The next tap
        // opens it, empties the controller and the slot, and credits cash within the min–max for
        // its type and city along with new cards.
        int chips = Player.chips, cost = safe.GetChipsUnlockCost();
        Do(run, "click " + SafesPath);
        Do(run, "click Canvas/Popups/SafePopup/UnlockButton");
        Assert.Equal((Safe.Status.Unlocked, chips - cost), (safe.status, Player.chips));

        int cash = Player.cash, cards = Player.cards.Values.Sum(c => c.count);
        Do(run, "click " + SafesPath);
        Assert.Empty(Player.safeController.safes);
        Assert.Null(item.safe);
        var gold = SafeUtils.GetMinMaxGoldInSafe(safe.type, safe.city);
        Assert.InRange(Player.cash - cash, gold.Key, gold.Value);
        Assert.True(Player.cards.Values.Sum(c => c.count) > cards);
        // One of the dealt cards must show the cash that was gained.
        Assert.Contains(TapThroughLoot(run), c => c.GetValue() == Player.cash - cash);
    }

    // Taps the loot window: the safe opens and deals its cards; a tap reveals the next card, the next puts it in the
    // revealed row; the tap after the last closes the window. Returns the cards dealt.
    static SafeOpeningCard[] TapThroughLoot(GameRun run)
    {
        Assert.Equal(WindowType.SafeOpenWindow, WindowController.main.currentWindow);
        Do(run, "click " + LootPath);
        Assert.Equal("Tap to reveal cards", TextAt(LootPath + "/TapText"));
        var deck = At(LootPath).GetComponentsInChildren<SafeOpeningCard>();
        // Two taps per card: after the i-th pair, i cards are dismissed and i sit in the revealed
        // row.
        for (int i = 1; i <= deck.Length; i++)
        {
            Do(run, "click " + LootPath);
            Do(run, "click " + LootPath);
            Assert.Equal((i, i), (deck.Count(c => c.IsDismissed()), At(LootPath + "/RevealedCardList").transform.childCount));
        }
        Assert.Equal("Tap to close", TextAt(LootPath + "/TapText"));
        Do(run, "click " + LootPath);
        Assert.Equal(WindowType.Main, WindowController.main.currentWindow);
        return deck;
    }

    [Fact]
    public void SafeUnlocksByTimeOneAtATime()
    {
        using var run = Veteran();
        // A fixed hour, so the unlock time never crosses the day's reset.
        Context.SetServerTime(Context.Time / 86400 * 86400 + 3600);
        // Two safes are received. Clicking the second while the first unlocks leaves it Locked and
        // opens its popup instead.
        var first = Player.safeController.ReceiveRandomSafe(1);
        var second = Player.safeController.ReceiveRandomSafe(1);
        Do(run, "click " + SafesPath);
        Do(run, "click " + BattlePath + "/SafePanel/SafeItem(Clone)1");
        Assert.Equal((Safe.Status.Unlocking, Safe.Status.Locked), (first.status, second.status));
        Assert.Equal(PopupType.SafePopup, PopupController.main.currentPopup);
        Do(run, "click Canvas/Popups/SafePopup/CloseButton");
        Do(run, "click " + SafesPath);
        // While the first safe unlocks, its popup has no OpenNowButton. After first.unlockTime it
        // is Unlocked, the slot reads Open, and OpenNowButton opens the loot window, leaving one
        // safe.
        Assert.Null(At("Canvas/Popups/SafePopup/OpenNowButton"));
        Context.SetServerTime(Context.Time + first.unlockTime);
        Do(run, "wait 1");
        Assert.Equal(Safe.Status.Unlocked, first.status);
        Assert.Equal("Open", TextAt(SafesPath + "/Open"));
        Do(run, "click Canvas/Popups/SafePopup/OpenNowButton");
        Assert.Equal((WindowType.SafeOpenWindow, 1), (WindowController.main.currentWindow, Player.safeController.safes.Count));
    }

    [Fact]
    public void SpeedUpVideoTakesTheConfiguredTimeOffTheUnlockingSafe()
    {
        using var run = Veteran();
        var safe = Player.safeController.ReceiveRandomSafe(1);
        // The menu's entry video first.
        Do(run, "wait 4");
        Do(run, "click " + SafesPath);
        int start = safe.startTime;
        Do(run, "click " + BattlePath + "/TapJoySpeedUpButton");
        Do(run, "wait 4");
        // The safe's startTime must move back by exactly tapjoy_safe_speedup_amount.
        Assert.Equal(start - Context.Config.GetCustomInt("tapjoy_safe_speedup_amount"), safe.startTime);
    }

    [Fact]
    public void MenuStartsAgainWithASafeUnlocking()
    {
        using var run = Veteran();
        Player.safeController.ReceiveRandomSafe(1);
        Do(run, "wait 4");
        Do(run, "click " + SafesPath);
        Player.SaveState();
        run.Session.Settle();
        // Console output is captured through a training match and its game-over continue, and it
        // is restored in finally even if a step fails. Any Exception text fails the test, and the
        // speed-up button must be active again in the menu.
        var log = new System.IO.StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { Do(run, "click " + BattlePath + "/Arena/Training"); Do(run, "wait 150"); Do(run, "click Canvas/GameOverPanel(Clone)/ContinueButton"); }
        finally { Console.SetOut(console); }
        Assert.DoesNotContain("Exception", log.ToString());
        Assert.True(At(BattlePath + "/TapJoySpeedUpButton").activeSelf);
    }

    [Fact]
    public void J26_SkullsFillTheSkullSafeWhichOpensForChipsThenCoolsDown()
    {
        using var run = Veteran();
        const string Skull = "click " + BattlePath + "/SkullSafe";
        Player.AddSkulls(4);
        Context.ui.GetComponent<MatchRewardsVisuals>().Launch();
        Do(run, "wait 4");
        // Four skulls read 4/10 after the rewards animation, and a tap below the target only opens
        // the safe popup.
        Assert.Equal("4/10", TextAt(BattlePath + "/SkullSafeBottom/ChestSlider/SkullText"));
        Do(run, Skull);
        Assert.Equal(PopupType.SafePopup, PopupController.main.currentPopup);
        Player.AddSkulls(8);
        Context.ui.GetComponent<MatchRewardsVisuals>().Launch();
        Do(run, "wait 6");
        int chips = Player.chips;
        // With 12 skulls in all, the tap opens the safe. Skulls drop to 0, 2 to 6 chips are paid
        // and the loot window opens.
        Do(run, Skull);
        Assert.Equal(0, Player.skulls);
        Assert.InRange(Player.chips - chips, 2, 6);
        Assert.Equal(WindowType.SafeOpenWindow, WindowController.main.currentWindow);

        var skull = Player.safeController.skullSafe;
        Assert.Equal(Safe.Status.Unlocking, skull.status);
        // While the skull safe is unlocking, new skulls are not kept; six hours later it is Locked
        // again.
        Player.AddSkulls(3);
        Assert.Equal(0, Player.skulls);
        Context.SetServerTime(Context.Time + 6 * 3600);
        Do(run, "wait 1");
        Assert.Equal(Safe.Status.Locked, skull.status);
    }

    // Skulls still on their way to the skull safe don't count yet: a tap shows the safe and does not open it.
    [Fact]
    public void SkullSafeWaitsForTheSkullsStillOnTheirWay()
    {
        using var run = Veteran();
        Player.AddSkulls(4);
        Context.ui.GetComponent<MatchRewardsVisuals>().Launch();
        Do(run, "wait 4");
        Player.AddSkulls(6);
        Context.ui.GetComponent<MatchRewardsVisuals>().Launch();
        // The tap lands before the animation for the last 6 skulls has run, so only the popup
        // opens even though skulls total 10.
        Do(run, "click " + BattlePath + "/SkullSafe");
        Assert.Equal(PopupType.SafePopup, PopupController.main.currentPopup);
        Assert.Equal(10, Player.skulls);
    }

    [Fact]
    public void J27_ShopSellsSafesForChipsAndChipsOnlyWhenPaid()
    {
        using var run = Veteran();
        // Titanium price for the current city. Buying opens the safe at once, so the controller
        // stays empty and the loot window follows.
        int chips = Player.chips, price = SafeUtils.GetSafePrice(Safe.Type.Titanium, Player.currentCity);
        Do(run, "click Canvas/HudBottomLayout/ShopButton");
        // The shop button makes the shop's content visible (alpha 1) and hides the battle content
        // (alpha 0).
        Assert.Equal((1f, 0f), (At(ShopPath).GetComponentInParent<MenuContent>().GetComponent<CanvasGroup>().alpha,
            At(BattlePath).GetComponentInParent<MenuContent>().GetComponent<CanvasGroup>().alpha));
        Do(run, "click " + ShopPath + "/Safes/ShopSafeGrid/ShopSafeItem(Clone)#0");
        Do(run, "click Canvas/Popups/SafePopup/UnlockButton");
        Assert.Equal(chips - price, Player.chips);
        Assert.Empty(Player.safeController.safes);
        TapThroughLoot(run);

        const string cardItem = ShopPath + "/Cards/ShopCardGrid/ShopCardItem(Clone)#1";
        // Card item #1's offer gives one card of its id for priceValue cash.
        var offer = At(cardItem).GetComponent<ShopItem>().GetContent();
        var card = Player.cards[offer.id];
        int count = card.count, cash = Player.cash;
        Do(run, "click " + cardItem);
        Assert.Equal((count + 1, cash - (int)offer.priceValue), (card.count, Player.cash));

        chips = Player.chips;
        // Without a paid store purchase, confirming leaves chips unchanged and no iap event
        // reaches the server.
        Do(run, "click " + Chips);
        Assert.Equal(PopupType.IAP, PopupController.main.currentPopup);
        Do(run, "click Canvas/Popups/IAPConfirmationPopup/BuyButton");
        Assert.Equal(chips, Player.chips);
        Assert.DoesNotContain(run.Server.Received, r => r.ev == "iap");
    }

    // The server's config offers two chip packs, then four are enabled: each pack's item comes from its own place's prefab.
    [Fact]
    public void ChipShopBuildsEachOfferFromItsPlacesPrefab()
    {
        using var run = Veteran();
        // Reads config.json beside the test binaries, disables every Android pack after the first
        // two, and restarts the session on that config. Re-enabling all packs in the client's
        // config and refreshing must then lay out three items in the top grid and the fourth in
        // the bottom one.
        var config = JSONObject.Create(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json")));
        foreach (var pack in config["iap"]["android"].list.Skip(2)) pack["enabled"].str = "false";
        run.Session.Start(run.DataDir, false, new GameServer(config.ToString(), run.DataDir));
        foreach (var pack in Context.Config.GetInappConfig().list) pack["enabled"].str = "true";
        Context.ui.Refresh(UI.RefreshTypes.Shop);
        Do(run, "wait 1");
        string Items(string grid) => string.Join(",", At(ShopPath + "/Chips/" + grid).transform.Cast<Transform>().Select(t => t.name));
        Assert.Equal(("ShopChipItem1(Clone),ShopChipItem2(Clone),ShopChipItem3(Clone)", "ShopChipItem4(Clone)"), (Items("TopChipGrid"), Items("BottomChipGrid")));
    }

    [Fact]
    public void PaidStorePurchaseIsVerifiedByTheServerWhichAnswersUnpaid()
    {
        using var run = Veteran();
        int chips = Player.chips;
        // TestPaid makes the purchase report paid and is reset in finally. The server gets exactly
        // one iap event for chips_pack_1, and because it answers unpaid, the chips stay the same.
        UnityPurchasing.TestPaid = true;
        try
        {
            Do(run, "click " + Chips);
            Do(run, "click Canvas/Popups/IAPConfirmationPopup/BuyButton");
        }
        finally { UnityPurchasing.TestPaid = false; }
        Assert.Equal("chips_pack_1", run.Server.Received.Single(r => r.ev == "iap").data["transaction"]["product_id"].str);
        Assert.Equal(chips, Player.chips);
    }

    [Fact]
    public void J28_ChipsCardsAndSafesExchangeForGreenChips()
    {
        using var run = Veteran();
        const string Bank = SlotsPath + "/GreenChipsBank";
        var safe = Player.safeController.ReceiveRandomSafe(1);
        // Adds three copies to the first enabled card so the bank has one to exchange.
        Player.cards.Values.First(c => c.enabled).AddCards(3);
        Do(run, "click " + SlotsPath + "/MoreGreenChips");
        int green = Player.greenChips, chips = Player.chips;
        Do(run, "click " + Bank + "/TopHUD/BuyForChips");
        // Buying for chips takes 5 chips and gives 100 green chips.
        Assert.Equal((chips - 5, green + 100), (Player.chips, Player.greenChips));

        var card = At(Bank).GetComponentsInChildren<CardInfo>()[0];
        int count = card.card.count;
        green = Player.greenChips;
        // Select the card, then press the ExchangeButton on its copy in the selected container:
        // one copy goes for the bank's card rate.
        Do(run, "click " + Bank + "/Cards/ExchangeCard(Clone)");
        Do(run, "click " + Bank + "/SelectedCardContainer/ExchangeCard(Clone)(Clone)/ExchangeButton");
        Assert.Equal(count - 1, card.card.count);
        Assert.Equal(green + Slots.greenChipsBank.GetCardExchangeRate(card.card), Player.greenChips);

        green = Player.greenChips;
        // The rate is read before the exchange, because the exchange removes the safe.
        int rate = Slots.greenChipsBank.GetSafeExchangeRate(safe);
        Do(run, "click " + Bank + "/SafeExchangeButtons/SafeExchangeButton(Clone)");
        Assert.Empty(Player.safeController.safes);
        Assert.Equal(green + rate, Player.greenChips);
        Do(run, "click " + Bank + "/ReturnButton");
        Assert.False(At(SlotsPath).transform.Find("GreenChipsBank").gameObject.activeSelf);
    }
}
