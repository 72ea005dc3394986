/*
 * Shows a team leaderboard of up to 50 rows for one game mode and one period, with a header saying
 * when the boards were generated. Enabling the object builds the row pool once, fetches the server
 * timestamps if DataCache lacks them, and starts a coroutine. That coroutine downloads the
 * selected board only when its cached JSON is still short, stores it in DataCache, then fills the
 * rows from the cache. gameMode (0-4) indexes the mode lists and gamePeriod (0, 1, 7 or 30) picks
 * the period; the setters only store them, and PopulateTable restarts the coroutine to apply them.
 * Clicking a row stores its team id and swaps to the team screen.
 */
using Riptide;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Net;
using TMPro;

public class GetTeamHighScores : MonoBehaviour
{
    /// <summary>
    /// Shown in place of this object when a row is clicked.
    /// </summary>
    public GameObject teamScreen;
    /// <summary>
    /// 0 combined, 1 regular, 2 phoenix, 3 impulse, 4 lasers, matching the list order built in
    /// Awake; other values load no board.
    /// </summary>
    public int gameMode;
    /// <summary>
    /// 0 all-time, 1 daily, 7 weekly, 30 monthly; other values load no board and give a header with
    /// no period word.
    /// </summary>
    public int gamePeriod;
    /// <summary>
    /// Lower-case mode names placed in the request path, indexed by gameMode.
    /// </summary>
    private List<string> gameModes;
    /// <summary>
    /// Display names for the header, kept index-aligned with gameModes.
    /// </summary>
    private List<string> gameModesTitles;
    public GameObject highScoreEntry;
    /// <summary>
    /// Parent of the pooled rows; child position is rank position, so row k shows rank k + 1.
    /// </summary>
    public Transform highScoreEntries;
    public TMP_Text dateText;
    public ScrollRect scrollRect;
    /// <summary>
    /// The running board coroutine, kept so PopulateTable can stop and dispose this exact instance
    /// before starting a new one.
    /// </summary>
    private IEnumerator currentRoutine;
    /// <summary>
    /// Last parsed timestamp reply; _SetTimeStamp reads it right after IGetTimestamp fills it.
    /// </summary>
    private JsonTimestamp jsonInfo;
    /// <summary>
    /// Formatted Pacific time text built by _LoadTimeStamp and appended to the header.
    /// </summary>
    string _hsTimeHeader;

    /// <summary>
    /// Building the lists in Awake means they exist before OnEnable's coroutine or any header text
    /// indexes them.
    /// </summary>
    void Awake( )
    {
        gameModes = new List<string>( );
        gameModes.Add( "combined" );
        gameModes.Add( "regular" );
        gameModes.Add( "phoenix" );
        gameModes.Add( "impulse" );
        gameModes.Add( "lasers" );

        gameModesTitles = new List<string>( );
        gameModesTitles.Add( "Combined" );
        gameModesTitles.Add( "Regular" );
        gameModesTitles.Add( "Phoenix" );
        gameModesTitles.Add( "Impulse" );
        gameModesTitles.Add( "Lasers" );
    }

    void OnEnable( )
    {
        // Instantiate High Score Entries
        if ( highScoreEntries.childCount == 0 )
        {
            // Rows are made only when the container is empty, so re-enabling reuses the same 50
            // rows. Row i sits at local y = -40 - 60i: row 0 at -40, row 1 at -100, row 49 at
            // -2980, all at x 985.
            int yOffset = -40;
            for ( int i = 0; i < 50; i++ )
            {
                GameObject entry = Instantiate( highScoreEntry, Vector3.zero, Quaternion.identity, highScoreEntries );
                entry.transform.localPosition = new Vector3( 985f, yOffset, 0f );
                yOffset -= 60;
            }
        }

        // The timestamp request runs only until one succeeds; a failed fetch leaves the flag
        // false, so the next enable tries again.
        if ( !DataCache.Singleton.timestampsReceived )
            StartCoroutine( IGetTimestamp( ) );

        currentRoutine = IGetTeamHighScores( );
        StartCoroutine( currentRoutine );

        // Most likely client is sitting in the lobby so we want to keep track of them
        NetworkManager.Singleton.playerPool.UpdateClientLocation( 125 );
    }

