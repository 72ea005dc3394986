/*
 * Syncs the volumetric quality slider with the stored user option each time the panel opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsUI : MonoBehaviour
{
    public Slider volumetricQuality;

    private void OnEnable()
    {
        volumetricQuality.value = (float)UserPrefs.Singleton.userOptions.VolumetricQuality;
    }
}
