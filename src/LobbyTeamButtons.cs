using UnityEngine;

/// <summary>
/// Lobby team buttons: the team screen for a player in a team, the create form for one without.
/// Refreshed whenever rank and team data arrive.
/// </summary>
public class LobbyTeamButtons : MonoBehaviour
{
    private static LobbyTeamButtons _singleton;
    public static LobbyTeamButtons Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"LobbyTeamButtons instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    [Header("Team Buttons")]
    public GameObject teamButton;
    public GameObject createTeamButton;

    public void RefreshButtons()
    {
        bool hasTeam = NetworkManager.Singleton.playerPool.localPlayerManager.teams.teamId > 0;
        teamButton.SetActive(hasTeam);
        createTeamButton.SetActive(!hasTeam);
    }
}
