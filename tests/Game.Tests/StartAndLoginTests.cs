/*
 * Covers the client from start to logout: the intro screen and server status, the login form's own
 * checks, the server's refusals, the lobby after login, tick sync, and the ways a session ends.
 * Each test builds a new GameRun, with the server up unless serverUp is false, and reads the scene
 * dump from Show or the server's records. The server's lastReceived map shows whether a message
 * kind was ever sent, which lets tests prove the client held a login back or did send a logout.
 */
extern alias server;
using UnityEngine;
using Xunit;

public class StartAndLoginTests
{
    [Fact]
    public void StartShowsTheBuildAndPlaysTheMenuTrack()
    {
        using var game = new GameRun();

        // Build 1 matches the server's buildVersion, which a later test raises to 2 to force a
        // refusal.
        Assert.Contains("Build \"Build 1\"", game.Show("/UI/Intro"));
        Assert.Contains("[playing, volume 1]", game.Show("/AudioTrackController"));
    }

    [Fact]
    public void PlayConnectsAndBackClearsTheForm()
    {
        using var game = new GameRun();

        game.Do("click /UI/Intro/Buttons/Play");
        // Right after Play the status is pending; within 1.5 seconds the server's answer turns it
        // online with zero players.
        Assert.Contains("\"PENDING\"", game.Show("/UI/Intro/Connect/ServerStatus"));
        game.Do("wait 1.5");
        Assert.Contains("\"ONLINE\"", game.Show("/UI/Intro/Connect/ServerStatus"));
        Assert.Contains("Yes</color>\\n0", game.Show("/UI/Status/Players"));

        // Back after typing hides the form, shows the intro buttons again and empties both fields.
        game.Do("type /UI/Intro/Connect/UserName alice\ntype /UI/Intro/Connect/Password pw\nclick /UI/Intro/Connect/Back");
        Assert.DoesNotContain("(inactive)", game.Show("/UI/Intro/Buttons"));
        string form = game.Show("/UI/Intro/Connect");
        Assert.Contains("UserName [input \"\"]", form);
        Assert.Contains("Password [input \"\"]", form);
    }

    [Fact]
    public void PlayWithNoServerShowsOffline()
    {
        // No server is started, so the status query gets no answer.
        using var game = new GameRun(serverUp: false);

        game.Do("click /UI/Intro/Buttons/Play\nwait 1.5");

        Assert.Contains("\"OFFLINE\"", game.Show("/UI/Intro/Connect/ServerStatus"));
    }

    [Fact]
    public void TheLoginFormChecksNameAndPasswordBeforeSending()
    {
        using var game = new GameRun();
        game.Do("click /UI/Intro/Buttons/Play\nwait 1.5");

        // Fills the form, presses Connect and returns the message text after a short wait.
        string Try(string name, string password)
        {
            game.Do($"type /UI/Intro/Connect/UserName {name}\ntype /UI/Intro/Connect/Password {password}\nclick /UI/Intro/Connect/Connect\nwait 0.3");
            return game.Show("/UI/Intro/Connect/Message");
        }

        Assert.Contains("Username field is empty", Try("", "pw"));
        // Two characters is below the minimum of 3, and the 17-character name and password pass
        // the 16 limit.
        Assert.Contains("Username must contain at least 3 characters", Try("ab", "pw"));
        Assert.Contains("Username must be less than 16 characters long", Try("abcdefghijklmnopq", "pw"));
        Assert.Contains("Password must be less than 16 characters long", Try("alice", "abcdefghijklmnopq"));
        // A profane name is refused by the form itself.
        Assert.Contains("Username disallowed please choose a nicer one", Try("shitlord", "pw"));
        // No connect message reached the server for any of these tries.
        Assert.False(game.server.lastReceived.ContainsKey((ushort)server::ClientToServerId.ClientConnect));
    }

    [Fact]
    public void LoginShowsTheLobby()
    {
        using var game = new GameRun();

        game.LogIn("alice");
        game.Do("wait 1");

        Assert.Contains("Intro (inactive)", game.Show("/UI/Intro"));
        Assert.Contains("Name \"alice\"", game.Show("/UI/Lobbies/Lobby/Players"));
        Assert.DoesNotContain("(inactive)", game.Show("/UI/Lobbies/Lobby/PlayersOnline"));
        Assert.True(game.server.Online("alice").loggedIn);
    }

