extern alias server;
using UnityEngine;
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

    const string ArenaChat = "/UI/ArenaUI/Bottom/Chat";

    [Fact]
    public void PlayersInAnArenaSeeEachOtherChatByTeamMoveAndLeave()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red"));
        using var bob = new OtherPlayer(game.port);
        bob.Do(LogInCommands("bob") + "\nwait 1\n" + Enter(10, "Green"));
        game.WaitUntil(() => game.Show(ArenaChat + "/Content").Contains("bob has joined the arena"));

        // Each sees the other's tank at its base, in its colour.
        ushort bobId = game.server.Online("bob").id;
        PlayerManager bobCopy = PlayerPool.Singleton.players[bobId];
        Assert.Equal(2, bobCopy.color.colorId);
        game.WaitUntil(() => bobCopy.tankObject.activeInHierarchy && Vector3.Distance(bobCopy.tankObject.transform.position, new Vector3(-60f, 1.75f, 60f)) < 0.1f);
        game.WaitUntil(() => bob.Show(game, "/NetworkManager/PlayerPool").Contains("[at (-60.00, 1.75, -60.00), heading 45"));

        // A team line reaches the same colour only; an arena line reaches everyone.
        game.Do("key Quote\ntype " + ArenaChat + "/TeamInput red only\nkey Return\nwait 0.2\nkey Slash\ntype " + ArenaChat + "/Input hi all\nkey Return");
        game.WaitUntil(() => bob.Show(game, ArenaChat + "/Content").Contains("Line(Clone) \"alice: hi all\""));
        Assert.DoesNotContain("red only", bob.Show(game, ArenaChat + "/Content"));

        // bob drives: alice's copy follows him.
        bob.Do("key Escape\nwait 1\nhold UpArrow 2\nwait 1");
        game.WaitUntil(() => Vector3.Distance(bobCopy.tankObject.transform.position, new Vector3(-60f, 0.5f, 60f)) > 2f);

        // bob leaves with Alt+Q: alice sees him go.
        bob.Do("key LeftAlt+Q\nwait 7");
        game.WaitUntil(() => game.Show(ArenaChat + "/Content").Contains("bob has left the arena"));
        Assert.False(bobCopy.tankObject.activeInHierarchy);
    }

    [Fact]
    public void TheServerClockGivesTheHourAndNightLightsAndAnIdlePlayerIsSentOut()
    {
        using var game = new GameRun();
        // 808000 ticks is two minutes before 18:00, when night falls.
        game.server.tick = 808000;
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red"));

        Assert.Contains("The approximate time is 1700 hours evening", game.Show(ArenaChat + "/Content"));
        Assert.Contains("Lights (inactive)", game.Show("/ArenaPool/Arch/Lighting"));
        game.WaitUntil(() => !game.Show("/ArenaPool/Arch/Lighting").Contains("Lights (inactive)"), 40f);

        game.server.afkSeconds = 3;
        game.WaitUntil(() => !game.Show(Select).Split('\n')[0].Contains("(inactive)"), 60f);
        Assert.Contains("(inactive)", game.Show("/UI/ArenaUI").Split('\n')[0]);
    }
}
