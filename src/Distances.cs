/*
 * Keeps a table of offsets and squared distances from the local tank to tracked objects in the
 * current arena: bases, flags, drones, recon and teleport stations, other players, practice bots,
 * pooled missiles and a placed detno. Init sizes the arrays and caches scene references from fixed
 * child slots of the current arena. FixedUpdate then refreshes one group per tick on an eight-tick
 * cycle, so each group is at most eight fixed updates old. The player and bot passes also pick the
 * in-range target nearest the camera's forward direction, and build index arrays ordered by angle
 * and by distance that other components read through the public fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class Distances : MonoBehaviour
{
    // Other Vars
    private int distancesTick = 0;
    /// <summary>
    /// Gate for FixedUpdate. It is false until Init has built the arrays and references, and Stop
    /// sets it back, so no pass runs against arrays that don't exist yet.
    /// </summary>
    [SerializeField] private bool distancesInit = false;

    private static Distances _singleton;
    /// <summary>
    /// The first instance to run Awake is kept. A later, different instance has only this component
    /// destroyed, because Destroy gets the component and not its GameObject, and the static
    /// reference stays on the first.
    /// </summary>
    public static Distances Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"Distances instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    /// <summary>
    /// One entry per tracked object, measured from the local tank. Squared distances avoid a square
    /// root and are compared against squared limits such as the radar's maxSquaredDistances.
    /// distanceSqr2d uses only x and z, and distanceSqr3d adds y squared. radarVec folds the
    /// ground-plane offset into x,y, so an offset of (3, 2, -4) becomes (3, -4, 0). Fields that a
    /// pass doesn't write keep their last value.
    /// </summary>
    [System.Serializable]
    public struct dDistances
    {
        public Vector3 distanceVec;
        public Vector3 radarVec;
        public float distanceSqr2d;
        public float distanceSqr2dOther;
        public float distanceSqr3d;
        public float angleSigned;
        public float distanceDimMin;
        public int colorId;
        public int clientId;
        public bool isActive;
        public bool stealthed;
    }

    // Arena distances...
    public dDistances[] arenaBase;
    public int arenaBaseZoneInt = 0; // 0 = safe, 1 = zone, 2 = danger, 3 = edge
    public dDistances[] bot;
    
    /// <summary>
    /// Indexed [colorId][drone] with colorId 1 to 5. Slot 0 is allocated but never filled, since
    /// base child i feeds color i+1.
    /// </summary>
    public dDistances[][] drone;
    public dDistances[] recon;
    public dDistances[] player;
    public dDistances[] tele;

    /// <summary>
    /// Before sorting, each player's angle sits at its arenaPlayerId. The sort then reorders the
    /// values and carries playerSortedIndices along, so playerSortedIndices[k] is the arenaPlayerId
    /// with the k-th smallest angle.
    /// </summary>
    public float[] playerAngles;
    public int[] playerSortedIndices;

    /// <summary>
    /// Same scheme keyed by distanceSqr3d and read through playerDistanceSortedIndices.
    /// </summary>
    public float[] playerDistances;
    public int[] playerDistanceSortedIndices;

    /// <summary>
    /// The player pass sets these to a client id and an arena slot; the bot pass sets both to a
    /// bot's array index. Neither pass clears them, so when nothing is in range they keep the last
    /// pick.
    /// </summary>
    public int autoTargetClientId;
    public int autoTargetArenaPlayerId;

    public int numActivePlayers;
    public int numColorsInArena;

    /// <summary>
    /// Bot counterparts of the player angle and distance arrays, filled only in practice arenas.
    /// </summary>
    public float[] botAngles;
    public int[] botSortedIndices;
    
    public float[] botDistances;
    public int[] botDistanceSortedIndices;

    public dDistances[] flag;
    public dDistances[] batteryMissile;
    public dDistances[] deactMissile;
    public dDistances[] flashMissile;
    public dDistances[] impulseMissile;
    public dDistances[] phoenixMissile;
    public dDistances[] scorpionMissile;
    /// <summary>
    /// A single entry rather than an array. It is written only while the mine is ready and
    /// otherwise holds the last reading.
    /// </summary>
    public dDistances   detno;

    /// <summary>
    /// Pool parents whose direct children are the missiles. Each missile pass walks these children
    /// in order, and the arrays hold at most 200 of them.
    /// </summary>
    [Header("Missile Object Pools")]
    public Transform BatteryMissileObjects;
    public Transform DeactMissileObjects;
    public Transform FlashMissileObjects;
    public Transform ImpulseMissileObjects;
    public Transform PhoenixMissileObjects;
    public Transform ScorpionMissileObjects;

    // Cached references
    [Header("Cached References")]
    Controller playerController;
    /// <summary>
    /// Replaced every 64 ticks by _RefreshConnectedPlayers. It can contain the local player, which
    /// _CalcPlayerDistances skips.
    /// </summary>
    List<PlayerManager> connectedPlayers;

    [SerializeField] private List<Transform> arenaBaseObjects;
    [SerializeField] private Transform botsParent;
    [SerializeField] private EnemyController[] botGameObjects;
    /// <summary>
    /// Six lists indexed by colorId. Entry i+1 holds the drones of base child i, paired by position
    /// with droneGunObjects.
    /// </summary>
    [SerializeField] private List<Transform>[] droneGameObjects;
    [SerializeField] private List<DroneGun>[] droneGunObjects;
    public List<Transform> flagObjects; // index 4 = detno flag
    [SerializeField] private Transform reconStationsParent;
    [SerializeField] private Transform teleStationsParent;
    public BaseConController[] reconGameObjects;
    /// <summary>
    /// Filled by child position, so entry i belongs to the i-th child of teleStationsParent, which
    /// _CalcTeleDistances relies on.
    /// </summary>
    TeleportController[] teleGameObjects;

    private void Awake()
    {
        Singleton = this;
    }

    /// <summary>
    /// Caches the local controller. Init and every pass dereference it, so Init must not run before
    /// Start.
    /// </summary>
    void Start ()
    {
        playerController = NetworkManager.Singleton.playerController;
    }

    /// <summary>
    /// Pauses all passes without releasing the arrays. A later Init rebuilds them from the current
    /// arena.
    /// </summary>
    public void Stop()
    {
        distancesInit = false;
    }

    /// <summary>
    /// Must run after Start and once ArenaPool has a current arena. Array sizes are fixed caps: 6
    /// bases and flags, 96 recon stations, 8 teleports, 80 players, 16 bots and 200 of each
    /// missile, and a pass with more objects than its cap would run past the array. The reference
    /// lists are recreated here because SetGameObjectsReferences only appends to them.
    /// </summary>
    public void Init()
    {
        arenaBase = new dDistances[6];
        detno = new dDistances();
        flag = new dDistances[6];

        int thisLocation = playerController.config.info.location;
        // Each drone pass loops exactly this many times per base, so every base needs at least
        // this many drone children.
        int numDrones = ArenaPool.Singleton.arenaData[thisLocation].numDronesPerBase;
        numColorsInArena = ArenaPool.Singleton.arenaData[thisLocation].numColors;
        drone = new dDistances[6][];
        for (int i = 0; i < 6; i++) drone[i] = new dDistances[numDrones];

        recon = new dDistances[96];
        tele = new dDistances[8];
        player = new dDistances[80];
        playerAngles = new float[80];
        playerSortedIndices = new int[80];
        playerDistances = new float[80];
        playerDistanceSortedIndices = new int[80];
        
        bot = new dDistances[16];
        botAngles = new float[16];
        botSortedIndices = new int[16];
        botDistances = new float[16];
        botDistanceSortedIndices = new int[16];

        batteryMissile = new dDistances[200];
        deactMissile = new dDistances[200];
        flashMissile = new dDistances[200];
        impulseMissile = new dDistances[200];
        phoenixMissile = new dDistances[200];
        scorpionMissile = new dDistances[200];

        // Get references to game objects
        arenaBaseObjects = new List<Transform>();
        botGameObjects = new EnemyController[16];
        droneGameObjects = new List<Transform>[6];
        droneGunObjects = new List<DroneGun>[6];
        for (int i = 0; i < 6; i++){
            droneGameObjects[i] = new List<Transform>();
            droneGunObjects[i] = new List<DroneGun>();
        }
        flagObjects = new List<Transform>();
        reconGameObjects = new BaseConController[96];
        teleGameObjects = new TeleportController[8];
        SetGameObjectsReferences();

        // Refresh the list of connected players in my location
        connectedPlayers = new List<PlayerManager>();
        _RefreshConnectedPlayers();

        // Set last so that FixedUpdate only ever sees a fully built state.
        distancesInit = true;
    }

    /// <summary>
    /// Reads the arena by fixed child slots: 3 holds the bases, 4 the recon stations, 5 the
    /// teleports and 6 the bots. Each base's child 0 is its flag and the rest are drones, so a base
    /// with three children yields one flag and two drones for color i+1.
    /// </summary>
    public void SetGameObjectsReferences()
    {
        Transform currentArena = ArenaPool.Singleton.currentArena;

        Transform bases = currentArena.GetChild(3);
        for (int i = 0; i < bases.childCount; i++){
            Transform b = bases.GetChild(i);
            arenaBaseObjects.Add(b);
            // flagObjects follows base order, so index 4 exists only when the arena has a fifth
            // base.
            flagObjects.Add(b.GetChild(0));
            for (int j = 1; j < b.childCount; j++){
                Transform drone = b.GetChild(j);
                droneGameObjects[i+1].Add(drone);
                droneGunObjects[i+1].Add(drone.GetComponentInChildren<DroneGun>(true));
            }
        }

        reconStationsParent = currentArena.GetChild(4);
        // Replaces the 96-slot array with one sized to the components found, so the recon pass
        // covers exactly these.
        reconGameObjects = reconStationsParent.GetComponentsInChildren<BaseConController>();

        teleStationsParent = currentArena.GetChild(5);
        for (int i = 0; i < teleStationsParent.childCount; i++)
            teleGameObjects[i] = teleStationsParent.GetChild(i).GetComponent<TeleportController>();

        botsParent = currentArena.GetChild(6);
        // The true argument includes inactive bots, so they still get a slot and a distance.
        botGameObjects = botsParent.GetComponentsInChildren<EnemyController>(true);
    }

    /// <summary>
    /// Runs before each player pass. Angle and distance keys go to float.MaxValue and the index
    /// arrays go back to identity, so players skipped this pass, whether out of range or absent,
    /// sort to the end. In player only clientId is cleared; its other fields keep earlier values.
    /// </summary>
    void _ResetDistances()
    {
        for (int i = 0; i < 80; i++)
        {
            player[i].clientId = 0;
            playerAngles[i] = float.MaxValue;
            playerSortedIndices[i] = i;
            playerDistances[i] = float.MaxValue;
            playerDistanceSortedIndices[i] = i;
        }
    }

    /// <summary>
    /// Bot version of the reset, run before each bot pass so that bots out of range sort to the
    /// end.
    /// </summary>
    void _ResetBotDistances()
    {
        for (int i = 0; i < 16; i++)
        {
            bot[i].clientId = 0;
            botAngles[i] = float.MaxValue;
            botSortedIndices[i] = i;
            botDistances[i] = float.MaxValue;
            botDistanceSortedIndices[i] = i;
        }
    }

    /// <summary>
    /// Spreads the work over an eight-tick cycle keyed on distancesTick &amp; 7. For example, tick
    /// 13 gives 13 &amp; 7 = 5, which runs the impulse and phoenix missiles and, in practice
    /// arenas, the bots. No group is assigned to remainder 2, so that tick does no distance work.
    /// </summary>
    void FixedUpdate()
    {
        if (!distancesInit) return;
        distancesTick++;
        switch (distancesTick & 7)
        {
            case 0:
                // The reset must come before the calc and the sort after it, because the sort
                // reorders the same arrays the calc writes by arenaPlayerId.
                _ResetDistances();
                _CalcPlayerDistances();
                _SortPlayerAngles();
                break;
            case 1:
                _CalcDroneDistancsForColor(1);
                _CalcDroneDistancsForColor(2);
                break;
            case 3:
                _CalcDroneDistancsForColor(3);
                _CalcDroneDistancsForColor(4);
                _CalcScorpionMissileDistances();
                break;
            case 4:
                _CalcReconDistances();
                _CalcTeleDistances();
                break;
            case 5:
                _CalcImpulseMissileDistances();
                _CalcPhoenixMissileDistances();
                if (ArenaPool.Singleton.isPracticeWarsArena)
                {
                    // Same reset, calc, sort order as the player group, for the same reason.
                    _ResetBotDistances();
                    _CalcBotDistances();
                    _SortBotAngles();
                }
                break;
            case 6:
                _CalcArenaBaseDistances();
                _CalcDetnoDistance();
                _CalcDeactMissileDistances();
                // The gold drones exist only when the arena has a fifth base child.
                if (droneGameObjects[5].Count > 0)
                    _CalcDroneDistancsForColor(5);
                break;
            case 7:
                _CalcBatteryMissileDistances();
                _CalcFlashMissileDistances();
                _CalcFlagDistances();
                break;
        }

        // Update player list every 64 fixed update ticks
        if ((distancesTick & 63) == 0)
            _RefreshConnectedPlayers();
    }

    /// <summary>
    /// Replaces the cached list with the players in the local player's location. Because 64 is a
    /// multiple of 8, this runs on the same tick as case 0, right after that tick's player pass, so
    /// the new list is first used eight ticks later. numActivePlayers is the count less one, so 5
    /// entries give 4.
    /// </summary>
    void _RefreshConnectedPlayers()
    {
        connectedPlayers.Clear();
        connectedPlayers = NetworkManager.Singleton.playerPool.PlayersInLocationId(playerController.config.info.location);
        numActivePlayers = connectedPlayers.Count - 1;
    }

    /// <summary>
    /// Measures the four color bases; base i has color i+1. Only the local player's own base gets
    /// distanceDimMin and a zone, so arenaBaseZoneInt always refers to the home base.
    /// </summary>
    void _CalcArenaBaseDistances()
    {
        for (int i = 0; i < 4; i++)
        {
            Vector3 distanceVec = arenaBaseObjects[i].position - playerController.playerTank.transform.position;
            arenaBase[i].distanceVec = distanceVec;
            float _distSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            arenaBase[i].distanceSqr2d = _distSqr2d;
            arenaBase[i].distanceSqr3d = _distSqr2d + distanceVec.y * distanceVec.y;
            arenaBase[i].colorId = i + 1;
            if (arenaBase[i].colorId == NetworkManager.Singleton.playerController.config.color.colorId){
                // Check for base zone change
                int curBaseZone = arenaBaseZoneInt;
                arenaBaseZoneInt = 0;
                // A square-footprint distance: the larger of |dx| and |dz|. Each threshold it
                // exceeds overwrites the zone, so the checks must stay in ascending order. With
                // thresholds 10, 20, 30 and an offset of (25, y, -5), the value is 25, passes the
                // first two checks and gives zone 2.
                arenaBase[i].distanceDimMin = Mathf.Max(Mathf.Abs(distanceVec.x), Mathf.Abs(distanceVec.z));
                int myLocation = playerController.config.info.location;
                if (arenaBase[i].distanceDimMin > ArenaPool.Singleton.arenaData[myLocation].zoneDistances[0])
	                arenaBaseZoneInt = 1;
                if (arenaBase[i].distanceDimMin > ArenaPool.Singleton.arenaData[myLocation].zoneDistances[1])
                    arenaBaseZoneInt = 2;
                if (arenaBase[i].distanceDimMin > ArenaPool.Singleton.arenaData[myLocation].zoneDistances[2])
                    arenaBaseZoneInt = 3;
                
                // The stats text is refreshed only when the zone actually changes, not on every
                // cycle.
                if (curBaseZone != arenaBaseZoneInt)
                    StatsUI.Singleton.UpdateStatsText();
            }
        }
    }

    /// <summary>
    /// Fills drone[colorId] for each drone of that base. isActive is false while the drone's gun
    /// reports it is respawning.
    /// </summary>
    void _CalcDroneDistancsForColor(int colorId)
    {
        int myLocation = playerController.config.info.location;
        int numDrones = ArenaPool.Singleton.arenaData[myLocation].numDronesPerBase;
        for (int i = 0; i < numDrones; i++)
        {
            var drone = this.droneGameObjects[colorId][i];
            var droneGun = this.droneGunObjects[colorId][i];
            Vector3 distanceVec = drone.position - playerController.playerTank.transform.position;
            this.drone[colorId][i].distanceVec = distanceVec;
            this.drone[colorId][i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
            float _distSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            this.drone[colorId][i].distanceSqr2d = _distSqr2d;
            // For drone controller, we use the distance from our tank to the drone's target position
            if (NetworkManager.Singleton.playerController.tankModules.droneController)
            {
                // When the gun already sits at its movingTo point, the two distances match;
                // otherwise the second distance is measured to that target point. Without the
                // drone controller module, distanceSqr2dOther is not written and keeps its old
                // value.
                if (droneGun.transform.position == droneGun.movingTo)
                    this.drone[colorId][i].distanceSqr2dOther = _distSqr2d;
                else
                {
                    Vector3 distanceVecOther = droneGun.movingTo - playerController.playerTank.transform.position;
                    float _distsqr2dOther = distanceVecOther.x * distanceVecOther.x + distanceVecOther.z * distanceVecOther.z;
                    this.drone[colorId][i].distanceSqr2dOther =_distsqr2dOther;
                }
            }    
            this.drone[colorId][i].distanceSqr3d = _distSqr2d + distanceVec.y * distanceVec.y;
            this.drone[colorId][i].colorId = colorId;
            this.drone[colorId][i].isActive = !droneGun.isRespawning;
        }
    }

    /// <summary>
    /// GetComponentInChildren&lt;Transform&gt;() returns the pool's own Transform, and enumerating
    /// a Transform yields its direct children, so i follows the pool's child order. A missile
    /// counts as live when its first child is active in the hierarchy. For inactive ones,
    /// distanceVec and radarVec are left as they were.
    /// </summary>
    void _CalcBatteryMissileDistances()
    {
        int i = 0;
        foreach (Transform missile in BatteryMissileObjects.GetComponentInChildren<Transform>())
        {
            if (missile.GetChild(0).gameObject.activeInHierarchy)
            {
                Vector3 distanceVec = missile.position - playerController.playerTank.transform.position;
                batteryMissile[i].distanceVec = distanceVec;
                batteryMissile[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
                batteryMissile[i].distanceSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            }
            else // Distances are zero when inactive so we don't filter them out of UI/sound calulations
                batteryMissile[i].distanceSqr2d = 0;
            i++;
        }
    }

    /// <summary>
    /// Same scheme as the battery pass, for the deact pool.
    /// </summary>
    void _CalcDeactMissileDistances()
    {
        int i = 0;
        foreach (Transform missile in DeactMissileObjects.GetComponentInChildren<Transform>())
        {
            if (missile.GetChild(0).gameObject.activeInHierarchy)
            {
                Vector3 distanceVec = missile.position - playerController.playerTank.transform.position;
                deactMissile[i].distanceVec = distanceVec;
                deactMissile[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
                deactMissile[i].distanceSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            }
            else // Distances are zero when inactive so we don't filter them out of UI/sound calulations
                deactMissile[i].distanceSqr2d = 0;
            i++;
        }
    }

    /// <summary>
    /// Same scheme for the flash pool.
    /// </summary>
    void _CalcFlashMissileDistances()
    {
        int i = 0;
        foreach (Transform missile in FlashMissileObjects.GetComponentInChildren<Transform>())
        {
            if (missile.GetChild(0).gameObject.activeInHierarchy)
            {
                Vector3 distanceVec = missile.position - playerController.playerTank.transform.position;
                flashMissile[i].distanceVec = distanceVec;
                flashMissile[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
                flashMissile[i].distanceSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            }
            else // Distances are zero when inactive so we don't filter them out of UI/sound calulations
                flashMissile[i].distanceSqr2d = 0;
            i++;
        }
    }

    /// <summary>
    /// Same scheme for the impulse pool.
    /// </summary>
    void _CalcImpulseMissileDistances()
    {
        int i = 0;
        foreach (Transform missile in ImpulseMissileObjects.GetComponentInChildren<Transform>())
        {
            if (missile.GetChild(0).gameObject.activeInHierarchy)
            {
                Vector3 distanceVec = missile.position - playerController.playerTank.transform.position;
                impulseMissile[i].distanceVec = distanceVec;
                impulseMissile[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
                impulseMissile[i].distanceSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            }
            else // Distances are zero when inactive so we don't filter them out of UI/sound calulations
                impulseMissile[i].distanceSqr2d = 0;
            i++;
        }
    }

    /// <summary>
    /// Same scheme for the phoenix pool.
    /// </summary>
    void _CalcPhoenixMissileDistances()
    {
        int i = 0;
        foreach (Transform missile in PhoenixMissileObjects.GetComponentInChildren<Transform>())
        {
            if (missile.GetChild(0).gameObject.activeInHierarchy)
            {
                Vector3 distanceVec = missile.position - playerController.playerTank.transform.position;
                phoenixMissile[i].distanceVec = distanceVec;
                phoenixMissile[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
                phoenixMissile[i].distanceSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            }
            else // Distances are zero when inactive so we don't filter them out of UI/sound calulations
                phoenixMissile[i].distanceSqr2d = 0;
            i++;
        }
    }

    /// <summary>
    /// Same scheme for the scorpion pool.
    /// </summary>
    void _CalcScorpionMissileDistances()
    {
        int i = 0;
        foreach (Transform missile in ScorpionMissileObjects.GetComponentInChildren<Transform>())
        {
            if (missile.GetChild(0).gameObject.activeInHierarchy)
            {
                Vector3 distanceVec = missile.position - playerController.playerTank.transform.position;
                scorpionMissile[i].distanceVec = distanceVec;
                scorpionMissile[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
                scorpionMissile[i].distanceSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            }
            else // Distances are zero when inactive so we don't filter them out of UI/sound calulations
                scorpionMissile[i].distanceSqr2d = 0;
            i++;
        }
    }

    /// <summary>
    /// Flags 0 to 3 get colors 1 to 4 from the first four bases. The fifth entry is measured only
    /// when flagObjects has a non-null index 4, and it is given colorId 5.
    /// </summary>
    void _CalcFlagDistances()
    {
        for (int i = 0; i < 4; i++)
        {
            Vector3 distanceVec = flagObjects[i].position - playerController.playerTank.transform.position;
            flag[i].distanceVec = distanceVec;
            flag[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
            float _distSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            flag[i].distanceSqr2d = _distSqr2d;
            flag[i].distanceSqr3d = _distSqr2d + distanceVec.y * distanceVec.y;
            flag[i].colorId = i + 1;
        }

        int detnoId = 4;
        if (detnoId < flagObjects.Count && flagObjects[detnoId] != null)
        {
            Vector3 distanceVec = flagObjects[detnoId].position - playerController.playerTank.transform.position;
            flag[detnoId].distanceVec = distanceVec;
            flag[detnoId].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
            float _distSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            flag[detnoId].distanceSqr2d = _distSqr2d;
            flag[detnoId].distanceSqr3d = _distSqr2d + distanceVec.y * distanceVec.y;
            flag[detnoId].colorId = 5;
        }
    }

    /// <summary>
    /// Walks the bots found under the bots parent in order, so bot slot i is the i-th found.
    /// Out-of-range bots are marked inactive and skip the angle step, leaving their keys at the
    /// float.MaxValue set by the reset. The auto-target fields receive the slot index i, not botId.
    /// </summary>
    void _CalcBotDistances()
    {
        // Calculate distances for bots and find the bot closest to the center of the screen
        int i = 0;
        float smallestAngle = 180f;
        foreach (var botObject in botGameObjects)
        {
            Vector3 distanceVec = botObject.transform.position - playerController.playerTank.transform.position;
            bot[i].distanceVec = distanceVec;
            bot[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
            float _distSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            bot[i].distanceSqr2d = _distSqr2d;
            bot[i].distanceSqr3d = _distSqr2d + distanceVec.y * distanceVec.y;
            bot[i].colorId = 5; // visualize in yellow
            bot[i].clientId = botObject.botId;

            // Range is the current radar scale's squared limit, compared with the squared ground
            // distance.
            bool inTankRange = _distSqr2d < RadarUIv2.Singleton.maxSquaredDistances[RadarUIv2.Singleton.currentRadarScale];
            bot[i].isActive  = inTankRange && !botObject.isDestroyed;

            // For auto-targeting, ignore tanks outside the current radar range...
            if (!inTankRange) {
                i++;
                continue;
            }
            
            // With TargetElevationToggle on, the angle is measured about the camera's up axis;
            // otherwise it is measured about world up. The sign is then dropped, so the stored
            // value lies in 0 to 180, and a bot 30 degrees to either side stores 30.
            float angleSigned = UserPrefs.Singleton.userOptions.TargetElevationToggle ?
                Vector3.SignedAngle(distanceVec.normalized, playerController.playerAim.cameraTransform.forward,     playerController.playerAim.cameraTransform.up):
                Vector3.SignedAngle(distanceVec.normalized, playerController.playerAim.cameraTransform.forward,     Vector3.up);
            if (angleSigned < 0f) angleSigned = Mathf.Abs(angleSigned);
            bot[i].angleSigned = angleSigned;
            float angle = Mathf.Abs(angleSigned);
            // The strict comparison starting from 180 means the first bot at the smallest angle
            // wins ties, and a bot at exactly 180 is never picked.
            if (angle < smallestAngle)
            {
                autoTargetClientId = i;
                autoTargetArenaPlayerId = i;
                smallestAngle = angle;
            }
            botAngles[i] = angleSigned;
            botDistances[i] = bot[i].distanceSqr3d;
            i++;
        }
    }

    /// <summary>
    /// Writes each remote player into slot arenaPlayerId, which must be below 80. Players out of
    /// radar range are marked inactive and skip the angle step, so their colorId and sort keys
    /// aren't written this pass and the keys stay at float.MaxValue.
    /// </summary>
    void _CalcPlayerDistances()
    { // For sorting connected players, we use lists that point to the array index of referenced clients so we don't need to do any coping
        float smallestAngle = 180f;
        foreach (PlayerManager otherClient in connectedPlayers)
        {
            if (otherClient.isLocal) continue;
            int arenaPlayerId = otherClient.color.arenaPlayerId;
            player[arenaPlayerId].clientId = otherClient.info.clientId;
            player[arenaPlayerId].stealthed = otherClient.modules.stealth;
            Vector3 distanceVec = otherClient.tankObject.transform.position - playerController.playerTank.transform.position;
            player[arenaPlayerId].distanceVec = distanceVec;
            player[arenaPlayerId].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
            float _distSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            player[arenaPlayerId].distanceSqr2d = _distSqr2d;
            player[arenaPlayerId].distanceSqr3d = _distSqr2d + distanceVec.y * distanceVec.y;

            // Update the hud for other tanks in our arena
            bool inTankRange = _distSqr2d < RadarUIv2.Singleton.maxSquaredDistances[RadarUIv2.Singleton.currentRadarScale];
            player[arenaPlayerId].isActive = inTankRange;
            
            // For auto-targeting, ignore tanks outside the current radar range...
            if (!inTankRange) continue;

            // Same angle measure as the bot pass, made unsigned in the same way.
            float angleSigned = UserPrefs.Singleton.userOptions.TargetElevationToggle ?
                Vector3.SignedAngle(distanceVec.normalized, playerController.playerAim.cameraTransform.forward,     playerController.playerAim.cameraTransform.up):
                Vector3.SignedAngle(distanceVec.normalized, playerController.playerAim.cameraTransform.forward,     Vector3.up);
            if (angleSigned < 0f) angleSigned = Mathf.Abs(angleSigned);
            player[arenaPlayerId].angleSigned = angleSigned;
            float angle = Mathf.Abs(angleSigned);
            if (angle < smallestAngle)
            {
                // Unlike the bot pass, the network client id and the arena slot are stored
                // separately here.
                autoTargetClientId = otherClient.info.clientId;
                autoTargetArenaPlayerId = arenaPlayerId;
                smallestAngle = angle;
            }
            player[arenaPlayerId].colorId = otherClient.color.colorId;
            playerAngles[arenaPlayerId] = angleSigned; // player values will be sorted, but keep array in order for right/left audio
            playerDistances[arenaPlayerId] = player[arenaPlayerId].distanceSqr3d;
        }
    }

    /// <summary>
    /// Measures to the mine's stored location rather than to a scene object. When the mine isn't
    /// ready, nothing is written.
    /// </summary>
    void _CalcDetnoDistance()
    {
        if (NetworkManager.Singleton.playerController.playerMines.detnoReady)
        {
            Vector3 distanceVec = NetworkManager.Singleton.playerController.playerMines.detnoLocation - playerController.playerTank.transform.position;
            detno.distanceVec = distanceVec;
            detno.radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
            float _distSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            detno.distanceSqr2d = _distSqr2d;
            detno.distanceSqr3d = _distSqr2d + distanceVec.y * distanceVec.y;
        }
    }

    /// <summary>
    /// reconGameObjects[i] is the same element as the loop variable, so colorId comes from the
    /// station just measured.
    /// </summary>
    void _CalcReconDistances()
    {
        int i = 0;
        foreach (var recon in reconGameObjects)
        {
            Vector3 distanceVec = recon.transform.position - playerController.playerTank.transform.position;
            this.recon[i].distanceVec = distanceVec;
            this.recon[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
            float _distSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            this.recon[i].distanceSqr2d = _distSqr2d;
            this.recon[i].distanceSqr3d = _distSqr2d + distanceVec.y * distanceVec.y;
            this.recon[i].colorId = reconGameObjects[i].colorId;
            i++;
        }
    }

    /// <summary>
    /// Enumerates the teleport parent's children directly and reads color from teleGameObjects by
    /// the same index, so both follow the child order set in SetGameObjectsReferences. More than 8
    /// children would run past the arrays.
    /// </summary>
    void _CalcTeleDistances()
    {
        int i = 0;
        foreach (Transform t in teleStationsParent)
        {
            Vector3 distanceVec = t.transform.position - playerController.playerTank.transform.position;
            this.tele[i].distanceVec = distanceVec;
            this.tele[i].radarVec = new Vector3(distanceVec.x, distanceVec.z, 0f);
            float _distSqr2d = distanceVec.x * distanceVec.x + distanceVec.z * distanceVec.z;
            this.tele[i].distanceSqr2d = _distSqr2d;
            this.tele[i].distanceSqr3d = _distSqr2d + distanceVec.y * distanceVec.y;
            this.tele[i].colorId = teleGameObjects[i].colorId;
            i++;
        }
    }

    /// <summary>
    /// For each i, j walks from i+1 down to 1 and swaps adjacent out-of-order pairs, which leaves
    /// the first i+2 entries sorted. The angle and distance arrays are sorted in the same pass,
    /// each moving its own index array. For example, angles [30, 10, MaxValue] with indices [0,1,2]
    /// become [10, 30, MaxValue] and [1,0,2].
    /// </summary>
    void _SortBotAngles()
    {
        // Simple insertion sort for small number of array values
        for (int i = 0; i < botAngles.Length - 1; i++)
        {
            for (int j = i + 1; j > 0; j--)
            {
                if (botAngles[j - 1] > botAngles[j]) // Inner angle loop
                {
                    float t = botAngles[j - 1];
                    botAngles[j - 1] = botAngles[j];
                    botAngles[j] = t;
                    int i1 = botSortedIndices[j - 1];
                    botSortedIndices[j - 1] = botSortedIndices[j];
                    botSortedIndices[j] = i1;
                }
                if (botDistances[j - 1] > botDistances[j]) // Inner distance loop
                {
                    float t = botDistances[j - 1];
                    botDistances[j - 1] = botDistances[j];
                    botDistances[j] = t;
                    int i1 = botDistanceSortedIndices[j - 1];
                    botDistanceSortedIndices[j - 1] = botDistanceSortedIndices[j];
                    botDistanceSortedIndices[j] = i1;
                }
            }
        }
    }

    /// <summary>
    /// Same ordering as the bot sort, over 80 slots. Afterwards playerAngles and playerDistances
    /// are ordered by value, not by arenaPlayerId; a specific player's angle is still in
    /// player[id].angleSigned.
    /// </summary>
    void _SortPlayerAngles()
    {
        // Simple insertion sort for small number of array values
        for (int i = 0; i < playerAngles.Length-1; i++)
        {
            for (int j = i + 1; j > 0; j--)
            {
                if (playerAngles[j-1] > playerAngles[j])
                {
                    float t = playerAngles[j - 1];
                    playerAngles[j - 1] = playerAngles[j];
                    playerAngles[j] = t;
                    int i1 = playerSortedIndices[j - 1];
                    playerSortedIndices[j - 1] = playerSortedIndices[j];
                    playerSortedIndices[j] = i1;
                }
                if (playerDistances[j - 1] > playerDistances[j])
                {
                    float t = playerDistances[j - 1];
                    playerDistances[j - 1] = playerDistances[j];
                    playerDistances[j] = t;
                    int i1 = playerDistanceSortedIndices[j - 1];
                    playerDistanceSortedIndices[j - 1] = playerDistanceSortedIndices[j];
                    playerDistanceSortedIndices[j] = i1;
                }
            }
        }
    }
}
