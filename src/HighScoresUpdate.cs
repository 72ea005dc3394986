/*
 * Ties one Toggle to the parent GetHighScores board: when the toggle turns on, a period toggle
 * (gameMode -1) sets the period, a mode toggle (period -1) sets the mode, and the board is
 * reloaded.
 */
using Riptide;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HighScoresUpdate : MonoBehaviour
{
    private GetHighScores highScoresParent;
    private Toggle m_Toggle;
    public int gameMode;
    public int period;

    void Awake()
    {
        highScoresParent = GetComponentInParent<GetHighScores>();
        m_Toggle = transform.GetComponent<Toggle>();
    }

    // Start is called before the first frame update
    void Start()
    {
        m_Toggle.onValueChanged.AddListener(delegate { ToggleValueChanged(m_Toggle); });
    }

    void ToggleValueChanged(Toggle change)
    {
        // The listener fires on every value change; turning off does nothing, so only the newly
        // selected toggle reloads.
        if ( m_Toggle.isOn )
        {
            if ( gameMode == -1 )
                highScoresParent.SetGamePeriod( period );
            if ( period == -1 )
                highScoresParent.SetGameMode( gameMode );
            highScoresParent.PopulateTable();
        }     
    }
}
