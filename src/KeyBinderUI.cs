/*
 * Lays out the key binding panel for the in-game or settings context each time it is enabled, and
 * records the last key pressed from GUI events.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyBinderUI : MonoBehaviour
{
    public RectTransform keyCodesPanel;

    public KeyCode lastKeyCodePressed;

    private bool lastUIStatus;

    public GameObject closeButton;

    public Image borderBox;

    public Color settingsColor;

    public Color inGameColor;

    private static KeyBinderUI _singleton;

    public TMPro.TMP_Text statusText;

    public static KeyBinderUI Singleton
    {
        get
        {
            return _singleton;
        }
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log(nameof(KeyBinderUI) + " instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;
    }

    /// <summary>
    /// isInGame chooses the layout: close button shown, in-game border color, 0.75 scale at y 220;
    /// otherwise settings color, 0.67 scale at y -30. Read then refreshes the placeholders with the
    /// saved names.
    /// </summary>
    private void OnEnable()
    {
        bool isInGame = NetworkManager.Singleton.playerController.config.info.isInGame;
        closeButton.SetActive(isInGame);
        borderBox.color = isInGame ? inGameColor : settingsColor;
        keyCodesPanel.localScale = isInGame ? new Vector3(0.75f,0.75f,0.75f) : new Vector3(0.67f, 0.67f, 0.67f);
        keyCodesPanel.localPosition = isInGame ? new Vector3(0, 220, 0) :  new Vector3(0, -30, 0);
        statusText.text = " ";
        CustomInputManager.Singleton.Read();
    }

    private void OnGUI()
    {
        Event e = Event.current;
        // OnGUI can run several times a frame; only key events carrying a real key overwrite
        // lastKeyCodePressed.
        if (e.isKey && e.keyCode != KeyCode.None)
        {
            lastKeyCodePressed = e.keyCode;
        }
    }

    private void Update()
    {

    }
}
