/*
 * Shows a deactivation countdown while the player controller's deactTimer is above zero.
 * CheckDeactScreen starts the coroutine only when isDeacted is false. The coroutine polls the
 * timer each frame until it reaches zero, then hides the screen.
 */
using UnityEngine;
using TMPro;
using System.Collections;
public class DeactivatorUI : MonoBehaviour
{
    // make singleton
    // ReSharper disable once InconsistentNaming
    static DeactivatorUI _singleton;
    public static DeactivatorUI Singleton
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
                Debug.Log($"{nameof(DeactivatorUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    
    public TextMeshProUGUI textOutput;
    public GameObject parentObj;

    bool isDeacted;

    void Awake()
    {
        Singleton = this;
    }
    
    void _SetStatus(bool toggle)
    {
        isDeacted = toggle;
        parentObj.SetActive(toggle);
    }

    IEnumerator _LoadDeactScreen()
    {
        _SetStatus(true);
        
        string baseText = "!!>> DEACTED <<!!\nRebooting in ";
        while (NetworkManager.Singleton.playerController.deactTimer > 0)
        {
            // Adds one before truncating, so 2.3 seconds left reads 3 and the last value shown is
            // 1.
            textOutput.text = baseText + ((int)(NetworkManager.Singleton.playerController.deactTimer + 1f)).ToString();
            yield return null;
        }

        _SetStatus(false);
    }
    
    public void CheckDeactScreen()
    {
        if (isDeacted) return;
        
        if (NetworkManager.Singleton.playerController.deactTimer > 0) 
            StartCoroutine(_LoadDeactScreen());
    }
}
