using Xunit;

namespace Game.Tests;

public class HostTests
{
    [Fact]
    public void HostStartsAnswersTreeAndQuits()
    {
        using var run = new GameRun();
        Assert.DoesNotContain("error:", run.StartOutput);
        string tree = run.Do("tree");
        Assert.Contains("Startup", tree);
        Assert.DoesNotContain("error:", tree);
        Assert.False(run.Session.Done);
        run.Do("quit");
        Assert.True(run.Session.Done);
    }
}
