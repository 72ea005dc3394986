/*
 * Fills the attached dropdown with the screen resolutions that share the current refresh rate, and
 * selects the one matching the saved width and height.
 */
using TMPro;
using UnityEngine;

public class GetResolutions : MonoBehaviour
{
    public int currentRes;
    private void OnEnable()
    {
        TMP_Dropdown resDropdown = transform.GetComponent<TMP_Dropdown>();
        resDropdown.ClearOptions();
        int count = 0;
        int current = 0;
        foreach (var res in Screen.resolutions)
        {
            if (res.refreshRateRatio.value == Screen.currentResolution.refreshRateRatio.value)
            {
                resDropdown.options.Add(new TMP_Dropdown.OptionData{text = res.width+"x"+res.height});
                if (res.width == UserPrefs.Singleton.userOptions.ScreenWidth &&
                    res.height == UserPrefs.Singleton.userOptions.ScreenHeight)
                {
                    // count indexes the filtered option list, not Screen.resolutions. If no
                    // resolution matches the saved size, the first option stays selected.
                    current = count;
                }
                count++;
            }
        }

        resDropdown.value = current;
        // An unchanged value refreshes nothing, and the options were added to the list directly.
        resDropdown.RefreshShownValue();
        
    }
}
