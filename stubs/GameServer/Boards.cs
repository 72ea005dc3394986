// Game-server stand-in: the HTTP side on 127.0.0.1:3001, the leaderboards, team sheets and stat sheets computed from the store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

public partial class GameServer
{
    // The port GetHighScores, GetTeamHighScores, GetTeamData and StatsBoxHandlerUI fix.
    public const int httpPort = 3001;

    // The boards' modes in the order of their paths; null (combined) takes every mode.
    private static readonly string[] boardModes = { "combined", "regular", "phoenix", "impulse", "lasers" };
    private static readonly int[] boardPeriods = { 0, 1, 7, 30 };
    // The stat sheet's names of the modes and the tanks by tank id.
    private static readonly string[] sheetModes = { "regular", "phoenix", "force", "lasers" };
    private static readonly string[] sheetTanks = { "jackal", "lite", "cham", "mammoth" };

    private TcpListener http;
    // The tick and the HTTP thread share the store under this lock.
    private readonly object gate = new object();

    // A plain HTTP/1.1 server: one GET a connection, answered and closed.
    private void StartHttp()
    {
        try
        {
            http = new TcpListener(IPAddress.Loopback, httpPort);
            http.Start();
        }
        catch (SocketException e)
        {
            Console.WriteLine($"HTTP on port {httpPort} not started: {e.Message}");
            http = null;
            return;
        }
        TcpListener listener = http;
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // stopped
        }) { IsBackground = true }.Start();
    }

    private void StopHttp()
    {
        http?.Stop();
        http = null;
    }

    private void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                // "GET /path HTTP/1.1", then the headers up to an empty line.
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                string body = null;
                if (request.Length == 3 && request[0] == "GET")
                    lock (gate)
                        body = Answer(request[1].Split('?')[0].Trim('/').Split('/'));
                byte[] content = Encoding.UTF8.GetBytes(body ?? "not found");
                byte[] head = Encoding.ASCII.GetBytes((body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK")
                    + $"\r\nContent-Type: application/json\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
            }
            catch (IOException) { } // the client went away
        }
    }

    /// <summary>
    /// The JSON for a request's path, or null (404) for an unknown path, mode, period or id.
    /// </summary>
    public string Answer(string[] path)
    {
        int id = 0;
        bool board = path.Length == 3 && Array.IndexOf(boardModes, path[1]) >= 0 && int.TryParse(path[2], out id) && Array.IndexOf(boardPeriods, id) >= 0;
        bool sheet = path.Length == 2 && int.TryParse(path[1], out id);
        string mode = board && path[1] != "combined" ? path[1] : null;
        Team team = sheet ? teams.FirstOrDefault(t => t.id == id) : null;
        Account account = sheet ? accounts.Values.FirstOrDefault(a => a.serverPId == id) : null;
        DateTime since = board && id > 0 ? DateTime.UtcNow.AddDays(-id) : DateTime.MinValue;

        switch (path[0])
        {
            case "highscores_timestamp" when path.Length == 1:
                // The boards are made when asked for.
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                return Json(new { day = now, week = now, month = now });
            case "highscores" when board:
                return Json(accounts.Values.Select(a => PlayerEntry(a, mode, since)).Where(e => e.score_total > 0)
                    .OrderByDescending(e => e.score_total).Take(50));
            case "team_highscores" when board:
                return Json(teams.Select(t => TeamTotals(t, mode, since)).Where(e => e.score_total > 0)
                    .OrderByDescending(e => e.score_total).Take(50));
            case "stats" when account != null:
                return Json(StatSheet(account));
            case "team_info" when team != null:
                return Json(TeamTotals(team, null, DateTime.MinValue));
            case "team_stats" when team != null:
                return Json(boardModes.Select(m => TeamTotals(team, m == "combined" ? null : m, DateTime.MinValue)));
            case "team_roster" when team != null:
                return Json(Members(team).Select(a => PlayerEntry(a, null, DateTime.MinValue)).OrderByDescending(e => e.score_total));
        }
        return null;
    }

    private static string Json(object value) => JsonSerializer.Serialize(value);

    // The board mode of an arena, as ArenaPool groups the arenas; other arenas (practice, mayhem) are on no board.
    private static string ModeOf(int arena) =>
        arena >= 10 && arena < 20 ? "regular" : arena >= 30 && arena < 40 ? "impulse" : arena >= 50 && arena < 60 ? "phoenix"
        : arena >= 70 && arena < 80 ? "lasers" : null;

    // The account's records of one board mode (null: every mode) since a time.
    private static IEnumerable<StatRecord> Records(Account account, string mode, DateTime since) =>
        account.stats.Where(r => ModeOf(r.arena) != null && (mode == null || ModeOf(r.arena) == mode) && r.date >= since);

    private IEnumerable<Account> Members(Team team) => accounts.Values.Where(a => a.team == team.id);

    // UserEntry (ServerStats.cs); the emblem and the rank text follow the all-time total.
    private UserEntry PlayerEntry(Account account, string mode, DateTime since)
    {
        List<StatRecord> records = Records(account, mode, since).ToList();
        int total = Records(account, null, DateTime.MinValue).Sum(r => r.score);
        Team team = TeamOf(account);
        return new UserEntry
        {
            pid = (int)account.serverPId,
            username = account.name,
            teamid = team?.id ?? 0,
            total_score = total,
            kills_total = records.Sum(r => r.kills),
            deaths_total = records.Sum(r => r.deaths),
            score_total = records.Sum(r => r.score),
            rank = RankConversion.ScoreToRank(total),
            teamname = team?.name ?? "",
            teamtag = team?.tag ?? "",
        };
    }

    // TeamEntry (TeamEntry.cs), totalled from the members; username is the member with the best score.
    private TeamEntry TeamTotals(Team team, string mode, DateTime since)
    {
        List<UserEntry> members = Members(team).Select(a => PlayerEntry(a, mode, since)).OrderByDescending(e => e.score_total).ToList();
        return new TeamEntry
        {
            id = team.id,
            name = team.name,
            tag = team.tag ?? "",
            nummembers = members.Count,
            username = members.Count > 0 ? members[0].username : "",
            kills_total = members.Sum(e => e.kills_total),
            deaths_total = members.Sum(e => e.deaths_total),
            score_total = members.Sum(e => e.score_total),
        };
    }

    // StatSheetInfo's fields: all-time kills, deaths and score per mode and per tank, and the summed counts.
    private Dictionary<string, object> StatSheet(Account account)
    {
        Team team = TeamOf(account);
        Dictionary<string, object> sheet = new Dictionary<string, object>
        {
            ["user_name"] = account.name,
            ["team_id"] = (int)(team?.id ?? 0),
            ["team_name"] = team?.name ?? "",
        };
        void Add(string name, IEnumerable<StatRecord> records)
        {
            sheet["kills_" + name] = records.Sum(r => r.kills);
            sheet["deaths_" + name] = records.Sum(r => r.deaths);
            sheet["score_" + name] = records.Sum(r => r.score);
        }
        for (int i = 0; i < sheetModes.Length; i++)
            Add(sheetModes[i], Records(account, boardModes[i + 1], DateTime.MinValue));
        for (int i = 0; i < sheetTanks.Length; i++)
            Add(sheetTanks[i], Records(account, null, DateTime.MinValue).Where(r => r.tank == i));
        foreach (StatRecord record in account.stats)
            foreach (KeyValuePair<string, int> count in record.counts)
            {
                int had = sheet.TryGetValue(count.Key, out object value) ? (int)value : 0;
                sheet[count.Key] = count.Key.StartsWith("max_") ? Math.Max(had, count.Value) : had + count.Value;
            }
        return sheet;
    }

    // The JSON shapes of the client's classes, with its field names.
    public class UserEntry
    {
        public int pid { get; set; }
        public string username { get; set; }
        public int teamid { get; set; }
        public int teamtagon { get; set; }
        public int total_score { get; set; }
        public int kills_total { get; set; }
        public int deaths_total { get; set; }
        public int score_total { get; set; }
        public string rank { get; set; }
        public string teamname { get; set; }
        public string teamtag { get; set; }
    }

    public class TeamEntry
    {
        public int id { get; set; }
        public string name { get; set; }
        public string tag { get; set; }
        public int nummembers { get; set; }
        public string username { get; set; }
        public int kills_total { get; set; }
        public int deaths_total { get; set; }
        public int score_total { get; set; }
    }
}
