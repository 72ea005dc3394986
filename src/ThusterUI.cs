using UnityEngine;
using TMPro;

/// <summary>
/// Thrusters HUD: shown only when the loadout has a thrusters pack, with the fuel left.
/// </summary>
public class ThusterUI : MonoBehaviour
{
    private static ThusterUI _singleton;
    public static ThusterUI Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"ThusterUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    public GameObject thrustersPanel;
    public TMP_Text fuelText;

    /// <summary>
    /// Called when the loadout is applied.
    /// </summary>
    public void SetThrustersUI()
    {
        thrustersPanel.SetActive(NetworkManager.Singleton.playerController.tankModules.thrustersPacks > 0);
        UpdateFuelAmount();
    }

    public void UpdateFuelAmount()
    {
        // One decimal, as an air boost burns 0.5.
        fuelText.text = NetworkManager.Singleton.playerController.tankModules.thrustersFuel.ToString("n1");
    }
}
