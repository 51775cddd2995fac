/*
 * Tests the start-up journeys by booting the game through GameRun against a test server that
 * records the events it receives and keeps its users. Assertions check both the server's records
 * and the shared GameContext singleton. Passing an earlier run's DataDir to a new GameRun starts
 * the game again on that run's saved data. This is how the tests cover saved credentials, saved
 * state and new registrations.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests;

// J1, J2, J3, J5: start, account, save, server time.
public class StartTests
{
    /// <summary>
    /// Process-wide singleton, so after a second GameRun starts it describes the newest run, not
    /// the first.
    /// </summary>
    static GameContext Context => Singleton<GameContext>.Instance;

    /// <summary>
    /// Event names in the order the server received them.
    /// </summary>
    static string[] Events(GameRun run) => run.Server.Received.Select(r => r.ev).ToArray();

    [Fact]
    public void J1_NewDeviceRegistersLogsInAndShowsMenu()
    {
        using var run = new GameRun();
        var evs = Events(run);
        // Filtering to the four handshake events and taking four lets other events come in
        // between, but these four must arrive in exactly this order.
        Assert.Equal(new[] { "register", "login", "pullState", "pushState" }, evs.Where(e => e is "register" or "login" or "pullState" or "pushState").Take(4));
        var user = Assert.Single(run.Server.Users.Values);
        Assert.True(Context.Player.IsInitialized());
        Assert.Equal(Context.Player.name, (string)user.state["name"]);
        // The tree dump shows the name in double quotes.
        Assert.Contains("\"" + Context.Player.name + "\"", run.Do("tree Canvas"));
    }

    // Random is seeded differently at each start, so new devices get their own names (three alike: one in 800,000).
    [Fact]
    public void NewDevicesGetTheirOwnPlayerNames()
    {
        var names = new string[3];
        for (int i = 0; i < names.Length; i++)
        {
            // With no seed, each run picks its own randomness.
            using var run = new GameRun(seed: null);
            names[i] = Context.Player.name;
        }
        // Passes unless all three names are equal.
        Assert.True(names.Distinct().Count() > 1, string.Join(", ", names));
    }

    [Fact]
    public void J2_SavedCredentialsLogInAndUnknownOnesRegisterAgain()
    {
        using var first = new GameRun();
        string userid = first.Server.Users.Keys.Single();
        // Same data directory, so the credentials saved by the first run are used.
        using var again = new GameRun(first.DataDir);
        Assert.DoesNotContain("register", Events(again));
        Assert.Equal(userid, (string)again.Server.Received.First(r => r.ev == "login").data["userid"].str);
        Assert.True(Context.Player.IsInitialized());

        // Once server.json is gone the saved userid is unknown to the server. The first login
        // fails, a register follows, then a second login, and the new user gets a different id.
        File.Delete(Path.Combine(first.DataDir, "server.json"));
        using var unknown = new GameRun(first.DataDir);
        Assert.Equal(new[] { "login", "register", "login" }, Events(unknown).Where(e => e is "login" or "register").Take(3));
        Assert.NotEqual(userid, unknown.Server.Users.Keys.Single());
        Assert.True(Context.Player.IsInitialized());
    }

    [Fact]
    public void J3_SavedStateIsPushedAndLoadedOnNextStart()
    {
        using var run = new GameRun();
        Context.Player.cash = 12345;
        Context.Player.SaveState();
        // Settle lets pending pushes finish; ActiveStatePushes at zero shows none is still in
        // flight before the server's copy is read.
        run.Session.Settle();
        Assert.Equal(0, Context.Network.ActiveStatePushes);
        Assert.Equal(12345, (int)run.Server.Users.Values.Single().state["cash"]);
        using var again = new GameRun(run.DataDir);
        Assert.Equal(12345, Context.Player.cash);
    }

    // The login sets the server's time; back from an hour in the background, `ts` sets it an hour on.
    [Fact]
    public void J5_ServerTimeComesFromLoginAndFromTsAfterTheBackground()
    {
        using var run = new GameRun();
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Allows the server time to be up to 5 s behind or 30 s ahead of the local clock.
        Assert.InRange(Context.Time, now - 5, now + 30);
        const string countdown = "tree \"Canvas/MainMenu/ScrollView/Content/SlotsBG/Slots/Balance Info/Free Reward Countdown\"";
        // Takes the text inside the first pair of quotes, drops its first three characters and
        // parses the rest as a TimeSpan.
        TimeSpan Countdown() => TimeSpan.Parse(run.Do(countdown).Split('"')[1].Substring(3), CultureInfo.InvariantCulture);
        var before = Countdown();
        run.Do("pause 3600");
        Assert.Contains("getTs", Events(run));
        // Adding a day and taking the remainder handles a countdown that wrapped past its reset.
        // For example, 00:30:00 before and 23:30:00 after gives -82800, then +86400 = 3600, inside
        // the allowed 3600–3603.
        Assert.InRange(((before - Countdown()).TotalSeconds + 86400) % 86400, 3600, 3603);
    }
}
