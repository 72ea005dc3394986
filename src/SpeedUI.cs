using UnityEngine;
using TMPro;

/// <summary>
/// Throttle readout on the arena HUD, pushed by MovementController when the throttle changes.
/// </summary>
public class SpeedUI : MonoBehaviour
{
    private static SpeedUI _singleton;
    public static SpeedUI Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"SpeedUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    public TMP_Text speedText;

    public void SetSpeedUI(float speed)
    {
        // Throttle as a whole percentage, negative in reverse: 0.8 shows "80%", -0.25 "-25%".
        // The int keeps a stopped reverse throttle (-0) from reading "-0%".
        speedText.text = ((int)Mathf.Round(speed * 100)).ToString() + "%";
    }
}
