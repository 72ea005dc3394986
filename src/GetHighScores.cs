/*
 * Shows a leaderboard of up to 50 rows for one of five game modes and one of four periods (0, 1, 7
 * or 30). It downloads a mode and period list from the game server over HTTP only when the JSON
 * cached for it in DataCache is missing, and reuses the cache otherwise. OnEnable builds the row
 * pool once, starts the timestamp fetch if needed and starts the score coroutine. PopulateTable
 * restarts that coroutine after SetGameMode or SetGamePeriod change the selection. The score
 * coroutine fills rows through _PopulateTable and then writes the date header, which the timestamp
 * coroutine also rewrites when its response arrives.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

public class GetHighScores : MonoBehaviour
{
    /// <summary>
    /// Index 0 to 4 into both gameModes and gameModesTitles; a value outside that range makes the
    /// header lookup throw.
    /// </summary>
    public int gameMode;
    /// <summary>
    /// Only 0, 1, 7 and 30 select a cache slot; any other value fetches and fills nothing, and
    /// leaves the period word out of the header.
    /// </summary>
    public int gamePeriod;
    /// <summary>
    /// URL path segments, in the same order as gameModesTitles, so one gameMode index picks both
    /// the request path and the header title.
    /// </summary>
    private List<string> gameModes;
    private List<string> gameModesTitles;
    public GameObject highScoreEntry;
    public Transform highScoreEntries;
    public TMP_Text dateText;
    public UnityEngine.UI.ScrollRect scrollRect;
    
    /// <summary>
    /// Holds the running score iterator so PopulateTable can stop and dispose it before starting a
    /// new one.
    /// </summary>
    IEnumerator currentRoutine;

    /// <summary>
    /// Last parsed timestamp response, read only by _SetTimeStamp right after it is assigned.
    /// </summary>
    private JsonTimestamp jsonInfo;

    /// <summary>
    /// Formatted Pacific-time string built by _LoadTimeStamp and appended to the header text.
    /// </summary>
    private string _hsTimeHeader;

    private void Awake()
    {
        gameModes = new List<string>();
        gameModes.Add("combined");
        gameModes.Add("regular");
        gameModes.Add("phoenix");
        gameModes.Add("impulse");
        gameModes.Add("lasers");

        gameModesTitles = new List<string>();
        gameModesTitles.Add("Combined");
        gameModesTitles.Add("Regular");
        gameModesTitles.Add("Phoenix");
        gameModesTitles.Add("Impulse");
        gameModesTitles.Add("Lasers");
    }

    private void OnEnable()
    {
        // The row pool is built only on the first enable; later enables reuse the same 50
        // children, which _PopulateTable shows or hides.
        if (highScoreEntries.childCount == 0)
        {
            // 50 must match the limit in _PopulateTable's hiding loop and the most positive-score
            // entries a list may hold.
            for (int i = 0; i < 50; ++i)
            {
                Instantiate(highScoreEntry, Vector3.zero, Quaternion.identity, highScoreEntries);
            }
        }
        
        
        // The timestamp request runs alongside the score request and is not awaited; the header
        // is built again when the timestamps arrive.
        if (!DataCache.Singleton.timestampsReceived)
        {
            StartCoroutine(IGetTimestamp());
        }
        


        // The iterator is kept in a field before starting so PopulateTable can stop this exact
        // instance.
        currentRoutine = IGetHighScores();
        StartCoroutine(currentRoutine);


        NetworkManager.Singleton.playerPool.UpdateClientLocation(126); //126 id for leaderboard locations
    }

    /// <summary>
    /// Copies the server's Unix-second timestamps into DataCache and sets the received flag, so
    /// later enables skip the timestamp request. The daily slot takes the same day value as
    /// all-time.
    /// </summary>
    private void _SetTimeStamp()
    {
        DataCache.Singleton.timestampAllTime = DateTimeOffset.FromUnixTimeSeconds(jsonInfo.day).DateTime;
        DataCache.Singleton.timestampDaily = DataCache.Singleton.timestampAllTime;
        DataCache.Singleton.timestampWeekly = DateTimeOffset.FromUnixTimeSeconds(jsonInfo.week).DateTime;
        DataCache.Singleton.timestampMonthly = DateTimeOffset.FromUnixTimeSeconds(jsonInfo.month).DateTime;
        DataCache.Singleton.timestampsReceived = true;
    }
    
    private void _LoadTimeStamp()
    {
        // Daily is the default, so periods 0 and 1, and any unlisted period, show the day
        // timestamp.
        var tsToLoad = DataCache.Singleton.timestampDaily;
        if (gamePeriod == 7)
            tsToLoad = DataCache.Singleton.timestampWeekly;
        if (gamePeriod == 30)
            tsToLoad = DataCache.Singleton.timestampMonthly;


        // This Windows-style zone id is not known on every platform; where it is missing, the
        // IANA id of the same zone is used.
        TimeZoneInfo tst;
        try
        {
            tst = TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time");
        }
        catch (TimeZoneNotFoundException)
        {
            tst = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
        }
        // The DateTime from FromUnixTimeSeconds has an unspecified Kind, which ConvertTimeFromUtc
        // treats as UTC.
        DateTime destinationTimeZone = TimeZoneInfo.ConvertTimeFromUtc(tsToLoad, tst);
        // Month and day are unpadded, and the hour is two-digit 12-hour with an AM/PM marker.
        _hsTimeHeader = destinationTimeZone.ToString("M/d/yyyy hh:mm tt") + " PST";
    }

    /// <summary>
    /// Rebuilds the header from the current gameMode and gamePeriod. For example, period 7 and mode
    /// 2 give " Weekly Phoenix leaderboards generated on " followed by the Pacific time and " PST",
    /// with the leading space kept.
    /// </summary>
    private void _SetHighScoresDateHeader()
    {
        _LoadTimeStamp();
        
        string headerText = (" ");
        switch (gamePeriod)
        {
            case 0:
                headerText += ("All-Time ");
                break;
            case 1:
                headerText += ("Daily ");
                break;
            case 7:
                headerText += ("Weekly ");
                break;
            case 30:
                headerText += ("Monthly ");
                break;
        }

        headerText += gameModesTitles[gameMode] + " leaderboards generated on " + _hsTimeHeader;  

        dateText.text = headerText;
    }

    /// <summary>
    /// Fills pooled rows in list order, skipping entries whose score_total is not positive, so
    /// ranks shown stay consecutive. For example, scores 120, 0, 80 fill rows numbered 1 and 2, and
    /// rows 3 to 50 are hidden. A list with more than 50 positive entries runs past the pool and
    /// throws.
    /// </summary>
    private void _PopulateTable(UserEntry[] userEntries)
    {
        // Fetched once per call so each row can be checked against the players currently
        // connected.
        var players = NetworkManager.Singleton.playerPool.ConnectedPlayers();
        int idx = 0;

        foreach (var entry in userEntries)
        {
            if (entry.score_total > 0)
            {
                // idx counts only shown entries, so it is both the row index and, plus one, the
                // displayed rank.
                var c = highScoreEntries.GetChild(idx);
                c.gameObject.SetActive(true);
                c.GetChild(0).GetComponent<TMP_Text>().text = $"{1+idx}";
                
                var usrtext = c.GetChild(1).GetComponent<TMP_Text>();
                string tag = null;
                // The tag is used only when the player has a team, the tag flag equals 1 and the
                // tag is not blank.
                if (entry.teamid > 0 && entry.teamtagon == 1 && !string.IsNullOrWhiteSpace(entry.teamtag))
                {
                    tag = entry.teamtag;
                }
                // Tag and name are joined with no separator, so tag "ABC" and name "bob" show as
                // "ABCbob".
                usrtext.text = (string.IsNullOrWhiteSpace(tag))
                    ? $"{entry.username}"
                    : $"{tag}{entry.username}";
                // Rows are reused across refreshes, so old listeners must be removed; otherwise a
                // click would open stat sheets for every earlier occupant of the row.
                c.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                // The lambda captures this iteration's entry, so each row requests its own
                // player's pid.
                c.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { _RequestStatSheet(entry.pid); });
                // Yellow by default, switched to white when a connected player's name matches the
                // entry's username, ignoring case.
                usrtext.color = Color.yellow;
                foreach (var player in players)
                {
                    if(player.info.name.ToLower() == entry.username.ToLower())
                        usrtext.color = Color.white; //if player is currently connected, highlight
                }
                // Child order in the row prefab: 0 rank number, 1 name, 2 kills, 3 deaths, 4
                // score, 5 rank text, 6 team name, 7 emblem container.
                c.GetChild(2).GetComponent<TMP_Text>().text = entry.kills_total.ToString();
                c.GetChild(3).GetComponent<TMP_Text>().text = entry.deaths_total.ToString();
                c.GetChild(4).GetComponent<TMP_Text>().text = entry.score_total.ToString();
                c.GetChild(5).GetComponent<TMP_Text>().text = entry.rank;
                c.GetChild(6).GetComponent<TMP_Text>().text = entry.teamname;
                
                // Tier and color are derived from total_score, a field separate from score_total,
                // which is used for the filter and the score column.
                int iTierID = RankConversion.scoreToEmblemTierId(entry.total_score);
                int iColorID = RankConversion.scoreToEmblemColorId(entry.total_score);
                
                // Every emblem child is hidden first so a reused row never shows the previous
                // occupant's emblem next to the new one.
                for (int j = 0; j < c.GetChild(7).childCount; ++j)
                {
                    c.GetChild(7).GetChild(j).gameObject.SetActive(false);
                }
                // The tier id is used directly as a child index, so it must be below the number of
                // emblem children.
                var t = c.GetChild(7).GetChild(iTierID);
                t.gameObject.SetActive(true);
                // Tier 0 keeps its prefab color, and only higher tiers are tinted from the lobby
                // palette.
                if (iTierID > 0)
                {
                    t.GetComponent<UnityEngine.UI.Image>().color = LobbyPlayerList.Singleton.emblemColors[iColorID];
                }
                
                ++idx;
            }
        }
        
        
        // Hides the pool rows left over after the last shown entry, which stops a shorter list
        // from displaying stale rows.
        for (; idx < 50; ++idx)
        {
            highScoreEntries.GetChild(idx).gameObject.SetActive(false);
        }
    }

    void _RequestStatSheet(int playerId)
    {
        StatsBoxHandlerUI.Singleton.RequestStatSheet(playerId);
    }

    /// <summary>
    /// Called after the mode or period changes. It stops any fetch still in flight so its response
    /// cannot fill the table after the new one, then starts a fresh load for the current selection.
    /// </summary>
    public void PopulateTable()
    {
        StopCoroutine(currentRoutine);
        // A stopped coroutine does not leave its using block by itself; disposing it does.
        (currentRoutine as IDisposable)?.Dispose();

        currentRoutine = IGetHighScores();
        StartCoroutine(currentRoutine);
        
        // A normalized y of 1 is the top of the scroll view, so each new list starts scrolled to
        // its first row.
        var tempVector2 = scrollRect.normalizedPosition;
        tempVector2.y = 1f;
        scrollRect.normalizedPosition = tempVector2;
    }

    /// <summary>
    /// Only stores the value; nothing reloads until PopulateTable runs.
    /// </summary>
    public void SetGameMode(int newGameMode)
    {
        gameMode = newGameMode;
    }

    public void SetGamePeriod(int newGamePeriod)
    {
        gamePeriod = newGamePeriod;
    }

    /// <summary>
    /// Checks the cache slot for the current mode and period, downloads it only if empty, then
    /// parses whichever string the slot holds and fills the table and header. The fields are read
    /// again after the request yields, so the response is filed under whatever selection is current
    /// when it arrives.
    /// </summary>
    IEnumerator IGetHighScores()
    {
        string newURL = "http://" + NetworkManager.Singleton.ip + ":3001/highscores/";

        bool bDoWebRequest = false;
        switch (gameMode)
        {
            case 0:
            {
                // A cached string shorter than two characters counts as not yet loaded, which
                // triggers a download.
                if (gamePeriod == 0 && DataCache.Singleton.jsonAllTime.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 1 && DataCache.Singleton.jsonDaily.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 7 && DataCache.Singleton.jsonWeekly.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 30 && DataCache.Singleton.jsonMonthly.Length < 2)
                    bDoWebRequest = true;
                break;
            }
            case 1:
            {
                if (gamePeriod == 0 && DataCache.Singleton.jsonAllTime_Regular.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 1 && DataCache.Singleton.jsonDaily_Regular.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 7 && DataCache.Singleton.jsonWeekly_Regular.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 30 && DataCache.Singleton.jsonMonthly_Regular.Length < 2)
                    bDoWebRequest = true;
                break;
            }
            case 2:
            {
                if (gamePeriod == 0 && DataCache.Singleton.jsonAllTime_Phoenix.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 1 && DataCache.Singleton.jsonDaily_Phoenix.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 7 && DataCache.Singleton.jsonWeekly_Phoenix.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 30 && DataCache.Singleton.jsonMonthly_Phoenix.Length < 2)
                    bDoWebRequest = true;
                break;
            }
            case 3:
            {
                if (gamePeriod == 0 && DataCache.Singleton.jsonAllTime_Impulse.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 1 && DataCache.Singleton.jsonDaily_Impulse.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 7 && DataCache.Singleton.jsonWeekly_Impulse.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 30 && DataCache.Singleton.jsonMonthly_Impulse.Length < 2)
                    bDoWebRequest = true;
                break;
            }
            case 4:
            {
                if (gamePeriod == 0 && DataCache.Singleton.jsonAllTime_Lasers.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 1 && DataCache.Singleton.jsonDaily_Lasers.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 7 && DataCache.Singleton.jsonWeekly_Lasers.Length < 2)
                    bDoWebRequest = true;
                if (gamePeriod == 30 && DataCache.Singleton.jsonMonthly_Lasers.Length < 2)
                    bDoWebRequest = true;
                break;
            }
        }

        // When the slot is already filled no request is made, and the method goes straight to
        // parsing the cached string.
        if (bDoWebRequest)
        {
            var url = newURL + gameModes[gameMode] + "/" + gamePeriod;
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                // Control returns to Unity here until the request completes; the using block then
                // disposes the request.
                yield return webRequest.SendWebRequest();
                switch (webRequest.result)
                {
                    // Failures are only logged and nothing is cached, so the slot stays empty and
                    // the next load for this selection requests it again.
                    case UnityWebRequest.Result.ConnectionError:
                        Debug.LogError("IGetHighScores WebRequest Error!");
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        Debug.LogError("IGetHighScores Error: " + webRequest.error);
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        Debug.LogError("IGetHighScores HTTP Error: " + webRequest.error);
                        break;
                    case UnityWebRequest.Result.Success:


                        // The response body is placed as the value of an "Items" key, and this
                        // wrapped form is both what is cached and what JsonHelper.FromJson parses
                        // below.
                        string outJson = "{\"Items\":" + webRequest.downloadHandler.text + "}";
                        switch (gamePeriod)
                        {
                            case 0:
                                switch (gameMode)
                                {
                                    case 0:
                                        DataCache.Singleton.jsonAllTime = outJson;
                                        break;
                                    case 1:
                                        DataCache.Singleton.jsonAllTime_Regular = outJson;
                                        break;
                                    case 2:
                                        DataCache.Singleton.jsonAllTime_Phoenix = outJson;
                                        break;
                                    case 3:
                                        DataCache.Singleton.jsonAllTime_Impulse = outJson;
                                        break;
                                    case 4:
                                        DataCache.Singleton.jsonAllTime_Lasers = outJson;
                                        break;
                                }
                                break;
                            case 1:
                                switch (gameMode)
                                {
                                    case 0:
                                        DataCache.Singleton.jsonDaily = outJson;
                                        break;
                                    case 1:
                                        DataCache.Singleton.jsonDaily_Regular = outJson;
                                        break;
                                    case 2:
                                        DataCache.Singleton.jsonDaily_Phoenix = outJson;
                                        break;
                                    case 3:
                                        DataCache.Singleton.jsonDaily_Impulse = outJson;
                                        break;
                                    case 4:
                                        DataCache.Singleton.jsonDaily_Lasers = outJson;
                                        break;
                                }
                                break;
                            case 7:
                                switch (gameMode)
                                {
                                    case 0:
                                        DataCache.Singleton.jsonWeekly = outJson;
                                        break;
                                    case 1:
                                        DataCache.Singleton.jsonWeekly_Regular = outJson;
                                        break;
                                    case 2:
                                        DataCache.Singleton.jsonWeekly_Phoenix = outJson;
                                        break;
                                    case 3:
                                        DataCache.Singleton.jsonWeekly_Impulse = outJson;
                                        break;
                                    case 4:
                                        DataCache.Singleton.jsonWeekly_Lasers = outJson;
                                        break;
                                }
                                break;
                            case 30:
                                switch (gameMode)
                                {
                                    case 0:
                                        DataCache.Singleton.jsonMonthly = outJson;
                                        break;
                                    case 1:
                                        DataCache.Singleton.jsonMonthly_Regular = outJson;
                                        break;
                                    case 2:
                                        DataCache.Singleton.jsonMonthly_Phoenix = outJson;
                                        break;
                                    case 3:
                                        DataCache.Singleton.jsonMonthly_Impulse = outJson;
                                        break;
                                    case 4:
                                        DataCache.Singleton.jsonMonthly_Lasers = outJson;
                                        break;
                                }
                                break;
                        }
                        break;
                }
            }
        }
        
        // Runs whether or not a request was made or succeeded, parsing whatever the slot for this
        // mode and period now holds.
        switch (gamePeriod)
        {
            case 0:
                switch (gameMode)
                {
                    case 0:
                        UserEntry[] userEntryAllTimeCombined =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonAllTime);
                        _PopulateTable(userEntryAllTimeCombined);
                        break;
                    case 1:
                        UserEntry[] userEntryAllTimeRegular =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonAllTime_Regular);
                        _PopulateTable(userEntryAllTimeRegular);
                        break;
                    case 2:
                        UserEntry[] userEntryAllTimePhoenix =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonAllTime_Phoenix);
                        _PopulateTable(userEntryAllTimePhoenix);
                        break;
                    case 3:
                        UserEntry[] userEntryAllTimeImpulse =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonAllTime_Impulse);
                        _PopulateTable(userEntryAllTimeImpulse);
                        break;
                    case 4:
                        UserEntry[] userEntryAllTimeLasers =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonAllTime_Lasers);
                        _PopulateTable(userEntryAllTimeLasers);
                        break;
                }
                break;
            case 1:
                switch (gameMode)
                {
                    case 0:
                        UserEntry[] userEntryDailyCombined =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonDaily);
                        _PopulateTable(userEntryDailyCombined);
                        break;
                    case 1:
                        UserEntry[] userEntryDailyRegular =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonDaily_Regular);
                        _PopulateTable(userEntryDailyRegular);
                        break;
                    case 2:
                        UserEntry[] userEntryDailyPhoenix =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonDaily_Phoenix);
                        _PopulateTable(userEntryDailyPhoenix);
                        break;
                    case 3:
                        UserEntry[] userEntryDailyImpulse =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonDaily_Impulse);
                        _PopulateTable(userEntryDailyImpulse);
                        break;
                    case 4:
                        UserEntry[] userEntryDailyLasers =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonDaily_Lasers);
                        _PopulateTable(userEntryDailyLasers);
                        break;
                }
                break;
            case 7:
                switch (gameMode)
                {
                    case 0:
                        UserEntry[] userEntryWeeklyCombined =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonWeekly);
                        _PopulateTable(userEntryWeeklyCombined);
                        break;
                    case 1:
                        UserEntry[] userEntryWeeklyRegular =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonWeekly_Regular);
                        _PopulateTable(userEntryWeeklyRegular);
                        break;
                    case 2:
                        UserEntry[] userEntryWeeklyPhoenix =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonWeekly_Phoenix);
                        _PopulateTable(userEntryWeeklyPhoenix);
                        break;
                    case 3:
                        UserEntry[] userEntryWeeklyImpulse =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonWeekly_Impulse);
                        _PopulateTable(userEntryWeeklyImpulse);
                        break;
                    case 4:
                        UserEntry[] userEntryWeeklyLasers =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonWeekly_Lasers);
                        _PopulateTable(userEntryWeeklyLasers);
                        break;
                }
                break;
            case 30:
                switch (gameMode)
                {
                    case 0:
                        UserEntry[] userEntryMonthlyCombined =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonMonthly);
                        _PopulateTable(userEntryMonthlyCombined);
                        break;
                    case 1:
                        UserEntry[] userEntryMonthlyRegular =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonMonthly_Regular);
                        _PopulateTable(userEntryMonthlyRegular);
                        break;
                    case 2:
                        UserEntry[] userEntryMonthlyPhoenix =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonMonthly_Phoenix);
                        _PopulateTable(userEntryMonthlyPhoenix);
                        break;
                    case 3:
                        UserEntry[] userEntryMonthlyImpulse =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonMonthly_Impulse);
                        _PopulateTable(userEntryMonthlyImpulse);
                        break;
                    case 4:
                        UserEntry[] userEntryMonthlyLasers =
                            JsonHelper.FromJson<UserEntry>(DataCache.Singleton.jsonMonthly_Lasers);
                        _PopulateTable(userEntryMonthlyLasers);
                        break;
                }
                break;
        }
        // Runs after the table is filled, using the timestamps already in DataCache, which may not
        // have arrived yet.
        _SetHighScoresDateHeader();
    }


    #region timestampTests
    /// <summary>
    /// Fetches the server's day, week and month timestamps once. On success it stores them in
    /// DataCache and rebuilds the header, which the score coroutine may already have written. On
    /// failure it only logs, so the received flag stays false and the next enable retries.
    /// </summary>
    IEnumerator IGetTimestamp()
    {
        string newURL = "http://" + NetworkManager.Singleton.ip + ":3001/highscores_timestamp";

        using (UnityWebRequest webRequest = UnityWebRequest.Get(newURL))
        {
            yield return webRequest.SendWebRequest();
            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                    Debug.LogError("IGetTimestamp WebRequest Error!");
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError("IGetTimestamp Error: " + webRequest.error);
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError("IGetTimestamp HTTP Error: " + webRequest.error);
                    break;
                case UnityWebRequest.Result.Success:
                    // JsonUtility maps the response's day, week and month fields onto
                    // JsonTimestamp, and these are read as Unix seconds.
                    jsonInfo = JsonUtility.FromJson<JsonTimestamp>(webRequest.downloadHandler.text);
                    _SetTimeStamp();
                    _SetHighScoresDateHeader();
                    break;
            }
        }
    }
    #endregion
}