    /// <summary>
    /// Converts the reply's Unix seconds into DateTime values in DataCache. All-time and daily
    /// share the day value, and the received flag is set last, after all four are written.
    /// </summary>
    private void _SetTimeStamp( )
    {
        DataCache.Singleton.timestampAllTime = DateTimeOffset.FromUnixTimeSeconds( (long) jsonInfo.day ).DateTime;
        DataCache.Singleton.timestampDaily = DataCache.Singleton.timestampAllTime;
        DataCache.Singleton.timestampWeekly = DateTimeOffset.FromUnixTimeSeconds( (long) jsonInfo.week ).DateTime;
        DataCache.Singleton.timestampMonthly = DateTimeOffset.FromUnixTimeSeconds( (long) jsonInfo.month ).DateTime;
        DataCache.Singleton.timestampsReceived = true;
    }

    /// <summary>
    /// Picks the cached timestamp for gamePeriod and formats it as Pacific time into _hsTimeHeader.
    /// </summary>
    private void _LoadTimeStamp( )
    {
        // all-time
        DateTime hsTime = DataCache.Singleton.timestampDaily;

        // Periods 0 and 1, and any unknown period, keep the day value read above.
        if ( gamePeriod == 7 )
            hsTime = DataCache.Singleton.timestampWeekly;
        if ( gamePeriod == 30 )
            hsTime = DataCache.Singleton.timestampMonthly;   // monthly

        // The Windows zone id first, the IANA id on systems that only know those. The result is
        // labelled "PST" even during daylight time.
        TimeZoneInfo hsTimeZone;
        try
        {
            hsTimeZone = TimeZoneInfo.FindSystemTimeZoneById( "Pacific Standard Time" );
        }
        catch ( TimeZoneNotFoundException )
        {
            hsTimeZone = TimeZoneInfo.FindSystemTimeZoneById( "America/Los_Angeles" );
        }
        // DateTimeOffset.DateTime has Unspecified kind, which ConvertTimeFromUtc treats as UTC.
        DateTime hsPstTime = TimeZoneInfo.ConvertTimeFromUtc( hsTime, hsTimeZone );
        // hh and tt give a two-digit 12-hour clock with an AM or PM marker, formatted in the
        // current culture.
        _hsTimeHeader = hsPstTime.ToString( "M/d/yyyy hh:mm tt" ) + " PST";
    }

    // populate update text
    private void _SetHighScoresDateHeader( )
    {
        // Refreshes _hsTimeHeader first so the header uses the timestamp for the current
        // gamePeriod.
        _LoadTimeStamp( );

        // The text starts with a space; for example gamePeriod 7 and gameMode 3 give ' Weekly
        // Impulse leaderboards generated on ' followed by the Pacific time.
        string headerText = " ";

        switch ( gamePeriod )
        {
            case 0:
	            headerText += "All-Time ";
                break;               
            case 1:
                headerText += "Daily ";
                break;
            case 7:
                headerText += "Weekly ";
                break;
            case 30:
                headerText += "Monthly ";
                break;
            default:
                break;
        } 
        
        // gameMode must be 0 to 4 here; any other value throws ArgumentOutOfRangeException from
        // the list index.
        headerText += gameModesTitles[ gameMode ] + " leaderboards generated on " + _hsTimeHeader;

        dateText.text = headerText;
    }

