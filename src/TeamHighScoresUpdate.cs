/*
 * Makes a filter toggle in the team high-score view set either the period or the game mode on the
 * parent GetTeamHighScores, then rebuild its table.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamHighScoresUpdate : MonoBehaviour
{
    private GetTeamHighScores highScoresParent;
    private Toggle m_Toggle;

    public int gameMode;
    public int period;

    void Awake()
    {
        highScoresParent = GetComponentInParent<GetTeamHighScores>();
        m_Toggle = transform.GetComponent<Toggle>();
    }

    // Add listeners for when the state of the Toggle changes, to take action
    void Start()
    {
        m_Toggle.onValueChanged.AddListener(delegate {
            ToggleValueChanged(m_Toggle);
        });
    }

    void ToggleValueChanged(Toggle change)
    {
        // Only switching on acts: gameMode -1 marks a period toggle and period -1 a mode toggle.
        // Switching off does nothing.
        if (m_Toggle.isOn)
        {
            if (gameMode == -1)
            {
                highScoresParent.SetGamePeriod(period);
            }
            if (period == -1)
            {
                highScoresParent.SetGameMode(gameMode);
            }
            highScoresParent.PopulateTable();
        }
    }
}
