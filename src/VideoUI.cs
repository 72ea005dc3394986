/*
 * On each enable, lays out the video panel for in-game use or for settings. In game it shows x,
 * uses inGameColor, scale 0.5 and height 360; otherwise it uses scale 0.49 and height 210. It then
 * clears the status text and reloads the user preferences.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VideoUI : MonoBehaviour
{
    public RectTransform videoUI;
    public Image borderBox;
    public Color settingsColor;
    public Color inGameColor;

    public TMP_Text statusText;
    
    public GameObject x;

    private void OnEnable()
    {
        bool inGame = NetworkManager.Singleton.playerController.config.info.isInGame;
        x.SetActive(inGame);
        borderBox.color = inGame ? inGameColor : settingsColor; 
        videoUI.localScale = inGame ? new Vector3(0.5f, 0.5f, 0.5f) : new Vector3(0.49f, 0.49f, 0.49f);
        videoUI.localPosition = inGame ? new Vector3(0f, 360f, 0f) : new Vector3(0f, 210f, 0f);
        statusText.text = " ";
        UserPrefs.Singleton.Read();
    }
}
