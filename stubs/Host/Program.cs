// Stand-in for the Unity player on a phone: `Host [--data DIR] [--debug-build] [--no-opponents]` starts the game and reads typed commands from stdin.
using System;

namespace Host;

public static class Program
{
    public static int Main(string[] args)
    {
        string dataDir = "data";
        bool debugBuild = false, noOpponents = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
            else if (args[i] == "--debug-build") debugBuild = true;
            else if (args[i] == "--no-opponents") noOpponents = true;
            else { Console.Error.WriteLine("usage: Host [--data DIR] [--debug-build] [--no-opponents]"); return 2; }
        }
        var session = new HostSession();
        Console.Write(session.Start(dataDir, debugBuild));
        if (session.Server != null) session.Server.NoOpponents = noOpponents;
        string line;
        while (!session.Done && (line = Console.ReadLine()) != null)
            Console.Write(session.Execute(line));
        return 0;
    }
}
