/*
 * Runs the Left Alt+Q arena exit countdown. ArenaUI calls ManagedUpdate each frame; it starts the
 * Logout coroutine, and cancels it through Reset on Escape or when other code clears the player
 * controller's loggingOut flag. The coroutine and the controller share loggingOut, and
 * logoutStarted blocks a second start while one runs. When the countdown ends, it sends a
 * LeaveArena event to the server, leaves the arena locally and turns the arena UI off.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using Riptide;
public class AltQ : MonoBehaviour
{
    // make singleton
    static AltQ _singleton;
    public static AltQ Singleton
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
                Debug.Log($"{nameof(AltQ)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    [Header("Exit Arena Objects")] 
    public TMP_Text logoutTxt;
    bool logoutStarted;
    /// <summary>
    /// Holds the running enumerator so Reset can pass this same instance to StopCoroutine.
    /// </summary>
    public IEnumerator LogoutRoutine;
    
    void Awake()
    {
        Singleton = this;
    }
    
    public void ManagedUpdate()
    {
        // A logout can only start while grounded and not in recon, and not again while one counts
        // down (Escape must stop the one running).
        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Q) && !logoutStarted
            && NetworkManager.Singleton.playerController.grounded
            && !NetworkManager.Singleton.playerController.inRecon)
        {
            LogoutRoutine = Logout();
            StartCoroutine(LogoutRoutine);
        }
        else if (logoutStarted)
        {
            // Escape cancels the logout and also clears loggingOut on the controller. The next
            // branch only tidies up the UI when other code has already cleared loggingOut.
            if (Input.GetKey(KeyCode.Escape))
            {
                Reset();
                NetworkManager.Singleton.playerController.loggingOut = false;
            }
            else if (!NetworkManager.Singleton.playerController.loggingOut)
            {
                Reset();
            }
        }
    }

    void Reset()
    {
        StopCoroutine(LogoutRoutine);
        logoutStarted = false;
        ToggleLogoutUI(false);
    }
    
    /// <summary>
    /// Shows or hides every direct child of this object; together they make up the countdown UI.
    /// </summary>
    void ToggleLogoutUI(bool toggle)
    {
        foreach (Transform child in transform)
            child.gameObject.SetActive(toggle);
    }

    IEnumerator Logout()
    {
        if (logoutStarted) yield return null;
        
        logoutStarted = true;
        NetworkManager.Singleton.playerController.loggingOut = true;
        ToggleLogoutUI(true);
        
        // The base is five seconds, plus one for armor below base, one for health below base and
        // two for an empty battery, so 5 to 9 seconds. For example, damaged armor and a flat
        // battery give 8.
        float logoutTime = 5f;
        if (NetworkManager.Singleton.playerController.playerHealth.currentArmor < 
            NetworkManager.Singleton.playerController.tankProps.controller.tankProps.baseArmor)
            ++logoutTime;
        if (NetworkManager.Singleton.playerController.playerHealth.currentHealth < 
            NetworkManager.Singleton.playerController.tankProps.controller.tankProps.baseHealth)
            ++logoutTime;
        if (NetworkManager.Singleton.playerController.playerPower.currentBattery == 0)
            logoutTime += 2;

        
        float counter = 0;
        while (counter < logoutTime)
        {
            // Shows the remaining time plus one, truncated: with 5 seconds it reads 6 at the start
            // and 1 just before the end.
            logoutTxt.text = ((int)(logoutTime - counter + 1)).ToString();
            counter += Time.deltaTime;
            yield return null;
        }
        
        
        Riptide.Message message = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.LeaveArena, true);
        message.AddBool(false);
        message.AddBool(false);
        NetworkManager.Singleton.SendIfConnected(message);
        
        // The local leave happens after the message is sent, and loc is read afterwards to choose
        // which arena UI to turn off.
        NetworkManager.Singleton.playerPool.localPlayerManager.LeaveArena();
        ToggleLogoutUI(false);
        logoutStarted = false;
        int loc = NetworkManager.Singleton.playerPool.localPlayerManager.info.location;
        NetworkManager.Singleton.ArenaUIToggle(false, loc);
    }
}
