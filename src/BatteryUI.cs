/*
 * Passes battery values to the HealthBar on the same object and to two feed bars, and shows the
 * current charge as coloured text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BatteryUI : MonoBehaviour
{
    
    // make singleton
    static BatteryUI _singleton;
    public static BatteryUI Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else  if (_singleton != value)
            {
                Debug.Log($"{nameof(BatteryUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    
    HealthBar powerBar;

    public FeedBar feedBarPositive;
    public FeedBar feedBarNegative;
    public TextMeshProUGUI currentBattery;
    public TextMeshProUGUI labelText;
    
    void Awake()
    {
        Singleton = this;
        powerBar = transform.GetComponent<HealthBar>();
    }
    
    //called at start of game to change Max value in Healthbar
    public void SetMaxBatteryCapacity(float maxBatteryCapacity)
    {
        // Capacity is truncated, so 99.9 sets a maximum of 99.
        powerBar.SetMaxHealth((int)maxBatteryCapacity);
    }

    //called when battery capacity changes to update healthbar
    public void SetCurrentBattery(float amount)
    {
        // Values are truncated to int for the bar and the label. The text turns red only at 0 or
        // below, so 0.5 shows "0" in white.
        powerBar.SetHealth((int)amount);
        currentBattery.text = ((int)amount).ToString();
        Color useColor = amount > 0 ? Color.white : Color.red;
        currentBattery.color = useColor;
        labelText.color = useColor;
    }
    
    public void SetCurrentFeed(float currentFeed)
    {
        // The positive bar gets the feed and the negative bar gets its negation; for example, -3
        // goes in as -3 and 3.
        feedBarPositive.SetFeed(currentFeed);
        feedBarNegative.SetFeed(-currentFeed);
    }
}
