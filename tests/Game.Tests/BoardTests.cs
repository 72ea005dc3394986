/*
 * Checks the leaderboards, team screens and stat sheets built from stat records that the test
 * writes into the server's accounts before logging in. WithScores seeds three accounts with dated
 * records (alice and bob in team 1, carol in none) and logs alice in. The tests then click through
 * the boards' mode and period buttons and compare the shown rows with sums of those records. A
 * record's age decides which Daily, Weekly, Monthly or All-Time board it counts for, and its arena
 * decides the mode. Rows arrive from the server, so the tests wait with WaitUntil before reading
 * them.
 */
extern alias server;
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BoardTests
{
    /// <summary>
    /// Row container of the player board; a board with no rows shows here as ScoreRow(Clone)
    /// (inactive) x50.
    /// </summary>
    const string Rows = "/UI/Lobbies/Leaderboard/List/Rows";
    /// <summary>
    /// Colour tag the board puts after the name of a player who is not online: carol's row has it,
    /// and logged-in alice's row does not.
    /// </summary>
    const string Offline = "[color RGBA(1.000, 0.922, 0.016, 1.000)]";

    /// <summary>
    /// daysAgo counts back from now in UTC. In these tests, 0.5 counts for Daily, 1.5 is in Weekly
    /// but not Daily, and 20 and 25 are in Monthly but not Weekly.
    /// </summary>
    static server::StatRecord Record(double daysAgo, int arena, int tank, int kills, int deaths, int score, Dictionary<string, int> counts = null) =>
        new server::StatRecord { date = DateTime.UtcNow.AddDays(-daysAgo), arena = arena, tank = tank, kills = kills, deaths = deaths, score = score,
            counts = counts ?? new Dictionary<string, int>() };

    // alice and bob in a team, carol alone; their past scores in total, phoenix, impulse and laser arenas.
    static GameRun WithScores()
    {
        GameRun game = new GameRun();
        game.server.teams.Add(new server::Team { id = 1, name = "Night Owls", tag = "NO" });
        game.server.accounts["alice"] = new server::Account("alice", "pw", 1) { team = 1, stats = {
            Record(0.5, 10, 0, 12, 4, 150000), Record(40, 50, 2, 5, 5, 40000) } };
        game.server.accounts["bob"] = new server::Account("bob", "pw", 2) { team = 1, stats = { Record(3, 30, 1, 7, 9, 60000) } };
        game.server.accounts["carol"] = new server::Account("carol", "pw", 3) { stats = {
            Record(20, 72, 3, 20, 2, 300000, new Dictionary<string, int> { ["flag_captures"] = 2, ["max_bounty"] = 12000 }),
            Record(25, 72, 3, 0, 0, 0, new Dictionary<string, int> { ["flag_captures"] = 1, ["max_bounty"] = 9000 }) } };
        game.LogIn("alice");
        game.Do("wait 1");
        return game;
    }

    [Fact]
    public void ThePlayerBoardShowsTheStoreMarksWhoIsOnlineAndFilters()
    {
        using var game = WithScores();
        game.Do("click /UI/Lobbies/Lobby/Leaderboard");
        game.WaitUntil(() => game.Show(Rows).Contains("carol"));

        string rows = game.Show(Rows);
        // The Replace chain escapes the brackets, parentheses and dots of the colour tag, so the
        // regex matches it literally.
        Assert.Matches("Position \"1\"\\s+Name \"carol\" " + Offline.Replace("[", "\\[").Replace("(", "\\(").Replace(")", "\\)").Replace("]", "\\]").Replace(".", "\\.")
            + "\\s+Kills \"20\"\\s+Deaths \"2\"\\s+Score \"300000\"\\s+Rank \"Private\"\\s+Team \"\"", rows);
        // Alice's two records add up: 12 + 5 kills = 17, 4 + 5 deaths = 9, and 150000 + 40000 =
        // 190000.
        Assert.Matches("Position \"2\"\\s+Name \"alice\"\\s+Kills \"17\"\\s+Deaths \"9\"\\s+Score \"190000\"\\s+Rank \"Cadet\"\\s+Team \"Night Owls\"", rows);
        // The header date is today in Pacific time, written month/day/year without leading zeros.
        string today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time")).ToString("M/d/yyyy");
        game.WaitUntil(() => game.Show("/UI/Lobbies/Leaderboard/Header").Contains(" All-Time Combined leaderboards generated on " + today));

        game.Do("click /UI/Lobbies/Leaderboard/Modes/Regular\nclick /UI/Lobbies/Leaderboard/Periods/Daily");
        game.WaitUntil(() => game.Show("/UI/Lobbies/Leaderboard/Header").Contains(" Daily Regular leaderboards"));
        // Regular Daily keeps only alice's half-day-old arena 10 record, so her kills show as 12
        // and carol's older records drop out.
        game.WaitUntil(() => game.Show(Rows).Contains("Kills \"12\""));
        Assert.DoesNotContain("carol", game.Show(Rows));

        game.Do("click /UI/Lobbies/Leaderboard/Modes/Phoenix\nclick /UI/Lobbies/Leaderboard/Periods/Weekly");
        // No record counts for Weekly Phoenix, so all 50 rows stay inactive.
        game.WaitUntil(() => game.Show(Rows).Contains("ScoreRow(Clone) (inactive) x50"));
        Assert.Contains(" Weekly Phoenix leaderboards", game.Show("/UI/Lobbies/Leaderboard/Header"));
    }

    [Fact]
    public void TheTeamBoardOpensTheTeamScreenAndBackReturnsToTheLobby()
    {
        using var game = WithScores();
        game.server.teams.Add(new server::Team { id = 2, name = "Dust Vipers", tag = "DV" });
        game.server.accounts["dan"] = new server::Account("dan", "pw", 4) { team = 2, stats = { Record(0.2, 10, 0, 1, 1, 200000) } };
        game.Do("click /UI/Lobbies/Lobby/TeamLeaderboard");
        game.WaitUntil(() => game.Show("/UI/Lobbies/TeamLeaderboard/List").Contains("Night Owls"));
        // Night Owls sums alice and bob: kills 12 + 5 + 7 = 24, deaths 4 + 5 + 9 = 18, and score
        // 150000 + 40000 + 60000 = 250000.
        Assert.Matches("Name \"Night Owls\"\\s+Tag \"NO\"\\s+Member \"alice\"\\s+Members \"2\"\\s+Kills \"24\"\\s+Deaths \"18\"\\s+Score \"250000\"",
            game.Show("/UI/Lobbies/TeamLeaderboard/List"));

        game.Do("click /UI/Lobbies/TeamLeaderboard/List/Rows/TeamRow(Clone)");
        game.WaitUntil(() => game.Show("/UI/Lobbies/Team").Contains("Name \"Night Owls [NO]\""));
        string team = game.Show("/UI/Lobbies/Team");
        Assert.Contains("Stats \"Members\t2\\nKills\t24\\nDeaths\t18\\nScore\t250000\"", team);
        Assert.Contains("Roster \"alice\tCadet\t190000\\nbob\tNewbie\t60000\\n\"", team);
        // While the team screen is open, the server reports alice at location 127.
        Assert.Equal(127, game.server.Online("alice").location);
        game.Do("click /UI/Lobbies/Team/Modes/Impulse");
        // Impulse keeps only bob's arena 30 record, so the team shows his 7 kills, 9 deaths and
        // 60000.
        Assert.Contains("Stats \"Members\t2\\nKills\t7\\nDeaths\t9\\nScore\t60000\"", game.Show("/UI/Lobbies/Team"));

        game.Do("click /UI/Lobbies/Team/Back");
        Assert.DoesNotContain("(inactive)", game.Show("/UI/Lobbies/Lobby").Split('\n')[0]);
        game.WaitUntil(() => game.server.Online("alice").location == 1);

        // After another team was viewed (the daily board's first row), the lobby's Team button shows the player's own.
        game.Do("click /UI/Lobbies/Lobby/TeamLeaderboard\nclick /UI/Lobbies/TeamLeaderboard/Periods/Daily");
        // Dan's 200000 scored today beats the 150000 that Night Owls scored today, so Dust Vipers
        // is the first daily row, the one clicked next.
        game.WaitUntil(() => game.Show("/UI/Lobbies/TeamLeaderboard/List/Rows/TeamRow(Clone)").Contains("Dust Vipers"));
        game.Do("click /UI/Lobbies/TeamLeaderboard/List/Rows/TeamRow(Clone)");
        game.WaitUntil(() => game.Show("/UI/Lobbies/Team").Contains("Name \"Dust Vipers [DV]\""));
        game.Do("click /UI/Lobbies/Team/Back\nclick /UI/Lobbies/Lobby/TeamButtons/Team");
        game.WaitUntil(() => game.Show("/UI/Lobbies/Team").Contains("Name \"Night Owls [NO]\""));
    }

    [Fact]
    public void ABoardRowOpensThePlayersStatSheet()
    {
        using var game = WithScores();
        game.Do("click /UI/Lobbies/Lobby/Leaderboard");
        game.WaitUntil(() => game.Show(Rows).Contains("carol"));

        // The first row is carol, the all-time leader, so her sheet is the one that opens.
        game.Do("click /UI/Lobbies/Leaderboard/List/Rows/ScoreRow(Clone)");
        game.WaitUntil(() => !game.Show("/UI/StatSheet/Sheet").Split('\n')[0].Contains("(inactive)"));
        string sheet = game.Show("/UI/StatSheet/Sheet");
        // Carol's sheet combines her two arena 72 records: 20 kills over 2 deaths gives the 10.00
        // ratio, and flag captures add to 2 + 1 = 3. The bounty takes the larger 12000 rather than
        // adding the 9000.
        foreach (string shown in new[] { "handleName \"Handle: carol\"", "teamName \"Team: None\"", "lasersKills \"20\"", "lasersRatio \"10.00\"",
            "regularScore \"0\"", "mammothDeaths \"2\"", "jackalKills \"0\"", "flagCaptures \"3\"", "maxBountyHeld \"12000\"", "totalScore \"300000\"",
            "totalRank \"Overall Rank: Private\"" })
            Assert.Contains(shown, sheet);
        Assert.Matches("embLasers\\s+None \\(inactive\\)\\s+Emblem1 [^\\n]*\\(inactive\\)\\s+Emblem2 [^\\n]*\\(inactive\\)\\s+Emblem3 \\[image RGBA\\(0\\.000, 1\\.000", sheet);
    }

    [Fact]
    public void PeriodsTheRowCapAndUnknownIdsFollowTheRules()
    {
        using var game = WithScores();
        // Sixty more players scored 1000 to 1059 in arena 70 a day and a half ago. That fills all
        // 50 weekly Lasers rows and leaves the lowest scorers, p9 among them, off the board.
        for (int i = 0; i < 60; i++)
            game.server.accounts["p" + i] = new server::Account("p" + i, "pw", (uint)(10 + i)) { stats = { Record(1.5, 70, 0, 1, 1, 1000 + i) } };
        string errors = "";
        // Every logged message is appended to errors, so later checks can find the HTTP error text
        // and make sure no exception was logged.
        Application.logMessageReceived += (text, trace, type) => errors += text + "\n";

        game.Do("click /UI/Lobbies/Lobby/Leaderboard\nwait 0.5\nclick /UI/Lobbies/Leaderboard/Modes/Lasers\nclick /UI/Lobbies/Leaderboard/Periods/Weekly");
        game.WaitUntil(() => game.Show("/UI/Lobbies/Leaderboard/Header").Contains("Weekly Lasers"));
        game.WaitUntil(() => game.Show(Rows).Contains("Name \"p59\""));
        Assert.DoesNotContain("ScoreRow(Clone) (inactive)", game.Show(Rows));
        Assert.DoesNotContain("p9\"", game.Show(Rows));
        Assert.DoesNotContain("carol", game.Show(Rows));
        game.Do("click /UI/Lobbies/Leaderboard/Periods/Monthly");
        game.WaitUntil(() => game.Show(Rows).Contains("carol"));
        game.Do("click /UI/Lobbies/Leaderboard/Periods/Daily");
        game.WaitUntil(() => game.Show(Rows).Contains("ScoreRow(Clone) (inactive) x50"));

        // No account has id 999, so the request fails with a 404 that is only logged, and the
        // sheet stays inactive.
        StatsBoxHandlerUI.Singleton.RequestStatSheet(999);
        game.WaitUntil(() => errors.Contains("GetUserStatSheet HTTP Error: HTTP/1.1 404"));
        Assert.Contains("Sheet (inactive)", game.Show("/UI/StatSheet"));
        Assert.DoesNotContain("Exception", errors);
    }
}
