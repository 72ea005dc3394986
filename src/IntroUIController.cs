/*
 * Runs the intro menu: Play starts a connection and shows the connect group with a server status,
 * and Connect, or the Return key, validates the typed username and password and sends them with
 * the client version. Enabling the object shows the intro group, wires the four buttons, resets
 * chat, location, local player, stat sheets and team id, and starts the menu music; disabling
 * removes the listeners again. Both actions are rate limited by their own timestamp, and status
 * messages show for 5 seconds, a new one replacing the old.
 */
using System;
using System.Collections;
using Riptide;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class IntroUIController : MonoBehaviour
{
    [Header("Button Groups")]
    public GameObject introButtonGroup;
    public GameObject connectButtonGroup;

    [Header("Connect Menu Buttons")]
    public UnityEngine.UI.Button connectButton;
    public UnityEngine.UI.Button goBackButton;
    public UnityEngine.UI.Button playButton;
    public UnityEngine.UI.Button quitButton;

    [Header("Status Timers")]
    [SerializeField] private float _statusTimer;
    /// <summary>
    /// Time of the last login message sent.
    /// </summary>
    [SerializeField] private float _connectTimer;

    [Header("User Name Input")]
    public TMP_InputField userNameField;
    public TMP_InputField passwordField;

    [Header("Server Status Text")]
    public TMP_InputField returnMsg;
    public TMP_Text serverStatus;
    public TMP_Text buildVersion;
    
    /// <summary>
    /// The running message coroutine, kept so a new message can stop it.
    /// </summary>
    private IEnumerator currReturnMsg;

    private static IntroUIController _singleton;

    /// <summary>
    /// The first instance to run Awake becomes the singleton; a later distinct one has its
    /// component destroyed, not its GameObject.
    /// </summary>
    public static IntroUIController Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"IntroUIController instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;
    }

    private void Start()
    {
        // Reads the build string in Start, after scene Awake calls have set up the other
        // singletons.
        buildVersion.text = "Build " + ScreenCaptureUI.Singleton.currentBuild;
    }

    private void OnEnable()
    {
        introButtonGroup.SetActive(true);
        // Button Listeners
        Singleton.connectButton.onClick.AddListener(ConnectToServer);
        Singleton.goBackButton.onClick.AddListener(GoBackToIntroScreen);
        Singleton.playButton.onClick.AddListener(PlayNow);
        Singleton.quitButton.onClick.AddListener(QuitGame);

        LobbyChatManager.Singleton.ClearMessages();
        NetworkManager.Singleton.playerController.config.info.location = 0;
        NetworkManager.Singleton.playerPool.localPlayerManager.Reset();
        DataCache.Singleton.ClearAllStatSheets();
        TeamDataHandler.Singleton.teamId = 0;
        AudioTrackController.Singleton.Play(1f); // play menu music

        // Starting both timers now means a click or Return within the rate-limit window right
        // after the menu opens does nothing.
        _connectTimer = Time.time;
        _statusTimer = Time.time;
    }

    private void OnDisable()
    {
        // Button Listeners
        Singleton.connectButton.onClick.RemoveAllListeners();
        Singleton.goBackButton.onClick.RemoveAllListeners();
        Singleton.playButton.onClick.RemoveAllListeners();
        Singleton.quitButton.onClick.RemoveAllListeners();
    }

    private void Update()
    {
        // Same as clicking Connect Button
        if ( Input.GetKeyDown( KeyCode.Return ) )
            ConnectToServer( );
    }

    #region MENU BUTTON ACTIONS
    /// <summary>
    /// Validates in order: blank, shorter than 3, longer than 16, password longer than 16, then the
    /// profanity check; the first failure shows its message and returns. Usernames of 3 through 16
    /// characters and passwords up to 16 pass. Nothing happens at all while the client is not
    /// connected.
    /// </summary>
    private void ConnectToServer()
    {
        // make sure Server started before we send it stuff
        if (NetworkManager.Singleton.client.IsConnected)
        {
            string userText = Singleton.userNameField.text;

            if (String.IsNullOrWhiteSpace(userText))
            {
                ReturnStatus("Username field is empty");
                return;
            }
            if (userText.Length < 3)
            {
                ReturnStatus("Username must contain at least 3 characters");
                return;
            }
            if (userText.Length > 16)
            {
                ReturnStatus("Username must be less than 16 characters long");
                return;
            }
            if (Singleton.passwordField.text.Length > 16)
            {
                ReturnStatus("Password must be less than 16 characters long");
                return;
            }
            if (ProfanityController.Singleton.IsBadWord(userText))
            {
                ReturnStatus("Username disallowed please choose a nicer one");
                return;
            }

            // Sends at most once per _RATE_LIMITER_CONNECT seconds; a faster repeat is dropped
            // with no message. Fields go in the order username, version, password.
            if (Time.time - _connectTimer > GameParams._RATE_LIMITER_CONNECT)
            {
                Riptide.Message message = Riptide.Message.Create(MessageSendMode.Reliable, ClientToServerId.ClientConnect);
                message.AddString(Singleton.userNameField.text);
                message.AddUShort(NetworkManager.Singleton.currentVersion);
                message.AddString(Singleton.passwordField.text);
                NetworkManager.Singleton.SendIfConnected(message);
                _connectTimer = Time.time;
            }
        }
    }

    private void GoBackToIntroScreen()
    {
        Singleton.introButtonGroup.SetActive(true);
        ResetFormInputs();
        Singleton.connectButtonGroup.SetActive(false);
    }

    /// <summary>
    /// Starts connecting and switches to the connect group; ServerStatus then reports the outcome.
    /// Repeats inside the rate-limit window are ignored.
    /// </summary>
    private void PlayNow()
    {
        if ( Time.time - _statusTimer > GameParams._RATE_LIMITER_CONNECT )
        {
            NetworkManager.Singleton.Connect( );
            StartCoroutine( ServerStatus( ) );
            Singleton.introButtonGroup.SetActive( false );
            Singleton.connectButtonGroup.SetActive( true );
            _statusTimer = Time.time;
        }
    }

    private void QuitGame()
    {
        Application.Quit();
    }

    #endregion

    // empty form functions
    public void ResetFormInputs()
    {
        // Clears both fields and the status line; a running _ReturnStatus keeps counting and
        // clears the line again when its 5 seconds end.
        Singleton.userNameField.text = "";
        Singleton.passwordField.text = "";
        Singleton.returnMsg.text = "";
    }

    private void ReturnStatus( string msg )
    {
        // Stopping the previous message first keeps its delayed clear from wiping the new one
        // early.
        if ( currReturnMsg != null )
            StopCoroutine( currReturnMsg );

        currReturnMsg = _ReturnStatus( msg );
        StartCoroutine( currReturnMsg );
    }

    /// <summary>
    /// Shows PENDING, waits 1 s, then shows ONLINE or OFFLINE. If the client is still connecting,
    /// it waits until the attempt ends.
    /// </summary>
    private IEnumerator ServerStatus( )
    {
        Singleton.serverStatus.text = "PENDING";
        Singleton.serverStatus.color = new Color( 255, 255, 0 );

        yield return new WaitForSeconds(1f);

        while ( NetworkManager.Singleton.client.IsConnecting )
            yield return null;

        bool serverOnline = NetworkManager.Singleton.client.IsConnected;
        Singleton.serverStatus.text = serverOnline ? "ONLINE" : "OFFLINE";
        Singleton.serverStatus.color = serverOnline ? new Color( 0, 255, 0 ) : new Color( 255, 0, 0 );
    }

    private IEnumerator _ReturnStatus( string msg )
    {
        Singleton.returnMsg.text = msg;

        // Return message stays for 5 seconds
        float counter = 0f;
        // Adds Time.deltaTime each frame, so the 5 seconds are scaled game time; with timeScale 0
        // the message stays.
        while ( counter < 5f )
        {
            counter += Time.deltaTime;
            yield return null;
        }

        Singleton.returnMsg.text = "";
    }
}
