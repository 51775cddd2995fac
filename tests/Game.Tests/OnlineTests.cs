/*
 * Drives online versus matches on the test server's match relay and checks the client's state
 * against what the server received or holds. Most tests start from StartOnline and then read the
 * relay's newest match through Match. A test then plays, wins, breaks or leaves the match with
 * host commands such as "wait", "click" and "tree", or with direct calls on the match controller.
 * The cases are a won match and its rewards, seats that report different sums, a dropped socket
 * and reconnection, a relay that never answers, leaving mid-match, a restart over an unfinished or
 * saved match, and doubling the won cash.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Host;
using Viceprotocol.Commands;
using Xunit;

namespace Game.Tests;

// J13, J19: online versus over the stand-in UDP match relay, and trouble in a match.
public class OnlineTests
{
    static GameContext Context => Singleton<GameContext>.Instance;

    // A player past the tutorial taps Battle (online): matched, in the "game" scene, authenticated, steps running.
    static GameRun StartOnline(GameRun run = null)
    {
        // Reuses a run that is handed in, otherwise starts a fresh one; the tutorial part is set
        // to Finished before the Online click.
        run ??= new GameRun();
        Singleton<FtueFlow>.Instance.currentPart = FtueFlow.FtuePart.Finished;
        run.Do("click Canvas/MainMenu/ScrollView/Content/BattleBG/Battle/Arena/Online");
        return run;
    }

    /// <summary>
    /// Takes the last of the relay's matches. The tests that use it open one match per run, and the
    /// reconnect test asserts that only one exists.
    /// </summary>
    static MatchRelay.Match Match(GameRun run) => run.Server.Relay.Matches.Values.Last();

    [Fact]
    public void J13_OnlineVersusPlaysOverTheRelayAndRewardsAWin()
    {
        using var run = StartOnline();
        var mc = Context.mc;
        var match = Match(run);
        Assert.Equal(MatchController.MatchType.Online, Context.matchType);
        Assert.Equal(Context.Network.GetCredentials().userid, match.players[0]);
        Assert.True(mc.simulator.Started);
        // The client's simulation step may trail the relay's by up to three: with the relay at
        // step 40, any step from 37 to 40 passes.
        Assert.InRange(mc.stepManager.SimStep, (uint)match.step - 3, (uint)match.step);

        // Card usage is still empty right after the spawn and is counted only after the wait, once
        // a UseCard command appears in one of the relay's steps.
        mc.player1Controller.GetHand()[0].TryToSpawn(new Vector3(0f, -5f, 0f));
        Assert.Empty(mc.players[0].GetCardUsage());
        run.Do("wait 1");
        Assert.Contains(match.steps.Values, s => s.Any(p => p.Command == Command.UseCard));
        Assert.Single(mc.players[0].GetCardUsage());

        // Counts only non-null safe slots, so empty slots in the safes collection are left out of
        // the before and after counts.
        int skulls = Context.Player.skulls, safes = Context.Player.safeController.safes.Count(s => s != null);
        mc.DebugWinGame();
        run.Do("wait 5");
        // The last saveMatch event the server received must carry this match's id.
        var save = run.Server.Received.Last(r => r.ev == "saveMatch").data;
        Assert.Equal(match.id, save["matchid"].str);
        Assert.True(match.saved);
        Assert.Contains("\"Victory!\"", run.Do("tree Canvas"));
        // A win adds three skulls, a positive reputation and one more safe, and it clears
        // activeMatchId to the empty string.
        Assert.Equal(skulls + 3, Context.Player.skulls);
        Assert.True(Context.Player.reputation > 0);
        Assert.Equal(safes + 1, Context.Player.safeController.safes.Count(s => s != null));
        Assert.Equal("", Context.Player.activeMatchId);
    }

    [Fact]
    public void J19_SeatsThatDifferGetTheDesyncPopup()
    {
        using var run = StartOnline();
        var match = Match(run);
        // match.sums is keyed by (seat, step); seat 1 is made to report for steps that seat 0 has
        // already summed.
        int step = (int)Context.mc.stepManager.SimStep;
        // The first report equals seat 0's sum, so no desync follows. The next step's sum is off
        // by one, which sets desynced, ends the relay match, shows DesyncPopup and clears the
        // active match id.
        run.Server.Relay.Report(match, 1, step, match.sums[(0, step)]);
        run.Do("wait 1");
        Assert.False(Context.mc.desynced);
        run.Server.Relay.Report(match, 1, step + 1, match.sums[(0, step + 1)] + 1);
        run.Do("wait 1");
        Assert.True(Context.mc.desynced);
        Assert.True(match.over);
        Assert.Contains("DesyncPopup", run.Do("tree Canvas"));
        Assert.Equal("", Context.Player.activeMatchId);
    }

    [Fact]
    public void J19_DisconnectShowsPopupAndReconnectRejoinsTheMatch()
    {
        using var run = StartOnline();
        var mc = Context.mc;
        mc.player1Controller.GetHand()[0].TryToSpawn(new Vector3(0f, -5f, 0f));
        run.Do("wait 1");
        // Key of the first relay step that holds a UseCard, kept to check that the rejoined client
        // has that command again at the same step.
        int played = Match(run).steps.First(s => s.Value.Any(p => p.Command == Command.UseCard)).Key;
        Context.Network.socket.Drop();
        run.Do("wait 1");
        Assert.Contains("DisconnectPopup", run.Do("tree Canvas"));
        // With the socket dropped, the simulation must freeze: its step is read now and must be
        // unchanged after another second.
        uint paused = mc.stepManager.SimStep;
        run.Do("wait 1");
        Assert.Equal(paused, mc.stepManager.SimStep);

        // Reconnecting stays in the game scene. It asks getMatchStatus for the same match id
        // without opening a second relay match, sets isReconnecting, catches up to within three
        // steps and holds the earlier UseCard at its step.
        run.Do("click Canvas/DisconnectPopup/ReconnectButton");
        run.Do("wait 3");
        Assert.Equal("game", SceneManager.GetActiveScene().name);
        Assert.Contains(run.Server.Received, r => r.ev == "getMatchStatus" && r.data["matchid"].str == Match(run).id);
        Assert.Single(run.Server.Relay.Matches);
        Assert.True(Context.Match["isReconnecting"].b);
        Assert.InRange(Context.mc.stepManager.SimStep, (uint)Match(run).step - 3, (uint)Match(run).step);
        Assert.Contains(Context.mc.commandManager.GetCommands(played), c => c is UseCardCommand);
    }

    [Fact]
    public void J19_NoAuthAnswerCancelsTheMatch()
    {
        // Sets up online play by hand instead of using StartOnline, then disposes the relay so
        // that authentication never gets an answer.
        using var run = new GameRun();
        Singleton<FtueFlow>.Instance.currentPart = FtueFlow.FtuePart.Finished;
        Context.ui.OnBattleButton(false);
        run.Server.Relay.Dispose();
        run.Session.Settle();
        var mc = Context.mc;
        Assert.Equal(MatchController.MatchType.Online, Context.matchType);
        var watch = Stopwatch.StartNew();
        // Pumps frames every 10 ms until matchType leaves Online or 60 s pass. The cancel must
        // come no sooner than 8 s and must leave the simulator unstarted and the menu scene
        // active.
        while (Context.matchType == MatchController.MatchType.Online && watch.Elapsed.TotalSeconds < 60)
        {
            EngineHost.Frame();
            Thread.Sleep(10);
        }
        Assert.InRange(watch.Elapsed.TotalSeconds, 8, 60);
        Assert.False(mc.simulator.Started);
        Assert.Equal("menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J19_ReturnToMenuMidMatchLeavesTheMatchRunning()
    {
        using var run = StartOnline();
        // Transform.Find reaches the inactive popup under Canvas where GameObject.Find would not;
        // the popup is activated before its button is clicked.
        var popup = GameObject.Find("Canvas").transform.Find("ReturnToMainMenuPopup").gameObject;
        popup.SetActive(true);
        run.Do("click Canvas/ReturnToMainMenuPopup/ConfirmButton");
        // Leaving goes to the menu in Offline mode but does not end the relay match, and the
        // player keeps that match's id as activeMatchId.
        Assert.Equal("menu", SceneManager.GetActiveScene().name);
        Assert.Equal(MatchController.MatchType.Offline, Context.matchType);
        Assert.False(Match(run).over);
        Assert.Equal(Match(run).id, Context.Player.activeMatchId);
    }

    [Fact]
    public void J19_AMatchTheServerNoLongerHoldsIsForgottenAtTheNextStart()
    {
        using var run = StartOnline();
        string id = Match(run).id;
        // A second run loads the same data directory and has its own server. That server receives
        // a getMatchStatus for the first run's match id, and the client ends in the menu with the
        // id cleared.
        using var again = new GameRun(run.DataDir);
        Assert.Contains(again.Server.Received, r => r.ev == "getMatchStatus" && r.data["matchid"].str == id);
        Assert.Equal("menu", SceneManager.GetActiveScene().name);
        // Relies on UnityEngine.Object's bool conversion: the menu UI exists and has not been
        // destroyed.
        Assert.True(Context.ui);
        Assert.Equal("", Context.Player.activeMatchId);
    }

    [Fact]
    public void J19_AMatchSavedBeforeARestartShowsItsResultInTheMenu()
    {
        using var run = StartOnline();
        // The win is saved within a second, before the restart. After the restart the menu must
        // still show Victory, add the three skulls and clear the match id.
        Context.mc.DebugWinGame();
        run.Do("wait 1");
        Assert.True(Match(run).saved);
        int skulls = Context.Player.skulls;
        Context.Restart();
        run.Do("wait 3");
        Assert.Equal("menu", SceneManager.GetActiveScene().name);
        Assert.Contains("\"Victory!\"", run.Do("tree Canvas"));
        Assert.Equal(skulls + 3, Context.Player.skulls);
        Assert.Equal("", Context.Player.activeMatchId);
    }

    [Fact]
    public void WonMatchsCashDoublesOnceAfterTheVideo()
    {
        using var run = StartOnline();
        Context.mc.DebugWinGame();
        run.Do("wait 5");
        // After the video, cash rises once more by the won amount and cashGotLastMatch doubles.
        // For example, 1000 cash and 50 won give 1050 and 100, and the button is then gone from
        // the panel.
        int cash = Context.Player.cash, won = Context.Player.cashGotLastMatch;
        run.Do("click Canvas/GameOverPanel(Clone)/DoubleRewardButton");
        run.Do("wait 4");
        Assert.Equal((cash + won, 2 * won), (Context.Player.cash, Context.Player.cashGotLastMatch));
        Assert.DoesNotContain("DoubleRewardButton", run.Do("tree Canvas/GameOverPanel(Clone)"));
    }
}
