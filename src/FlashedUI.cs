/*
 * Shows a flash countdown while the player controller's flashTimer is above zero. CheckFlashScreen
 * starts the coroutine only when isFlashed is false, and the coroutine updates the text each frame
 * until the timer reaches zero, then hides the screen.
 */
using UnityEngine;
using TMPro;
using System.Collections;
public class FlashedUI : MonoBehaviour
{
    // make singleton
    static FlashedUI _singleton;
    public static FlashedUI Singleton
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
                Debug.Log($"{nameof(FlashedUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    
    public TextMeshProUGUI textOutput;
    public GameObject parentScreen;

    bool isFlashed;

    void Awake()
    {
        Singleton = this;
    }

    /// <summary>
    /// Unity stops coroutines when the object is deactivated. Clearing isFlashed here lets
    /// CheckFlashScreen start a new countdown later instead of returning early forever.
    /// </summary>
    void OnDisable()
    {
        _SetStatus(false);
    }
    
    void _SetStatus(bool toggle)
    {
        isFlashed = toggle;
        parentScreen.SetActive(toggle);
    }

    IEnumerator _LoadFlashScreen()
    {
        _SetStatus(true);
        
        string baseText = "!!>> FLASHED <<!!\nRecalibrating in ";
        while (NetworkManager.Singleton.playerController.flashTimer > 0)
        {
            // Adds one before truncating, so 0.4 seconds left reads 1.
            textOutput.text = baseText + ((int)(NetworkManager.Singleton.playerController.flashTimer + 1f)).ToString();
            yield return null;
        }

        _SetStatus(false);
    }
    
    public void CheckFlashScreen()
    {
        if (isFlashed) return;
        
        if (NetworkManager.Singleton.playerController.flashTimer > 0) 
            StartCoroutine(_LoadFlashScreen());
    }
}
