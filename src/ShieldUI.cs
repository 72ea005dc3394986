/*
 * Drives the HUD's shield, allocation, armor and health readouts. Awake finds its parts by fixed
 * child names and takes the local player's HealthController, so NetworkManager's player controller
 * must exist by then. SetShieldsUI sets the shield scale and clears both shield readouts. Until it
 * runs, _maxVal is 0, and later shield updates color against whichever scale it last set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShieldUI : MonoBehaviour
{
    // singleton references
    private static ShieldUI _singleton;

    public static ShieldUI Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(ShieldUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    
    private Image shieldUIBack;
    private Image shieldUIFront;
    private TextMeshProUGUI shieldUIBackText;
    private TextMeshProUGUI shieldUIFrontText;
    public TextMeshProUGUI allocUIBackText;
    public TextMeshProUGUI allocUIFrontText;
    private TextMeshProUGUI armorUIText;
    private TextMeshProUGUI healthUIText;

    private HealthController health;
    private float _maxVal;

    // INITIALIZATION METHODS
    private void Awake()
    {
        Singleton = this;
        
        health = NetworkManager.Singleton.playerController.playerHealth;
        
        shieldUIBack = transform.Find("Lower").GetComponent<Image>();
        shieldUIFront = transform.Find("Upper").GetComponent<Image>();
        shieldUIBackText = transform.Find("TextLower").GetComponentInChildren<TextMeshProUGUI>();
        shieldUIFrontText = transform.Find("TextUpper").GetComponentInChildren<TextMeshProUGUI>();
        armorUIText = transform.Find("Armor").GetComponentInChildren<TextMeshProUGUI>();
        healthUIText = transform.Find("Crits").GetComponentInChildren<TextMeshProUGUI>();
    }

    public void SetShieldsUI(bool shieldsDoubler)
    {
        // With the doubler, the shield color scale tops out at 1; otherwise it tops out at 0.5.
        // Both readouts then drop to 0.
        _maxVal = shieldsDoubler ? 1f : 0.5f;
        UpdateShieldsFront(0f);
        UpdateShieldsRear(0f);
    }

    private float _RoundAndClamp(float value)
    {
        // Negative values show as 0, so -3.2 gives 0, while 12.6 gives 13. Mathf.Round sends an
        // exact .5 to the even neighbor, so 2.5 shows as 2.
        var rounded = Mathf.Round(value);
        return rounded < 0f ? 0f : rounded;
    }
    
    // UPDATE METHODS
    public void UpdateShieldsRear(float newVal)
    {
        // The color comes from the health controller's shields, comparing the value against
        // _maxVal. The text shows the rounded, clamped value.
        shieldUIBack.color = health.shields.Color(newVal, _maxVal);
        shieldUIBackText.SetText(_RoundAndClamp(newVal).ToString());
    }

    public void UpdateShieldsFront(float newVal)
    {
        shieldUIFront.color = health.shields.Color(newVal, _maxVal);
        shieldUIFrontText.SetText(_RoundAndClamp(newVal).ToString());
    }

    public void UpdateShieldsAllocRear(int newVal)
    {
        allocUIBackText.text = newVal.ToString();
    }
    
    public void UpdateShieldsAllocFront(int newVal)
    {
        allocUIFrontText.text = newVal.ToString();
    }

    public void UpdateArmor(int newVal)
    {
        armorUIText.text = newVal.ToString();
    }

    public void UpdateHealth(int newVal)
    {
        healthUIText.text = newVal.ToString();
    }

}
