/*
 * Runs the on-screen target overlay for one selected tank. The spot hotkeys pick the closest or
 * the next ally or enemy from the sorted player lists in Distances. The chosen player's
 * PlayerManager is cached, and EnemyBoxRoutine then updates the target box, info panel and summary
 * line every frame until the target is no longer valid. In auto-target mode, Update picks the
 * closest player of any team whenever currentTargetTimer has gone negative. The selection state
 * (currentEnemyArenaPlayerId, enemyConfig, enemyTargetActive) is shared by all methods; _Reset
 * clears it, and the routine turns auto target back on when it ends.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EnemyBoxUIv2 : MonoBehaviour
{
    private static EnemyBoxUIv2 _singleton;

    /// <summary>
    /// The first instance assigned wins. A later, different instance is logged and its component
    /// destroyed.
    /// </summary>
    public static EnemyBoxUIv2 Singleton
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
                Debug.Log($"EnemyBoxUIv2 instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    /// <summary>
    /// Update does nothing unless this is set; OnEnable sets it to true.
    /// </summary>
    public bool mainRadarEnabled;
    
    /// <summary>
    /// True while EnemyBoxRoutine runs. The routine sets it on entry and clears it on exit, and
    /// _StopEnemyTarget also clears it.
    /// </summary>
    [SerializeField] private bool enemyTargetActive;

    [Header("Enemy Info")]
    public GameObject enemyInfoBox;
    public Transform enemyTankIcons;
    public Image shieldUIBack;
    public TMP_Text shieldUIBackText;
    public Image shieldUIFront;
    public TMP_Text shieldUIFrontText;
    public GameObject isCriticalText;
    public TextMeshProUGUI enemyInfoBoxName, enemyInfoBoxInfo;
    public Transform emblemTransform;

    [Header("Min Info")]

    string cachedMinText;
    /// <summary>
    /// Shows the one-line summary. cachedMinText holds its colored-name prefix, built in
    /// _RefreshEnemyInfo, and _UpdateMinText appends range and bounty each frame.
    /// </summary>
    public TextMeshProUGUI minEnemyInfoBoxName;

    [Header("Target Box")]

    public GameObject targetBox;
    public Color colorEnemy, colorFriendly;
    public Image UL, UR, LL, LR;
    public TextMeshProUGUI targetBoxName;

    /// <summary>
    /// The running routine is kept so that _StopEnemyTarget can stop that exact instance.
    /// </summary>
    IEnumerator enemyBoxRoutine;

    [Header("Radar Link")]

    public Transform radarTankObjects;
    /// <summary>
    /// The radar dot of the current target, found by arena player id under radarTankObjects.
    /// _ResetPriors un-highlights it before another dot is chosen.
    /// </summary>
    Highlighted enemyDotHighlighter;

    [SerializeField]
    private PlayerManager enemyConfig;

    /// <summary>
    /// Index into Distances.Singleton.player for the selected tank; _Reset sets it back to 0.
    /// ProxTargetsUI reads it to leave this tank out of its proximity boxes.
    /// </summary>
    public int currentEnemyArenaPlayerId;
    /// <summary>
    /// _ShowCurrentEnemy compares against this so that picking the same client again does not
    /// restart the routine.
    /// </summary>
    [SerializeField] int currentEnemyClientId;
    /// <summary>
    /// Written only when the selected target is not stealthed.
    /// </summary>
    [SerializeField] int priorEnemyArenaPlayerId;

    [SerializeField] bool enemyTank;

    private Controller playerController;

    void Awake()
    {
        Singleton = this;
    }

    void Start()
    {
        playerController = NetworkManager.Singleton.playerController;
    }

    void OnEnable()
    {
        // A negative timer lets the first auto-target Update pick a target at once.
        currentTargetTimer = -1;
        mainRadarEnabled = true;
        _Reset();
    }

    void OnDisable()
    {
        // The routine is stopped before _Reset nulls enemyConfig, which the routine reads every
        // frame.
        _StopEnemyTarget();
        _Reset();
    }

    void _ToggleBoxes(bool toggle)
    {
        targetBox.SetActive(toggle);
        enemyInfoBox.SetActive(toggle);
    }

    /// <summary>
    /// StopCoroutine is called only when a routine is marked as running, but both boxes are always
    /// hidden.
    /// </summary>
    void _StopEnemyTarget()
    {
        if (enemyTargetActive)
        {
            StopCoroutine(enemyBoxRoutine);
            enemyTargetActive = false;
        }
        _ToggleBoxes(false);
    }

    void _StartEnemyBox()
    {
        // Stopping first clears enemyTargetActive. Without that, the new routine's guard would
        // exit at once and only the old routine would keep running.
        _StopEnemyTarget();
        enemyBoxRoutine = EnemyBoxRoutine();
        _ToggleBoxes(true);
        StartCoroutine(enemyBoxRoutine);
    }

    /// <summary>
    /// The first pass takes the first player in playerSortedIndices whose team fits: the same team
    /// as the local player when friendly is set, another team otherwise, and any team when
    /// ignoreFriendly is set. If that player is already the target and auto target is off, a second
    /// pass over playerDistanceSortedIndices takes the first other player that fits, so repeated
    /// presses move off the current tank. If the second pass finds none, the current target is
    /// kept.
    /// </summary>
    bool _closestEnemy(bool friendly, bool ignoreFriendly = false)
    {
        int arenaPlayerId = -1;
        int playerId;

        for (int i = 0; i < Distances.Singleton.numActivePlayers; i++)
        {
            playerId = Distances.Singleton.playerSortedIndices[i];

            bool sameTeam = Distances.Singleton.player[playerId].colorId == playerController.config.color.colorId;
            // For example, friendly = false with a teammate gives sameTeam = true, so matchType is
            // false unless ignoreFriendly is set.
            bool matchType = (sameTeam == friendly || ignoreFriendly);

            // Stealth only hides opposing tanks. Such a tank can still be chosen if the local
            // doppler module is on, battery remains, and that player is dopplerDetectable.
            if (matchType && !sameTeam && Distances.Singleton.player[playerId].stealthed)
            {
                matchType = false;

                if ((playerController.tankModules.dopplerEnabled) && (playerController.playerPower.currentBattery > 0f))
                {
                    int clientId = Distances.Singleton.player[playerId].clientId;
                    matchType = NetworkManager.Singleton.playerPool.players[clientId].health.dopplerDetectable;
                }
            }

            if (matchType)
            {
                arenaPlayerId = playerId;
                break;
            }
        }

        // check nearest secondary closest target first, if closest is prior
        if (!playerController.tankModules.autoTarget && (arenaPlayerId == currentEnemyArenaPlayerId))
        {
            for (int i = 0; i < Distances.Singleton.numActivePlayers; i++)
            {
                playerId = Distances.Singleton.playerDistanceSortedIndices[i];
                if (playerId != currentEnemyArenaPlayerId)
                {
                    bool sameTeam = Distances.Singleton.player[playerId].colorId == playerController.config.color.colorId;
                    bool matchType = (sameTeam == friendly || ignoreFriendly);
                    
                    if (matchType && !sameTeam && Distances.Singleton.player[playerId].stealthed)
                    {
                        matchType = false;

                        if ((playerController.tankModules.dopplerEnabled) && (playerController.playerPower.currentBattery > 0f))
                        {
                            int clientId = Distances.Singleton.player[playerId].clientId;
                            matchType = NetworkManager.Singleton.playerPool.players[clientId].health.dopplerDetectable;
                        }
                    }

                    if (matchType)
                    {
                        arenaPlayerId = playerId;
                        break;
                    }
                }
            }
        }

        if (arenaPlayerId == -1)
        {
            return false; // no other players live or on team
        }

        // A pick counts only with a clientId above 0. Otherwise the method returns false and
        // leaves currentEnemyArenaPlayerId unchanged.
        if (Distances.Singleton.player[arenaPlayerId].clientId > 0)
        {
            currentEnemyArenaPlayerId = arenaPlayerId;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the current target's position i among the first 80 entries of playerSortedIndices,
    /// then checks the positions after it, wrapping at numPlayersOnRadar. For example, with 5 on
    /// radar and i = 3, it tries positions 4, 0, 1 and 2, never 3 itself. If the current target is
    /// not found, the method returns false.
    /// </summary>
    bool _nextEnemy(bool friendly)
    {
        int arenaPlayerId = -1;
        int playerId;

        for (int i = 0; i < 80; i++)
        {
            if (Distances.Singleton.playerSortedIndices[i] == currentEnemyArenaPlayerId)
            {
                int numPlayersOnRadar = RadarUIv2.Singleton.numPlayersOnRadar;
                for (int j = 0; j < numPlayersOnRadar; j++)
                {
                    int index = j + 1;
                    int radarPlayerId = i + index;

                    if (radarPlayerId < 0) radarPlayerId = numPlayersOnRadar + radarPlayerId;
                    // Wraps the index to the front of the list: position 5 with 5 on radar becomes
                    // 0.
                    if (radarPlayerId >= numPlayersOnRadar) radarPlayerId -= numPlayersOnRadar;

                    playerId = Distances.Singleton.playerSortedIndices[radarPlayerId];
                    bool sameTeam = Distances.Singleton.player[playerId].colorId == playerController.config.color.colorId;
                    bool matchType = (sameTeam == friendly);

                    if (matchType && !sameTeam && Distances.Singleton.player[playerId].stealthed)
                    {
                        matchType = false;

                        if ((playerController.tankModules.dopplerEnabled) && (playerController.playerPower.currentBattery > 0f))
                        {
                            int clientId = Distances.Singleton.player[playerId].clientId;
                            matchType = NetworkManager.Singleton.playerPool.players[clientId].health.dopplerDetectable;
                        }
                    }

                    if (matchType)
                    {
                        arenaPlayerId = playerId;
                        break;
                    }
                }
                // Only the first position that holds the current target is used.
                break;
            }
        }

        if (arenaPlayerId == -1)
        {
            return false; // no other players live or on team
        }

        if (Distances.Singleton.player[arenaPlayerId].clientId > 0)
        {
            currentEnemyArenaPlayerId = arenaPlayerId;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Hotkey input upon pressing either spotEnemy or spotAlly.
    /// </summary>
    /// <param name="isFriendly"> sets whether or not box displays on an ally or enemy.</param>
    void _SpotType(bool isFriendly)
    {
        // Holding Left Shift while a target is shown cycles to the next match; otherwise the
        // closest match is taken.
        bool spotNext = Input.GetKey(KeyCode.LeftShift) && enemyTargetActive;

        // Pressing a spot key always takes over from auto target.
        if (playerController.tankModules.autoTarget)
        {
            playerController.tankModules.DisableAutoTarget();
        }

        if (spotNext)
        {
            if (_nextEnemy(isFriendly))
            {
                _ShowCurrentEnemy();
            }
        }
        else
        {
            if (_closestEnemy(isFriendly))
            {
                _ShowCurrentEnemy();
            }
        }
    }

    /// <summary>
    /// Update counts this down by frame time, and auto target re-selects only while it is negative.
    /// EnemyBoxRoutine sets it to 0.5 in manual mode and 0 in auto mode when the info box first
    /// shows.
    /// </summary>
    [SerializeField] float currentTargetTimer;

    void Update()
    {
        if (mainRadarEnabled)
        {
            if (playerController.playerHealth.isAlive && playerController.playerPower.currentBattery > 0f)
            {
                // After the selection, manualMode is set and AutoTargetUI is told to update.
                if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.SpotEnemy))
                {
                    _SpotType(false);
                    manualMode = true;
                    AutoTargetUI.Singleton.ToggleAutoTarget();
                }
                if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.SpotFriendly))
                {
                    _SpotType(true);
                    manualMode = true;
                    AutoTargetUI.Singleton.ToggleAutoTarget();
                }
                // manualMode is cleared, so the next routine starts the timer at 0.
                if (playerController.tankModules.autoTarget)
                {
                    manualMode = false;
                    if (currentTargetTimer < 0f)
                    {
                        _ShowCurrentAutoTarget();
                    }
                }
            }

            // The countdown runs even while the player is dead or out of battery.
            currentTargetTimer -= Time.deltaTime;

            // Both boxes follow enemyTargetActive. Coroutines resume after Update, so the
            // routine's own choice for each box takes effect later in the same frame.
            _ToggleBoxes(enemyTargetActive);
        }
    }

    void _ShowCurrentAutoTarget()
    {
        if (!Distances.Singleton.player[currentEnemyArenaPlayerId].stealthed)
        {
            priorEnemyArenaPlayerId = currentEnemyArenaPlayerId;
        }

        // The return value is ignored. If no player fits, the id stays as it was (0 after _Reset),
        // and _ShowCurrentEnemy decides from that entry's clientId.
        _closestEnemy(true, true);
        _ShowCurrentEnemy();
    }

    void _ShowCurrentEnemy()
    {
        if (!Distances.Singleton.player[currentEnemyArenaPlayerId].stealthed)
        {
            priorEnemyArenaPlayerId = currentEnemyArenaPlayerId;
        }

        // A clientId of 0 or less means nothing valid is selected, so the overlay is stopped and
        // reset.
        int clientId = Distances.Singleton.player[currentEnemyArenaPlayerId].clientId;

        if (clientId > 0)
        {
            // If the same client is already shown, nothing restarts. This keeps repeated
            // auto-target picks of one tank from restarting the routine.
            if (currentEnemyClientId != clientId)
            {
                enemyConfig = NetworkManager.Singleton.playerPool.players[clientId];
                // An inactive or respawning tank is not shown, and currentEnemyClientId keeps its
                // old value so a later pick can try again.
                if ((Distances.Singleton.player[currentEnemyArenaPlayerId].isActive) && (!enemyConfig.info.isRespawning))
                { 
                    _RefreshEnemyInfo();
                    _StartEnemyBox();
                    currentEnemyClientId = clientId;
                }
            }
        }
        else
        {
            _StopEnemyTarget();
            _Reset();
        }
    }

    string _SetEnemyInfo(float range, int bounty)
    {
        // The shown range is twice the distance, truncated. For example, range 37.4 gives "Range:
        // 74m\nBounty: 120" for a bounty of 120.
        int displayRange = (int)(2f * range);

        return "Range: " + displayRange + "m\nBounty: " + bounty;
    }

    void _ResetEmblems()
    {
        for (int i = 0; i < emblemTransform.childCount; i++)
        {
            emblemTransform.GetChild(i).gameObject.SetActive(false);
        }
    }

    void _UpdateMinText(float range, int bounty)
    {
        int displayRange = (int)(2f * range);

        // The prefix ends in "[RANGE:", so the result reads like "...[RANGE:74m Bounty:120]".
        minEnemyInfoBoxName.text = cachedMinText + displayRange + "m Bounty:" + bounty + "]";
    }

    void _RefreshEnemyInfo()
    {
        // The previous target's radar dot is un-highlighted before the new one is highlighted.
        _ResetPriors();

        enemyInfoBoxName.text = enemyConfig.info.displayName;
        enemyInfoBoxName.color = enemyConfig.color.color;

        int arenaPlayerId = enemyConfig.color.arenaPlayerId;
        enemyDotHighlighter = radarTankObjects.GetChild(arenaPlayerId).GetComponent<Highlighted>();
        enemyDotHighlighter.highlighted = true;

        // Any other team counts as enemy, which picks the corner color.
        enemyTank = (enemyConfig.color.colorId != playerController.config.color.colorId);

        Color boxColor = enemyTank ? colorEnemy : colorFriendly;
        UL.color = boxColor;
        UR.color = boxColor;
        LL.color = boxColor;
        LR.color = boxColor;

        targetBoxName.text = enemyConfig.info.displayName;

        cachedMinText = "<color=";
        // Color ids 1 to 4 map to fixed rich-text colors; any other id shows as yellow.
        switch(enemyConfig.color.colorId)
        {
            case 1:
                cachedMinText += "red"; break;

            case 2:
                cachedMinText += "green"; break;

            case 3:
                cachedMinText += "blue"; break;

            case 4:
                cachedMinText += "#cccccc"; break;

            default:
                cachedMinText += "yellow"; break; 
        }
        cachedMinText += ">" + "<b>" + enemyConfig.info.displayName + "</b>" + "</color>" + " " + "[RANGE:";

        _SetTankIcon();
        _ResetEmblems();

        // The emblem source depends on the local player's arena type. The checks run in order, so
        // a later match overrides an earlier one. An arena of none of these types keeps 0, and no
        // emblem is shown.
        int currentArena = PlayerPool.Singleton.localPlayerManager.info.location;
        byte emblemIdRegular = 0;
        if (ArenaPool.Singleton.IsCappableArena(currentArena) || ArenaPool.Singleton.IsLaserWarsArena(currentArena))
        {
            emblemIdRegular = enemyConfig.rankings.emblemId_regular;
        }
        if (ArenaPool.Singleton.IsImpulseWarsArena(currentArena))
        {
            emblemIdRegular = enemyConfig.rankings.emblemId_force;
        }
        if (ArenaPool.Singleton.IsPhoenixWarsArena(currentArena))
        {
            emblemIdRegular = enemyConfig.rankings.emblemId_phoenix;
        }

        int emblemId = 0;
        if (emblemIdRegular > 0)
        {
            // The id maps to child ((id - 1) % 5) + 1 and plate color (id - 1) / 5. For example,
            // id 7 gives child 2 and plate 1, and id 10 gives child 5 and plate 1. Child 0 is
            // never chosen here.
            emblemId = emblemIdRegular % 5;

            if (emblemId == 0)
            {
                emblemId = 5;
            }

            int plateColorId = 0;
            if (emblemIdRegular > 0)
            {
                plateColorId = (emblemIdRegular - 1) / 5;
            }

            Transform emblem = emblemTransform.GetChild(emblemId);
            emblem.gameObject.SetActive(true);
            emblem.GetComponent<Image>().color = LobbyPlayerList.Singleton.emblemColors[plateColorId];
        }        
    }

    bool _ValidTargetBoxDisplayMode()
    {
        // This is the routine's loop condition: it needs the main radar on, the bot radar off, the
        // local player alive, and the target in game, active and not respawning. If any of these
        // fails, the routine ends.
        return mainRadarEnabled && !BotTargetBox.Singleton.botRadarEnabled && playerController.playerHealth.isAlive && enemyConfig.info.isInGame
            && Distances.Singleton.player[currentEnemyArenaPlayerId].isActive && !enemyConfig.info.isRespawning;
    }

    bool _InfoBoxIsDisplayable(bool isEnemy)
    {
        bool isDisplayable = playerController.playerHealth.isAlive;

        // A stealthed enemy's info stays visible only with doppler on, battery left and the target
        // dopplerDetectable. A dead local player hides it for every target.
        if (isDisplayable && enemyConfig.modules.stealth && isEnemy)
        {
            isDisplayable = false;

            if (playerController.tankModules.dopplerEnabled && playerController.playerPower.currentBattery > 0f)
            {
                int clientId = enemyConfig.info.clientId;
                isDisplayable = NetworkManager.Singleton.playerPool.players[clientId].health.dopplerDetectable;
            }
        }

        return isDisplayable;
    }

    bool _TargetBoxIsDisplayable(bool isEnemy)
    {
        bool isDisplayable = playerController.playerHealth.isAlive;

        if (isDisplayable && enemyConfig.modules.stealth && isEnemy)
        {
            isDisplayable = false;

            if (playerController.tankModules.dopplerEnabled && playerController.playerPower.currentBattery > 0f)
            {
                // Same as the info box, but a cloaked enemy's target box stays hidden even when
                // doppler detects it.
                isDisplayable = enemyConfig.health.dopplerDetectable && (!enemyConfig.modules.cloak);
            }
        }

        return isDisplayable;
    }

    void _SetTankIcon()
    {
        // The icon at the target's tankId child is tinted with its team's tank color. Whether it
        // shows is set each frame in the routine.
        enemyTankIcons.GetChild(enemyConfig.color.tankId).gameObject.GetComponent<Image>().color = ColorConversion.getRGBTankColor(enemyConfig.color.colorId);
    }

    [SerializeField] bool manualMode;

    IEnumerator EnemyBoxRoutine()
    {
        // A second routine exits at once, so only one updates the overlay at a time.
        if (enemyTargetActive)
        {
            yield break;
        }

        enemyTargetActive = true;

        bool targetTimerSet = false;

        // Team is worked out once per routine, when the target is chosen.
        bool isEnemy = (enemyConfig.color.colorId != playerController.config.color.colorId);
        ushort cachedTank = 100;

        while (_ValidTargetBoxDisplayMode())
        {
            bool targetBoxDisplayable = _TargetBoxIsDisplayable(isEnemy);
            targetBox.transform.gameObject.SetActive(targetBoxDisplayable);

            bool infoBoxDisplayable = _InfoBoxIsDisplayable(isEnemy);
            enemyInfoBox.gameObject.SetActive(infoBoxDisplayable);

            // The target box is only positioned inside this branch, so it is not moved while the
            // info box is hidden.
            if (infoBoxDisplayable) // it's the farthest out display element, smaller then target box
            {
                float rangeSqr = Distances.Singleton.player[currentEnemyArenaPlayerId].distanceSqr3d;
                float range = Mathf.Sqrt(rangeSqr);

                // The timer is set only once per routine, on the first frame the info box shows.
                if (!targetTimerSet)
                {
                    currentTargetTimer = manualMode ? 0.5f : 0f;
                    targetTimerSet = true;
                }

                enemyInfoBoxInfo.text = _SetEnemyInfo(range, (int)enemyConfig.stats.bounty);
                _UpdateMinText(range, (int)enemyConfig.stats.bounty);

                // Each shield value and this divisor go to the local shields.Color; the divisor is
                // 1 with a shields doubler and 0.5 without.
                float shieldDivisor = enemyConfig.modules.shieldsDoubler ? 1f : 0.5f;
                shieldUIBack.color = playerController.playerHealth.shields.Color(enemyConfig.health.shieldsRear, shieldDivisor);
                shieldUIBackText.color = shieldUIBack.color;

                shieldUIFront.color = playerController.playerHealth.shields.Color(enemyConfig.health.shieldsFront, shieldDivisor);
                shieldUIFrontText.color = shieldUIFront.color;

                isCriticalText.SetActive(enemyConfig.health.isOnFire);

                if (cachedTank != enemyConfig.color.tankId)
                {
                    _ResetTankIcons();

                    bool showIcon = true;
                    if (ArenaPool.Singleton.IsCappableArena(playerController.config.info.location))
                    {
                        // In cappable arenas the icon is hidden only when the enemy is both in
                        // recon and on a recon base.
                        showIcon = !enemyConfig.info.inRecon || !enemyConfig.info.onReconBase;
                    }

                    enemyTankIcons.GetChild(enemyConfig.color.tankId).gameObject.SetActive(showIcon);
                }

                if (targetBoxDisplayable) // arguably most important display element, largest
                {
                    // Scale is focalLength / range * 0.25, clamped to 0.15 to 3. For example,
                    // focal length 50 at range 20 gives 0.625; at range 100 it gives 0.125, which
                    // is clamped to 0.15.
                    float ratio = Camera.main.focalLength / range * 0.25f;
                    ratio = Mathf.Clamp(ratio, 0.15f, 3f);

                    //Target Scale
                    targetBox.transform.localScale = new Vector3(ratio, ratio, 0f);

                    // A dot product of 0.4 or less, which covers any tank behind the camera, hides
                    // the box after it has been placed.
                    float tankInView = Vector3.Dot(CameraCulling.Singleton.transform.GetChild(0).transform.forward, Distances.Singleton.player[currentEnemyArenaPlayerId].distanceVec);

                    //Target Position
                    Vector3 screenPoint = Camera.main.WorldToScreenPoint(enemyConfig.tankObject.transform.position);
                    // The screen point is scaled by TankCamera's normalizing factors, and z is
                    // zeroed to keep the box flat on the canvas.
                    targetBox.transform.position = new Vector3(screenPoint.x * TankCamera.Singleton.xNormPos, screenPoint.y * TankCamera.Singleton.yNormPos, 0f);

                    bool isInFocus = (tankInView > 0.4f);
                    targetBox.transform.gameObject.SetActive(isInFocus);
                }
            }

            // Yielding null resumes the loop once per frame.
            yield return null;
        }

        // When the target is lost, the overlay is cleared and auto target is switched back on,
        // even after a manual pick.
        enemyTargetActive = false;
        _Reset();
        targetBox.transform.gameObject.SetActive(false);

        // turns back on auto target
        playerController.tankModules.autoTarget = true;
        AutoTargetUI.Singleton.ToggleAutoTarget();
    }

    #region Ordered Resets

    void _ResetPriors()
    {
        if (enemyDotHighlighter != null)
        {
            enemyDotHighlighter.highlighted = false;
        }
    }

    void _ResetTankIcons()
    {
        for (int i = 0; i < enemyTankIcons.childCount; i++)
        {
            enemyTankIcons.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ids go back to 0, so later lookups read Distances.Singleton.player[0] until a new target is
    /// chosen.
    /// </summary>
    void _Reset()
    {
        _ResetPriors();
        _ResetEmblems();

        enemyConfig = null;
        enemyBoxRoutine = null;
        currentEnemyArenaPlayerId = 0;
        currentEnemyClientId = 0;
    }

    #endregion
}
