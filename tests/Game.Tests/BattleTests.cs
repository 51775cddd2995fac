/*
 * End-to-end checks of battles, driven through GameRun. Each test opens its own run and issues
 * click, wait and call commands by scene path. It then inspects the active scene, the GameContext
 * and MatchController singletons, and the fake server's received events, search list and saved
 * matches. Veteran gives a run past the tutorial whose searches find no opponent, and WinFakeMatch
 * relies on that to reach a fake match by time-out. Drag turns a world point into the pointer data
 * that a hand card's handlers get. Spawned collects the units, buildings and spells the controller
 * reports, so card plays can be checked after the next step.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using Lockstep;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using GameResult = MatchController.GameResult;
using GameType = MatchController.GameType;
using MatchType = MatchController.MatchType;

namespace Game.Tests;

// J11, J12, J14-J18, J20: training, offline versus, fake matches, deathmatch and coop, card plays, rewards, emotes.
public class BattleTests
{
    /// <summary>
    /// Scene paths of the battle screen's mode buttons (Training, Offline, Online) and of the
    /// bottom desk whose children pick the game type; click commands join them with a child name.
    /// </summary>
    const string Arena = "Canvas/MainMenu/ScrollView/Content/BattleBG/Battle/Arena", Desk = "Canvas/MainMenu/ScrollView/Content/BattleBG/Battle/CulledPanel/BottomDesk";
    static GameContext Context => Singleton<GameContext>.Instance;
    static MatchController Mc => Context.mc;
    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Event names the fake server received, oldest first, so tests can check both that an event
    /// came and in what order.
    /// </summary>
    static string[] Events(GameRun run) => run.Server.Received.Select(r => r.ev).ToArray();
    /// <summary>
    /// If nothing is found at the path, the GetComponent call on null throws
    /// NullReferenceException, so a missing object fails the test here.
    /// </summary>
    static string Text(string path) => GameObject.Find(path).GetComponent<Text>().text;

    // A player past the tutorial, for whom no opponent is found.
    static GameRun Veteran()
    {
        var run = new GameRun();
        Singleton<FtueFlow>.Instance.currentPart = FtueFlow.FtuePart.Finished;
        // With no opponent, the Online search runs into its time-out and a fake match against AI
        // seats starts, as J14 traces event by event.
        run.Server.NoOpponents = true;
        return run;
    }

    // A finger (or the mouse: its pointer data made a frame before, no touch) drags the hand card onto the field at world
    // (x, y) and lets go, as the card's pointer handlers see it.
    static Draggable Drag(string panel, int card, float x, float y, bool mouse = false)
    {
        var cam = Camera.main;
        // World units per screen pixel for the orthographic camera: with orthographicSize 5 on a
        // 600-pixel-high screen, 2 × 5 / 600 = 1/60.
        float unit = 2f * cam.orthographicSize / Screen.height;
        // The target relative to the camera, in the camera's own axes, undoing the rotation and
        // offset that ScreenToWorldPoint adds back.
        var o = Quaternion.Inverse(cam.transform.rotation) * (new Vector3(x, y, 0f) - cam.transform.position);
        // The local offset in pixels from the screen centre, so ScreenToWorldPoint maps it back to
        // (x, y). The y is then lowered by Screen.height / 15 whole pixels, 40 on a 600-pixel
        // screen.
        var at = new PointerEventData(EventSystem.current)
            { position = new Vector2(o.x / unit + Screen.width / 2f, o.y / unit + Screen.height / 2f - Screen.height / 15) };
        if (mouse) EngineHost.Frame();
        var d = GameObject.Find("Canvas/" + panel + "/Card" + card).GetComponent<Draggable>();
        // Every handler gets the same event data, so the card is pressed, dragged and dropped at
        // one point with no travel between.
        d.OnPointerDown(at);
        d.OnBeginDrag(at);
        d.OnDrag(at);
        d.OnEndDrag(at);
        return d;
    }

    static List<MapObject> Spawned()
    {
        var list = new List<MapObject>();
        // The handlers append from this call on and are never removed, so the list grows for the
        // rest of the match; tests call this after the match starts, when Mc is that match's
        // controller.
        Mc.onUnitSpawned += u => list.Add(u);
        Mc.onBuildingSpawned += b => list.Add(b);
        Mc.onSpellSpawned += s => list.Add(s);
        return list;
    }

    // The search times out into a fake match of the type against AI seats; the player then wins it.
    static JSONObject WinFakeMatch(GameRun run, GameType type)
    {
        // The Deathmatch button is named DM; the other types use the enum's name.
        run.Do("click " + Desk + "/" + (type == GameType.Deathmatch ? "DM" : type.ToString()));
        run.Do("click " + Arena + "/Online");
        // 11 s covers the search up to its time-out; J14 sees the fake match fetched only after 5
        // + 6 s.
        run.Do("wait 11");
        Assert.Equal(MatchType.FakeOnline, Context.matchType);
        run.Do("wait 5");
        run.Do("call MatchController MatchController.DebugWinGame");
        run.Do("wait 5");
        // The saved match is looked up by the matchId of the context's current match.
        return run.Server.SavedMatches[Context.Match["matchId"].str];
    }

    [Fact]
    public void J11_TrainingAgainstTheAIEndsWithResultsAndGoesBackToTheMenu()
    {
        using var run = new GameRun();
        run.Do("click " + Arena + "/Training");
        Assert.Equal("game", Scene);
        Assert.Equal(MatchType.Training, Context.matchType);
        // Each seat starts with four different cards in hand.
        Assert.All(Mc.players, p => Assert.Equal(4, p.hand.Distinct().Count()));
        // Only seat 1 has an AI, so the player's seat 0 plays nothing during the wait.
        Assert.Equal(1, Assert.Single(Object.FindObjectsOfType<AIController>()).teamId);
        // Seat 0's crown buildings, taken before the wait so they can be checked after they fall.
        var mine = Mc.defaultBuildings.Select(b => b.GetComponent<CrownBuilding>()).Where(c => c.team == 0).ToArray();
        run.Do("wait 150");
        // The AI's cards bring the idle seat's towers and headquarters down before overtime.
        Assert.Equal(GameResult.Player1Won, Mc.GetResult());
        Assert.False(Mc.IsOvertime);
        // Each is dead and recorded as captured by seat 1.
        Assert.All(mine, c => Assert.Equal((false, 1), (c.alive, c.capturedBy)));
        Assert.Equal("Defeat!", Text("Canvas/GameOverPanel(Clone)/ResultText"));
        // No save of a training match reaches the server.
        Assert.DoesNotContain("saveMatch", Events(run));
        run.Do("click Canvas/GameOverPanel(Clone)/ContinueButton");
        Assert.Equal("menu", Scene);
        Assert.True(Context.ui);
        Assert.Equal(0, Context.Player.skulls);
    }

    [Fact]
    public void J12_OfflineVersusGivesEachSeatAHandOnOneScreen()
    {
        using var run = new GameRun();
        run.Do("click " + Arena + "/Offline");
        Assert.Equal(MatchType.Offline, Context.matchType);
        // Offline shows both seats' hand panels on one screen and adds no AI controller.
        Assert.True(GameObject.Find("Canvas/Panel_Player_2").activeSelf);
        Assert.Empty(Object.FindObjectsOfType<AIController>());
        run.Do("wait 2");
        var spawned = Spawned();
        // Seat 0 plays in the lower half at y = -6, and seat 1 plays in the upper half at y = 6
        // with its card slot 1.
        Drag("Panel_Player_1", 0, 0f, -6f);
        Drag("Panel_Player_2", 1, 2f, 6f);
        run.Do("wait 1");
        Assert.Equal(new[] { 0, 1 }, spawned.Select(m => m.team).Distinct().OrderBy(t => t));
        // With no further plays, the match still ends within 250 s with some result other than
        // None.
        run.Do("wait 250");
        Assert.NotEqual(GameResult.None, Mc.GetResult());
        Assert.True(GameObject.Find("Canvas/GameOverPanel(Clone)"));
        run.Do("click Canvas/GameOverPanel(Clone)/ContinueButton");
        Assert.Equal("menu", Scene);
        Assert.DoesNotContain("saveMatch", Events(run));
    }

    [Fact]
    public void J14_SearchTimesOutIntoAFakeMatchSavedWithoutTheAI()
    {
        using var run = Veteran();
        // The fake server holds only this run's user, whose id is checked against the search list
        // and the saved entry.
        string me = run.Server.Users.Keys.Single();
        run.Do("click Canvas/MainMenu/ScrollView/Content/BattleBG/Battle/Arena/Online");
        Assert.True(Context.ui.searchingForMatchPopup.activeSelf);
        run.Do("wait 5");
        Assert.Equal(me, run.Server.Searching.Single());
        run.Do("wait 6");
        // From the first getMatch on, the next three events are exactly leftMatch and then
        // getFakeMatch.
        Assert.Equal(new[] { "getMatch", "leftMatch", "getFakeMatch" }, Events(run).SkipWhile(e => e != "getMatch").Take(3));
        Assert.Empty(run.Server.Searching);
        Assert.Equal(MatchType.FakeOnline, Context.matchType);
        var ai = Assert.Single(Object.FindObjectsOfType<AIController>());
        // The AI takes the other of the two seats: seat 1 when the player is seat 0, and seat 0
        // when the player is seat 1.
        Assert.Equal(1 - Mc.myPlayer, ai.teamId);
        run.Do("wait 5");
        run.Do("call MatchController MatchController.DebugWinGame");
        run.Do("wait 5");
        var saved = Assert.Single(run.Server.SavedMatches.Values);
        // Only the player's own entry is saved; the AI seat is not.
        var entry = Assert.Single(saved["players"].list);
        Assert.Equal(me, entry["userid"].str);
        Assert.True(entry["winner"].b);
        // The rating saved with the match equals the player's new reputation, which is above zero
        // after the win.
        Assert.Equal((int)entry["rating"].n, Context.Player.reputation);
        Assert.True(Context.Player.reputation > 0);
        Assert.Equal((1, 1), (Context.Player.fakeMatches, Context.Player.fakeMatchWins));
        Assert.Equal("Victory!", Text("Canvas/GameOverPanel(Clone)/ResultText"));
    }

    [Fact]
    public void J15_CancelledSearchLeavesTheMatchAndStaysInTheMenu()
    {
        using var run = Veteran();
        run.Do("click Canvas/MainMenu/ScrollView/Content/BattleBG/Battle/Arena/Online");
        run.Do("click Canvas/SearchingForOpponent/CancelButton");
        // Cancelling sends leftMatch as the latest event and empties the search list.
        Assert.Equal("leftMatch", Events(run).Last());
        Assert.Empty(run.Server.Searching);
        // 15 s passes the 11 s at which an uncancelled search turns into a fake match, yet none is
        // fetched.
        run.Do("wait 15");
        Assert.DoesNotContain("getFakeMatch", Events(run));
        Assert.Equal("menu", Scene);
        Assert.False(Context.ui.searchingForMatchPopup.activeSelf);
    }

    [Fact]
    public void J16_DeathmatchUnlocksByLevelAndAWinIsFirstPlace()
    {
        using var run = Veteran();
        var player = Context.Player;
        Assert.False(Context.ui.IsGameTypeUnlocked(GameType.Deathmatch));
        // Adding exactly the XP the next level needs unlocks Deathmatch, while Coop stays locked.
        player.AddXp(player.GetRequiredXp());
        Assert.True(Context.ui.IsGameTypeUnlocked(GameType.Deathmatch));
        Assert.False(Context.ui.IsGameTypeUnlocked(GameType.Coop));
        var saved = WinFakeMatch(run, GameType.Deathmatch);
        // Three AI controllers fill the other seats of the four.
        Assert.Equal(3, Object.FindObjectsOfType<AIController>().Length);
        Assert.Equal("You got 1st place", Mc.gameNotificationResult);
        var entry = Assert.Single(saved["players"].list);
        Assert.True(entry["winner"].b);
        Assert.Equal(MatchController.POINTS_FOR_DEATHMATCH[0], player.reputationDm);
        // With four seats, first place in Deathmatch is worth 3 skulls, which is also what the
        // player holds afterwards.
        Mc.GetSkullsFromMatch(out var skulls, 4, GameType.Deathmatch);
        Assert.Equal(3, skulls[Mc.myPlayer]);
        Assert.Equal(3, player.skulls);
    }

    [Fact]
    public void J17_DraggedCardIsPaidAndSpawnsAtTheNextStep_AnOffFieldDropOrTooLittleEnergyIsRefused()
    {
        using var run = new GameRun();
        var p = Context.Player;
        string[] deck = { "Bulldozer", "ATM", "AirStrike", "TheBlade", "Hounds", "Freeze", "VinnyTheBat", "JohnyTheFlame" };
        // Fills the active deck's eight slots; hand slots 0, 1 and 2 then hold Bulldozer, ATM and
        // AirStrike, as the usage check at the end confirms.
        for (int i = 0; i < deck.Length; i++) p.decks[p.activeDeck, i] = deck[i];
        run.Do("click " + Arena + "/Training");
        run.Do("wait 2");
        var me = Mc.players[0];
        var spawned = Spawned();

        // One energy is too little for card 0, so the drop is refused with a message.
        me.energy = FixedMath.One;
        Drag("Panel_Player_1", 0, 0f, -6f);
        Assert.Equal("Not enough Goon Power!", Text("Canvas/DebugMessage"));
        me.energy = me.maxEnergy;
        // x = 12 is off the field: the card is refused without reserving energy, and no seat 0
        // object appears a second later.
        Drag("Panel_Player_1", 1, 12f, -6f);
        Assert.Equal(0L, me.reservedEnergy);
        run.Do("wait 1");
        Assert.DoesNotContain(spawned, m => m.team == 0);

        me.energy = me.maxEnergy;
        Drag("Panel_Player_1", 0, 2.3f, -6.2f);
        // An accepted drop reserves the card's cost, 5 here, at once but spawns nothing until the
        // next step.
        Assert.Equal(FixedMath.Create(5), me.reservedEnergy);
        Assert.Equal("5", Text("Canvas/Panel_Player_1/EnergyText"));
        Assert.DoesNotContain(spawned, m => m.team == 0);
        // 0.2 s is enough for the step that turns the reservation into a spawn and clears it.
        run.Do("wait 0.2");
        var unit = Assert.Single(spawned, m => m.team == 0);
        Assert.IsType<Unit>(unit);
        // The unit lands at (2.5, -6), not at the drop point (2.3, -6.2); the spell below lands
        // exactly where dropped, at (0, 9).
        Assert.Equal(new Vector2d(new Vector2(2.5f, -6f)), unit.position);
        Assert.Equal(0L, me.reservedEnergy);
        Assert.True(me.energy < FixedMath.Create(6));

        me.energy = me.maxEnergy;
        // Slot 1 (ATM) becomes a building at (-3, -4), and slot 2 (AirStrike) becomes a spell at
        // (0, 9) in the enemy half.
        Drag("Panel_Player_1", 1, -3f, -4f);
        Drag("Panel_Player_1", 2, 0f, 9f);
        run.Do("wait 0.2");
        Assert.Single(spawned, m => m.team == 0 && m is Building);
        Assert.Single(spawned, m => m.team == 0 && m is Spell && m.position == new Vector2d(0, 9));
        Assert.Equal(new[] { "ATM", "AirStrike", "Bulldozer" }, me.GetCardUsage().Keys.OrderBy(k => k, System.StringComparer.Ordinal));
        // The played cards' ghosts are gone once their billboards' "Released" clips end.
        run.Do("wait 1");
        Assert.DoesNotContain(GameObject.Find("InfoCanvas").transform.Cast<Transform>(), t => t.name == "GhostUnit");
    }

    [Fact]
    public void AMouseDragPlacesTheCardToo()
    {
        using var run = new GameRun();
        run.Do("click " + Arena + "/Training");
        run.Do("wait 2");
        var spawned = Spawned();
        Mc.players[0].energy = Mc.players[0].maxEnergy;
        // mouse: true runs a frame between making the pointer data and calling the handlers; the
        // card must still spawn a seat 0 object.
        Drag("Panel_Player_1", 0, 0f, -6f, mouse: true);
        run.Do("wait 0.2");
        Assert.Contains(spawned, m => m.team == 0);
    }

    [Fact]
    public void AnOpponentsBuildingShowsItsDeployPlateInTheOpponentsColour()
    {
        using var run = new GameRun();
        // Seat 1 plays its slot 0 below, so ATM there is a building, which brings a deploy plate.
        Context.Player.decks[Context.Player.activeDeck, 0] = "ATM";
        run.Do("click " + Arena + "/Offline");
        run.Do("wait 2");
        Mc.players[1].energy = Mc.players[1].maxEnergy;
        Drag("Panel_Player_2", 0, 2f, 6f);
        run.Do("wait 0.2");
        var plate = Assert.Single(Object.FindObjectsOfType<DeployActivator>());
        Assert.Equal(GameUtil.Instance.GetPlateColor(1), plate.GetComponent<Image>().color);
    }

    [Fact]
    public void PlayedSpellsAndModulesActAsTheirValuesSay()
    {
        using var run = new GameRun();
        var p = Context.Player;
        string[] deck = { "TheBlade", "ATM", "Freeze", "AirStrike", "Hounds", "Bulldozer", "VinnyTheBat", "JohnyTheFlame" };
        for (int i = 0; i < deck.Length; i++) p.decks[p.activeDeck, i] = deck[i];
        run.Do("click Canvas/MainMenu/ScrollView/Content/BattleBG/Battle/Arena/Offline");
        run.Do("wait 2");
        var (me, them) = (Mc.players[0], Mc.players[1]);
        var spawned = Spawned();
        // Seat 1 sends TheBlade from (0, 6) while seat 0 places the ATM that the energy check at
        // the end relies on.
        Drag("Panel_Player_2", 0, 0f, 6f);
        Drag("Panel_Player_1", 1, -3f, -4f);
        run.Do("wait 1.5");
        var blade = (Unit)Assert.Single(spawned, m => m.team == 1);
        // How far the Blade moves during one second of waiting, as a float.
        float Covered() { var from = blade.position; run.Do("wait 1"); return Vector2d.Distance(from, blade.position).ToFloat(); }
        float speed = Covered();
        // Precision 1 rounds both values to one decimal before comparing, so a measured 1.62
        // passes.
        Assert.Equal(1.6f, speed, 1);

        // The Freeze halves the enemy's speed; the AirStrike takes 250 of its 300 health, and its bar shows what is left.
        Drag("Panel_Player_1", 2, blade.position.x.ToFloat(), blade.position.y.ToFloat());
        run.Do("wait 0.2");
        Assert.Equal(speed / 2, Covered(), 1);
        // The AirStrike is dropped where the Blade is after its slowed second.
        Drag("Panel_Player_1", 3, blade.position.x.ToFloat(), blade.position.y.ToFloat());
        run.Do("wait 0.2");
        Assert.Equal(FixedMath.Create(50), blade.health);
        // 50 / 300 = 0.1667, compared to two decimals.
        Assert.Equal(1f / 6, blade.transform.Find("UnitInformation/HealthBarMask").GetComponent<Image>().fillAmount, 2);

        // The ATM's seat gains one energy more every 4 s.
        (me.energy, them.energy) = (0, 0);
        // From zero energy each, after 4 s seat 0, which owns the ATM, is exactly one energy ahead
        // of seat 1.
        run.Do("wait 4");
        Assert.Equal(them.energy + FixedMath.One, me.energy);
    }

    [Fact]
    public void J18_AWonMatchsSkullsFlyToTheSkullSafeAndItsSafeIntoASlot()
    {
        using var run = Veteran();
        WinFakeMatch(run, GameType.Versus);
        var safe = Context.Player.safeGotLastMatch;
        Assert.NotNull(safe);
        // The 3 skulls won are held as delayed skulls until the fly to the safe is done.
        Assert.Equal(3, Context.Player.delayedSkulls);
        run.Do("click Canvas/GameOverPanel(Clone)/ContinueButton");
        Assert.Equal("menu", Scene);
        var slot = Object.FindObjectsOfType<SafeItem>().Single(s => s.safe == safe);
        // Right after the menu loads, the won safe's slot has its Active child hidden; 5 s later
        // it is shown and the skulls are counted.
        Assert.False(slot.transform.Find("Active").gameObject.activeSelf);
        run.Do("wait 5");
        Assert.Equal(0, Context.Player.delayedSkulls);
        Assert.Equal("3/10", Text("SkullSafeBottom/ChestSlider/SkullText"));
        Assert.True(slot.transform.Find("Active").gameObject.activeSelf);
        Assert.Contains(safe, Context.Player.safeController.safes);
    }

    [Fact]
    public void TheMenuLoadsAgainAfterTheLastMatchsSafeWasOpened()
    {
        using var run = Veteran();
        WinFakeMatch(run, GameType.Versus);
        var safe = Context.Player.safeGotLastMatch;
        run.Do("click Canvas/GameOverPanel(Clone)/ContinueButton");
        run.Do("wait 5");
        const string Slot = "Canvas/MainMenu/ScrollView/Content/BattleBG/Battle/SafePanel/SafeItem(Clone)0";
        run.Do("click " + Slot);
        // Moving the server clock on by the safe's unlock time lets the second click open the
        // safe, which then leaves the player's safes.
        Context.SetServerTime(Context.Time + safe.unlockTime);
        run.Do("wait 1");
        run.Do("click " + Slot);
        Assert.DoesNotContain(safe, Context.Player.safeController.safes);
        run.Do("click " + Arena + "/Training");
        // The in-match menu button and the confirm popup lead back to the menu scene.
        run.Do("click Canvas/Menu");
        Assert.Equal("game", Scene);
        run.Do("click Canvas/ReturnToMainMenuPopup(Clone)/ConfirmButton");
        run.Do("wait 2");
        Assert.Equal("menu", Scene);
        // The last match's safe is still the one the rewards fly in, and no slot holds it.
        Assert.Same(safe, Context.Player.safeGotLastMatch);
        Assert.False(Context.GameLoader.loadingGameScreen.activeSelf);
    }

    [Fact]
    public void TheBigTestShakeLastsItsDuration()
    {
        using var run = new GameRun();
        run.Do("click " + Arena + "/Training");
        run.Do("wait 3");
        var camera = Camera.main.transform;
        var start = camera.position;
        // The key is held for the next frame, which the wait runs (the key command runs a second after it).
        EngineHost.PressKey(KeyCode.Y);
        // 0.3 s into the 0.4 s shake, the camera is away from its start.
        run.Do("wait 0.3");
        Assert.NotEqual(start, camera.position);
        // The big shake's settings: strength 0.5, duration 0.4 s.
        run.Do("wait 0.15");
        // At 0.45 s the shake is over, and the camera is back exactly at its start.
        Assert.Equal(start, camera.position);
    }

    [Fact]
    public void J20_AnEmoteGoesOutAsACommandAndShowsOverTheSeatForAWhile()
    {
        using var run = new GameRun();
        run.Do("click " + Arena + "/Offline");
        run.Do("click Canvas/Panel_Player_1/EmoteButton");
        Assert.True(GameObject.Find("Canvas/EmotePanel/Panel").activeSelf);
        run.Do("click Canvas/EmotePanel/Panel/Emote3");
        Assert.False(GameObject.Find("Canvas/EmotePanel/Panel").activeSelf);
        // The bubble over seat 0 is Emote0, whose text is the number of the emote picked.
        var bubble = GameObject.Find("Canvas/EmotePanel").transform.Find("Emote0").gameObject;
        Assert.True(bubble.activeSelf);
        Assert.Equal("3", bubble.GetComponent<Text>().text);
        run.Do("wait 3");
        Assert.False(bubble.activeSelf);
    }

    [Fact]
    public void VersusOvertimeGoesToTheSeatWithMoreTowersStanding()
    {
        using var run = new GameRun();
        run.Do("click " + Arena + "/Offline");
        // Forcing Tower1_1 down leaves seat 1 with fewer towers standing than seat 0.
        GameObject.Find("MapObjects/Tower1_1").GetComponent<CrownBuilding>().DebugForceDie(0);
        // At 170 s nothing is decided yet; by 185 s overtime has run and seat 0 wins on towers.
        run.Do("wait 170");
        Assert.Equal(GameResult.None, Mc.GetResult());
        run.Do("wait 15");
        Assert.Equal(GameResult.Player0Won, Mc.GetResult());
        Assert.True(Mc.IsOvertime);
        Assert.Equal("You won!", Mc.gameNotificationResult);
    }

    [Fact]
    public void DeathmatchAtTimeOutTiesTheStandingSeatsAndSplitsTheSkulls()
    {
        using var run = new GameRun();
        run.Do("click " + Desk + "/DM");
        run.Do("click " + Arena + "/Offline");
        run.Do("wait 245");
        // With no card played the crown buildings stand out of the neighbours' reach.
        Assert.Equal(16, Object.FindObjectsOfType<CrownBuilding>().Count(c => c.alive));
        Assert.Equal((GameResult)15, Mc.GetResult());
        Assert.Equal("You are tied!", Mc.gameNotificationResult);
        Mc.GetSkullsFromMatch(out var skulls, 4, GameType.Deathmatch);
        // A four-way tie gives each seat 1 skull.
        Assert.Equal(new[] { 1, 1, 1, 1 }, skulls);
    }

    [Fact]
    public void DeathmatchAtTimeOutPlacesTheSeatsWithMoreTowersFirst()
    {
        using var run = new GameRun();
        run.Do("click " + Desk + "/DM");
        run.Do("click " + Arena + "/Offline");
        // With Tower1_0 forced down, seats 1, 2 and 3 share the win at time-out, and the player is
        // placed 4th.
        GameObject.Find("MapObjects/Tower1_0").GetComponent<CrownBuilding>().DebugForceDie(1);
        run.Do("wait 245");
        Assert.Equal(GameResult.Player1Won | GameResult.Player2Won | GameResult.Player3Won, Mc.GetResult());
        Assert.Equal("You got 4th place", Mc.gameNotificationResult);
    }

    [Fact]
    public void CoopWinIsTheTeamsAndRatesItAgainstTheOtherTeam()
    {
        using var run = Veteran();
        var saved = WinFakeMatch(run, GameType.Coop);
        int me = Mc.myPlayer, mate = GameUtil.Instance.GetTeammateId(me);
        var enemies = GameUtil.Instance.GetEnemyTeamIds(me);
        // A seat's rating: its user id from the match's players list, then that user's rating in
        // initdata.
        int Rating(int seat) => (int)Context.Match["initdata"][Context.Match["players"].list[seat].str]["rating"].n;
        // Each team's rating is the whole-number average of its two seats, so 1001 and 1000
        // average to 1000.
        int expected = Player.CalculateRating((Rating(me) + Rating(mate)) / 2, (Rating(enemies.Key) + Rating(enemies.Value)) / 2, 1);
        Assert.True(Context.Player.HasWonCoopMatch(Mc.GetResult(), me));
        Assert.True(Assert.Single(saved["players"].list)["winner"].b);
        Assert.NotNull(Context.Player.safeGotLastMatch);
        Assert.Equal(expected, Context.Player.reputationCoop);
        Mc.GetSkullsFromMatch(out var skulls, 4, GameType.Coop);
        // The player and the teammate each get 3 skulls.
        Assert.Equal((3, 3), (skulls[me], skulls[mate]));
    }
}
