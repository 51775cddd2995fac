using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests;

// J21-J28: slots, safes, shops, green chips.
public class SlotsSafesTests
{
    const string SlotsPath = "Canvas/MainMenu/ScrollView/Content/SlotsBG/Slots";
    static GameContext Context => Singleton<GameContext>.Instance;
    static Player Player => Context.Player;
    readonly ITestOutputHelper log;
    public SlotsSafesTests(ITestOutputHelper log) { this.log = log; }

    // A player past the tutorial, started again.
    static GameRun Veteran()
    {
        var first = new GameRun();
        Singleton<FtueFlow>.Instance.currentPart = FtueFlow.FtuePart.Finished;
        Player.SaveState();
        first.Session.Settle();
        return new GameRun(first.DataDir);
    }

    [Fact]
    public void Explore()
    {
        using var run = Veteran();
        var answers = new List<JSONObject>();
        Context.Network.socket.On("spinRoll5", e => answers.Add(e.data));
        run.Server.SlotRandom = new Random(1);
        var t = DateTime.Now;
        log.WriteLine(run.Do("call " + SlotsPath + " Slots5Reels.SetMaxBet"));
        for (int i = 0; i < 10; i++)
        {
            int green = Player.greenChips, cash = Player.cash, chips = Player.chips;
            log.WriteLine(run.Do("call " + SlotsPath + " Slots5Reels.OnSpin"));
            log.WriteLine(run.Do("wait 8"));
            log.WriteLine($"{answers.Last()} green {Player.greenChips - green} cash {Player.cash - cash} chips {Player.chips - chips} safes {Player.safeController.safes.Count} done {Context.ui.slots5Reels.isSpinDone}");
        }
        log.WriteLine((DateTime.Now - t).ToString());
    }
}
