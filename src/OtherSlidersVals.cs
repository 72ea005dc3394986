/*
 * Copies the shot counter slider's value into its label every frame, in seconds; a value of 5
 * shows as 5s.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OtherSlidersVals : MonoBehaviour
{
    public Slider shotCounterSlider;
    public TMP_Text shotCounterSliderText;

    private void Update()
    {
        shotCounterSliderText.text = shotCounterSlider.value.ToString() + "s";
    }
}
