extern alias server;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as the host runs it: the host's scene and input commands, against the server stand-in in this process on a
/// free loopback port. Each frame ticks the server once and the game by 1/120 s.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly server::GameServer server;
    public readonly StringWriter screen = new StringWriter();
    public readonly CommandReader input;
    public readonly ushort port;
    // The exceptions the game logged during the run, one a line.
    public readonly StringBuilder exceptions = new StringBuilder();

    public GameRun(bool serverUp = true)
    {
        Engine.Reset();
        Application.logMessageReceived += CollectException;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
        server = new server::GameServer(server::GameServer.defaultVersion);
        server.Start(0);
        port = server.server.Port;
        if (!serverUp)
            server.Stop();
        Scene.Build("127.0.0.1", port);
        input = new CommandReader(Step, screen);
        Do("wait 0.5");
    }

    // A new start of the game with the same saved files, as the player starts it again.
    public void Restart()
    {
        Do("quit");
        Engine.Reset();
        clock.Restart();
        Scene.Build("127.0.0.1", port);
        Do("wait 0.5");
    }

    readonly Stopwatch clock = Stopwatch.StartNew();

    // Game time keeps pace with real time, as in the host, so the network has the time the game gives it.
    void Step()
    {
        server.Update();
        Engine.Frame(1f / 120f);
        double ahead = Time.realtimeSinceStartup - clock.Elapsed.TotalSeconds;
        if (ahead > 0)
            Thread.Sleep(TimeSpan.FromSeconds(ahead));
    }

    public void Do(string commands)
    {
        foreach (string line in commands.Split('\n'))
            input.Execute(line);
    }

    // What `show PATH` prints, without the echoed command.
    public string Show(string path)
    {
        StringBuilder shown = screen.GetStringBuilder();
        shown.Clear();
        input.Execute("show " + path);
        string text = shown.ToString();
        return text.Substring(text.IndexOf('\n') + 1);
    }

    public void WaitUntil(Func<bool> done, float seconds = 15f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
            Step();
        Assert.True(done(), "timed out");
    }

    // The player's commands from the intro to a sent login.
    public static string LogInCommands(string name, string password = "pw") =>
        "click /UI/Intro/Buttons/Play\nwait 1.5\n" + FormCommands(name, password);

    // The login form filled in and sent.
    public static string FormCommands(string name, string password = "pw") =>
        "type /UI/Intro/Connect/UserName " + name + "\ntype /UI/Intro/Connect/Password " + password + "\nclick /UI/Intro/Connect/Connect";

    // The same, the form filled once connected and the status shown (a loaded machine may take longer than the wait).
    public void LogIn(string name)
    {
        Do("click /UI/Intro/Buttons/Play");
        WaitUntil(() => NetworkManager.Singleton.client.IsConnected && !Show("/UI/Intro/Connect/ServerStatus").Contains("PENDING"));
        Do(FormCommands(name));
    }

    // A line typed into the lobby chat and sent with Return.
    public static string Say(string text) => "type /UI/Lobbies/Lobby/Chat/Input " + text + "\nkey Return";

    void CollectException(string text, string trace, LogType type)
    {
        if (type == LogType.Exception)
            exceptions.AppendLine(text);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= CollectException;
        Engine.Reset();
        server.Stop();
    }
}

/// <summary>
/// A second player: the host program itself, started beside the test with its commands on standard input.
/// </summary>
public sealed class OtherPlayer : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public OtherPlayer(ushort port)
    {
        string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{host}\" --server 127.0.0.1:{port} --data \"{data}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        });
        process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public void Do(string commands) => process.StandardInput.WriteLine(commands);

    // What `show PATH` prints in this player's program, the test's game running meanwhile.
    public string Show(GameRun game, string path)
    {
        int start = Output.Length;
        Do("show " + path + "\nshow /end");
        game.WaitUntil(() => Output.IndexOf("no object at /end", start, StringComparison.Ordinal) >= 0);
        string shown = Output.Substring(start);
        return shown.Substring(0, shown.IndexOf("> show /end"));
    }

    // The login form filled once this player's program shows the server online, then logged in.
    public void LogIn(GameRun game, string name)
    {
        Do("click /UI/Intro/Buttons/Play");
        game.WaitUntil(() => !Show(game, "/UI/Intro/Connect/ServerStatus").Contains("PENDING"));
        Do(GameRun.FormCommands(name));
        game.WaitUntil(() => game.server.Online(name)?.loggedIn == true);
    }

    // End of input: the host quits as the player's Quit does.
    public void Quit() => process.StandardInput.Close();

    public bool Ended => process.HasExited;

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
        process.Dispose();
    }
}
