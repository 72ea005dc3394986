// Game-server stand-in: the console start; ticks the server 120 times a second until Ctrl+C or SIGTERM.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Riptide.Utils;

public static class Program
{
    private static volatile bool running = true;

    public static void Main(string[] args)
    {
        ushort port = GameServer.defaultPort;
        ushort version = GameServer.defaultVersion;
        string data = "server-data.json";
        uint tick = 0;
        int afk = GameServer.defaultAfkSeconds;
        int golden = GameServer.defaultGoldenSeconds;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port")
                port = ushort.Parse(args[i + 1]);
            if (args[i] == "--version")
                version = ushort.Parse(args[i + 1]);
            if (args[i] == "--data")
                data = args[i + 1];
            // The clock's first tick, so a run can choose the hour (864000 ticks a day, see SkyboxSetter).
            if (args[i] == "--tick")
                tick = uint.Parse(args[i + 1]);
            if (args[i] == "--afk")
                afk = int.Parse(args[i + 1]);
            if (args[i] == "--golden")
                golden = int.Parse(args[i + 1]);
        }

        using PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
        using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);

        RiptideLogger.Initialize(Console.WriteLine, Console.WriteLine, Console.WriteLine, Console.WriteLine, false);
        GameServer gameServer = new GameServer(version) { tick = tick, afkSeconds = afk, goldenSeconds = golden };
        gameServer.Load(data);
        gameServer.Start(port);
        Console.WriteLine($"Game server stand-in listening on 127.0.0.1:{port}, build version {version}, store {data}, tick {tick}, afk after {afk} s");

        Stopwatch clock = Stopwatch.StartNew();
        long ticks = 0;
        while (running)
        {
            while (running && clock.Elapsed.TotalSeconds * GameServer.tickRate > ticks)
            {
                gameServer.Update();
                ticks++;
            }
            Thread.Sleep(1);
        }
        gameServer.Stop();
    }

    private static void Stop(PosixSignalContext context)
    {
        context.Cancel = true;
        running = false;
    }
}
