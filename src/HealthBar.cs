using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar drawn by a Slider; BatteryUI uses it for the battery.
/// </summary>
public class HealthBar : MonoBehaviour
{
    public Slider slider;

    public void SetMaxHealth(int health)
    {
        // A new maximum also fills the bar.
        slider.maxValue = health;
        slider.value = health;
    }

    public void SetHealth(int health)
    {
        slider.value = health;
    }
}
