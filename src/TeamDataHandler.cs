using UnityEngine;

/// <summary>
/// Holds which team the team screen shows. The team leaderboard and a player's stat sheet point it
/// at a team; rank updates point it back at the local player's own team.
/// </summary>
public class TeamDataHandler : MonoBehaviour
{
    private static TeamDataHandler _singleton;
    public static TeamDataHandler Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"TeamDataHandler instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    /// <summary>
    /// 0 means no team.
    /// </summary>
    public int teamId;
    /// <summary>
    /// True while the team screen is open; GetTeamData sets it.
    /// </summary>
    public bool onTeamScreen;

    /// <summary>
    /// The default team is the local player's own. Without overwrite a team already chosen is
    /// kept. Nothing changes while the team screen is open, so a refetch there stays on the team
    /// shown.
    /// </summary>
    public void SetDefaultTeamId(bool overwrite)
    {
        if (!onTeamScreen && (overwrite || teamId == 0))
            teamId = NetworkManager.Singleton.playerPool.localPlayerManager.teams.teamId;
    }

    public void SetTeamId(int newTeamId)
    {
        teamId = newTeamId;
    }
}
