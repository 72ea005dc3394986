extern alias server;
using Xunit;
using static GameRun;

public class ArenaTests
{
    const string Select = "/UI/Lobbies/ArenaSelect";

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
}
