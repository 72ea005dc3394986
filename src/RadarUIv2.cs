/*
 * Draws the radar. Each frame, ManagedUpdate reads distances and radar positions from the
 * Distances singleton and places pooled icons from the RadarPoolManager pools, showing only
 * objects whose squared 2D distance is under the limit for the current zoom level. OnEnable sizes
 * the pools for the arena and starts at zoom level 2; OnDisable clears the pools. The zoom level,
 * clamped to 0 to 3, indexes maxSquaredDistances, maxSquaredScales and zoomTickYLocations.
 * _SetRadarScale scales the radarPools parent and gives icons the inverse scale. Hidden objects
 * are either deactivated or moved to locationReset.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class RadarUIv2 : MonoBehaviour
{
    private static RadarUIv2 _singleton;

    [Header("Player")]
    public Image playerIcon;

    [Header("Distances Pool")]
    public int numPlayersOnRadar;
    public int numBotsOnRadar;

    [Header("Label Objects")]
    public GameObject dopplerRadar;
    public GameObject dopplerReceiver;

    [Header("Radar Objects")]
    public Transform compass;
    public Transform radarFov;
    public Transform zoomLabels;
    public Transform zoomTick;
    /// <summary>
    /// Y position of the zoom tick for each zoom level, 0 to 3.
    /// </summary>
    private float[] zoomTickYLocations;

    [Header("Radar Object Pools")]
    public RadarPoolManager droneObjects;
    public RadarPoolManager flagObjects;
    public RadarPoolManager missileObjects;
    public RadarPoolManager reconObjects;
    public RadarPoolManager rezNetTankObjects;
    public RadarPoolManager tankObjects;
    public RadarPoolManager teleportObjects;

    [Header("Radar Scaling")]
    public TMP_Text radarTime;
    public int currentRadarScale;
    /// <summary>
    /// Objects whose distanceSqr2d is below the entry for the current level are shown. Awake
    /// overwrites any inspector values.
    /// </summary>
    public float[] maxSquaredDistances; // in Unity scale, assuming 60m radar
    /// <summary>
    /// Scale applied to radarPools at each zoom level.
    /// </summary>
    private float[] maxSquaredScales;
    public Transform radarPools;
    public GameObject detnoObject;

    // general variables
    private Vector3 locationReset;
    private TurretController turret;
    private Vector3 objectScale;
    private int numColors;
    private int numDronesPerBase;
    private Controller playerController;
    private PlayerManager localPlayerManager;

    /// <summary>
    /// Four times the arena's maxPlayersPerColor. This sizes the tank pool and caps how many sorted
    /// players are processed.
    /// </summary>
    [SerializeField] private int maxPlayersInThisArena;
    public static RadarUIv2 Singleton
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
                Debug.Log($"{nameof(RadarUIv2)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;

        locationReset = new Vector3(10000.0f, 10000.0f, 10000.0f);

        // Each array holds one entry per zoom level 0 to 3. _SetRadarScale clamps to that range,
        // so all three arrays must keep four entries.
        maxSquaredDistances = new float[4];

        maxSquaredDistances[0] = 3200.0f;

        maxSquaredDistances[1] = 5600.0f; //60 m radius
        maxSquaredDistances[2] = 12000.0f; //40m radius
        maxSquaredDistances[3] = 32000.0f;  //20m radius

        maxSquaredScales = new float[4];
        maxSquaredScales[0] = 0.8f;         //160m/120m/80m radius
        maxSquaredScales[1] = 0.6f;         //60m radius
        maxSquaredScales[2] = 0.41f;        //40m radius
        maxSquaredScales[3] = 0.25f;        //20m radius

        zoomTickYLocations = new float[4];
        zoomTickYLocations[0] = 43.5f;                //160m/120m/80m radius
        zoomTickYLocations[1] = 14.5f;                //60m radius
        zoomTickYLocations[2] = -14.5f;               //40m radius
        zoomTickYLocations[3] = -43.5f;               //20m radius
    }

    void OnEnable()
    {
        playerController = NetworkManager.Singleton.playerController;

        int l = playerController.config.info.location;
        numColors = ArenaPool.Singleton.arenaData[l].numColors;
        numDronesPerBase = ArenaPool.Singleton.arenaData[l].numDronesPerBase;
        int numSpawnsPerBase = ArenaPool.Singleton.arenaData[l].numSpawnsPerBase;

        turret = GameObjectHelper.GetGameObjectFromPath<TurretController>(Constants.PLAYER_CONTROLLER_PATH);
        // Holds five colors' worth of drones, to match drone ids (colorId - 1) * numDronesPerBase
        // for colors 1 to 5. With 24 drones per base this is 120 objects, and color 5 starts at
        // 96.
        droneObjects.InitPool(numDronesPerBase * 5);
        flagObjects.InitPool(5);
        // One pool is shared by all six missile kinds, which _GetArenaMissiles fills with
        // consecutive indices.
        missileObjects.InitPool(1200); // for impulse, scorpion, phoenix, battery, deact, flash
        rezNetTankObjects.InitPool(16);
        reconObjects.InitPool(96); // 4 Colors * 24 Drones
        teleportObjects.InitPool(8);

        // setup tank objects
        maxPlayersInThisArena = ArenaPool.Singleton.arenaData[l].maxPlayersPerColor * 4; // there are 4 static colors
        // _GetArenaPlayers fetches tank icons by player index, so that index must stay below this
        // size.
        tankObjects.InitPool(maxPlayersInThisArena);

        // set icon colors
        playerIcon.color = ColorConversion.getRGBRadarColor(playerController.config.color.colorId);

        // Every enable starts at zoom level 2. _SetRadarScale must run after the pools exist
        // because it rescales their objects.
        currentRadarScale = 2;
        _SetRadarScale();

        // The time label is shown only when enviroCloudsOn is set, matching the condition under
        // which ManagedUpdate refreshes it.
        radarTime.transform.gameObject.SetActive(ArenaPool.Singleton.enviroCloudsOn);
    }

    void OnDisable()
    {
        droneObjects.ClearPool();
        flagObjects.ClearPool();
        missileObjects.ClearPool();
        reconObjects.ClearPool();
        rezNetTankObjects.ClearPool();
        tankObjects.ClearPool();
        teleportObjects.ClearPool();
    }

    /// <summary>
    /// More rows in radar is smaller radar.
    /// This means we scale up the far flung objects.
    /// 
    /// Since the radar background overview pictures are meant to track
    /// with the tank icon, the parent object needs to scale down so
    /// children (which are not radar_pools) don't scale down.
    /// </summary>
    private void _SetRadarScale()
    {
        // The clamp stops repeated zoom key presses from indexing past either end of the arrays.
        currentRadarScale = Mathf.Clamp(currentRadarScale, 0, 3);
        float scale = maxSquaredScales[currentRadarScale];

        radarPools.localScale = new Vector3(scale, scale, scale);
        // Example at level 2: radarPools is scaled by 0.41 and icons by 1/0.41, about 2.44, so the
        // icons keep their size while positions shrink. The player icon ends up at about 0.05 ×
        // 2.44, roughly 0.12.
        objectScale = new Vector3(1.0f / scale, 1.0f / scale, 1.0f / scale);

        playerIcon.transform.localScale = objectScale * 0.05f;
        droneObjects.SetLocalScales(objectScale);
        flagObjects.SetLocalScales(objectScale);
        missileObjects.SetLocalScales(objectScale);
        reconObjects.SetLocalScales(objectScale);
        rezNetTankObjects.SetLocalScales(objectScale);
        tankObjects.SetLocalScales(objectScale);
        teleportObjects.SetLocalScales(objectScale);
        detnoObject.transform.localScale = objectScale;

        int i = 0;
        // Labels are colored in hierarchy order, with the one at the current level yellow, so
        // label order must match zoom levels.
        foreach (TextMeshProUGUI label in zoomLabels.GetComponentsInChildren<TextMeshProUGUI>())
        {
            label.color = (i == currentRadarScale) ? Color.yellow : Color.green;
            i++;
        }

        // scooch zoom tick over to the current level
        zoomTick.localPosition = new Vector3(-60.0f, zoomTickYLocations[currentRadarScale], 0.0f);
    }

    /// <summary>
    /// This pulls data from the Distances class as updated by the CombatManager
    /// </summary>
    public void ManagedUpdate()
    {

        // RadarSmaller raises the level and RadarLarger lowers it. The value can step outside 0 to
        // 3 here before _SetRadarScale clamps it back.
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.RadarSmaller))
        {
            currentRadarScale = currentRadarScale + 1;
            _SetRadarScale();
        }

        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.RadarLarger))
        {
            currentRadarScale = currentRadarScale - 1;
            _SetRadarScale();
        }

        // player view within a flurry of info
        _GetArenaRecons();
        _GetArenaTeleports();
        // Drone colors 2 and 4 are read only in four-color arenas. Colors 1, 3 and 5 are always
        // read.
        bool moreColors = (numColors == 4);
        _GetArenaDrones(1);
        if (moreColors)
        {
            _GetArenaDrones(2);
        }
        _GetArenaDrones(3);
        if (moreColors)
        {
            _GetArenaDrones(4);
        }
        _GetArenaDrones(5);
        _GetArenaMissiles();
        _GetArenaPlayers();
        _GetArenaDetno();
        _GetArenaFlags();
        if (ArenaPool.Singleton.isPracticeWarsArena)
        {
            _GetArenaBots();
        }
        if (ArenaPool.Singleton.enviroCloudsOn)
        {
            _GetArenaTime();
        }

        // move turret fov cone (tank radar objects are on radar_pools object)
        float inverter = (playerController.playerTank.transform.up.y > 0) ? -1 : 1;
        radarFov.eulerAngles = new Vector3(0, 0, inverter * turret.swivelX);

        // correct rotations of player tank direction
        radarPools.eulerAngles = new Vector3(0, 0, playerController.playerTank.transform.rotation.eulerAngles.y);
        compass.eulerAngles = new Vector3(0, 0, playerController.playerTank.transform.rotation.eulerAngles.y);
    }



    private void _GetArenaDrones(int colorId)
    {
        // Example: with 24 drones per base, color 3 uses pool ids 48 to 71.
        int droneId = (colorId - 1) * numDronesPerBase;
        float toSquaredScale = maxSquaredDistances[this.currentRadarScale];

        foreach (Distances.dDistances droneDist in Distances.Singleton.drone[colorId])
        {
            // A zero distance marks the end of valid entries. Pooled icons after it keep whatever
            // state they had.
            if (droneDist.distanceSqr2d == 0)
                break;

            GameObject radarDrone = droneObjects.Get(droneId);

            // The position is written even when the drone stays hidden.
            bool onRadar = (droneDist.isActive && (droneDist.distanceSqr2d < toSquaredScale));
            radarDrone.transform.localPosition = droneDist.radarVec;

            // gold drones only show while the golden flag is on
            if (colorId == 5)
            {
                // Color 5 is gold.
                onRadar = onRadar && ArenaPool.Singleton.goldenFlagIsOn[playerController.config.info.location];
            }

            radarDrone.SetActive(onRadar);
            droneId++;
        }
    }


    // Handles detno visual on radar
    private void _GetArenaDetno()
    {
        float toSquaredScale = maxSquaredDistances[this.currentRadarScale];
        Distances.dDistances distanceToDetno = Distances.Singleton.detno;

        // The marker shows only when it is in range and detnoReady is set on the player's mines.
        if ((distanceToDetno.distanceSqr2d < toSquaredScale) && NetworkManager.Singleton.playerController.playerMines.detnoReady)
        {
            detnoObject.transform.localPosition = distanceToDetno.radarVec;
            detnoObject.gameObject.SetActive(true);
            
        }
        else
        {
            detnoObject.gameObject.SetActive(false);
        }  
    }

    private void _GetArenaFlags()
    {
        float toSquaredScale = maxSquaredDistances[this.currentRadarScale];

        // Set first 4 (possible) flags, then worry about the gold one.
        for (int i = 0; i < 4; i++)
        {
            Distances.dDistances flagDist = Distances.Singleton.flag[i];
            GameObject radarFlag = flagObjects.Get(i);

            if (flagDist.distanceSqr2d < toSquaredScale)
            {
                radarFlag.transform.localPosition = flagDist.radarVec;
            }
            else
            {
                // this moves the object away instead of setting it inActive
                // because setting it inActive is an expensive change.
                radarFlag.transform.localPosition = locationReset;
            }
        }

        GameObject goldRadarFlag = flagObjects.Get(4);
        // Unlike flags 0 to 3, the gold flag at index 4 is toggled with SetActive, depending on
        // whether the golden flag is on in this arena and in range.
        bool onRadar = ArenaPool.Singleton.goldenFlagIsOn[playerController.config.info.location];

        if (onRadar)
        {
            Distances.dDistances goldFlagDist = Distances.Singleton.flag[4];
            onRadar = goldFlagDist.distanceSqr2d < toSquaredScale;
            goldRadarFlag.transform.localPosition = goldFlagDist.radarVec;
        }

        goldRadarFlag.SetActive(onRadar);
    }

    private void _GetArenaBots()
    {
        float toSquaredScale = maxSquaredDistances[this.currentRadarScale];
        int arenaBotId = 0;
        numBotsOnRadar = 0;

        foreach (Distances.dDistances botDist in Distances.Singleton.bot)
        {
            // At most 16 bots are drawn, matching the rezNetTankObjects pool size.
            if (arenaBotId >= 16)
                break;

            GameObject robotObject = rezNetTankObjects.Get(arenaBotId);

            // Bot index n corresponds to child n of ArenaBots. An inactive bot hides its icon
            // whatever its distance.
            if (!ArenaPool.Singleton.ArenaBots().GetChild(arenaBotId).gameObject.activeSelf)
            {
                robotObject.SetActive(false);
            }
            else
            {
                // A zero distance is treated as no data and hides the icon.
                if (botDist.distanceSqr2d > 0 && (botDist.distanceSqr2d < toSquaredScale))
                {
                    robotObject.transform.localPosition = botDist.radarVec;
                    robotObject.SetActive(true);
                    numBotsOnRadar++;
                }
                else
                {
                    robotObject.SetActive(false);
                }
            }

            arenaBotId++;
        }
    }

    private void _GetArenaPlayers()
    {
        float toSquaredScale = maxSquaredDistances[this.currentRadarScale];
        int radarIndex = 0;

        numPlayersOnRadar = 0;

        // Icons are fetched by player index. radarIndex only counts entries so that no more than
        // maxPlayersInThisArena are processed.
        foreach (int index in Distances.Singleton.playerSortedIndices)
        {
            if (radarIndex >= maxPlayersInThisArena)
                break;

            GameObject radarPlayer = tankObjects.Get(index);
            Distances.dDistances playerDistance = Distances.Singleton.player[index];
            int assocClientId = playerDistance.clientId;

            // Client id 0 is skipped; otherwise the respawning flag is looked up in the player
            // pool by client id.
            if (assocClientId == 0 || NetworkManager.Singleton.playerPool.players[playerDistance.clientId].info.isRespawning)
            {
                // don't show self or respawning players on radar
                radarPlayer.SetActive(false);
            }
            else if (playerDistance.distanceSqr2d < toSquaredScale) // playerDistance can never == 0 unless invalid
            {
                // Must set position before setting to active,
                // otherwise the object will be in the wrong position on the first frame it appears!
                radarPlayer.transform.localPosition = playerDistance.radarVec;

                bool onRadar = playerDistance.isActive;

                // Teammates are never hidden by stealth. A stealthed enemy is shown only if this
                // tank has doppler enabled, has battery above zero, and the target is
                // dopplerDetectable.
                if (onRadar && playerDistance.colorId != playerController.config.color.colorId)
                {
                    // don't display stealthed objects
                    if (playerDistance.stealthed)
                    {
                        onRadar = false;

                        // unless they're doppler detectable
                        if (playerController.tankModules.dopplerEnabled && playerController.playerPower.currentBattery > 0.0f)
                        {
                            onRadar = NetworkManager.Singleton.playerPool.players[assocClientId].health.dopplerDetectable;
                        }
                    }
                }

                radarPlayer.SetActive(onRadar);
                if (onRadar)
                {
                    numPlayersOnRadar++;
                }
            }
            else
            {
                radarPlayer.SetActive(false);
            }

            radarIndex++;
        }
    }

    private void _GetArenaMissiles()
    {
        // radarIndex runs on across all six loops, so each missile kind takes the next block of
        // the shared pool. Example: 200 impulse entries put phoenix missiles at index 200 onward.
        int radarIndex = 0;
        float toSquaredScale = maxSquaredDistances[this.currentRadarScale];

        // impulse missile
        foreach (Distances.dDistances missileDist in Distances.Singleton.impulseMissile)
        {
            GameObject radarMissile = missileObjects.Get(radarIndex);

            // Unlike drones, a zero distance does not stop the loop. It only hides that slot, so
            // every entry is processed.
            bool onRadar = missileDist.distanceSqr2d > 0;
            if (onRadar)
            {
                onRadar = missileDist.distanceSqr2d < toSquaredScale;
                radarMissile.transform.localPosition = missileDist.radarVec;
                // Impulse, phoenix and flash missiles are white, battery and scorpion missiles are
                // cyan, and deact missiles are green.
                radarMissile.GetComponent<Image>().color = Color.white;
            }

            radarMissile.SetActive(onRadar);
            radarIndex++;
        }

        // phoenix missile
        foreach (Distances.dDistances missileDist in Distances.Singleton.phoenixMissile)
        {
            GameObject radarMissile = missileObjects.Get(radarIndex);

            bool onRadar = missileDist.distanceSqr2d > 0;
            if (onRadar)
            {
                onRadar = missileDist.distanceSqr2d < toSquaredScale;
                radarMissile.transform.localPosition = missileDist.radarVec;
                radarMissile.GetComponent<Image>().color = Color.white;
            }

            radarMissile.SetActive(onRadar);
            radarIndex++;
        }

        // battery missile
        foreach (Distances.dDistances missileDist in Distances.Singleton.batteryMissile)
        {
            GameObject radarMissile = missileObjects.Get(radarIndex);

            bool onRadar = missileDist.distanceSqr2d > 0;
            if (onRadar)
            {
                onRadar = missileDist.distanceSqr2d < toSquaredScale;
                radarMissile.transform.localPosition = missileDist.radarVec;
                radarMissile.GetComponent<Image>().color = Color.cyan;
            }

            radarMissile.SetActive(onRadar);
            radarIndex++;
        }

        // deact missile
        foreach (Distances.dDistances missileDist in Distances.Singleton.deactMissile)
        {
            GameObject radarMissile = missileObjects.Get(radarIndex);

            bool onRadar = missileDist.distanceSqr2d > 0;
            if (onRadar)
            {
                onRadar = missileDist.distanceSqr2d < toSquaredScale;
                radarMissile.transform.localPosition = missileDist.radarVec;
                radarMissile.GetComponent<Image>().color = Color.green;
            }

            radarMissile.SetActive(onRadar);
            radarIndex++;
        }

        // flash missile
        foreach (Distances.dDistances missileDist in Distances.Singleton.flashMissile)
        {
            GameObject radarMissile = missileObjects.Get(radarIndex);

            bool onRadar = missileDist.distanceSqr2d > 0;
            if (onRadar)
            {
                onRadar = missileDist.distanceSqr2d < toSquaredScale;
                radarMissile.transform.localPosition = missileDist.radarVec;
                radarMissile.GetComponent<Image>().color = Color.white;
            }

            radarMissile.SetActive(onRadar);
            radarIndex++;
        }

        // scorpion missile
        foreach (Distances.dDistances missileDist in Distances.Singleton.scorpionMissile)
        {
            GameObject radarMissile = missileObjects.Get(radarIndex);

            bool onRadar = missileDist.distanceSqr2d > 0;
            if (onRadar)
            {
                onRadar = missileDist.distanceSqr2d < toSquaredScale;
                radarMissile.transform.localPosition = missileDist.radarVec;
                radarMissile.GetComponent<Image>().color = Color.cyan;
            }

            radarMissile.SetActive(onRadar);
            radarIndex++;
        }
    }

    private void _GetArenaRecons()
    {
        int radarIndex = 0;
        float toSquaredScale = maxSquaredDistances[this.currentRadarScale];

        foreach (Distances.dDistances reconDist in Distances.Singleton.recon)
        {
            // The loop stops at the first zero distance. Out-of-range recons are moved away rather
            // than deactivated.
            if (reconDist.distanceSqr2d == 0)
                break;

            GameObject radarRecon = reconObjects.Get(radarIndex);
            if (reconDist.distanceSqr2d < toSquaredScale)
            {
                radarRecon.transform.localPosition = reconDist.radarVec;
                int rColorId = reconDist.colorId;
                // When colorId is 0 or less, the icon keeps its previous color.
                if (rColorId > 0)
                {
                    radarRecon.GetComponent<Image>().color = ColorConversion.getRGBRadarColor(rColorId);
                }
            }
            else
            {
                radarRecon.transform.localPosition = locationReset;
            }

            radarIndex++;
        }
    }

    private void _GetArenaTime()
    {
        int minutes = Enviro.EnviroManager.instance.Time.minutes;
        string minutes_str = minutes.ToString();
        // Example: 7:05 gives "05", then "705", then "0705 HOURS"; 14:30 gives "1430 HOURS".
        if (minutes < 10) minutes_str = "0" + minutes_str;

        int hours = Enviro.EnviroManager.instance.Time.hours;
        string hours_str = hours.ToString() + minutes_str;
        if (hours < 10) hours_str = "0" + hours_str;

        radarTime.text = hours_str + " HOURS";
    }

    private void _GetArenaTeleports()
    {
        int radarIndex = 0;
        float toSquaredScale = maxSquaredDistances[this.currentRadarScale];

        foreach (Distances.dDistances teleDist in Distances.Singleton.tele)
        {
            // Teleports follow the same pattern as recons: stop at the first zero distance, move
            // out-of-range ones away, and recolor only for positive color ids using the teleport
            // palette.
            if (teleDist.distanceSqr2d == 0)
                break;

            GameObject radarTele = teleportObjects.Get(radarIndex);
            if (teleDist.distanceSqr2d < toSquaredScale)
            {
                radarTele.transform.localPosition = teleDist.radarVec;
                int rColorId = teleDist.colorId;
                if (rColorId > 0)
                {
                    radarTele.GetComponent<Image>().color = ColorConversion.getRGBTeleColor(rColorId);
                }
            }
            else
            {
                radarTele.transform.localPosition = locationReset;
            }

            radarIndex++;
        }
    }
}