    /// <summary>
    /// Fills pooled rows in list order from the parsed board, giving each a rank, a click handler
    /// and its columns, then hides the rows left over.
    /// </summary>
    private void _PopulateTable( TeamEntry[ ] teamEntries )
    {
        // check to see which entries are empty - don't update score to placeholder
        // check online players list if entry exists - display text white if true, else yellow

        PlayerManager[ ] players = NetworkManager.Singleton.playerPool.ConnectedPlayers( );

        int entryIndex = 0;
        foreach ( TeamEntry entry in teamEntries )
        {
            // Entries with no positive score are skipped without using a row, so ranks stay
            // consecutive: scores 50, 0, 30 show as ranks 1 and 2.
            if ( entry.score_total <= 0 )
                continue;

	        // Rows are reused by position; the pool holds 50, so the board may carry at most 50
	        // entries with a positive score.
	        Transform hsEntry = highScoreEntries.GetChild( entryIndex );
            hsEntry.gameObject.SetActive( true );
	        Button button = hsEntry.GetComponent<Button>( );
	        // Rows are reused across refreshes, so old handlers are cleared first; otherwise a
	        // click would also fire handlers from earlier fills.
	        button.onClick.RemoveAllListeners( );
	        // The foreach variable is fresh each iteration, so every lambda keeps its own entry's
	        // id.
	        button.onClick.AddListener( ( ) => { _RequestStatSheet( entry.id ); } );
            // Columns are found by child index: 0 rank, 1 name, 2 tag, 3 username, 4 member count,
            // 5 kills, 6 deaths, 7 score, so the row prefab must keep that order.
            hsEntry.GetChild(0).GetComponent<TMP_Text>().text = ( 1 + entryIndex ).ToString( );
            hsEntry.GetChild(1).GetComponent<TMP_Text>().text = entry.name;
            hsEntry.GetChild(2).GetComponent<TMP_Text>().text = entry.tag;
            TMP_Text memberName = hsEntry.GetChild(3).GetComponent<TMP_Text>();
            memberName.text = entry.username;
            // Yellow by default; the loop below turns it white if a connected player's name
            // matches, ignoring letter case.
            memberName.color = Color.yellow;

            foreach ( PlayerManager player in players )
            {
                if ( player.info.name.ToLower( ) == entry.username.ToLower( ) )
                    memberName.color = Color.white;
            }

            hsEntry.GetChild(4).GetComponent<TMP_Text>().text = entry.nummembers.ToString( );
            hsEntry.GetChild(5).GetComponent<TMP_Text>().text = entry.kills_total.ToString( );
            hsEntry.GetChild(6).GetComponent<TMP_Text>().text = entry.deaths_total.ToString( );
            hsEntry.GetChild(7).GetComponent<TMP_Text>().text = entry.score_total.ToString( );

            entryIndex++;
        }

        // Hides every row past the last filled one, so a shorter board leaves no stale rows from
        // an earlier fill.
        for ( ; entryIndex < 50; entryIndex++ )
            highScoreEntries.GetChild(entryIndex).gameObject.SetActive(false);
    }

