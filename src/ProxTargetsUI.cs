/*
 * Draws up to five proximity boxes over the nearest in-view enemy tanks, leaving out the tank
 * already chosen in EnemyBoxUIv2. ManagedUpdate handles the V key that toggles the radar and then
 * runs _LateUpdate, which positions, scales and names the boxes from Distances' distance-sorted
 * lists. The three label children under proxTargetLabels stand for radar on, radar off and no
 * battery.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProxTargetsUI : MonoBehaviour
{
    /// <summary>
    /// Its current target is left out of the boxes, and its friendly color is reused in
    /// _RefreshBox.
    /// </summary>
    public EnemyBoxUIv2 autoTargetMethod;

    /// <summary>
    /// Set in Start for cappable arenas; only there are stealthed enemies left out of the boxes.
    /// </summary>
    [SerializeField] bool _isTotalWars;
    public Color targetColor;
    public bool radarActive;

    public Transform proxTargetLabels;

    /// <summary>
    /// Tracks whether boxes may be showing, so the hide loop runs once when the radar goes off
    /// instead of every frame.
    /// </summary>
    [SerializeField] bool radarPriorActive;

    private static ProxTargetsUI _singleton;

    public static ProxTargetsUI Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"ProxTargetsUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    void Awake()
    {
        Singleton = this;
    }

    void OnEnable()
    {
        radarActive = true;
        radarPriorActive = true;
        ToggleLabels();
    }

    void Start()
    {
        int currentArena = NetworkManager.Singleton.playerController.config.info.location;
        _isTotalWars = ArenaPool.Singleton.IsCappableArena(currentArena);
    }

    public void ToggleLabels()
    {
        proxTargetLabels.GetChild(0).gameObject.SetActive(radarActive);
        // The no-battery label (child 2) is always hidden here.
        proxTargetLabels.GetChild(1).gameObject.SetActive(!radarActive);
        proxTargetLabels.GetChild(2).gameObject.SetActive(false);
    }

    public void ManagedUpdate()
    {
        // V toggles the radar unless the player is typing in chat.
        if (Input.GetKeyDown(KeyCode.V) && (!NetworkManager.Singleton.playerController.typingInChat))
        {
            radarActive = !radarActive;
            ToggleLabels();
        }
        _LateUpdate();
    }

    void _LateUpdate()
    {
        bool isOnline = NetworkManager.Singleton.playerController.playerPower.currentBattery > 0f;

        // With no battery, all five boxes and the radar are turned off and only the no-battery
        // label shows. Since radarActive is now false, the ToggleLabels call after recharge shows
        // the radar-off label until V is pressed.
        if (!isOnline)
        {
            for (int i = 0; i < 5; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }

            radarActive = false;
            proxTargetLabels.GetChild(0).gameObject.SetActive(false);
            proxTargetLabels.GetChild(1).gameObject.SetActive(false);
            proxTargetLabels.GetChild(2).gameObject.SetActive(true);
            return;
        }

        // Back on battery, the no-battery label gives way to the radar label.
        if (proxTargetLabels.GetChild(2).gameObject.activeSelf)
        {
            ToggleLabels();
        }

        bool isAlive = NetworkManager.Singleton.playerController.playerHealth.isAlive;

        // Only a dead player or a turned-off radar can reach this, since no battery already
        // returned above.
        if (!isOnline || !isAlive || (!radarActive))
        {
            if (radarPriorActive)
            {
                for (int i = 0; i < 5; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
                radarPriorActive = false;
            }
            return;
        }

        // Boxes need both a main camera and Distances.
        radarPriorActive = ((Camera.main != null) && (Distances.Singleton != null));

        if (radarPriorActive)
        {
            // A teammate or the current target adds 1 to boxOffset. This extends the loop by one
            // and keeps the filled boxes at the lowest indices. For example, if i = 0 is a
            // teammate, i = 1 uses box 0 and the loop runs to i < 6.
            int boxOffset = 0;

            for (int i = 0; i < 5 + boxOffset; i++)
            {
                int boxId = i - boxOffset;
                int arenaPlayerId = Distances.Singleton.playerDistanceSortedIndices[i];

                // playerDistances[i] pairs with playerDistanceSortedIndices[i]. A value of 0 or
                // float.MaxValue marks an empty entry.
                float distSqr = Distances.Singleton.playerDistances[i];

                bool isTarget = distSqr > 0f && distSqr < float.MaxValue;
                // In recon, or at the first empty entry, the scan stops and every remaining box is
                // hidden.
                if (!NetworkManager.Singleton.playerController.inRecon && isTarget)
                {
                    isTarget = (arenaPlayerId != autoTargetMethod.currentEnemyArenaPlayerId);
                    if (isTarget)
                    {
                        // A squared distance of 8100 means 90 units. A farther enemy leaves its
                        // box hidden, and no offset is added.
                        isTarget = (distSqr < 8100f); // upper bound
                        if (isTarget)
                        {
                            int clientId = Distances.Singleton.player[arenaPlayerId].clientId;
                            PlayerManager checkConfig = PlayerPool.Singleton.players[clientId];

                            bool checkEnemy = (checkConfig.color.colorId != NetworkManager.Singleton.playerController.config.color.colorId);
                            isTarget = checkEnemy;
                            if (isTarget)
                            {
                                // Here the tank is already known to be an enemy. One rejected for
                                // stealth, respawning or being out of view still uses its box
                                // slot, which is hidden.
                                isTarget = !(_isTotalWars && checkConfig.modules.stealth && checkEnemy);

                                if (isTarget)
                                {
                                    isTarget = !checkConfig.info.isRespawning;
                                }

                                if (isTarget)
                                {
                                    // Same view test as the main target box: a dot product of 0.4
                                    // or less hides it.
                                    bool tankInView = Vector3.Dot(CameraCulling.Singleton.transform.GetChild(0).transform.forward, Distances.Singleton.player[arenaPlayerId].distanceVec) > 0.4f;
                                    isTarget = tankInView;
                                }

                                if (isTarget)
                                {
                                    Vector3 tankPos = checkConfig.tankObject.transform.position;

                                    //Target Position
                                    Vector3 screenPoint = Camera.main.WorldToScreenPoint(tankPos);
                                    transform.GetChild(boxId).position = new Vector3(screenPoint.x * TankCamera.Singleton.xNormPos, screenPoint.y * TankCamera.Singleton.yNormPos, 0f);

                                    //Target Scale
                                    float ratio = Camera.main.focalLength / Mathf.Sqrt(distSqr) * 0.25f;
                                    // Same scale rule as the main target box: focalLength /
                                    // distance * 0.25, clamped to 0.15 to 3.
                                    ratio = Mathf.Clamp(ratio, 0.15f, 3f);
                                    transform.GetChild(boxId).localScale = new Vector3(ratio, ratio, 0f);
                                }
                            }
                            else
                            {
                                boxOffset++;
                            }
                        }

                        transform.GetChild(boxId).gameObject.SetActive(isTarget);

                        if (isTarget)
                        {
                            _RefreshBox(boxId, Distances.Singleton.player[arenaPlayerId].clientId);
                        }
                    }
                    else
                    {
                        boxOffset++;
                    }
                }
                else
                {
                    // disable unused boxes
                    for (int j = boxId; j < 5; j++)
                    {
                        transform.GetChild(j).gameObject.SetActive(false);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Children 0 to 3 of the box are corner images tinted by team, and child 4 is the name text.
    /// </summary>
    public void _RefreshBox(int boxId, int clientId)
    {
        PlayerManager checkConfig = NetworkManager.Singleton.playerPool.players[clientId];
        bool checkEnemy = checkConfig.color.colorId != NetworkManager.Singleton.playerController.config.color.colorId;
        
        Color boxColor = checkEnemy ? targetColor : autoTargetMethod.colorFriendly;
        Transform thisBox = transform.GetChild(boxId);
        for (int i = 0; i < 4; i++)
        {
            thisBox.GetChild(i).GetComponent<Image>().color = boxColor;
        }
        thisBox.GetChild(4).GetComponent<TMP_Text>().text = checkConfig.info.displayName;
    }
}
