using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Team screen: the team TeamDataHandler holds, its stats in one game mode and its roster. The
/// three sheets are fetched once per team and kept in DataCache until the server clears them.
/// </summary>
public class GetTeamData : MonoBehaviour
{
    private static GetTeamData _singleton;
    public static GetTeamData Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"GetTeamData instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    /// <summary>
    /// The team leaderboard's modes: 0 combined, 1 regular, 2 phoenix, 3 impulse, 4 lasers.
    /// </summary>
    public int currentGameMode;
    public TMP_Text teamName;
    public TMP_Text teamStats;
    public TMP_Text teamRoster;
    private IEnumerator currentRoutine;

    private void OnEnable()
    {
        TeamDataHandler.Singleton.onTeamScreen = true;
        RequestTeamData(currentGameMode);
        // 127 is "viewing a team roster" for #whereis.
        NetworkManager.Singleton.playerPool.UpdateClientLocation(127);
    }

    private void OnDisable()
    {
        TeamDataHandler.Singleton.onTeamScreen = false;
    }

    /// <summary>
    /// Also the mode buttons' call. A fetch still running for an older request is stopped first.
    /// </summary>
    public void RequestTeamData(int gameMode)
    {
        currentGameMode = gameMode;
        if (currentRoutine != null)
            StopCoroutine(currentRoutine);
        currentRoutine = IGetTeamData(TeamDataHandler.Singleton.teamId);
        StartCoroutine(currentRoutine);
    }

    /// <summary>
    /// Server paths (port 3001, as the leaderboards): /team_info/{id} one TeamEntry object;
    /// /team_stats/{id} a bare array of TeamEntry, one per game mode in currentGameMode's order;
    /// /team_roster/{id} a bare array of UserEntry, one per member.
    /// </summary>
    IEnumerator IGetTeamData(int teamId)
    {
        if (!DataCache.Singleton.teamInfoSheets.ContainsKey(teamId))
            yield return IGetSheet("team_info", teamId, DataCache.Singleton.teamInfoSheets);
        if (!DataCache.Singleton.teamStatSheets.ContainsKey(teamId))
            yield return IGetSheet("team_stats", teamId, DataCache.Singleton.teamStatSheets);
        if (!DataCache.Singleton.teamRosterSheets.ContainsKey(teamId))
            yield return IGetSheet("team_roster", teamId, DataCache.Singleton.teamRosterSheets);

        // After a failed fetch the screen keeps what it showed; the next request tries again.
        if (!DataCache.Singleton.teamInfoSheets.ContainsKey(teamId) || !DataCache.Singleton.teamStatSheets.ContainsKey(teamId)
            || !DataCache.Singleton.teamRosterSheets.ContainsKey(teamId))
            yield break;

        TeamEntry info = JsonUtility.FromJson<TeamEntry>(DataCache.Singleton.teamInfoSheets[teamId]);
        // Arrays come bare and are wrapped for JsonHelper, as the leaderboards do.
        TeamEntry stats = JsonHelper.FromJson<TeamEntry>("{\"Items\":" + DataCache.Singleton.teamStatSheets[teamId] + "}")[currentGameMode];
        UserEntry[] members = JsonHelper.FromJson<UserEntry>("{\"Items\":" + DataCache.Singleton.teamRosterSheets[teamId] + "}");

        teamName.text = info.name + " [" + info.tag + "]";
        teamStats.text = $"Members\t{info.nummembers}\nKills\t{stats.kills_total}\nDeaths\t{stats.deaths_total}\nScore\t{stats.score_total}";
        string rosterText = "";
        foreach (UserEntry member in members)
            rosterText += member.username + "\t" + member.rank + "\t" + member.score_total + "\n";
        teamRoster.text = rosterText;
    }

    /// <summary>
    /// Caches the raw body under the team id; a failure is only logged.
    /// </summary>
    IEnumerator IGetSheet(string path, int teamId, Dictionary<int, string> sheets)
    {
        string url = $"http://{NetworkManager.Singleton.ip}:3001/{path}/{teamId}";
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.Success)
                sheets[teamId] = webRequest.downloadHandler.text;
            else
                Debug.LogError($"GetTeamData {path} Error: " + webRequest.error);
        }
    }
}
