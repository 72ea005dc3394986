using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Turns the field into a key capture box: while focused it shows the name of the last key pressed
/// instead of typed text.
/// </summary>
public class KeyCodeToString : MonoBehaviour
{
    private TMP_InputField inputField;
    private TMP_Text placeHolder;
    private string defaultPlaceHolderText;
    private List<KeyCode> reservedKeyCodes;

    void Start()
    {
        inputField = transform.GetComponent<TMP_InputField>();
        placeHolder = inputField.placeholder.GetComponent<TMP_Text>();
        // Kept so the placeholder can be put back after it is blanked during capture.
        defaultPlaceHolderText = placeHolder.text;
        // Do not allow escape or return key to be used as rebind, these are menu exits
        reservedKeyCodes = new List<KeyCode>();
	    reservedKeyCodes.Add(KeyCode.Escape);
	    reservedKeyCodes.Add(KeyCode.Return); 
    }

    void Update()
    {
	    // Polls every frame, so the shown text follows whichever key KeyBinderUI last recorded.
	    if (inputField.isFocused)
	    {
			// Clear the placeholder text
			placeHolder.text = "";
			KeyCode keyCodePressed = KeyBinderUI.Singleton.lastKeyCodePressed;
			// this is set in keybinder class. If the input has focus and the keycode is nonzero
		    if (keyCodePressed != KeyCode.None && !reservedKeyCodes.Contains(keyCodePressed))
		    {
				// Update the textbox to the current key pressed
				inputField.text = keyCodePressed.ToString();
		    }
		}
    }

    /// <summary>
    /// Resetting the shared last key stops a key pressed for an earlier field from landing in the
    /// next focused one.
    /// </summary>
    public void ClearKeyCode()
    {
		KeyBinderUI.Singleton.lastKeyCodePressed = KeyCode.None;
    }

    public void RestorePlaceHolder()
    {
	    placeHolder.text = defaultPlaceHolderText;
    }
}
