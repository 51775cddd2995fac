using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

// Starts the program as the host does: a fresh data folder, the stand-in server, the Startup object, frames until answered.
public sealed class GameRun : IDisposable
{
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    public readonly HostSession Session = new HostSession();
    public readonly string StartOutput;

    public GameRun(string dataDir = null, int? seed = 0)
    {
        Session.Seed = seed;
        if (dataDir != null) DataDir = dataDir;
        StartOutput = Session.Start(DataDir, false);
    }

    public GameServer Server => Session.Server;
    public string Do(string command) => Session.Execute(command);

    public void Dispose()
    {
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