    /// <summary>
    /// Records the clicked team id in TeamDataHandler before showing the team screen; deactivating
    /// this object then stops its running coroutines.
    /// </summary>
    private void _RequestStatSheet(int teamId)
    {
        TeamDataHandler.Singleton.teamId = teamId;
        teamScreen.SetActive(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Restarts the board load for the current gameMode and gamePeriod and scrolls the list back to
    /// the top, normalized y 1.
    /// </summary>
    public void PopulateTable( )
    {
        // resets the scroll position automatically
        StopCoroutine( currentRoutine );
        // A stopped coroutine does not leave its using block by itself; disposing it does.
        ( currentRoutine as IDisposable )?.Dispose( );
        // A fresh enumerator is needed because a used one cannot be restarted.
        currentRoutine = IGetTeamHighScores( );
        StartCoroutine( currentRoutine );
        scrollRect.normalizedPosition = new Vector2( scrollRect.normalizedPosition.x, 1f );
    }

    /// <summary>
    /// Stores the mode only; nothing reloads until PopulateTable or the next enable.
    /// </summary>
    public void SetGameMode( int newGameMode )
    {
        gameMode = newGameMode;
    }

    /// <summary>
    /// Stores the period only, like SetGameMode.
    /// </summary>
    public void SetGamePeriod( int newGamePeriod )
    {
        gamePeriod = newGamePeriod;
    }

    /// <summary>
    /// bDoWebRequest is true when the cached JSON for this mode and period is shorter
    /// than 2 characters, meaning the board still has to be fetched.
    /// </summary>
    IEnumerator IGetTeamHighScores( )
    {
        // Decides whether the selected board must be downloaded, stores a successful reply in the
        // matching DataCache slot, then always parses that slot and fills the table and header.
        // Within each case only the line whose period equals gamePeriod can set the flag.
        bool bDoWebRequest = false;
        switch ( gameMode )
        {
            case 0:
                // && binds tighter than ||, so each line reads bDoWebRequest || (period matches &&
                // cache is short).
                bDoWebRequest = bDoWebRequest || gamePeriod == 0 && DataCache.Singleton.jsonAllTimeTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 1 && DataCache.Singleton.jsonDailyTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 7 && DataCache.Singleton.jsonWeeklyTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 30 && DataCache.Singleton.jsonMonthlyTeams.Length < 2;
                break;
            case 1:
                bDoWebRequest = bDoWebRequest || gamePeriod == 0 && DataCache.Singleton.jsonAllTime_RegularTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 1 && DataCache.Singleton.jsonDaily_RegularTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 7 && DataCache.Singleton.jsonWeekly_RegularTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 30 && DataCache.Singleton.jsonMonthly_RegularTeams.Length < 2;
                break;
            case 2:
                bDoWebRequest = bDoWebRequest || gamePeriod == 0 && DataCache.Singleton.jsonAllTime_PhoenixTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 1 && DataCache.Singleton.jsonDaily_PhoenixTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 7 && DataCache.Singleton.jsonWeekly_PhoenixTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 30 && DataCache.Singleton.jsonMonthly_PhoenixTeams.Length < 2;
                break;
            case 3:
                bDoWebRequest = bDoWebRequest || gamePeriod == 0 && DataCache.Singleton.jsonAllTime_ImpulseTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 1 && DataCache.Singleton.jsonDaily_ImpulseTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 7 && DataCache.Singleton.jsonWeekly_ImpulseTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 30 && DataCache.Singleton.jsonMonthly_ImpulseTeams.Length < 2;
                break;
            case 4:
                bDoWebRequest = bDoWebRequest || gamePeriod == 0 && DataCache.Singleton.jsonAllTime_LasersTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 1 && DataCache.Singleton.jsonDaily_LasersTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 7 && DataCache.Singleton.jsonWeekly_LasersTeams.Length < 2;
                bDoWebRequest = bDoWebRequest || gamePeriod == 30 && DataCache.Singleton.jsonMonthly_LasersTeams.Length < 2;
                break;
            // An unknown mode leaves bDoWebRequest false, so nothing is fetched.
            default: break;
        }

        if ( bDoWebRequest )
        {
            // Request from Server
            string url = $"http://{NetworkManager.Singleton.ip}:3001/team_highscores/{ gameModes[gameMode] }/{ gamePeriod.ToString( ) }";

            using ( UnityWebRequest webRequest = UnityWebRequest.Get( url ) )
            {
                // Yields until the request completes; the using block then disposes it when the
                // coroutine finishes.
                yield return webRequest.SendWebRequest( );

                // Each failure is only logged; the cache slot stays as it was and the code below
                // still parses it.
                switch ( webRequest.result )
                {
                    case UnityWebRequest.Result.ConnectionError:
                        Debug.LogError( $"IGetTeamHighScores WebRequest Error!" );
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        Debug.LogError( "IGetTeamHighScores Error: " + webRequest.error );
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        Debug.LogError( "IGetTeamHighScores HTTP Error: " + webRequest.error );
                        break;
                    case UnityWebRequest.Result.Success:
                        // Wraps the reply as the Items member of an object, the shape every cached
                        // team string has when passed to JsonHelper.FromJson.
                        string jsonText = "{\"Items\":" + webRequest.downloadHandler.text + "}";

                        // Set to the cache
                        switch ( gamePeriod )
                        {
                            case 0:
                                switch ( gameMode )
                                {
                                    // Combined
                                    case 0:
                                        DataCache.Singleton.jsonAllTimeTeams = jsonText;
                                        break;
                                    case 1:
                                        DataCache.Singleton.jsonAllTime_RegularTeams = jsonText;
                                        break;
                                    case 2:
                                        DataCache.Singleton.jsonAllTime_PhoenixTeams = jsonText;
                                        break;
                                    case 3:
                                        DataCache.Singleton.jsonAllTime_ImpulseTeams = jsonText;
                                        break;
                                    case 4:
                                        DataCache.Singleton.jsonAllTime_LasersTeams = jsonText;
                                        break;
                                    default: break;
                                }
                                break;
                            case 1:
                                switch ( gameMode )
                                {
                                    // Combined
                                    case 0:
                                        DataCache.Singleton.jsonDailyTeams = jsonText;
                                        break;
                                    case 1:
                                        DataCache.Singleton.jsonDaily_RegularTeams = jsonText;
                                        break;
                                    case 2:
                                        DataCache.Singleton.jsonDaily_PhoenixTeams = jsonText;
                                        break;
                                    case 3:
                                        DataCache.Singleton.jsonDaily_ImpulseTeams = jsonText;
                                        break;
                                    case 4:
                                        DataCache.Singleton.jsonDaily_LasersTeams = jsonText;
                                        break;
                                    default: break;
                                }
                                break;
                            case 7:
                                switch ( gameMode )
                                {
                                    // Combined
                                    case 0:
                                        DataCache.Singleton.jsonWeeklyTeams = jsonText;
                                        break;
                                    case 1:
                                        DataCache.Singleton.jsonWeekly_RegularTeams = jsonText;
                                        break;
                                    case 2:
                                        DataCache.Singleton.jsonWeekly_PhoenixTeams = jsonText;
                                        break;
                                    case 3:
                                        DataCache.Singleton.jsonWeekly_ImpulseTeams = jsonText;
                                        break;
                                    case 4:
                                        DataCache.Singleton.jsonWeekly_LasersTeams = jsonText;
                                        break;
                                    default: break;
                                }
                                break;
                            case 30:
                                switch ( gameMode )
                                {
                                    // Combined
                                    case 0:
                                        DataCache.Singleton.jsonMonthlyTeams = jsonText;
                                        break;
                                    case 1:
                                        DataCache.Singleton.jsonMonthly_RegularTeams = jsonText;
                                        break;
                                    case 2:
                                        DataCache.Singleton.jsonMonthly_PhoenixTeams = jsonText;
                                        break;
                                    case 3:
                                        DataCache.Singleton.jsonMonthly_ImpulseTeams = jsonText;
                                        break;
                                    case 4:
                                        DataCache.Singleton.jsonMonthly_LasersTeams = jsonText;
                                        break;
                                    default: break;
                                }
                                break;
                            default: break;
                        }
                        break;
                }
            }
        }

        // Select JSON
        switch ( gamePeriod )
        {
            case 0:
                switch ( gameMode )
                {
                    case 0:
                        TeamEntry[ ] teamsAllTime = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonAllTimeTeams );
                        _PopulateTable( teamsAllTime );
                        break;
                    case 1:
                        TeamEntry[ ] regularAllTime = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonAllTime_RegularTeams );
                        _PopulateTable( regularAllTime );
                        break;
                    case 2:
                        TeamEntry[ ] phoenixAllTime = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonAllTime_PhoenixTeams );
                        _PopulateTable( phoenixAllTime );
                        break;
                    case 3:
                        TeamEntry[ ] impulseAllTime = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonAllTime_ImpulseTeams );
                        _PopulateTable( impulseAllTime );
                        break;
                    case 4:
                        TeamEntry[ ] lasersAllTime = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonAllTime_LasersTeams );
                        _PopulateTable( lasersAllTime );
                        break;
                    default: break;
                }
                break;
            case 1:
                switch ( gameMode )
                {
                    case 0:
                        TeamEntry[ ] teamsDaily = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonDailyTeams );
                        _PopulateTable( teamsDaily );
                        break;
                    case 1:
                        TeamEntry[ ] regularDaily = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonDaily_RegularTeams );
                        _PopulateTable( regularDaily );
                        break;
                    case 2:
                        TeamEntry[ ] phoenixDaily = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonDaily_PhoenixTeams );
                        _PopulateTable( phoenixDaily );
                        break;
                    case 3:
                        TeamEntry[ ] impulseDaily = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonDaily_ImpulseTeams );
                        _PopulateTable( impulseDaily );
                        break;
                    case 4:
                        TeamEntry[ ] lasersDaily = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonDaily_LasersTeams );
                        _PopulateTable( lasersDaily );
                        break;
                    default: break;
                }
                break;
            case 7:
                switch ( gameMode )
                {
                    case 0:
                        TeamEntry[ ] teamsWeekly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonWeeklyTeams );
                        _PopulateTable( teamsWeekly );
                        break;
                    case 1:
                        TeamEntry[ ] regularWeekly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonWeekly_RegularTeams );
                        _PopulateTable( regularWeekly );
                        break;
                    case 2:
                        TeamEntry[ ] phoenixWeekly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonWeekly_PhoenixTeams );
                        _PopulateTable( phoenixWeekly );
                        break;
                    case 3:
                        TeamEntry[ ] impulseWeekly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonWeekly_ImpulseTeams );
                        _PopulateTable( impulseWeekly );
                        break;
                    case 4:
                        TeamEntry[ ] lasersWeekly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonWeekly_LasersTeams );
                        _PopulateTable( lasersWeekly );
                        break;
                    default: break;
                }
                break;
            case 30:
                switch ( gameMode )
                {
                    case 0:
                        TeamEntry[ ] teamsMonthly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonMonthlyTeams );
                        _PopulateTable( teamsMonthly );
                        break;
                    case 1:
                        TeamEntry[ ] regularMonthly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonMonthly_RegularTeams );
                        _PopulateTable( regularMonthly );
                        break;
                    case 2:
                        TeamEntry[ ] phoenixMonthly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonMonthly_PhoenixTeams );
                        _PopulateTable( phoenixMonthly );
                        break;
                    case 3:
                        TeamEntry[ ] impulseMonthly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonMonthly_ImpulseTeams );
                        _PopulateTable( impulseMonthly );
                        break;
                    case 4:
                        TeamEntry[ ] lasersMonthly = JsonHelper.FromJson<TeamEntry>( DataCache.Singleton.jsonMonthly_LasersTeams );
                        _PopulateTable( lasersMonthly );
                        break;
                    default: break;
                }
                break;
            default: break;
        }
        // If the timestamp fetch started in OnEnable has not finished yet, the header is built
        // again when it arrives.
        _SetHighScoresDateHeader();
    }

    /// <summary>
    /// Fetches the generation times for all periods; on success it caches them and rebuilds the
    /// header, on failure it only logs.
    /// </summary>
    IEnumerator IGetTimestamp( )
    {
        string url = $"http://{NetworkManager.Singleton.ip}:3001/highscores_timestamp";

        using ( UnityWebRequest webRequest = UnityWebRequest.Get( url ) )
        {
            yield return webRequest.SendWebRequest( );

            switch ( webRequest.result )
            {
                case UnityWebRequest.Result.ConnectionError:
                    Debug.LogError( $"IGetTimestamp WebRequest Error!" );
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError( "IGetTimestamp Error: " + webRequest.error );
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError( "IGetTimestamp HTTP Error: " + webRequest.error );
                    break;
                case UnityWebRequest.Result.Success:
                    // Stored in the field because _SetTimeStamp reads jsonInfo rather than taking
                    // a parameter.
                    jsonInfo = JsonUtility.FromJson<JsonTimestamp>( webRequest.downloadHandler.text );
                    _SetTimeStamp( );
                    // Redraws the header with the new times for whichever period is selected now.
                    _SetHighScoresDateHeader( );
                    break;
            }
        }
    }
}
