/*
 * Tests lobby chat, whispers, chat commands and the player list, with alice on the main client and
 * other players on separate connections opened through LogInOther. Checks read the scene dump from
 * Show, the server's accounts and teams, and the server's lastReceived record of the latest
 * message of each kind. SaidBy pairs with absence assertions: it proves another player's line
 * reached the server and then waits long enough for any relay, so a line missing from alice's chat
 * was held back rather than late. Some tests write server accounts before login so ranks, teams
 * and passwords are set when alice arrives.
 */
extern alias server;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static GameRun;

public class LobbyTests
{
    const string Chat = "/UI/Lobbies/Lobby/Chat/Content";
    const string Players = "/UI/Lobbies/Lobby/Players";

    /// <summary>
    /// Connects another client, logs it in under the name, and returns once alice's player list
    /// shows that name, so callers can talk to it straight away.
    /// </summary>
    static OtherPlayer LogInOther(GameRun game, string name)
    {
        OtherPlayer other = new OtherPlayer(game.port);
        other.Do(LogInCommands(name));
        game.WaitUntil(() => game.Show(Players).Contains("Name \"" + name));
        return other;
    }

    // The other player's chat line, once the server has had it and a relay would have arrived.
    static void SaidBy(GameRun game, OtherPlayer player, string name, string text)
    {
        // The sender's id is read before speaking so the record can be matched to this player.
        ushort id = game.server.Online(name).id;
        // Removing the last record first keeps an older chat event from satisfying the wait below.
        game.server.lastReceived.Remove((ushort)server::ClientToServerId.ClientEventAction);
        player.Do(Say(text));
        // record[0] carries the sender id and record[3] the client event id, so the wait ends only
        // on this player's lobby chat line.
        game.WaitUntil(() => game.server.lastReceived.TryGetValue((ushort)server::ClientToServerId.ClientEventAction, out object[] record)
            && (ushort)record[0] == id && (ushort)record[3] == (ushort)ClientEventId.LobbyChatbox);
        // The half second gives a relay from the server time to reach alice before the caller
        // asserts its absence.
        game.Do("wait 0.5");
    }

    [Fact]
    public void LobbyChatReachesOthersMaskedCappedAndScrolled()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        using var bob = LogInOther(game, "bob");

        bob.Do(Say("good shit alice"));
        // The profane word is masked with four asterisks on alice's side while the rest of the
        // line is unchanged.
        game.WaitUntil(() => game.Show(Chat).Contains("bob: <color=white>good **** alice</color>"));
        game.Do(Say("hi bob"));
        game.WaitUntil(() => bob.Show(game, Chat).Contains("alice: <color=white>hi bob</color>"));

        // After 100 more lines the chat holds exactly 100 line objects and the masked line from
        // earlier is gone, so the oldest lines are dropped past that cap.
        for (int i = 1; i <= 100; i++)
            game.Do(Say("line " + i));
        string chat = game.Show(Chat);
        Assert.DoesNotContain("good ****", chat);
        Assert.Equal(100, Regex.Matches(chat, "Line\\(Clone\\)").Count);