    [Fact]
    public void TheServerRefusesWrongPasswordOldBuildAndANameOnline()
    {
        using var game = new GameRun();
        // alice's account exists with the password right before the form is used.
        game.server.accounts["alice"] = new server::Account("alice", "right", 1);
        game.Do("click /UI/Intro/Buttons/Play\nwait 1.5");

        string Try(string name, string password)
        {
            game.Do($"type /UI/Intro/Connect/UserName {name}\ntype /UI/Intro/Connect/Password {password}\nclick /UI/Intro/Connect/Connect\nwait 0.5");
            return game.Show("/UI/Intro/Connect/Message");
        }

        Assert.Contains("Invalid username or password", Try("alice", "wrong"));

        // Raising the server's build above the client's makes the server refuse; it is set back so
        // the next try passes the build check.
        game.server.buildVersion = 2;
        Assert.Contains("Your build version outdated", Try("alice", "right"));
        game.server.buildVersion = 1;

        // bob logs in on another client, so a login as bob from the form is refused.
        using var bob = new OtherPlayer(game.port);
        bob.Do(GameRun.LogInCommands("bob"));
        game.WaitUntil(() => game.server.Online("bob")?.loggedIn == true);
        Assert.Contains("Username already logged in", Try("bob", "pw"));
        // The intro stays active after the refusal.
        Assert.False(game.Show("/UI/Intro").StartsWith("/UI/Intro (inactive)"));
    }

    [Fact]
    public void SyncKeepsTimeAndOthersLoggingInRaiseTheCount()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 2");

        // After two seconds the client's tick is within 10 of the server's.
        uint tick = NetworkManager.Singleton.ServerTick;
        Assert.InRange((long)tick - game.server.tick, -10, 10);
        // The ping label shows a percentage with one decimal and a value in milliseconds.
        Assert.Matches(@"Ping ""\d+\.\d%\\n\d+ms""", game.Show("/UI/Status/Ping"));

        using var bob = new OtherPlayer(game.port);
        bob.Do(GameRun.LogInCommands("bob"));
        // The player count in the status panel reaches 2 once bob logs in.
        game.WaitUntil(() => game.Show("/UI/Status/Players").Contains("Yes</color>\\n2"));
        Assert.Contains("Name \"bob\"", game.Show("/UI/Lobbies/Lobby/Players"));

        bob.Quit();
        game.WaitUntil(() => !game.Show("/UI/Lobbies/Lobby/Players").Contains("Name \"bob\""));
        // bob's program must also end after Quit.
        game.WaitUntil(() => bob.Ended);
    }

    [Fact]
    public void QuitSendsLogoutAndEndsTheProgram()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1");
        // The client id is read before quitting so it can be matched in the logout record.
        ushort id = NetworkManager.Singleton.client.Id;

        game.Do("quit");
        // The server removes alice once the logout is handled.
        game.WaitUntil(() => game.server.Online("alice") == null);

        Assert.True(Engine.quitRequested);
        object[] logout = game.server.lastReceived[(ushort)server::ClientToServerId.ClientEventAction];
        // The record's sender id and event id must name this client and a logout.
        Assert.Equal(id, logout[0]);
        Assert.Equal((ushort)ClientEventId.Logout, System.Convert.ToUInt16(logout[3]));
    }

    [Fact]
    public void AServerLogoutOrAStoppedServerReturnsToTheIntro()
    {
        using (var game = new GameRun())
        {
            game.LogIn("alice");
            game.Do("wait 1");

            // A second login as alice from another client sends the first back to the intro.
            using var other = new OtherPlayer(game.port);
            other.Do(GameRun.LogInCommands("alice"));
            game.WaitUntil(() => !game.Show("/UI/Intro").StartsWith("/UI/Intro (inactive)"));
            game.Do("wait 0.5");
            Assert.Contains("No</color>", game.Show("/UI/Status/Players"));
        }
        using (var game = new GameRun())
        {
            game.LogIn("alice");
            game.Do("wait 1");

            // Stopping the server also returns the client to the intro with Play shown.
            game.server.Stop();
            game.WaitUntil(() => !game.Show("/UI/Intro").StartsWith("/UI/Intro (inactive)"));
            Assert.Contains("Play [button]", game.Show("/UI/Intro"));
        }
    }
}
