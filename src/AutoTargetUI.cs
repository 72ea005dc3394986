/*
 * Shows the local player's auto-target state and the bot radar label in the HUD. ToggleAutoTarget
 * reads the player's tank modules and battery, ToggleBotRadar mirrors BotTargetBox's flag, and
 * ToggleInventory refreshes both; each method reads the current state when called, so callers run
 * them after that state changes.
 */
using TMPro;
using UnityEngine;

public class AutoTargetUI : MonoBehaviour
{
    private static AutoTargetUI _singleton;

    public static AutoTargetUI Singleton
    {
        get => _singleton;

        private set
        {
            // The first instance to wake is kept; a later one has its component destroyed, not its
            // GameObject.
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"AutoTargetUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    public TextMeshProUGUI text;
    public GameObject botRadarText;

    public string textEnabled;
    public Color colorEnabled;

    public string textDisabled;
    public Color colorDisabled;

    public void ToggleAutoTarget()
    {
        bool enabled = NetworkManager.Singleton.playerController.tankModules.autoTarget;
        if (enabled)
        {
            // When auto-target is switched on but the battery is at 0 or less, the disabled text
            // is shown in red instead of the plain off color.
            enabled = NetworkManager.Singleton.playerController.playerPower.currentBattery > 0;
            text.text = enabled ? textEnabled : textDisabled;
            text.color = enabled ? colorEnabled: Color.red;
        }
        else
        {
            text.text = textDisabled;
            text.color = colorDisabled;
        }
    }

    public void ToggleBotRadar()
    {
        bool enabled = BotTargetBox.Singleton.botRadarEnabled;
        botRadarText.SetActive(enabled);
    }

    public void ToggleInventory()
    {
        ToggleAutoTarget();
        ToggleBotRadar();
    }
}
