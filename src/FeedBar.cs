using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One bar of BatteryUI's feed pair, drawn by a Slider.
/// </summary>
public class FeedBar : MonoBehaviour
{
    public Slider slider;

    public void SetFeed(float feed)
    {
        // The slider stops at its minimum, so a negative feed leaves this bar empty while the
        // other bar of the pair, given the opposite sign, shows it.
        slider.value = feed;
    }
}
