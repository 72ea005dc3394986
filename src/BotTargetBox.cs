/*
 * Runs the bot targeting UI in the practice-wars arena: an on-screen box around the selected bot,
 * an info panel with range, bounty and health, and a compact minimap line. Update reads the radar
 * and spot keys and, while bot radar is on, picks a candidate slot either automatically or by
 * manual spotting. _ShowCurrentBot turns that candidate into a bot child index and, only when it
 * changes, restarts the coroutine that refreshes the displays every frame. The coroutine ends once
 * the selection is no longer valid, then clears the highlight and restores auto targeting.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BotTargetBox : MonoBehaviour
{
    // singleton
    private static BotTargetBox _singleton;
    /// <summary>
    /// Set opposite to EnemyBoxUIv2's main radar flag when enabled or toggled by key.
    /// </summary>
    public bool botRadarEnabled;
    /// <summary>
    /// Child index of the selected bot under the arena bot container, or -1 for none.
    /// </summary>
    public int currentRadarBotId;
    /// <summary>
    /// Candidate slot in the Distances arrays, not a bot index; _ShowCurrentBot maps it to one
    /// through clientId.
    /// </summary>
    [SerializeField]
    private int proposedRadarBotId;

    public static BotTargetBox Singleton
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
                Debug.Log($"BotTargetBox instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    
    // Runtime variables
    [SerializeField]
    private bool botTargetActive;
    /// <summary>
    /// Controller of the selected bot, which supplies health, bounty and position for the displays.
    /// </summary>
    private EnemyController botConfig;
    
    // BOX 1: Display bot's location on floor
    [Header("Target Box")]
    public GameObject targetBox;
    public TextMeshProUGUI targetBoxName;
    /// <summary>
    /// Kept so StopEnemyTarget can stop exactly the running display coroutine.
    /// </summary>
    private IEnumerator currentBoxRoutine;
    
    // BOX 2: bot selector UI
    [Header("Info Box")]
    public GameObject botInfoBox;
    public TextMeshProUGUI botInfoBoxName;
    public TextMeshProUGUI botInfoBoxInfo;
    private BotHighlighter botDotHighlighter;
    public Transform enemyTankIcons;
    public GameObject isCriticalNotifText;
    public Slider hpBar;
    public GameObject heartTransform;
    
    // BOX 3: Compilation Style Text for Minimap
    [Header("Min Info")]    
    private string cachedMinText;
    public TextMeshProUGUI minEnemyInfoBoxName;
    public Transform rezNetTankObjects;
        
        
    private void Awake()
    {
        Singleton = this;
        // -1 means nothing is selected, which _ValidDisplayMode rejects.
        currentRadarBotId = -1;
        proposedRadarBotId = -1;
    }

    private void OnEnable()
    {
        botConfig = null;
        // Bot radar starts on in practice-wars arenas, and the main radar takes the opposite
        // state.
        botRadarEnabled = ArenaPool.Singleton.isPracticeWarsArena;
        EnemyBoxUIv2.Singleton.mainRadarEnabled = !botRadarEnabled;
    }

    private void OnDisable()
    {
        _Reset();
        botRadarEnabled = false;
    }

    private void Update()
    {
        if (ArenaPool.Singleton.isPracticeWarsArena) // bot stuff
        {
            // Targeting needs a living tank with battery left; otherwise any running display is
            // stopped.
            if (NetworkManager.Singleton.playerController.playerHealth.isAlive &&
                NetworkManager.Singleton.playerController.playerPower.currentBattery > 0f)
            {
                if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.RadarBotTarget))
                {
                    botRadarEnabled = !botRadarEnabled; 
                    AutoTargetUI.Singleton.ToggleBotRadar();
                    EnemyBoxUIv2.Singleton.mainRadarEnabled = !botRadarEnabled;
                    if (!botRadarEnabled)
                        _Reset();

                    // Toggling the radar switches auto targeting back on, so the chosen bot is
                    // recomputed each frame until the player spots manually.
                    NetworkManager.Singleton.playerController.tankModules.autoTarget = true;
                    AutoTargetUI.Singleton.ToggleAutoTarget();
                    heartTransform.SetActive(botRadarEnabled);
                    hpBar.transform.gameObject.SetActive(botRadarEnabled);
                }
                if (botRadarEnabled)
                {
                    if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.SpotEnemy))
                    {
                        _SpotBot();
                        AutoTargetUI.Singleton.ToggleAutoTarget();
                    }

                    // In auto mode the candidate is recomputed every frame; _ShowCurrentBot
                    // rebuilds the display only when the resulting bot differs.
                    if (NetworkManager.Singleton.playerController.tankModules.autoTarget)
                    {
                        _ShowCurrentAutoTarget();
                    }
                }
                // The info panel follows whether a display coroutine is running; the return skips
                // the StopEnemyTarget below.
                _ToggleBoxes(botTargetActive);
                return;
            }
            StopEnemyTarget();
        }
    }

    private void _ClosestBot()
    {
        // The first entry of botSortedIndices is the default pick. When spotting manually and that
        // entry equals the current bot, the first entry of botDistanceSortedIndices is used
        // instead, or its second if that one is current too, so repeated presses move off the
        // current bot.
        var index = Distances.Singleton.botSortedIndices[0];
        // If we preference non-closest units, we need to adjust index
        if (!NetworkManager.Singleton.playerController.tankModules.autoTarget && index == currentRadarBotId)
        {
            index = Distances.Singleton.botDistanceSortedIndices[0];
            if (index == currentRadarBotId)
            {
                index = Distances.Singleton.botDistanceSortedIndices[1];
            }
        }

        proposedRadarBotId = index;
    }
    
    public void AutoSwitchToNextBot()
    {
        _NextBot();
        _ShowCurrentBot();
    }

    private void _NextBot()
    {
        var proposedRadarId = -1;
        // Finds the current bot among the first 16 sorted entries and proposes the next position,
        // wrapping past numBotsOnRadar back to 0; with 4 bots on radar, position 3 leads to
        // position 0. If the current bot is not found, the candidate stays -1.
        for (int i = 0; i < 16; i++)
        {
            var botIndex = Distances.Singleton.botSortedIndices[i];
            if (botIndex == currentRadarBotId)
            {
                var proposedIndex = i + 1;
                if (proposedIndex < 0)
                    proposedIndex = RadarUIv2.Singleton.numBotsOnRadar + proposedIndex;
                if (proposedIndex >= RadarUIv2.Singleton.numBotsOnRadar)
                    proposedIndex = proposedIndex - RadarUIv2.Singleton.numBotsOnRadar;
                
                proposedRadarId = Distances.Singleton.botSortedIndices[proposedIndex];
                break;
            }
        }
        proposedRadarBotId = proposedRadarId;
    }
    
    
    private void _RefreshBotInfo()
    {
        _ResetPriors();
        _ResetTankIcons();
        // The health bar range comes from the bot's base health; the coroutine then writes current
        // health into it.
        hpBar.maxValue = botConfig.baseHealth;
        botInfoBoxName.text = "<size=32>RezNet\n</size>" + botConfig.botName;
        var isMover = botConfig.transform.GetComponent<BasicMovementController>().isMoving;
        // Moving bots use tank colour 7 and stationary ones cyan; the minimap text below uses
        // matching hex colours.
        botInfoBoxName.color = isMover ? ColorConversion.getRGBTankColor(7) : Color.cyan;    // dark purple to be different
            
        // The minimap dot is found by the same child index as the bot; _ResetPriors unhighlights
        // it on the next change.
        botDotHighlighter = rezNetTankObjects.transform.GetChild(currentRadarBotId).GetComponent<BotHighlighter>();
        botDotHighlighter.ToggleHighlighted(true);
        
        targetBoxName.text = botInfoBoxName.text;
        
        cachedMinText = "<color=";
        cachedMinText += isMover ? "#DC60FF" : "#00FFFF";
        // The cached prefix ends in >>Range: so _UpdateMinText only appends distance and bounty
        // each frame; the name's line break becomes a space for the one-line form.
        cachedMinText += $"><b>" + botInfoBoxName.text.Replace("\n", " ") + "</b></color>\n>>Range:";
        _SetBotTankIcon();

    }

    private void _Reset()
    {
        StopEnemyTarget();
        _ResetPriors();
        _ResetTankIcons();
        botConfig = null;
        currentRadarBotId = -1;
        proposedRadarBotId = -1;
    }

    private void _ResetPriors()
    {
        if (botDotHighlighter != null)
        {
            botDotHighlighter.ToggleHighlighted(false);
        }
    }

    private void _ResetTankIcons()
    {
        for (int i = 0; i < enemyTankIcons.childCount; i++)
        {
            enemyTankIcons.GetChild(i).gameObject.SetActive(false);
        }
    }

    private void _SetBotTankIcon()
    {
        // One icon serves each group of four bots; for example, bots 8 to 11 all use icon 2.
        var tankId = currentRadarBotId / 4;
        var icon = enemyTankIcons.GetChild(tankId).gameObject;
        icon.SetActive(true);
        // Icon colour follows the highlighter's default: cyan stays cyan, and anything else
        // becomes tank colour 7.
        icon.GetComponent<Image>().color = botDotHighlighter.defaultColor == Color.cyan ? Color.cyan : ColorConversion.getRGBTankColor(7);
    }

    // Update our bot info box to current info
    private string _SetBotInfo(float range, int bounty)
    {
        // Displayed range is twice the world distance, truncated; for example, 12.7 units shows as
        // 25m.
        var distance = (int)(2.0f * range);
        return $"Range: {distance}m\n" +
               $"Bounty: {bounty}";
    }
    
    
    private void _ShowCurrentAutoTarget()
    {
        _ClosestBot();
        _ShowCurrentBot();
    }
    
    private void _ShowCurrentBot()
    {
        // Maps the candidate slot to a bot index through its clientId; the box and info are
        // rebuilt only when that index changes.
        var proposedCurrentId = Distances.Singleton.bot[proposedRadarBotId].clientId;
        if (proposedCurrentId != currentRadarBotId)
        {
            botConfig = ArenaPool.Singleton.ArenaBots().GetChild(proposedCurrentId).GetComponent<EnemyController>();
            currentRadarBotId = proposedCurrentId;
            _StartEnemyBox();
            _RefreshBotInfo();
        }
    }
    
    private void _SpotBot()
    {
        // Shift cycles to the next bot only while a box is already shown; otherwise the press
        // picks the closest candidate.
        bool shift = Input.GetKey(KeyCode.LeftShift) && botTargetActive;
        if (NetworkManager.Singleton.playerController.tankModules.autoTarget)
        {
            // Auto targeting is turned off first so _ClosestBot takes its manual branch and avoids
            // reselecting the current bot.
            NetworkManager.Singleton.playerController.tankModules.DisableAutoTarget();
        }
        
        if (!shift)
        {
            _ClosestBot();
        }
        else
        {
            _NextBot();
        }
        _ShowCurrentBot();
    }
    
    private void _StartEnemyBox()
    {
        StopEnemyTarget();   // clear box if already active
        // Only one display routine runs at a time; its enumerator is kept for StopCoroutine.
        currentBoxRoutine = BotTargetBoxRoutine();
        StartCoroutine(currentBoxRoutine);
        botTargetActive = true;
    }

    private void StopEnemyTarget()
    {
        if (botTargetActive)
        {
            StopCoroutine(currentBoxRoutine);
            botTargetActive = false;
            _ToggleBoxes(false);
        }
    }

    public void _ToggleBoxes(bool toggle)
    {
        // Hiding turns off both boxes, but showing enables only the info panel; the coroutine
        // shows the floor box when the bot is in view.
        if (!toggle)
        {
            targetBox.SetActive(false);
        }

        botInfoBox.SetActive(toggle);
    }

    private void _UpdateMinText(float range, int bounty)
    {
        var distance = (int)(2.0f * range);
        minEnemyInfoBoxName.text = $"{cachedMinText}{distance}m Bounty:{bounty}";
    }

    private bool _ValidDisplayMode()
    {
        // The display ends when bot radar is off, nothing is selected, the player is dead or the
        // bot is inactive in Distances.
        return botRadarEnabled
               && currentRadarBotId >= 0
               && NetworkManager.Singleton.playerController.playerHealth.isAlive
               && Distances.Singleton.bot[currentRadarBotId].isActive;
    }
    
    private IEnumerator BotTargetBoxRoutine()
    {
        while (_ValidDisplayMode())
        {
            // Distances stores a squared distance, so the root is taken once and reused for the
            // texts and the box scale.
            var distanceRaw = Mathf.Sqrt(Distances.Singleton.bot[currentRadarBotId].distanceSqr3d);
            
            botInfoBoxInfo.text = _SetBotInfo(distanceRaw, (int)botConfig.bounty);
            _UpdateMinText(distanceRaw, (int)botConfig.bounty);

            hpBar.value = botConfig.currentHealth;
            // The critical warning shows below 30 health.
            isCriticalNotifText.SetActive(botConfig.currentHealth < 30f);
            
            // The bot counts as in view when the dot product of the camera child's forward axis
            // with the bot's distance vector exceeds 0.4.
            bool inView = Vector3.Dot(CameraCulling.Singleton.transform.GetChild(0).transform.forward, 
                                        Distances.Singleton.bot[currentRadarBotId].distanceVec) > .4f;
            
            if (inView)
            {
                // Box scale shrinks with distance and is clamped to 0.15–3; for example, focal
                // length 50 at 20 units gives 0.625, while at 2 units 6.25 clamps to 3.
                float scale = Camera.main.focalLength / distanceRaw * .25f;
                scale = Mathf.Clamp(scale, .15f, 3);
                targetBox.transform.localScale = new Vector3(scale, scale, 0f);
                
                // Set position of target box
                var wsp = Camera.main.WorldToScreenPoint(botConfig.transform.position);

                // Screen coordinates are scaled by the tank camera's x and y normalisation factors
                // before the box is placed.
                targetBox.transform.position = new Vector3(wsp.x * TankCamera.Singleton.xNormPos, 
                                                              wsp.y * TankCamera.Singleton.yNormPos, 
                                                              0f);
            }
            
            targetBox.SetActive(inView);
            
            yield return null;
        }
        // On exit the display is torn down and auto targeting is switched back on.
        botTargetActive = false;
        _ResetPriors();
        targetBox.SetActive(false);
        NetworkManager.Singleton.playerController.tankModules.autoTarget = true;
        AutoTargetUI.Singleton.ToggleAutoTarget();
    }
}
