extern alias server;
using Xunit;
using static GameRun;

public class ArenaTests
{
    const string Select = "/UI/Lobbies/ArenaSelect";
    const string Tank = "/NetworkManager/PlayerPool/LocalPlayer/Controller/Jackal";

    // From the lobby into an arena in a colour, as the player clicks through the arena select.
    static string Enter(int arena, string colour) =>
        $"click /UI/Lobbies/Lobby/Arenas\nclick {Select}/Arenas/Arena{arena}\nwait 0.3\nclick {Select}/Colors/{colour}\nwait 2";

    [Fact]
    public void TheArenaSelectListsTheArenasTheirPlayersAndItsChat()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick " + Select + "/Arenas/Arena70");
        game.WaitUntil(() => game.server.Online("alice").location == 80);
        string shown = game.Show(Select);
        Assert.Contains("Arena70 [button] \"DecemX 1 0 0\"", shown);
        Assert.Contains("Arena10 [button] \"Arch 0 0 0 0 0\"", shown);
        Assert.Contains("Green [button] \"Green\"\n", shown);
        Assert.Contains("Blue [button] \"Blue\" (inactive)", shown);

        using var bob = new OtherPlayer(game.port);
        bob.Do(LogInCommands("bob") + "\nwait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick " + Select + "/Arenas/Arena70\nwait 0.5\n"
            + "type " + Select + "/Chat/Input hello arena lobby\nkey Return");
        game.WaitUntil(() => game.Show(Select + "/Arenas/Arena70").Contains("\"DecemX 2 0 0\""));
        game.WaitUntil(() => game.Show(Select + "/Chat/Content").Contains("bob: <color=white>hello arena lobby</color>"));

        game.Do("click " + Select + "/Back");
        game.WaitUntil(() => game.server.Online("alice").location == 1);
        Assert.DoesNotContain("(inactive)", game.Show("/UI/Lobbies/Lobby").Split('\n')[0]);
    }

    [Fact]
    public void AJoinIsRefusedWhenTheColourIsFull()
    {
        using var game = new GameRun();
        server::Arena kahuna = game.server.arenas[50];
        for (ushort slot = 0; slot < kahuna.maxPlayersPerColor; slot++)
            kahuna.players.Add(new server::ArenaPlayer(new server::Session((ushort)(90 + slot)), kahuna, 1, slot, 0));
        game.LogIn("alice");
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick " + Select + "/Arenas/Arena50\nwait 0.5\nclick " + Select + "/Colors/Red");

        game.WaitUntil(() => game.Show(Select + "/Chat/Content").Contains("Join error: This team color is full. Please wait or try a different team color."));
        Assert.Equal(60, game.server.Online("alice").location);
    }

    [Fact]
    public void EnteringSpawnsTheTankInReconAtItsBaseAndAltQLeaves()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red"));

        Assert.DoesNotContain("(inactive)", game.Show("/UI/ArenaUI").Split('\n')[0]);
        Assert.Contains("Text \"RECON\"", game.Show("/UI/ArenaUI/OnRecon"));
        Assert.Contains("[at (-60.00, 1.75, -60.00)", game.Show(Tank));
        Assert.Contains("The approximate time is", game.Show("/UI/ArenaUI/Bottom/Chat/Content"));
        Assert.Equal(10, game.server.Online("alice").location);

        // Out of recon and landed, Alt+Q counts down; Escape cancels; a second Alt+Q leaves to the arena select.
        game.Do("key Escape\nwait 1\nkey LeftAlt+Q\nwait 0.5");
        Assert.Matches("Countdown \"[4-9]\"\n", game.Show("/UI/ArenaUI/AltQ"));
        // A second Alt+Q during the countdown does not stop Escape from cancelling it.
        game.Do("key LeftAlt+Q\nwait 0.2\nkey Escape\nwait 0.5");
        Assert.Contains("(inactive)", game.Show("/UI/ArenaUI/AltQ/Countdown"));
        game.Do("wait 6");
        Assert.DoesNotContain("(inactive)", game.Show("/UI/ArenaUI").Split('\n')[0]);
        game.Do("key LeftAlt+Q\nwait 7");
        Assert.Contains("(inactive)", game.Show("/UI/ArenaUI").Split('\n')[0]);
        Assert.DoesNotContain("(inactive)", game.Show(Select).Split('\n')[0]);
        game.WaitUntil(() => game.server.Online("alice").location == 20);
    }
}
