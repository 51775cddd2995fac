/*
 * Tests the main menu on one device as a returning player, driving the UI through the host's text
 * commands on hierarchy paths and checking the on-screen text, the live Player, the
 * PopupController stack and what the GameServer received or holds. Veteran builds each test's
 * start: it finishes the tutorial, sets cash and chips, saves, then starts a new session on the
 * same folder and pops popups down to Main. The Do helper fails the test on any command output
 * other than empty or "=> ...". Count counts the server's received events to check logins and
 * state pushes. Me and AddUser read or add users on that server, so other players appear in
 * profiles and leaderboards without a second device.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Host;
using SocketIO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

// J4, J6-J10, J29-J31: account switches, menu pages, popups, profiles, leaderboards, sound, the crew and its cards.
public class MenuTests
{
    /// <summary>
    /// Paths of the bottom bar, top HUD, crew panel, the crew card clone name and the profile
    /// settings block.
    /// </summary>
    const string Bottom = "Canvas/HudBottomLayout";
    const string Hud = "Canvas/MainMenu/HudTop";
    const string Crew = "Canvas/MainMenu/ScrollView/Content/CrewBG/Crew/ViewPort/CrewPanel";
    const string Card = "/UnlockedCrewCard(Clone)";
    const string Settings = "Canvas/Popups/PlayerProfilePopup/Settings";
    /// <summary>
    /// These read the singleton on each call, so after a new GameRun they refer to the newly
    /// started device.
    /// </summary>
    static GameContext Context => Singleton<GameContext>.Instance;
    static Player Player => Context.Player;
    static PopupController Popups => PopupController.main;

    // A player past the tutorial, started again.
    static GameRun Veteran()
    {
        // The first run only prepares saved data; the tests use the second run, started on the
        // same folder.
        var first = new GameRun();
        // The tutorial is marked finished and fixed cash and chips are set before saving, so the
        // restart loads a player past the tutorial.
        Singleton<FtueFlow>.Instance.currentPart = FtueFlow.FtuePart.Finished;
        (Player.cash, Player.chips) = (5000, 500);
        Player.SaveState();
        // Settle before the restart so the saved state has reached the server.
        first.Session.Settle();
        // The restart has to use first.DataDir so that it loads the saved player.
        var run = new GameRun(first.DataDir);
        while (Popups.currentPopup != PopupType.Main) Popups.Pop();
        return run;
    }

    static GameObject At(string path) => HostSession.Resolve(path);
    static void Do(GameRun run, string command)
    {
        // Output that is neither empty nor starting with "=> " is taken as a failed command and
        // becomes the failure message.
        string output = run.Do(command);
        Assert.True(output == "" || output.StartsWith("=> "), output);
    }
    static string TextAt(string path) => At(path).GetComponent<Text>().text;
    /// <summary>
    /// Counts the events of one name the server has received so far; tests compare counts before
    /// and after an action.
    /// </summary>
    static int Count(GameRun run, string ev) => run.Server.Received.Count(r => r.ev == ev);
    /// <summary>
    /// Finds the server record of the user this device is logged in as.
    /// </summary>
    static GameServer.User Me(GameRun run) => run.Server.Users[Context.Network.GetCredentials().userid];

    // Another user the server holds, with a copy of this player's saved state.
    static GameServer.User AddUser(GameRun run, string id, string name, int rep = 0, int wins = 0)
    {
        // The new user copies this player's state, so its cards and decks are valid; secret and
        // code are derived from the id.
        var u = new GameServer.User { userid = id, secret = id + "-secret", code = id.ToUpperInvariant(), state = (JsonObject)Me(run).state.DeepClone() };
        u.state["name"] = name;
        u.state["reputation"] = rep;
        u.state["wins"] = wins;
        // Level is fixed at 3, which the relogin text in J4 shows.
        u.state["level"] = 3;
        // Rebuilds the object from its JSON text so every node in it comes from parsing, not from
        // the values assigned above.
        u.state = JsonNode.Parse(u.state.ToJsonString()).AsObject();
        run.Server.Users[id] = u;
        return u;
    }

    /// <summary>
    /// Reads the named text of each row in a popup's list, in display order.
    /// </summary>
    static string[] Rows(string popup, string text) =>
        At(popup + "/ScrollList/Content").transform.Cast<Transform>().Select(t => t.FindDeepChild(text).GetComponent<Text>().text).ToArray();

    [Fact]
    public void J4_SocialAccountOfAnotherUserSwitchesToIt()
    {
        using var run = Veteran();
        // Zed owns the Google Play id "gp:4242", so a social login with that id belongs to another
        // account.
        AddUser(run, "zed", "Zed").socnets.Add("gp:4242");
        Context.Network.HandleSocialLogin("4242", "Zed", Network.SocialNetwork.GP);
        run.Session.Settle();
        // The relogin popup names the other account and its level, 3 from AddUser.
        Assert.Contains("load Zed's progress with level 3", TextAt("EntryCanvas/ReloginPopup/DescriptionText"));
        // Accepting twice, once in the popup and once in the confirmation, then waiting switches
        // the device to Zed's account.
        Do(run, "click EntryCanvas/ReloginPopup/AcceptButton");
        Do(run, "click EntryCanvas/ReloginConfirmation/AcceptButton");
        Do(run, "wait 2");
        Assert.Equal("zed", Context.Network.GetCredentials().userid);
        Assert.Equal("Zed", Player.name);
    }

    [Fact]
    public void DecliningTheReloginKeepsTheAccountAndAFreeSocialIdIsLinked()
    {
        using var run = Veteran();
        string me = Me(run).userid;
        AddUser(run, "zed", "Zed").socnets.Add("gp:4242");
        Context.Network.HandleSocialLogin("4242", "Zed", Network.SocialNetwork.GP);
        run.Session.Settle();
        // Accepting, cancelling the confirmation, then cancelling the popup leaves the account
        // unchanged and closes the popup.
        Do(run, "click EntryCanvas/ReloginPopup/AcceptButton");
        Do(run, "click EntryCanvas/ReloginConfirmation/CancelButton");
        Do(run, "click EntryCanvas/ReloginPopup/CancelButton");
        Assert.Null(At("EntryCanvas/ReloginPopup"));
        Assert.Equal(me, Context.Network.GetCredentials().userid);

        // A Facebook id that no user owns is linked to this account as "fb:777", with no relogin
        // popup.
        Context.Network.HandleSocialLogin("777", "Me", Network.SocialNetwork.FB);
        run.Session.Settle();
        Assert.Contains("fb:777", Me(run).socnets);
        Assert.Null(At("EntryCanvas/ReloginPopup"));
    }

    [Fact]
    public void LoginOnAnotherDeviceLogsThisOneOutUntilRelogin()
    {
        using var run = Veteran();
        int logins = Count(run, "login");
        // A second socket on a new object logs in with this device's own credentials, acting as
        // another phone.
        var other = new GameObject("OtherPhone").AddComponent<SocketIOComponent>();
        other.Connect();
        var login = new JSONObject();
        login.AddField("userid", Context.Network.GetCredentials().userid);
        login.AddField("secret", Context.Network.GetCredentials().secret);
        other.Emit("login", login);
        Do(run, "wait 3");
        // The second login logs this device out; the server saw a disconnect and exactly one more
        // login.
        Assert.True(Context.loggedOut);
        Assert.Contains("disconnect", run.Server.Received.Select(r => r.ev));
        Assert.Equal(logins + 1, Count(run, "login"));
        // The relogin button logs in again, for a second extra login, and leaves the player
        // initialized.
        Do(run, "click EntryCanvas/ForceReloginPopup/Button");
        Do(run, "wait 2");
        Assert.Equal(logins + 2, Count(run, "login"));
        Assert.False(Context.loggedOut);
        Assert.True(Player.IsInitialized());
    }

    [Fact]
    public void DroppedConnectionRestartsAndForceUpdateGoesToTheStore()
    {
        using var run = Veteran();
        int logins = Count(run, "login");
        // After the socket is closed, waiting lets the game reconnect and log in by itself once.
        Context.Network.socket.Close();
        Do(run, "wait 3");
        Assert.Equal(logins + 1, Count(run, "login"));
        Assert.True(Player.IsInitialized());

        // The force-update popup is shown directly; its button opens the store through OpenURL,
        // which shows up as console output.
        var popup = Context.Startup.ShowEntryPopup("ForceUpdatePopup");
        var log = new StringWriter();
        var console = Console.Out;
        // Console output is redirected so the OpenURL line can be checked, and restored in finally
        // even when the click fails.
        Console.SetOut(log);
        try { Do(run, "click EntryCanvas/ForceUpdatePopup/Button"); }
        finally { Console.SetOut(console); }
        Assert.Contains("OpenURL: ", log.ToString());
        // The popup stays open after the button is pressed.
        Assert.True(popup.activeSelf);
    }

    [Fact]
    public void J6_PagesBadgesAndTopHud()
    {
        using var run = Veteran();
        var buttons = Context.ui.GetMenuButtons();
        // A badge on the shop button shows "1" until the shop page is opened.
        buttons.AddNotification(MenuButtons.MenuPages.Shop);
        Assert.Equal("1", TextAt(Bottom + "/ShopButton/Notifs/Text"));
        // Marks the UI dirty so the test can expect the page switch to push state to the server.
        Context.ui.SetDirty();
        int pushes = Count(run, "pushState");
        Do(run, "click " + Bottom + "/ShopButton");
        // Opening the shop moves the scroll to page 0, expands its button, collapses Battle and
        // removes the shop badge.
        Assert.Equal(0, buttons.snap.currentPage);
        Assert.True(At(Bottom + "/ShopButton").GetComponent<Animator>().GetBool("Expand"));
        Assert.False(At(Bottom + "/BattleButton").GetComponent<Animator>().GetBool("Expand"));
        Assert.Null(At(Bottom + "/ShopButton/Notifs"));
        Assert.True(Count(run, "pushState") > pushes);

        Player.cash = 1250;
        Player.chips = 45;
        Player.AddXp(7);
        Context.ui.RefreshTopHud();
        // The wait gives the top HUD time to update before its text is read.
        Do(run, "wait 2");
        Assert.Equal(Player.cash.ToString(), TextAt(Hud + "/CashPanel/CashText"));
        Assert.Equal(Player.chips.ToString(), TextAt(Hud + "/ChipsPanel/ChipsText"));
        // The XP text has the form "current/required", here after 7 XP were added.
        Assert.Equal("7/" + Player.GetRequiredXp(), TextAt(Hud + "/XpSlider/XpText"));
        Assert.Equal(Player.level.ToString(), TextAt(Hud + "/XpIcon/LevelText"));
    }

    [Fact]
    public void J7_PopupsStackAndExitConfirmationSavesSchedulesAndQuits()
    {
        using var run = Veteran();
        var profile = Popups.Show(PopupType.Profile);
        // A popup shown on top hides the one below, and Pop shows the lower one again.
        Popups.Show(PopupType.NameChange);
        Assert.False(profile.gameObject.activeSelf);
        Popups.Pop();
        Assert.Equal(PopupType.Profile, Popups.currentPopup);
        Assert.True(profile.gameObject.activeSelf);
        Assert.Same(profile, Popups.GetFirstPopup(PopupType.Profile));
        // Escape with the profile on top leaves the profile open.
        Do(run, "key Escape");
        Assert.Equal(PopupType.Profile, Popups.currentPopup);
        Popups.Hide(PopupType.Profile);
        Assert.Equal(PopupType.Main, Popups.currentPopup);
        // Escape on the main screen opens the exit confirmation.
        Do(run, "key Escape");
        Assert.Equal(PopupType.ExitConfirmation, Popups.currentPopup);

        int pushes = Count(run, "pushState");
        // Confirming the exit pushes state exactly once and ends the session.
        Do(run, "click Canvas/Popups/ExitPopup/ConfirmButton");
        Assert.Equal(pushes + 1, Count(run, "pushState"));
        Assert.True(run.Session.Done);
    }

    [Fact]
    public void APopupShowsAgainAfterAllWereHidden()
    {
        using var run = Veteran();
        Do(run, "click " + Hud + "/PlayerProfilePanel");
        var profile = Popups.GetFirstPopup(PopupType.Profile);
        // Hides every popup through the controller; clicking the profile panel must then show the
        // profile again.
        Do(run, "call Canvas/Popups PopupController.HideAll");
        Assert.False(profile.gameObject.activeSelf);
        Do(run, "click " + Hud + "/PlayerProfilePanel");
        Assert.True(profile.gameObject.activeSelf);
        Assert.Equal(PopupType.Profile, Popups.currentPopup);
    }

    [Fact]
    public void NotEnoughCashOffersTheMissingCashForChips()
    {
        using var run = Veteran();
        // "#1" picks the second active shop card of that name.
        const string card = "Canvas/MainMenu/ScrollView/Content/ShopBG/Shop/ViewPort/Content/Cards/ShopCardGrid/ShopCardItem(Clone)#1";
        Player.cash = 0;
        Player.chips = 1000;
        // With cash at 0, the whole price of the card is missing.
        int missing = (int)At(card).GetComponent<ShopItem>().GetContent().priceValue;
        Do(run, "click " + card);
        Assert.Equal(PopupType.NotEnoughCash, Popups.currentPopup);
        // Chips are rounded up, as in a ceiling division: a missing 250 at 100 cash per chip gives
        // (250 + 99) / 100 = 3 chips.
        int perChip = Context.Config.GetCustomInt("cash_per_chip"), price = (missing + perChip - 1) / perChip;
        Assert.Equal(price.ToString(), TextAt("Canvas/Popups/NotEnoughCashPopup/ContentFitting/PrimaryText"));
        Do(run, "click Canvas/Popups/NotEnoughCashPopup/ConfirmButton");
        // Confirming buys the rounded cash, 3 × 100 = 300 in that example, and does not buy the
        // card itself.
        Assert.Equal(price * perChip, Player.cash);
        Assert.Equal(1000 - price, Player.chips);
        Assert.Equal(PopupType.Main, Popups.currentPopup);
    }

    [Fact]
    public void ResourceConfirmationBuysCashOnlyWithEnoughChips()
    {
        using var run = Veteran();
        const string pack = "Canvas/MainMenu/ScrollView/Content/ShopBG/Shop/ViewPort/Content/Cash/ShopCashGrid/ShopCashItem(Clone)";
        // With 15 chips the 10-chip pack can be bought once; the second try, with 5 chips, changes
        // nothing and the popup still returns to Main.
        Player.chips = 15;
        int cash = Player.cash, perChip = Context.Config.GetCustomInt("cash_per_chip");
        Do(run, "click " + pack);
        Assert.Equal(PopupType.ResourceConfirmation, Popups.currentPopup);
        Assert.Equal("10", TextAt("Canvas/Popups/ResourceConfirmationPopup/PrimaryText"));
        Do(run, "click Canvas/Popups/ResourceConfirmationPopup/ConfirmButton");
        // One purchase turns 10 chips into 10 × cash_per_chip cash.
        Assert.Equal((5, cash + 10 * perChip), (Player.chips, Player.cash));
        Do(run, "click " + pack);
        Do(run, "click Canvas/Popups/ResourceConfirmationPopup/ConfirmButton");
        Assert.Equal((5, cash + 10 * perChip), (Player.chips, Player.cash));
        Assert.Equal(PopupType.Main, Popups.currentPopup);
    }

    [Fact]
    public void J8_OwnAndOtherProfilesAndNameChange()
    {
        using var run = Veteran();
        const string p = "Canvas/Popups/PlayerProfilePopup";
        AddUser(run, "zed", "Zed", rep: 250, wins: 9);
        // The player's own profile has name change and settings but no invite buttons.
        Do(run, "click " + Hud + "/PlayerProfilePanel");
        Assert.Equal(Player.name, TextAt(p + "/NicknameText"));
        Assert.NotNull(At(p + "/NamChangeBtn"));
        Assert.NotNull(At(p + "/Settings/Music"));
        Assert.Null(At(p + "/ButtonPanel"));

        Do(run, "click " + Hud + "/LeaderboardBtn");
        // Tapping the leaderboard row asks the server for Zed's state with getStates, then shows
        // his name, reputation and wins.
        Do(run, "click Canvas/Popups/Leaderboards/ScrollList/Content/LeaderboardElement(Clone)");
        Assert.Contains(run.Server.Received, r => r.ev == "getStates" && r.data?["userids"]?.list?.FirstOrDefault()?.str == "zed");
        Assert.Equal(("Zed", "250", "9"), (TextAt(p + "/NicknameText"), TextAt(p + "/ReputationText"), TextAt(p + "/StatisticsGridLeft/WinsValueText")));
        // Another player's profile hides name change and settings and offers Invite.
        Assert.Null(At(p + "/NamChangeBtn"));
        Assert.Null(At(p + "/Settings"));
        Assert.NotNull(At(p + "/ButtonPanel/Invite"));
        // The player's own profile is still under the leaderboard, so three closes are needed to
        // get back to Main.
        Do(run, "click " + p + "/CloseButton");
        Do(run, "click Canvas/Popups/Leaderboards/CloseButton");
        Do(run, "click " + p + "/CloseButton");
        Assert.Equal(PopupType.Main, Popups.currentPopup);

        Do(run, "click " + Hud + "/PlayerProfilePanel");
        Do(run, "click " + p + "/NamChangeBtn");
        // A two-letter name is refused on the device itself, with no purifyPhrase request sent.
        Do(run, "type Canvas/Popups/NameChangePanel/InputField ab");
        Do(run, "click Canvas/Popups/NameChangePanel/ConfirmButton");
        Assert.Equal("Name should be at least 3 characters", TextAt("EntryCanvas/InfoPanel/FloatingText0/Default/Text"));
        Assert.Equal(0, Count(run, "purifyPhrase"));
        // A valid name updates the player, the HUD and the server's state.
        Do(run, "type Canvas/Popups/NameChangePanel/InputField Bobby");
        Do(run, "click Canvas/Popups/NameChangePanel/ConfirmButton");
        Assert.Equal(("Bobby", "Bobby"), (Player.name, TextAt(Hud + "/PlayerProfilePanel/NameText")));
        Assert.Equal("Bobby", (string)Me(run).state["name"]);
    }

    [Fact]
    public void GangButtonsFollowTheRelation()
    {
        using var run = Veteran();
        const string p = "Canvas/Popups/PlayerProfilePopup";
        AddUser(run, "zed", "Zed");
        string Shown(string id)
        {
            // Fills the profile for the given user with an empty profile JSON, so only the gang
            // relation decides which buttons show.
            Popups.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(id).SetProfile(new JSONObject());
            Popups.Show(PopupType.Profile);
            var shown = new[] { "ButtonPanel/Invite", "LeaveButtonsPanel/LeaveGang", "LeaveButtonsPanel/Kick", "LeaveButtonsPanel/SendCards" };
            // The shown buttons are reported by name, joined with commas, in the order of the
            // array.
            string result = string.Join(",", shown.Where(b => At(p + "/" + b) != null).Select(b => b.Split('/')[1]));
            Popups.Hide(PopupType.Profile);
            return result;
        }
        // A stranger can be invited, a goon can be kicked or sent cards, a gang mate can be sent
        // cards, and the godfather can be left or sent cards.
        Assert.Equal("Invite", Shown("zed"));
        Player.gf.gangIds.Add("zed");
        Assert.Equal("Kick,SendCards", Shown("zed"));
        Player.gf.gangIds.Clear();
        Player.gf.godfathersGangIds.Add("zed");
        Assert.Equal("SendCards", Shown("zed"));
        Player.gf.SetGodfatherId("zed");
        Assert.Equal("LeaveGang,SendCards", Shown("zed"));
    }

    [Fact]
    public void J9_LeaderboardsRankTheServersUsers()
    {
        using var run = Veteran();
        const string lb = "Canvas/Popups/Leaderboards", goons = "Canvas/Popups/GoonLeaderboards", squads = "Canvas/Popups/SquadLeaderboards";
        var zed = AddUser(run, "zed", "Zed", rep: 250, wins: 9);
        // A 40-cash tax sent ten days ago counts for the all-time goon ranking but not for the
        // weekly one.
        zed.state["godfather"]["sentTaxes"] = JsonNode.Parse("[{\"ts\":\"" + (Context.Time - 10 * 86400) + "\",\"cash\":40}]");
        // Kid's gfid makes Kid one of Zed's goons.
        AddUser(run, "kid", "Kid", wins: 2).gang.gfid = "zed";
        Do(run, "click " + Hud + "/LeaderboardBtn");
        // The global list is ordered by reputation, with Zed's 250 first.
        Assert.Equal(new[] { "Zed", Player.name, "Kid" }, Rows(lb, "NameText"));
        Assert.Equal("250", Rows(lb, "ReputationText")[0]);
        Assert.Equal(Player.name, TextAt(lb + "/MyLeaderboardElement/NameText"));
        // The Friends tab shows only the player.
        Do(run, "click " + lb + "/TopButtons/Friends");
        Assert.Equal(new[] { Player.name }, Rows(lb, "NameText"));

        Do(run, "call Canvas/Popups PopupController.Show GoonLeaderboards");
        Assert.Equal(new[] { "Zed", "Kid", Player.name }, Rows(goons, "NameText"));
        Assert.Equal(("9", "40"), (Rows(goons, "WinsText")[0], Rows(goons, "CashText")[0]));
        Do(run, "click " + goons + "/TopButtons/Week");
        // Switching to Week requests the goon leaderboard with type "week", and Zed's old tax
        // drops to 0.
        Assert.Equal("week", run.Server.Received.Last(r => r.ev == "getGoonLeaderboard").data["type"].str);
        Assert.Equal(("9", "0"), (Rows(goons, "WinsText")[0], Rows(goons, "CashText")[0]));

        Do(run, "call Canvas/Popups PopupController.Show SquadLeaderboards");
        Assert.Equal(new[] { "Zed", Player.name }, Rows(squads, "NameText"));
        // Squad wins add the godfather's and his goons' wins: Zed's 9 plus Kid's 2 makes 11.
        Assert.Equal("11", Rows(squads, "WinsText")[0]);
    }

    [Fact]
    public void J10_MusicPerSceneAndSettingsKept()
    {
        using var run = Veteran();
        // The menu's entry video mutes the music while it plays.
        Do(run, "wait 4");
        // The second AudioSource is the music source; it plays the MainMenu clip unmuted.
        var music = AudioManager.Instance.GetComponents<AudioSource>()[1];
        Assert.Equal(("MainMenu", true, false), (music.clip.name, music.isPlaying, music.mute));
        AudioManager.Instance.PlaySound(AudioManager.SoundClip.Stats);
        Do(run, "click " + Hud + "/PlayerProfilePanel");
        // The music toggle mutes only the music source; the listener volume stays at 1.
        Do(run, "click " + Settings + "/Music");
        Assert.True(music.mute);
        Assert.Equal(1f, AudioListener.volume);
        Do(run, "click Canvas/Popups/PlayerProfilePopup/CloseButton");
        // Starting a training battle switches the music clip to Battle.
        Do(run, "click Canvas/MainMenu/ScrollView/Content/BattleBG/Battle/Arena/Training");
        Do(run, "wait 3");
        Assert.Equal("Battle", AudioManager.Instance.GetComponents<AudioSource>()[1].clip.name);

        // A new session on the same folder keeps the music mute and leaves the sound source
        // unmuted.
        using var again = new GameRun(run.DataDir);
        var sources = AudioManager.Instance.GetComponents<AudioSource>();
        Assert.Equal((true, false), (sources[1].mute, sources[0].mute));
        Do(again, "click " + Hud + "/PlayerProfilePanel");
        Assert.False(At(Settings + "/Music").GetComponent<Toggle>().isOn);
        // Turning sounds off sets the listener volume to 0 and stores 0 under "sounds"; the
        // default of 1 would show up if nothing had been stored.
        Do(again, "click " + Settings + "/Sounds");
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("sounds", 1));
    }

    [Fact]
    public void J29_EditTheCrewPickDeckSwapSortAndSave()
    {
        using var run = Veteran();
        Do(run, "click " + Bottom + "/CrewButton");
        // The second deck button selects deck index 1 and disables its own button.
        Do(run, "click " + Crew + "/2Button");
        Assert.Equal(1, Player.activeDeck);
        Assert.Equal(new[] { true, false, true }, new[] { 1, 2, 3 }.Select(i => At(Crew + "/" + i + "Button").GetComponent<Button>().interactable));
        string added = At(Crew + "/CollectionPanel" + Card).GetComponent<CardInfo>().card.id;
        // Selecting a collection card, pressing use and tapping slot 2 puts that card into
        // decks[1, 2].
        Do(run, "click " + Crew + "/CollectionPanel" + Card);
        Do(run, "click " + Crew + "/SelectionLayout(Clone)/useBtn");
        Do(run, "click " + Crew + "/CrewGrid/BattleCrewSlot2" + Card);
        Assert.Equal(added, Player.decks[1, 2]);
        Assert.Equal(added, At(Crew + "/CrewGrid/BattleCrewSlot2" + Card).GetComponent<CardInfo>().card.id);

        // After Sort the button reads "Sort by rarity" and the collection is in ascending rarity.
        Do(run, "click " + Crew + "/SortBtn");
        Assert.Equal("Sort by rarity", TextAt(Crew + "/SortBtn/Text"));
        var rarities = At(Crew + "/CollectionPanel").transform.Cast<Transform>().Select(t => t.GetComponent<CardInfo>().card.data.rarity).ToList();
        Assert.Equal(rarities.OrderBy(r => r), rarities);

        // Leaving for the Battle page saves the deck choice and contents to the server.
        Do(run, "click " + Bottom + "/BattleButton");
        Assert.Equal(1, (int)Me(run).state["activeDeck"]);
        Assert.Equal(added, (string)Me(run).state["decks"][1][2]);
    }

    [Fact]
    public void SortingLeavesOutADisabledCard()
    {
        using var run = Veteran();
        Do(run, "click " + Bottom + "/CrewButton");
        var off = At(Crew + "/CollectionPanel" + Card).GetComponent<CardInfo>().card;
        // The card is disabled and the collection rebuilt, so the sorted list must not contain it.
        off.enabled = false;
        Do(run, "call " + Crew + " CrewPanel.ResetCollection");
        Do(run, "click " + Crew + "/SortBtn");
        var cards = At(Crew + "/CollectionPanel").transform.Cast<Transform>().Select(t => t.GetComponent<CardInfo>().card).ToList();
        Assert.DoesNotContain(off, cards);
        Assert.Equal(cards.OrderBy(c => c.data.rarity), cards);
    }

    [Fact]
    public void J30_UpgradeTakesCardsAndCashAndGivesXp()
    {
        using var run = Veteran();
        Do(run, "click " + Bottom + "/CrewButton");
        var card = At(Crew + "/CrewGrid/BattleCrewSlot0" + Card).GetComponent<CardInfo>().card;
        // Requirements for the next level; one spare card and 10 spare cash leave exactly 1 card
        // and 10 cash after upgrading.
        var next = card.GetUpgrade(card.level + 1);
        card.count = next.reqCards + 1;
        Player.cash = next.reqCash + 10;
        int level = card.level, xp = Player.xp;
        Do(run, "click " + Crew + "/CrewGrid/BattleCrewSlot0" + Card);
        Do(run, "click " + Crew + "/SelectionLayout(Clone)/infoBtn");
        Do(run, "click Canvas/Popups/UnitInfoPopup/UpgradeButton");
        Assert.Equal((level + 1, 1, 10, xp + next.xpReward), (card.level, card.count, Player.cash, Player.xp));
        Assert.Equal(PopupType.UnitLevelUp, Popups.currentPopup);
        Assert.Equal("Level " + (level + 1), TextAt("Canvas/Popups/UnitLevelUp/LevelText"));
        // The new level also reaches the server's saved state.
        Assert.Equal(level + 1, (int)Me(run).state["cards"][card.id]["level"]);
    }

    [Fact]
    public void NotEnoughCardsLeaveTheUpgradeUntappableAndExtraCardsTurnIntoCash()
    {
        using var run = Veteran();
        Do(run, "click " + Bottom + "/CrewButton");
        var card = At(Crew + "/CrewGrid/BattleCrewSlot0" + Card).GetComponent<CardInfo>().card;
        card.count = 0;
        Do(run, "click " + Crew + "/CrewGrid/BattleCrewSlot0" + Card);
        Do(run, "click " + Crew + "/SelectionLayout(Clone)/infoBtn");
        int level = card.level;
        // Uses run.Do directly because the Do helper would fail on the "not interactable" output.
        Assert.Contains("not interactable", run.Do("click Canvas/Popups/UnitInfoPopup/UpgradeButton"));
        Assert.Equal(level, card.level);

        var locked = Player.cards.Values.First(c => !c.unlocked && c.enabled);
        // Adding 5 more copies than the card can use caps the count at the maximum, unlocks the
        // card and marks it new.
        int cash = Player.cash, max = locked.GetCountToMaxUpgrade();
        locked.AddCards(max + 5);
        Assert.Equal((true, true, max), (locked.unlocked, locked.isNew, locked.count));
        // Each surplus copy becomes cash at its rarity's rate, so 5 copies at 10 each would add
        // 50.
        Assert.Equal(cash + 5 * UpgradeUtils.CardToCashConversion[locked.data.rarity], Player.cash);
        // A new card puts a red badge on the Crew button.
        Assert.NotNull(At(Bottom + "/CrewButton/NotifsRed"));
        Do(run, "wait 2");
        // Calls OnClick on the on-screen CardInfo of that card that has a controller; viewing the
        // card clears isNew and the badge.
        UnityEngine.Object.FindObjectsOfType<CardInfo>().First(i => i.card == locked && i.controller != null).OnClick();
        Assert.False(locked.isNew);
        Assert.Null(At(Bottom + "/CrewButton/NotifsRed"));
    }

    [Fact]
    public void J31_LongPressShowsEachCardsOwnStats()
    {
        using var run = Veteran();
        Do(run, "click " + Bottom + "/CrewButton");
        string[] Stats(string card)
        {
            // Pressing, waiting 0.5 s for a long press, then releasing shows the card's stats in
            // DimBG and removes DimBG again.
            Do(run, "call " + card + " PressureButton.OnPointerDown 0,0");
            Do(run, "wait 0.5");
            var stats = At(Crew + "/DimBG").transform.GetChild(0).Find("Stats");
            Assert.True(stats.gameObject.activeSelf);
            var rows = stats.Cast<Transform>().Select(r => r.GetComponent<Text>().text).ToArray();
            Do(run, "call " + card + " PressureButton.OnPointerUp 0,0");
            Do(run, "wait 0.1");
            Assert.Null(At(Crew + "/DimBG"));
            return rows;
        }
        // The Bulldozer's health and damage; the Freeze's radius and slow.
        Assert.Equal(new[] { "1500", "120" }, Stats(Crew + "/CrewGrid/BattleCrewSlot0" + Card));
        // "#1" is the second collection card, whose stats differ from those of the deck card.
        Assert.Equal(new[] { "3", "-50%" }, Stats(Crew + "/CollectionPanel" + Card + "#1"));
    }

    [Fact]
    public void LongPressDraggedOffTheCardEndsOnce()
    {
        using var run = Veteran();
        Do(run, "click " + Bottom + "/CrewButton");
        string card = Crew + "/CrewGrid/BattleCrewSlot0" + Card;
        int ends = 0;
        // Counts long-press ends, so the test can check that dragging off and then releasing ends
        // the press only once.
        At(card).GetComponent<PressureButton>().onLongPressEnd.AddListener(() => ends++);
        Do(run, "call " + card + " PressureButton.OnPointerDown 0,0");
        Do(run, "wait 0.5");
        // Dragging off the card ends the long press and closes DimBG before the pointer is
        // released.
        Do(run, "call " + card + " PressureButton.OnPointerExit 0,0");
        Assert.Null(At(Crew + "/DimBG"));
        Do(run, "call " + card + " PressureButton.OnPointerUp 0,0");
        Assert.Equal(1, ends);
    }
}
