// Host: does the Unity player's part: the start of the game, its loop in real time and the player's input from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// dotnet run --project host [-- --server HOST:PORT] [--data DIR]   (defaults 127.0.0.1:7777 and ./data)
/// Builds the scene, runs about 60 frames a second and reads one command a line from standard input (see CommandReader),
/// read on a background thread and run on the loop's; at the end of input it quits as Application.Quit does.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        string server = "127.0.0.1:7777";
        string data = "data";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--server")
                server = args[i + 1];
            if (args[i] == "--data")
                data = args[i + 1];
        }
        Application.persistentDataPath = Path.GetFullPath(data);
        int colon = server.LastIndexOf(':');
        Scene.Build(server.Substring(0, colon), ushort.Parse(server.Substring(colon + 1)));

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        bool ended = false;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Enqueue(line);
            Volatile.Write(ref ended, true);
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        // One frame with the real time that passed, at most a third of a second, as Unity caps it.
        void Step()
        {
            double wait = last + 1.0 / 60 - clock.Elapsed.TotalSeconds;
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)Math.Min(now - last, 1.0 / 3));
            last = now;
        }
        CommandReader reader = new CommandReader(Step, Console.Out);

        // The screen is up for half a second before the player acts (the intro takes no click in its first 0.2 s).
        reader.Wait(0.5f);
        while (!Engine.quitRequested)
        {
            bool done = Volatile.Read(ref ended);
            if (lines.TryDequeue(out string line))
                reader.Execute(line);
            else if (done)
                Application.Quit();
            Step();
        }
    }
}
