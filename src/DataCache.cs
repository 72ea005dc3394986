/*
 * Caches leaderboard and stat data as raw strings: one public string per board (overall and per
 * mode, for four time periods, for players and teams), plus dictionaries of per-player and
 * per-team sheets keyed by id. Awake registers the single instance and creates the empty
 * dictionaries, so the Clear methods and the message handler depend on Awake having run. The
 * server's clearDataCache message drops the sheets for one team, one player, or both. When the
 * team screen is open, team data is requested again straight away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Riptide;

public class DataCache : MonoBehaviour
{
	private static DataCache _singleton;
	public static DataCache Singleton
	{
		get => _singleton;
		// The first instance assigned is kept, and any later different instance has its component
		// destroyed, so only one DataCache is reachable through Singleton.
		private set
		{
			if (_singleton == null)
				_singleton = value;
			else if (_singleton != value)
			{
				Debug.Log($"DataCache instance already exists, destroying duplicate!");
				Destroy(value);
			}
		}
	}
	
	/// <summary>
	/// These are a flag and time stamps for the all time, daily, weekly and monthly boards; nothing
	/// in this class reads or writes them.
	/// </summary>
	public bool timestampsReceived;
	public DateTime timestampAllTime;
	public DateTime timestampDaily;
	public DateTime timestampWeekly;
	public DateTime timestampMonthly;
	
	// Boards
	public string jsonAllTime;
	public string jsonDaily;
	public string jsonWeekly;
	public string jsonMonthly;
	public string jsonAllTime_Regular;
	public string jsonDaily_Regular;
	public string jsonWeekly_Regular;
	public string jsonMonthly_Regular;
	public string jsonAllTime_Phoenix;
	public string jsonDaily_Phoenix;
	public string jsonWeekly_Phoenix;
	public string jsonMonthly_Phoenix;
	public string jsonAllTime_Impulse;
	public string jsonDaily_Impulse;
	public string jsonWeekly_Impulse;
	public string jsonMonthly_Impulse;
	public string jsonAllTime_Lasers;
	public string jsonDaily_Lasers;
	public string jsonWeekly_Lasers;
	public string jsonMonthly_Lasers;
	
	// Team Boards
	public string jsonAllTimeTeams;
	public string jsonDailyTeams;
	public string jsonWeeklyTeams;
	public string jsonMonthlyTeams;
	public string jsonAllTime_RegularTeams;
	public string jsonDaily_RegularTeams;
	public string jsonWeekly_RegularTeams;
	public string jsonMonthly_RegularTeams;
	public string jsonAllTime_PhoenixTeams;
	public string jsonDaily_PhoenixTeams;
	public string jsonWeekly_PhoenixTeams;
	public string jsonMonthly_PhoenixTeams;
	public string jsonAllTime_ImpulseTeams;
	public string jsonDaily_ImpulseTeams;
	public string jsonWeekly_ImpulseTeams;
	public string jsonMonthly_ImpulseTeams;
	public string jsonAllTime_LasersTeams;
	public string jsonDaily_LasersTeams;
	public string jsonWeekly_LasersTeams;
	public string jsonMonthly_LasersTeams;

	// Sheets (could be all time stats data, or today's data)
	public Dictionary<int, string> statSheets;
	public Dictionary<int, string> teamInfoSheets;
	public Dictionary<int, string> teamStatSheets;
	public Dictionary<int, string> teamRosterSheets;

	private void Awake()
	{
		Singleton = this;
		ClearAllStatSheets();
	}

	/// <summary>
	/// Replaces the four dictionaries with new empty ones instead of clearing them, which drops
	/// every cached sheet.
	/// </summary>
	public void ClearAllStatSheets()
	{
		statSheets = new Dictionary<int, string>();
		teamInfoSheets = new Dictionary<int, string>();
		teamStatSheets = new Dictionary<int, string>();
		teamRosterSheets = new Dictionary<int, string>();
	}
	
	public void ClearStatSheet(int playerId)
	{
		if (statSheets.ContainsKey(playerId))
			statSheets.Remove(playerId);
	}
	
	public void ClearTeamInfoSheet(int teamId)
	{
		if (teamInfoSheets.ContainsKey(teamId))
			teamInfoSheets.Remove(teamId);
	}
	
	/// <summary>
	/// Removing a team's stat sheet also removes its roster sheet under the same id, while the team
	/// info sheet is cleared separately.
	/// </summary>
	public void ClearTeamStatSheet(int teamId)
	{
		if (teamStatSheets.ContainsKey(teamId))
			teamStatSheets.Remove(teamId);
		if (teamRosterSheets.ContainsKey(teamId))
			teamRosterSheets.Remove(teamId);
	}
	
	// Server has received a new request before the current set of data has cleared
	[MessageHandler((ushort)ServerToClientId.clearDataCache)]
	public static void ClearDataCache(Riptide.Message message)
	{
		// Team
		bool teamCache = message.GetBool();
		// Fields must be read in the order the server wrote them: a team flag, then the team id
		// only when that flag is set, then a player flag, then the player name only when that flag
		// is set.
		if (teamCache)
		{
			uint teamId = message.GetUInt();
			Singleton.ClearTeamInfoSheet((int)teamId);
			Singleton.ClearTeamStatSheet((int)teamId);
			if (TeamDataHandler.Singleton.onTeamScreen)
				GetTeamData.Singleton.RequestTeamData(GetTeamData.Singleton.currentGameMode);
		}
		
		// Player
		bool playerCache = message.GetBool();
		if (playerCache)
		{
			string playerName = message.GetString();
			int clientId = PlayerPool.Singleton.GetClientIdFromName(playerName);
			// Only a positive client id leads to a clear, and the sheet key is the player's
			// serverPId, not the client id.
			if (clientId > 0)
			{
				// The local player's own data lives in localPlayerManager, not in its pool slot.
				int playerId = (int)(clientId == NetworkManager.Singleton.client.Id ? PlayerPool.Singleton.localPlayerManager : PlayerPool.Singleton.players[clientId]).info.serverPId;
				Singleton.ClearStatSheet(playerId);
			}
		}
	}
}
