/*
 * Tests the tutorial, friend invites, video currency, local reminders, achievements, consecutive
 * logins and the debug build by driving the scene's UI. Named finds an active object by name, and
 * Tap clicks its Button and then settles the session, so each step sees the previous step's
 * results. Saved reads currentFtuePart from the server's stored state, so assertions check what
 * was pushed rather than only local state. WithFacebook writes facebook.json into the data
 * directory before the game starts. Several tests set state, save and settle, then start a new
 * GameRun on the same directory to check what a later start does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Part = FtueFlow.FtuePart;

namespace Game.Tests;

// J38-J43: the tutorial, invites, video currency, notifications, achievements and logins, the debug build.
public class TutorialServicesTests
{
    static GameContext Context => Singleton<GameContext>.Instance;
    static Player Player => Context.Player;
    /// <summary>
    /// Tests set currentPart directly, then save, to jump the tutorial to a given part.
    /// </summary>
    static FtueFlow Ftue => Singleton<FtueFlow>.Instance;
    const string Invite = "click Canvas/MainMenu/HudTop/InviteFriendsButton";
    /// <summary>
    /// Returns null when no such object exists.
    /// </summary>
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    // The first active object of that name, breadth first over the scene.
    static GameObject Named(string name)
    {
        // Starts from the active roots; `r &&` uses Unity's object truth test to skip destroyed
        // roots.
        var queue = new Queue<Transform>(EngineHost.Roots().Where(r => r && r.activeInHierarchy).Select(r => r.transform));
        while (queue.Count > 0)
        {
            var t = queue.Dequeue();
            if (t.name == name) return t.gameObject;
            // Only children that are active themselves are queued, and every parent is active, so
            // each object visited is active in the hierarchy. Breadth first means a shallower
            // match wins over a deeper one with the same name.
            foreach (Transform c in t) if (c.gameObject.activeSelf) queue.Enqueue(c);
        }
        // Throws rather than returning null when no active match exists.
        throw new InvalidOperationException("no active " + name);
    }

    /// <summary>
    /// Settling after each click lets the game react before the next step runs.
    /// </summary>
    static void Tap(GameRun run, GameObject go) { go.GetComponent<Button>().onClick.Invoke(); run.Session.Settle(); }
    /// <summary>
    /// Each name is looked up only after the previous tap has settled, so a later name can refer to
    /// an object that the earlier tap just showed.
    /// </summary>
    static void Tap(GameRun run, params string[] names) { foreach (var n in names) Tap(run, Named(n)); }
    static void Do<T>(GameRun run, Action<T> action) where T : Object { action(Find<T>()); run.Session.Settle(); }
    /// <summary>
    /// The stored JSON number is cast to int and then to the tutorial part.
    /// </summary>
    static Part Saved(GameRun run) => (Part)(int)run.Server.Users.Values.Single().state["currentFtuePart"];

    /// <summary>
    /// Starts an online battle, forces the win through the match controller's debug call, then
    /// continues back to the menu, waiting between steps.
    /// </summary>
    static void WinTutorialBattle(GameRun run)
    {
        Tap(run, "Online");
        run.Do("wait 5");
        Do<MatchController>(run, mc => mc.DebugWinGame());
        run.Do("wait 8");
        Tap(run, "ContinueButton");
        run.Do("wait 5");
    }

    static GameRun WithFacebook(string account, string dir = null)
    {
        // Creates a fresh temp directory only when none is given; passing an existing one keeps
        // that run's saved data.
        dir ??= Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // Written before GameRun starts, so the account is available from start-up.
        File.WriteAllText(Path.Combine(dir, "facebook.json"), account);
        return new GameRun(dir);
    }

    [Fact]
    public void J38_TutorialPartsRunInOrderAndEachIsSaved()
    {
        using var run = new GameRun();
        run.Do("wait 4");
        // Four seconds after the start, the prompt for the first battle is showing.
        Assert.True(Named("Ftue Goto Battle1").activeSelf);
        WinTutorialBattle(run);
        // Winning the first battle saves CardUpgrade as the current part.
        Assert.Equal(Part.CardUpgrade, Saved(run));

        // Opens the first safe, clicks it again after six seconds and closes its loot popup.
        Tap(run, Named("SafePanel").transform.GetChild(0).Find("Active").gameObject);
        var safe = Named("SafePanel").transform.GetChild(0).GetComponent<SafeItem>();
        safe.OnClick();
        run.Do("wait 6");
        safe.OnClick();
        Do<SafeLootPopup>(run, p => p.ClosePopup());
        Tap(run, "CrewButton", "Ftue Received Cards");
        // Opens the card in the third battle crew slot so it can be upgraded.
        run.Do("click Canvas/MainMenu/ScrollView/Content/CrewBG/Crew/ViewPort/CrewPanel/CrewGrid/BattleCrewSlot3/UnlockedCrewCard(Clone)");
        Tap(run, "infoBtn", "UpgradeButton");
        Tap(run, Named("UnitLevelUp").transform.Find("CloseButton").gameObject);
        Tap(run, "Ftue Return");
        run.Do("type Canvas/Popups/NameChangePanel/InputField Tony");
        Tap(run, Named("NameChangePanel").transform.Find("ConfirmButton").gameObject);
        Assert.True(Named("Ftue Goto Battle2").activeSelf);
        WinTutorialBattle(run);
        // The tutorial's upgrade leaves ConnyAndHyde at level 2.
        Assert.Equal(2, Player.cards["ConnyAndHyde"].level);
        Assert.Equal(Part.Slots, Saved(run));

        Tap(run, "SlotsButton", "Spin Now Btn");
        run.Do("wait 8");
        Tap(run, "Ftue Congrats", "MoreGreenChips", "ReturnButton", "Ftue Free Casino Chips", "Ftue End");
        Assert.Equal(Part.Battle3, Saved(run));
        WinTutorialBattle(run);
        Assert.Equal(Part.Godfather, Saved(run));

        run.Do("click Canvas/HudBottomLayout/CoopButton");
        Assert.False(GameObject.Find("Ftue Goto Clan").activeSelf);
        Tap(run, "ClaimButton", "Ftue Your Goons");
        var grid = Named("GoonsGrid").transform;
        // Fills goon slot 2 by inviting the last user in the search results.
        Tap(run, grid.GetChild(2).Find("BG").gameObject);
        Tap(run, grid.GetChild(2).Find("AddNew").gameObject);
        Tap(run, Named("GoonSelectionLayout").transform.Find("Search").gameObject);
        var content = Named("SearchUserPopup").transform.Find("Content");
        Tap(run, content.GetChild(content.childCount - 1).Find("Button").gameObject);
        Tap(run, Named("ButtonPanel").transform.Find("Invite").gameObject);
        Tap(run, "Ftue Goon Kick Intro");
        // Kicks the goon in the first slot of the grid.
        Tap(run, grid.GetChild(0).Find("BG").gameObject);
        Tap(run, Named("LeaveButtonsPanel").transform.Find("Kick").gameObject);
        Tap(run, "ButtonMyGF", "Ftue Your Godfather", "Ftue Kick Godfather Intro", "GodfatherFrame");
        Tap(run, Named("LeaveButtonsPanel").transform.Find("LeaveGang").gameObject);
        Tap(run, "Ftue Goon IAP", "Ftue Godfather Outro", "Ftue The End");
        // Finishing the last part also unlocks deathmatch.
        Assert.Equal(Part.Finished, Saved(run));
        Assert.True(Player.deathmatchUnlocked);

        // A later kick on a goon's profile leaves the tutorial's steps finished.
        Tap(run, "ButtonMyGoons");
        Tap(run, grid.GetChild(0).Find("BG").gameObject);
        Tap(run, Named("LeaveButtonsPanel").transform.Find("Kick").gameObject);
        Assert.False(GameObject.Find("Ftue Switch Godfather Tab").activeSelf);
    }

    [Fact]
    public void J38_HoldingSkipFiveSecondsFinishesTheTutorial()
    {
        using var run = new GameRun();
        // One hold is shorter than five seconds and one is longer; only after the 2-second hold
        // does the FtueIntro remain.
        foreach (string held in new[] { "2", "6" })
        {
            run.Do("call FtueCanvas/SkipButton PressureButton.OnPointerDown 0,0");
            run.Do("wait " + held);
            run.Do("call FtueCanvas/SkipButton PressureButton.OnPointerUp 0,0");
            Assert.Equal(held == "2", Find<FtueIntro>() != null);
        }
        // Skipping saves the tutorial as Finished and leaves no tutorial controller in the scene.
        Assert.Equal(Part.Finished, Saved(run));
        Assert.Null(Find<FtueController>());
    }

    [Fact]
    public void TutorialStartResumesThePartWhereThePlayerStands()
    {
        using var run = new GameRun();
        // Saved and settled so the server holds this part; a new GameRun on the same directory
        // then restarts from it.
        Ftue.currentPart = Part.Godfather;
        Player.SaveState();
        run.Session.Settle();
        new GameRun(run.DataDir);
        // A start at the Godfather part resumes with an FtueGodfather controller, while a start at
        // Battle3 creates none.
        Assert.IsType<FtueGodfather>(Find<FtueController>());
        Ftue.currentPart = Part.Battle3;
        Player.SaveState();
        run.Session.Settle();
        new GameRun(run.DataDir);
        Assert.Null(Find<FtueController>());
    }

    [Fact]
    public void J39_InvitedFriendsPayChipsAndTheirInstallPaysOnNextStart()
    {
        // A Facebook account with two friends, neither of them marked installed.
        const string account = "{\"id\":\"fb1\",\"name\":\"Ann\",\"friends\":[{\"id\":\"fb2\"},{\"id\":\"fb3\"}]}";
        using var run = WithFacebook(account);
        int chips = Player.chips;
        // The invite logs into Facebook and pays 2 chips per invited friend: 4 for the two here.
        run.Do(Invite);
        Assert.True(Context.FB.isLoggedIn);
        Assert.Equal(chips + 4, Player.chips);
        Assert.Contains(run.Server.Received, r => r.ev == "connectSocnet" && r.data["uid"].str == "fb1");
        Player.SaveState();
        run.Session.Settle();

        // On the next start fb2 is marked installed. That pays 10 chips with a reward popup,
        // clears fb2's pending invite and leaves fb3 pending.
        using var again = WithFacebook(account.Replace("\"fb2\"", "\"fb2\",\"installed\":true"), run.DataDir);
        Assert.Equal(chips + 4 + 10, Player.chips);
        Assert.Contains("10 chips", PopupController.main.GetFirstPopup(PopupType.FriendInviteReward).GetComponentInChildren<Text>().text);
        Assert.False(Player.IsPendingFriendInvite("fb2"));
        Assert.True(Player.IsPendingFriendInvite("fb3"));
    }

    [Fact]
    public void InvitesNeedAFacebookLoginAndPayOnlyNewFriends()
    {
        using var run = new GameRun();
        int chips = Player.chips;
        // With no facebook.json the invite does not log in and opens no popup.
        run.Do(Invite);
        Assert.False(Context.FB.isLoggedIn);
        Assert.Equal(PopupType.Default, PopupController.main.currentPopup);
        // Writing the file mid-run is enough: the next invite reads it and logs in.
        File.WriteAllText(Path.Combine(run.DataDir, "facebook.json"), "{\"id\":\"fb1\",\"name\":\"Ann\",\"friends\":[{\"id\":\"fb2\"}]}");
        run.Do(Invite);
        run.Do(Invite);
        // One friend pays 2 chips on the first invite; the second invite pays nothing and its
        // popup says "0 chips".
        Assert.Equal(chips + 2, Player.chips);
        Assert.Contains("0 chips", PopupController.main.GetFirstPopup(PopupType.FriendInviteReward).GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void J40_CurrencyPlacementsVideoIsCreditedByTheServerWithAPopup()
    {
        using var run = new GameRun();
        Ftue.currentPart = Part.Finished;
        string id = run.Server.Users.Keys.Single();
        int chips = Player.chips;
        run.Do("click Canvas/HudBottomLayout/ShopButton");
        run.Do("wait 5");
        // Opening the shop collects 20 chips that the server was holding. The held amount drops to
        // zero, the server's state shows the new total, and a popup shows the amount.
        Assert.Equal(chips + 20, Player.chips);
        Assert.Equal(0, run.Server.TapjoyCurrencyHeld(id, "chips"));
        Assert.Equal(PopupType.TapjoyCurrencyReward, PopupController.main.currentPopup);
        Assert.Equal("20", Named("AmountText").GetComponent<Text>().text);
        Assert.Equal(chips + 20, (int)run.Server.Users[id].state["chips"]);
        run.Do("click Canvas/Popups/TapjoyCurrencyRewardPopup/ClaimButton");
        Assert.NotEqual(PopupType.TapjoyCurrencyReward, PopupController.main.currentPopup);
    }

    [Fact]
    public void BattlePageAsksForVideoCurrencyAtMostOnceAMinute()
    {
        using var run = new GameRun();
        const string ToPage = "click Canvas/HudBottomLayout/";
        // The baseline includes the requests already made at start-up.
        int asked = run.Server.Received.Count(r => r.ev == "getTapjoyCurrency");
        run.Do(ToPage + "SlotsButton");
        run.Do(ToPage + "BattleButton");
        // Leaving the battle page and coming back within a minute asks the server nothing new;
        // after 61 seconds the same trip asks once.
        Assert.Equal(asked, run.Server.Received.Count(r => r.ev == "getTapjoyCurrency"));
        run.Do("wait 61");
        run.Do(ToPage + "SlotsButton");
        run.Do(ToPage + "BattleButton");
        Assert.Equal(asked + 1, run.Server.Received.Count(r => r.ev == "getTapjoyCurrency"));
    }

    [Fact]
    public void J41_PushTokenIsRegisteredAndExitSchedulesReminders()
    {
        using var run = new GameRun();
        // The push token is "fcm-" followed by the device identifier, stored under the single
        // user.
        Assert.Equal("fcm-" + SystemInfo.deviceUniqueIdentifier, run.Server.PushTokens[run.Server.Users.Keys.Single()]);
        run.Do("key Escape");
        // Seconds to the next UTC day boundary of server time; at 23:00 that is 86400 - 82800 =
        // 3600.
        long untilReset = 86400 - Context.Time % 86400;
        run.Do("click Canvas/Popups/ExitPopup/ConfirmButton");
        var scheduled = AndroidLocalNotification.Scheduled;
        // Reminders are scheduled with ids 4, 1, 2: the first at the day boundary, the others
        // after one day and one week.
        Assert.Equal(new[] { 4, 1, 2 }, scheduled.Select(n => n.id));
        Assert.Equal(untilReset, scheduled[0].delay);
        Assert.Equal(new long[] { 86400, 604800 }, scheduled.Skip(1).Select(n => n.delay));
        // Confirming exit ends the session.
        Assert.True(run.Session.Done);
    }

    [Fact]
    public void RemindersTellOfTheSafeBeingUnlocked()
    {
        using var run = new GameRun();
        var safes = Player.safeController;
        safes.StartUnlockSafe(safes.ReceiveRandomSafe(1));
        Singleton<NotificationCenter>.Instance.ScheduleNotifications();
        // Scheduling twice still leaves one safe reminder and four reminders in all, so a second
        // scheduling replaces the earlier entries rather than adding to them.
        Singleton<NotificationCenter>.Instance.ScheduleNotifications();
        var reminder = Assert.Single(AndroidLocalNotification.Scheduled, n => n.id == (int)NotificationCenter.LNTypes.Safe);
        // The safe reminder fires when the safe being unlocked finishes.
        Assert.Equal(safes.GetSafeBeingUnlocked().GetRemainingUnlockTime(), reminder.delay);
        Assert.Equal(4, AndroidLocalNotification.Scheduled.Count);
    }

    // With the free chips' reset shifted two hours, at 23:00 the next reset is 22:00 the next day.
    [Fact]
    public void ChipsReminderComesAtTheNextFreeChipsReset()
    {
        using var run = new GameRun();
        var config = JSONObject.Create(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json")));
        config["custom"]["slots_free_reset_offset"]["value"].str = "2";
        Context.Config.Set(config);
        // Dividing and multiplying by 86400 floors the time to midnight UTC, so this sets the time
        // to 23:00 of the current day.
        Context.SetServerTime(Context.Time / 86400 * 86400 + 23 * 3600);
        Singleton<NotificationCenter>.Instance.ScheduleNotifications();
        var reminder = Assert.Single(AndroidLocalNotification.Scheduled, n => n.id == (int)NotificationCenter.LNTypes.Chips);
        // From 23:00 to 22:00 the next day is 23 hours, 82800 seconds.
        Assert.Equal(23 * 3600, reminder.delay);
    }

    [Fact]
    public void J42_AchievementTierIsRewardedOnceAtTheNextLogin()
    {
        using var run = new GameRun();
        var card = Player.cards["ConnyAndHyde"];
        // A count of 100 gives enough copies for two upgrades.
        card.count = 100;
        card.Upgrade();
        card.Upgrade();
        int chips = Player.chips;
        Player.SaveState();
        run.Session.Settle();
        var again = new GameRun(run.DataDir);
        // The next start pays tier 0 once (5 chips), and tier 1 stays unpaid.
        Assert.Equal(chips + 5, Player.chips);
        Assert.True(Player.IsAchievementRewarded("card_upgrade_0"));
        Assert.False(Player.IsAchievementRewarded("card_upgrade_1"));
        Player.SaveState();
        again.Session.Settle();
        new GameRun(run.DataDir);
        // A third start pays the same tier nothing more.
        Assert.Equal(chips + 5, Player.chips);
    }

    [Fact]
    public void ConsecutiveLoginsPayMoreEachDayInARowAndRestartAfterABreak()
    {
        using var run = new GameRun();
        Ftue.CompletePart(Part.Finished);
        int chips = Player.chips;
        // Each pair gives the days the server time moves forward and the chips expected. The same
        // day pays 5, the next day 10, and a two-day jump breaks the run, so the pay drops back to
        // 5.
        foreach (var (days, reward) in new[] { (0, 5), (1, 10), (2, 5) })
        {
            Context.SetServerTime(Context.Time + days * 86400);
            run.Session.Settle();
            Assert.Equal(PopupType.ConsecutiveLogins, PopupController.main.currentPopup);
            run.Do("click Canvas/Popups/ConsecutiveLoginsPopup/ClaimButton");
            // The running total is updated inside the assertion.
            Assert.Equal(chips += reward, Player.chips);
            // loginLastDay holds the day number of the server time.
            Assert.Equal(Context.Time / 86400, Player.loginLastDay);
        }
        // Settling again on the same day shows no further login popup.
        run.Session.Settle();
        Assert.NotEqual(PopupType.ConsecutiveLogins, PopupController.main.currentPopup);
    }

    [Fact]
    public void J43_DebugBuildHasKeysAndPanelsThatOtherBuildsLack()
    {
        var session = new HostSession();
        string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        // The session is started directly with the second argument true, for the debug build.
        session.Start(dir, true);
        int safes = Player.safeController.safes.Count;
        session.Execute("key S");
        // S adds no safe until Equals has been pressed; after that, S adds one.
        Assert.Equal(safes, Player.safeController.safes.Count);
        session.Execute("key Equals");
        session.Execute("key S");
        Assert.Equal(safes + 1, Player.safeController.safes.Count);
        session.Execute("key G");
        // G shows the GodFatherTest panel with the player's own userid in MyId.
        Assert.Equal(Context.Network.GetCredentials().userid, Named("MyId").GetComponent<InputField>().text);
        string me = Context.Network.GetCredentials().userid;
        session.Execute("type Canvas/GodFatherTest/OtherId " + me);
        session.Execute("type Canvas/GodFatherTest/NotificationType GangInvite");
        session.Execute("click Canvas/GodFatherTest/PostNotification");
        var posted = session.Server.Received.Last(r => r.ev == "postNotification").data;
        // Posting from the panel sends a notification of the typed type to the typed user id.
        Assert.Equal((me, "GangInvite"), (posted["userids"][0].str, posted["type"].str));
        session.Execute("click Canvas/MenuDebugPanel/UnlockDeathmatch");
        session.Execute("type Canvas/MenuDebugPanel/SetId 4711");
        session.Execute("type Canvas/MenuDebugPanel/SetName Tony");
        session.Execute("click Canvas/MenuDebugPanel/LoginToSocial");
        // Social login from the debug panel records the typed id as "gp:4711" among the user's
        // social networks.
        Assert.Contains("gp:4711", session.Server.Users.Values.Single().socnets);
        Assert.True(Player.deathmatchUnlocked);
        // This session is not a GameRun, so its directory is deleted here.
        Directory.Delete(dir, true);

        using var run = new GameRun();
        run.Do("key Equals");
        run.Do("key S");
        // In a normal run the same keys add no safe, and neither debug panel exists.
        Assert.Empty(Player.safeController.safes);
        Assert.Null(Find<MenuDebugPanel>());
        Assert.Null(Find<GFTesting>());
    }
}