        // Two PageUp presses give a scroll of 0.4 and one PageDown brings it to 0.2, so each page
        // key moves the scroll by 0.2 here.
        game.Do("key PageUp\nkey PageUp");
        Assert.Contains("Chat [scroll 0.4]", game.Show("/UI/Lobbies/Lobby/Chat"));
        game.Do("key PageDown");
        Assert.Contains("Chat [scroll 0.2]", game.Show("/UI/Lobbies/Lobby/Chat"));
    }

    [Fact]
    public void AFirstLoginWithoutPasswordIsGivenOne()
    {
        using var game = new GameRun();

        // An empty password on a name with no account asks the server to create one.
        game.Do(LogInCommands("dave", ""));

        // The chat line must carry the password the server stored, so the wait reads it from the
        // account; ContainsKey is checked first so a missing account is not read.
        game.WaitUntil(() => game.server.accounts.ContainsKey("dave") && game.Show(Chat).Contains(
            "Your new account dave has been assigned password " + game.server.accounts["dave"].password + " - please"));
        Assert.NotEqual("", game.server.accounts["dave"].password);
    }

    [Fact]
    public void WhispersReachTheRecipientOnlyAndWhereisFollowsMoves()
    {
        using var game = new GameRun();
        game.server.teams.Add(new server::Team { id = 1, name = "Night Owls", tag = "NO" });
        game.server.accounts["bob"] = new server::Account("bob", "pw", 1) { team = 1 };
        game.LogIn("alice");
        using var bob = LogInOther(game, "bob");
        using var carol = LogInOther(game, "carol");

        // Four commands in one script: a whisper to bob, a whisper to alice herself, a whisper to
        // an offline name, and a location lookup, each answered in alice's chat.
        game.Do(Say("/bob psst") + "\n" + Say("/alice me") + "\n" + Say("/zed hi") + "\n" + Say("#whereis bob"));
        string chat = game.Show(Chat);
        Assert.Contains(">> bob: psst", chat);
        Assert.Contains("Server Error: cannot send to self", chat);
        Assert.Contains("User zed is currently not online", chat);
        Assert.Contains("bob is in the Control Center Lobby", chat);
        // bob gets the whisper under alice's name, while carol, given half a second more, never
        // does.
        game.WaitUntil(() => bob.Show(game, Chat).Contains("alice: psst"));
        game.Do("wait 0.5");
        Assert.DoesNotContain("psst", carol.Show(game, Chat));

        // bob's Team button takes him to the team roster, which the server then reports through
        // #whereis.
        bob.Do("click /UI/Lobbies/Lobby/TeamButtons/Team");
        game.WaitUntil(() =>
        {
            // The command is sent again on each poll because the server may answer before bob's
            // move has reached it.
            game.Do(Say("#whereis bob"));
            return game.Show(Chat).Contains("bob is currently viewing a team roster");
        });

        // At the arena select (an arena's lobby), never yet in an arena, a whisper lands in its chat.
        game.Do("click /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena10");
        // Location 20 is what the server holds for alice at the arena select; waiting for it
        // ensures bob's whisper finds her there.
        game.WaitUntil(() => game.server.Online("alice").location == 20);
        // bob leaves the team screen before whispering.
        bob.Do("click /UI/Lobbies/Team/Back\n" + Say("/alice at the select"));
        game.WaitUntil(() => game.Show("/UI/Lobbies/ArenaSelect/Chat/Content").Contains("bob: at the select"));
    }

    [Fact]
    public void ChatCommandsAnswerAndTakeEffect()
    {
        using var game = new GameRun();
        // A new file name per run keeps tests from sharing account data; the server loads alice
        // from it with lobbyRank -3 and later writes the rename back to it.
        string store = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid() + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(store));
        File.WriteAllText(store, "{\"accounts\": [{\"name\": \"alice\", \"password\": \"pw\", \"serverPId\": 1, \"lobbyRank\": -3}]}");
        game.server.Load(store);
        game.LogIn("alice");
        using var bob = LogInOther(game, "bob");

        // Sends a command and waits for the server's reply line in the form the client shows.
        void Expect(string command, string reply)
        {
            game.Do(Say(command));
            game.WaitUntil(() => game.Show(Chat).Contains($"Command[{command}] >> {reply}"));
        }

        // A command with no argument is sent with " ".
        game.Do(Say("#afk"));
        // Expect would look for Command[#afk], but the echo carries the padding, so this wait
        // spells it out.
        game.WaitUntil(() => game.Show(Chat).Contains("Command[#afk  ] >> successful"));
        // The afk state shows beside alice's name in the player list.
        Assert.Contains("alice <color=orange>@afk</color>", game.Show(Players));

        Expect("#ignore bob", "successful");
        // Each SaidBy makes bob speak while he is ignored or muted; the DoesNotContain checks
        // below confirm neither line was shown.
        SaidBy(game, bob, "bob", "can you see me");
        Expect("#unignore bob", "successful");
        Expect("#shutup bob", "successful");
        SaidBy(game, bob, "bob", "muted line");
        Expect("#unshutup bob", "successful");
        // bob's next line does appear, showing that unignore and unshutup took effect, so the
        // absence checks are not passing because of a dead connection.
        bob.Do(Say("back again"));
        game.WaitUntil(() => game.Show(Chat).Contains("bob: <color=white>back again</color>"));
        Assert.DoesNotContain("can you see me", game.Show(Chat));
        Assert.DoesNotContain("muted line", game.Show(Chat));

        Expect("#zero bob", "successful");
        Expect("#harmless bob", "successful");
        // Both flags are checked on the server's account, not only the reply.
        Assert.True(game.server.accounts["bob"].zero && game.server.accounts["bob"].harmless);
        Expect("#event 1 30 1 1 2 2", "successful");
        // The #event arguments reach the client's events controller: event 1 at location 30.
        Assert.Equal(1, EventsController.Singleton.currentEventId);
        Assert.Equal(30, EventsController.Singleton.currentEventLocation);

        Expect("#rename alicia", "successful");
        game.WaitUntil(() => bob.Show(game, Players).Contains("Name \"alicia\""));
        // The new name is written to the loaded store file.
        Assert.Contains("\"alicia\"", File.ReadAllText(store));

        Expect("#kick bob", "successful");
        // bob's intro screen becoming active shows the kick disconnected him; alice's list then
        // drops him.
        game.WaitUntil(() => !bob.Show(game, "/UI/Intro").StartsWith("/UI/Intro (inactive)"));
        game.WaitUntil(() => !game.Show(Players).Contains("Name \"bob\""));
    }

    [Fact]
    public void CommandsAreRefusedAsTheRulesSay()
    {
        using var game = new GameRun();
        // Rank 5 is not enough for staff commands; -1 is set later for the rest.
        game.server.accounts["alice"] = new server::Account("alice", "pw", 1) { lobbyRank = 5 };
        game.server.accounts["bob"] = new server::Account("bob", "pw", 2);
        game.LogIn("alice");
        game.WaitUntil(() => game.Show(Players).Contains("Name \"alice\""));

        void Expect(string command, string reply)
        {
            game.Do(Say(command));
            game.WaitUntil(() => game.Show(Chat).Contains(reply));
        }

        // Staff commands from a player, then the targets and arguments that no one can use.
        Expect("#zero bob", "Command[#zero bob] >> insufficient privelege error");
        Expect("#event 1 30 1 1 2 2", "Command[#event 1 30 1 1 2 2] >> insufficient privelege error");
        // From here alice has the rank, so the replies depend on the targets and arguments.
        game.server.accounts["alice"].lobbyRank = -1;
        // bob has an account but is not logged in, so the kick finds no online user.
        Expect("#kick bob", "Command[#kick bob] >> user not found or online error");
        Expect("#event 2 30 1 1", "Command[#event 2 30 1 1] >> unknown error");
        // Ignoring herself and ignoring offline bob both give the not-found reply.
        Expect("#ignore alice", "Command[#ignore alice] >> user not found or online error");
        Expect("#ignore bob", "Command[#ignore bob] >> user not found or online error");

        // bob's account already holds that name.
        Expect("#rename bob", "Command[#rename bob] >> this username is already taken");
        Expect("#rename ab", "Command[#rename ab] >> unknown error");
        // A rename timestamp of now brings in the 24 hour rule.
        game.server.accounts["alice"].renamed = DateTime.UtcNow;
        Expect("#rename alicia", "Command[#rename alicia] >> this account has already renamed within the past 24 hours");

        // The client's own checks send nothing.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // A 30-character name ending in an invalid character must be refused by the client; the
        // stopwatch requires the refusal within 5 seconds.
        Expect("#rename " + new string('a', 30) + "@", "Server Error: Invalid characters in new username");
        Assert.True(clock.Elapsed.TotalSeconds < 5, "a long name refused at its last character took " + clock.Elapsed);
        Expect("#rename b@d", "Server Error: Invalid characters in new username");
        // These replies come from the client, not the server, though shown as Server Error lines.
        Expect("#rename shitlord", "Server Error: This username is unavailable");
        Expect("#ignore b@b", "Server Error: Invalid characters in command statement");
        Expect("#fly high", "Server Error: either #fly is not a valid command or high cannot be parsed");
    }

    [Fact]
    public void PlayerListShowsRanksArrivalsRenamesAndLeaves()
    {
        using var game = new GameRun();
        game.server.teams.Add(new server::Team { id = 1, name = "Night Owls", tag = "NO" });
        // alice gets rank 12, emblems and team 1 before login; her rank must show as First
        // Sergeant and the Team button must appear.
        game.server.accounts["alice"] = new server::Account("alice", "pw", 1) { lobbyRank = 12, emblems = new[] { 7, 0, 0, 0 }, team = 1 };
        game.server.accounts["bob"] = new server::Account("bob", "pw", 2) { lobbyRank = 4 };
        game.LogIn("alice");
        game.WaitUntil(() => game.Show(Players).Contains("Rank \"First Sergeant\""));
        Assert.Contains("Emblem2 [image RGBA(0.000, 0.000, 1.000, 1.000)]", game.Show(Players));
        Assert.Contains("Team [button] \"Team\"\n", game.Show("/UI/Lobbies/Lobby/TeamButtons"));

        using var bob = LogInOther(game, "bob");
        // bob's rank 4 shows as Private FC, and the online count reads 2.
        game.WaitUntil(() => game.Show(Players).Contains("Rank \"Private FC\""));
        Assert.Contains("\"2\"", game.Show("/UI/Lobbies/Lobby/PlayersOnline"));

        // Away on the team screen, the lobby's lines are not for alice; Back brings her to the lobby again.
        game.Do("click /UI/Lobbies/Lobby/TeamButtons/Team");
        // Location 127 is what the server holds while alice is on the team screen, and 1 once she
        // is back in the lobby.
        game.WaitUntil(() => game.server.Online("alice").location == 127);
        SaidBy(game, bob, "bob", "hello lobby");
        game.Do("click /UI/Lobbies/Team/Back");
        game.WaitUntil(() => game.server.Online("alice").location == 1);
        // bob's line went out while she was away and is not shown on her return.
        Assert.DoesNotContain("hello lobby", game.Show(Chat));

        // A rename by bob updates alice's list; his quitting then drops him and brings the count
        // back to 1.
        bob.Do(Say("#rename robert"));
        game.WaitUntil(() => game.Show(Players).Contains("Name \"robert\""));
        bob.Quit();
        game.WaitUntil(() => !game.Show(Players).Contains("Name \"robert\""));
        Assert.Contains("\"1\"", game.Show("/UI/Lobbies/Lobby/PlayersOnline"));
    }
}
