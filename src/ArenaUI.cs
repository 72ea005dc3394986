/*
 * Drives the in-arena HUD. Enabling it resets loadout, event and chat state for a fresh arena
 * entry, and disabling it restores loadout colors, chat and the frame cap. While it is active, its
 * Update ticks several HUD singletons in a fixed order through their ManagedUpdate methods, then
 * handles the magnifier zoom. SetScale resizes HUD children, picked by child index, from the
 * user's in-game UI scale option.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArenaUI : MonoBehaviour
{
    // make singleton
    static ArenaUI _singleton;
    public static ArenaUI Singleton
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
                Debug.Log($"{nameof(ArenaUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    
    
    public bool justEntered;
    public ReconTankSelector reconTankSelector;
    public Image loadoutStandard;
    public Transform loadoutsStandard;
    public Transform loadoutsCustom;
    public GameObject chatContent;
    public GameObject hpBar;
    public GameObject connectionScreen;
    public GameObject nvTextObj;
    /// <summary>
    /// Registers the singleton before applying the saved UI scale, then asks the tank camera to set
    /// its render size.
    /// </summary>
    void Awake()
    {
        Singleton = this;
        SetScale(UserPrefs.Singleton.userOptions.InGameUIScale);

        TankCamera.Singleton.SetRenderSize();
    }
    
    void OnEnable()
    {
        // Each entry sets justEntered here and on the player controller, restarts the recon tank
        // counter, selects standard loadout 0 and paints its button green. The Pack Multiplier
        // item is added only for tank id 0 when the auto-add option is set.
        justEntered = true;
        reconTankSelector.tankCounter = 0;
        
        DescriptionsTogglerUI.Singleton.moduleDisplaying = false;
        
        if (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 0 
            && UserPrefs.Singleton.userOptions.AutoAddPackMulti)
            NetworkManager.Singleton.playerController.tankModules.AddToInventory("Pack Multiplier");
        
        StandardLoadOut.Singleton.SetInventory(0);
        loadoutStandard.GetComponent<Image>().color = Color.green;
        NetworkManager.Singleton.playerController.justEnteredCached = true;

        // Events are reset before checking whether one is running, so SetEvent starts from a
        // cleared state.
        EventsController.Singleton.ResetAll();
        if (EventsController.Singleton.InEvent())
            EventsController.Singleton.SetEvent();
        
        ChatManager.Singleton.EnterArena();
        
        // The frame cap is set to 0 here and set back to 60 in OnDisable.
        Application.targetFrameRate = 0;
        
        // The HP bar is shown only in a practice wars arena.
        hpBar.SetActive(ArenaPool.Singleton.isPracticeWarsArena);
    }

    void OnDisable()
    {
        ResetColors();
        ChatManager.Singleton.LeaveArena();
        Application.targetFrameRate = 60;
    }

    void Update()
    {
        // The connection screen covers the HUD whenever the client is not connected.
        bool connectedToServer = NetworkManager.Singleton.client.IsConnected;
        connectionScreen.SetActive(!connectedToServer);
        
        // These singletons are ticked from here, in this order, once per frame while the arena UI
        // is enabled.
        RadarUIv2.Singleton.ManagedUpdate();
        StatsUI.Singleton.ManagedUpdate();
        ZoomController();
        ReconUI.Singleton.ManagedUpdate();
        AltQ.Singleton.ManagedUpdate();
        RespawnUI.Singleton.ManagedUpdate();
        FallingDmgNotifUI.Singleton.ManagedUpdate();
        ProxTargetsUI.Singleton.ManagedUpdate();
    }

    /// <summary>
    /// Paints every Image under both loadout groups yellow, which undoes the green set on entry.
    /// </summary>
    public void ResetColors()
    {
        foreach (var loadOut in loadoutsStandard.GetComponentsInChildren<Image>())
            loadOut.color = Color.yellow;
        
        foreach (var loadOut in loadoutsCustom.GetComponentsInChildren<Image>())
            loadOut.color = Color.yellow;
    }

    public void SetScale(float scale)
    {
        // Worked example for scale 1.2: the first child becomes 1388 by 800 at y -917, the listed
        // elements scale by 1.2, child 8 scales by 6, coordVector is 1.1 with an inverse of about
        // 0.909, and the chat font becomes 36 + 4 = 40. At scale 1 every value returns to its
        // base.
        transform.GetChild(0).GetComponent<RectTransform>().sizeDelta =
            new Vector2(1380 + (40 * (scale - 1)), 800);
        transform.GetChild(0).GetComponent<RectTransform>().localPosition =
            new Vector3(0, -1005 + (440 * (scale - 1)), 0);
        
        var scaleVector = new Vector3(scale, scale, scale);
        var multiplierVector = 5 * scaleVector;
        
        // Coordinate elements grow at half the rate of scale. The first child of each rescaled
        // info element gets the inverse, so its net scale stays 1.
        float coordScale = (scale - 1) / 2 + 1;
        var coordVector = new Vector3(coordScale, coordScale, coordScale);
        float coordScaleRev = 1 / coordScale;
        var coordVectorRev = new Vector3(coordScaleRev, coordScaleRev, coordScaleRev);

        
        //on planet/lobby nav - HP/shld - mouse/target - battery - rate/consumables - radar? - all chat
        foreach (var elementIndex in new[]{5, 11, 12, 13, 24})
            transform.GetChild(elementIndex).localScale = scaleVector;
        transform.GetChild(8).localScale = multiplierVector;

        //aim crosshairs and text
        for (int i = 0; i < 3; i++)
            transform.GetChild(9).GetChild(i).localScale = coordVector;
        
        transform.GetChild(29).localScale = coordVector;
        transform.GetChild(10).GetChild(0).localScale = scaleVector;

        //FFA/CTF/CP
        var infoParent = transform.GetChild(18);
        infoParent.GetChild(4).localScale = coordVector;
        infoParent.GetChild(4).GetChild(0).localScale = coordVectorRev;
        infoParent.GetChild(5).localScale = coordVector;
        infoParent.GetChild(5).GetChild(0).localScale = coordVectorRev;
        
        // Adds one font point for each 5% of scale above 100%, truncated toward zero.
        int fontAlter = (int)(((scale * 100) - 100) / 5);

        // Includes inactive chat entries so hidden lines also pick up the new size.
        foreach (var chat in chatContent.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true))
            chat.fontSize = 36 + fontAlter;
    }

    public void ZoomController()
    {
        // Works only with the magnifier module. Zoom out and zoom in change the field of view by
        // 25% of its current value per second, so at 60 with a 0.02 s frame each step is 0.3.
        // Reset restores the default culling distance. Only the first held key of the three acts
        // in a frame.
        if (NetworkManager.Singleton.playerController.tankModules.magnifier)
        {
            if (CustomInputManager.Singleton.GetKey(KeybindingActions.MagnifierZoomOut))
            {
                CameraCulling.Singleton.currentFoV += .25f * (Time.deltaTime) * CameraCulling.Singleton.currentFoV;
                CameraCulling.Singleton.UpdateFOV();
                InventoryUI.Singleton.UpdateConsumablesText();
            }
            else if (CustomInputManager.Singleton.GetKey(KeybindingActions.MagnifierZoomIn))
            {
                CameraCulling.Singleton.currentFoV -= .25f * (Time.deltaTime) * CameraCulling.Singleton.currentFoV;
                CameraCulling.Singleton.UpdateFOV();
                InventoryUI.Singleton.UpdateConsumablesText();
            }
            else if (CustomInputManager.Singleton.GetKey(KeybindingActions.MagnifierReset))
            {
                CameraCulling.Singleton.currentFoV = CameraCulling.Singleton.defaultCullingDistance1;
                CameraCulling.Singleton.UpdateFOV();
                InventoryUI.Singleton.UpdateConsumablesText();
            }
        }
    }
}
