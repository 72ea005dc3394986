/*
 * Singleton that switches screens, cameras and scene objects between the intro, the lobby and an
 * arena. ArenaUIToggler does the switch both ways and reports the new location to the player pool.
 * ForceDisconnect reuses the leaving path and then goes back to the intro screen. Awake also caps
 * the frame rate at 60.
 */
using UnityEngine;

public class UIController : MonoBehaviour
{
    [Header("Intro Screens")]
    public GameObject introScreen;

    public GameObject lobbyScreens;
    public GameObject lobbyScreen;
    public GameObject teamCreateForm;
    public GameObject teamScreen;
    public GameObject arenaSelectScreen;

    public GameObject arenaUI;

    [Header("Player Scene Objects")]
    public Transform arenaScene;

    public GameObject playerController;
    public GameObject rainprefab;

    [Header("Cameras")]
    public GameObject gameCamera;
    public GameObject lobbyCamera;

    private static UIController _singleton;
    public static UIController Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"UIController instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;

        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// Disconnects the client first, then shows only the intro screen.
    /// </summary>
    public void ResetOnDisconnected()
    {
        NetworkManager.Singleton.playerPool.DisconnectClient(false);
        
        introScreen.SetActive(true);
        lobbyScreens.SetActive(false);
        arenaSelectScreen.SetActive(false);
    }

    private void Start()
    {
        introScreen.SetActive(true);
    }


    public void ArenaUIToggler(bool enteringArena, int toLocationId, bool forced = false)
    {
        if (enteringArena)
        {
            // Distances is started before the player controller is activated and stopped on the
            // way out.
            Distances.Singleton.Init();

            playerController.SetActive(true);

            arenaUI.SetActive(true);

            lobbyScreens.SetActive(false);
            lobbyScreen.SetActive(false);
            arenaSelectScreen.SetActive(false);

            NetworkManager.Singleton.playerPool.UpdateClientLocation((ushort)toLocationId);

            gameCamera.SetActive(true);
            lobbyCamera.SetActive(false);

            AudioTrackController.Singleton.Stop();
        } else
        {
            Distances.Singleton.Stop();

            // disable misc objects in arena (booms, maps, sounds, etc)
            for (int i = 0; i < arenaScene.childCount; i++)
            {
                arenaScene.GetChild(i).gameObject.SetActive(false);
            }
            
            playerController.SetActive(false);
            
            // release all mines currently loaded
            MinePool.Singleton.ReturnAllToPools();

            arenaUI.SetActive(false);

            lobbyScreens.SetActive(true);
            lobbyScreen.SetActive(false);
            arenaSelectScreen.SetActive(true);

            // Lobby locations are reported as the arena id plus 10, so leaving arena 3 reports 13.
            // The forced flag is passed on only here.
            NetworkManager.Singleton.playerPool.UpdateClientLocation((ushort)(toLocationId + 10), forced);
            
            gameCamera.SetActive(false);
            lobbyCamera.SetActive(true);
        }
        // This object's listener is on only outside the arena, while the lobby camera is active.
        GetComponent<AudioListener>().enabled = !enteringArena;
    }

    public void ForceDisconnect()
    {
        // The leaving path turns on the lobby and arena select screens, and the next lines turn
        // them off again for the intro screen.
        ArenaUIToggler(false, 0, true);
        
        arenaSelectScreen.SetActive(false);
        lobbyScreens.SetActive(false);
        introScreen.SetActive(true);
    }
}
