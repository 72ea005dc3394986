/*
 * Tracks which modules the local player's tank has equipped and turns that loadout into the flags
 * and counters other gameplay and UI code read. The equip list is built through AddToInventory and
 * RemoveModule; Init then sizes the slot budget and calls SetInventory and SetWeaponIds to derive
 * every flag, ammo count and weapon id from the equipped names, the arena type and the selected
 * tank id. Each frame, Update prunes modules whose prerequisites are gone, reads keybindings to
 * toggle powered modules or send station requests to the server, and switches powered modules off
 * when the battery hits zero. Many properties push each change to a UI singleton, so the order of
 * assignments decides what the UI shows.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine.SceneManagement;
using Riptide;
using UnityEngine.InputSystem;

public class ModulesController : ModulesIds
{
    [Header("Slot Info")] [SerializeField]
    private bool allDisabled = false;

    /// <summary>
    /// Slots still free for new modules. AddToInventory subtracts a module's slot cost from it, and
    /// removals or pruning add the cost back. Init sets it to slots minus the cost of the modules
    /// already equipped.
    /// </summary>
    public int openSlots;
    /// <summary>
    /// Total slot budget, taken from the tank's properties in Init; Missile Mayhem arenas override
    /// it with 10.
    /// </summary>
    public int slots;

    /// <summary>
    /// Index-aligned with equippedModulesNames. The checkers read names by the module list's index
    /// and remove the same index from both lists, so every add and remove has to touch both lists.
    /// </summary>
    [Header("Modules List")] public List<ModulesInfo> equippedModules;
    public List<string> equippedModulesNames;
    /// <summary>
    /// Parallel to equippedWeaponNames; SetWeaponIds rebuilds both lists in a fixed order from the
    /// weapon flags.
    /// </summary>
    public List<int> equippedWeaponIds;
    public List<string> equippedWeaponNames;

    [Header("Artillery Modules")] public bool cannon;
    public int apRounds;
    public int heatRounds;

    [Header("Battery Modules")] public int batteryPacks;

    public bool capacityDoubler;

    [SerializeField]
    private bool _feedDoubler;

    /// <summary>
    /// The setter notifies the modules UI only when the value actually changes, so assigning the
    /// same value again has no UI effect. Most of the property wrappers below follow this same
    /// pattern.
    /// </summary>
    public bool feedDoubler
    {
        get => _feedDoubler;
        set
        {
            if (value != _feedDoubler)
            {
                _feedDoubler = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleFeedDoubler(value);
                }
            }
        }
    }


    [SerializeField]
    private bool _feedSuppressor;

    public bool feedSuppressor
    {
        get => _feedSuppressor;
        set
        {
            if (value != _feedSuppressor)
            {
                _feedSuppressor = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleFeedSuppressor(value);
                }
            }
        }
    }

    [Header("Defense Modules")] [SerializeField]
    private bool _autoRepair;

    public bool autoRepair
    {
        get => _autoRepair;
        set
        {
            if (value != _autoRepair)
            {
                _autoRepair = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleAutoRepair(value);
                }
            }
        }
    }

    public bool cloak;

    private bool _cloakEnabled;

    /// <summary>
    /// Unlike most wrappers here, this setter has no change check. Every assignment, including one
    /// that repeats the current value, reapplies the turret alpha on the tank icon.
    /// </summary>
    public bool cloakEnabled
    {
        get => _cloakEnabled;
        set
        {
            _cloakEnabled = value;
            if (TankIconUI.Singleton != null)
            {
                TankIconUI.Singleton.SetTurretAlpha(value);
            }
        }
    }

    public bool shields;
    public bool shieldsDoubler;

    [SerializeField]
    private bool _stealth;

    public bool stealth
    {
        get => _stealth;
        set
        {
            if (_stealth != value)
            {
                _stealth = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleStealth(value);
                }
            }
        }
    }


    [SerializeField]
    private bool _stealthEnabled;

    public bool stealthEnabled
    {
        get => _stealthEnabled;
        set
        {
            if (_stealthEnabled != value)
            {
                _stealthEnabled = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleStealthColor(value);
                }
            }
        }
    }

    [Header("Laser Modules")] public bool ionCannon;
    public bool lancer;
    public bool lancerEnabled;
    public bool lancerCell;
    public bool packMultiplier;

    private bool _packMultiplierEnabled;

    /// <summary>
    /// After recolouring the turret, the setter reapplies the cloak alpha, because the colouring
    /// call is followed by an alpha reset that must reflect the current cloak state.
    /// </summary>
    public bool packMultiplierEnabled
    {
        get => _packMultiplierEnabled;
        set
        {
            if (_packMultiplierEnabled != value)
            {
                _packMultiplierEnabled = value;
                if (TankIconUI.Singleton != null)
                {
                    TankIconUI.Singleton.SetTurretColoring(value);
                    TankIconUI.Singleton.SetTurretAlpha(cloakEnabled);
                }
            }
        }
    }

    public bool packILaser;
    public bool packIILaser;
    public bool packIVLaser;

    [Header("Missiles")] public int batteryMissiles;

    public int deactMissiles;
    public int flashMissiles;
    public int impulseMissiles;
    /// <summary>
    /// The Cache fields keep the starting amounts that SetInventory computes, next to the live
    /// counters that other code decrements.
    /// </summary>
    public int impulseMissilesCache;
    public int missileLaunchers;
    public int phoenixMissiles;
    public int phoenixMissilesCache;
    public int scorpionMissiles;
    public int scorpionMissilesCache;

    [Header("Mines")] public int deactMines;

    public int detnoMines;
    public int impulseMines;
    public int proxMines;
    public int mineSweepers;

    [Header("Special")] public int airBoosts;

    public int airBoostsCache;
    public bool autoTarget;


    [SerializeField]
    private bool _dampener;

    public bool dampener
    {
        get => _dampener;
        set
        {
            if (_dampener != value)
            {
                _dampener = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleDampener(value);
                }
            }
        }
    }

    [SerializeField]
    private bool _decoySmoke;

    public bool decoySmoke
    {
        get => _decoySmoke;
        set
        {
            if (_decoySmoke != value)
            {
                _decoySmoke = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleDecoySmoke(value);
                }
            }
        }
    }

    [SerializeField]
    private bool _decoySmokeEnabled;

    public bool decoySmokeEnabled
    {
        get => _decoySmokeEnabled;
        set
        {
            if (_decoySmokeEnabled != value)
            {
                _decoySmokeEnabled = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleDecoySmokeColor(value);
                }
            }
        }
    }

    [SerializeField]
    private bool _dopplerRadar;

    public bool dopplerRadar
    {
        get => _dopplerRadar;
        set
        {
            if (_dopplerRadar != value)
            {
                _dopplerRadar = value;
                if (RadarUIv2.Singleton != null)
                {
                    RadarUIv2.Singleton.dopplerRadar.SetActive(value);
                    Debug.LogFormat("Set to {0}", value);
                }
            }
        }
    }

    [SerializeField]
    private bool _dopplerRadarEnabled;

    /// <summary>
    /// Text colour: yellow when the flag is off; when it is on, green with battery above zero and
    /// red with an empty battery.
    /// </summary>
    public bool dopplerRadarEnabled
    {
        get => _dopplerRadarEnabled;
        set
        {
            if (_dopplerRadarEnabled != value)
            {
                _dopplerRadarEnabled = value;
                if (RadarUIv2.Singleton != null)
                {
                    var hasBattery = NetworkManager.Singleton.playerController.playerPower.currentBattery > 0;
                    RadarUIv2.Singleton.dopplerRadar.GetComponent<TMP_Text>().color =
                        value ? hasBattery ? Color.green : Color.red : Color.yellow;
                }
            }
        }
    }
    
    /// <summary>
    /// Returns true when any listed player shares the local player's colorId, has a Doppler Radar
    /// equipped and is within 50 units. The distance is compared as a square, 2500 = 50², which
    /// avoids a square root. The check goes through the pool's module controllers, so it reads
    /// other players' loadouts, not this one's.
    /// </summary>
    public bool DopplerReceiverEnabled()
    {
        foreach (var playerDistance in Distances.Singleton.player)
        {
            if (playerDistance.colorId == PlayerPool.Singleton.localPlayerManager.color.colorId &&
                PlayerPool.Singleton.players[playerDistance.clientId].modules
                    .dopplerRadar && playerDistance.distanceSqr3d < 2500f)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Decides from battery and loadout whether the Doppler readout is live. An empty battery
    /// always gives false. An equipped radar gives true and, as a side effect, sets
    /// dopplerRadarEnabled. A receiver alone depends on a nearby matching radar carrier, found by
    /// DopplerReceiverEnabled.
    /// </summary>
    private bool _DopplerEnabled()
    {
        if (NetworkManager.Singleton.playerController.playerPower.currentBattery > 0)
        {
            if (dopplerRadar)
            {
                dopplerRadarEnabled = true;
                return true;
            }

            if (dopplerReceiver)
            {
                return DopplerReceiverEnabled();
            }
        }

        return false;
    }
    
    [SerializeField]
    private bool _dopplerReceiver;

    public bool dopplerReceiver
    {
        get => _dopplerReceiver;
        set
        {
            if (_dopplerReceiver != value)
            {
                _dopplerReceiver = value;
                if (RadarUIv2.Singleton != null)
                {
                    RadarUIv2.Singleton.dopplerReceiver.SetActive(value);
                }
            }
        }
    }

    [SerializeField]
    private bool _dopplerEnabled;

    /// <summary>
    /// FixedUpdate writes this every physics step. Because of the change check, the receiver text
    /// colour is recomputed only when the result flips, so a battery change while the value stays
    /// the same does not recolour it.
    /// </summary>
    public bool dopplerEnabled
    {
        get => _dopplerEnabled;
        set
        {
            if (_dopplerEnabled != value)
            {
                _dopplerEnabled = value;
                if (RadarUIv2.Singleton != null)
                {
                    var hasBattery = NetworkManager.Singleton.playerController.playerPower.currentBattery > 0;
                    RadarUIv2.Singleton.dopplerReceiver.GetComponent<TMP_Text>().color =
                        value ? hasBattery ? Color.green : Color.red : Color.yellow;
                }
            }
        }
    }

    public bool droneController;

    [SerializeField]
    private bool _flagHolder;

    public bool flagHolder
    {
        get => _flagHolder;
        set
        {
            if (_flagHolder != value)
            {
                _flagHolder = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleFlagHolder(value);
                }
            }
        }
    }

    [SerializeField]
    private bool _flagHolderEnabled;

    public bool flagHolderEnabled
    {
        get => _flagHolderEnabled;
        set
        {
            if (_flagHolderEnabled != value)
            {
                _flagHolderEnabled = value;
                if (ModulesUI.Singleton != null)
                {
                    ModulesUI.Singleton.ToggleFlagHolderColor(value);
                }
            }
        }
    }

    public bool magnifier;
    public bool magnifierThresholdReached;
    public bool nightVision;

    [SerializeField]
    private bool _nightVisionEnabled;

    public bool nightVisionEnabled
    {
        get => _nightVisionEnabled;
        set
        {
            if (_nightVisionEnabled != value)
            {
                _nightVisionEnabled = value;
                if (ToggleBeautifySettings.Singleton != null)
                {
                    ToggleBeautifySettings.Singleton.ToggleNV(value);
                }
            }
        }
    }

    public bool nvEnhancer;

    private bool _stationCapture;

    public bool stationCapture
    {
        get => _stationCapture;
        set
        {
            if (_stationCapture != value)
            {
                _stationCapture = value;
                if (CaptureNotice.Singleton != null)
                {
                    CaptureNotice.Singleton.SetCaptureNotice();
                }

                if (InventoryUI.Singleton != null)
                {
                    InventoryUI.Singleton.UpdateConsumablesText();
                }
            }
        }
    }

    [SerializeField]
    private int _stationGuns;

    public int stationGuns
    {
        get => _stationGuns;
        set
        {
            if (_stationGuns != value)
            {
                _stationGuns = value;
                if (InventoryUI.Singleton != null)
                {
                    InventoryUI.Singleton.UpdateConsumablesText();
                }
            }
        }
    }

    public int thrustersPacks;

    [SerializeField]
    private float _thrustersFuel;

    public float thrustersFuelCache;

    public float thrustersFuel
    {
        get => _thrustersFuel;
        set
        {
            if (_thrustersFuel != value)
            {
                _thrustersFuel = value;
                if (ThusterUI.Singleton != null)
                {
                    // Setting the fuel refreshes the thruster UI only when the value differs.
                    ThusterUI.Singleton.UpdateFuelAmount();
                }
            }
        }
    }


    public int turboBoosts;
    public int turboBoostsCache;
    public bool turboSteering;

    //**************
    // Main
    //**************

    public void OnEnable()
    {
        // Fresh lists on every enable drop any previous loadout; autoTarget starts on and night
        // vision starts off each time.
        equippedModules = new List<ModulesInfo>();
        equippedModulesNames = new List<string>();
        equippedWeaponIds = new List<int>();
        equippedWeaponNames = new List<string>();
        autoTarget = true;
        nightVisionEnabled = false;
    }

    /// <summary>
    /// Call this only after the equip list has been filled. It reads the used slots from
    /// equippedModules, then derives the inventory, which SetWeaponIds depends on, and resets
    /// camera culling last.
    /// </summary>
    public void Init()
    {
        slots = NetworkManager.Singleton.playerController.tankProps.slots;
        // In Missile Mayhem arenas the tank's own slot count is replaced by a fixed 10.
        if (ArenaPool.Singleton.IsMissileMayhemArena(NetworkManager.Singleton.playerController.config.info.location))
        {
            slots = 10;
        }
        // Example: 10 slots with modules costing 3 and 2 gives openSlots 5.
        openSlots = (ushort)(slots - (ushort)_CountUsedSlots());
        SetInventory();
        SetWeaponIds();
        CameraCulling.Singleton.Reset();
    }

    public void FixedUpdate()
    {
        // Runs every physics step, so the Doppler state follows battery level and teammate
        // distances without any key press.
        dopplerEnabled = _DopplerEnabled();
    }

    public void Update()
    {
        // These prune steps run before the chat-typing early return, so invalid combinations are
        // removed even while the player is typing.
        CheckAirBoost();
        CheckMissilesCount();
        CheckShields();
        if (UserPrefs.Singleton.userOptions.AutoAddPackMulti)
        {
            CheckPackMulti();
        }

        // While typing in chat, the key handling below and the battery-empty check at the end are
        // skipped for this frame.
        if (NetworkManager.Singleton.playerController.typingInChat)
        {
            return;
        }

        var inRecon = NetworkManager.Singleton.playerController.inRecon;

        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.RadarAutoTarget))
        {
            autoTarget = true;
            AutoTargetUI.Singleton.ToggleAutoTarget();
        }

        // A capture request needs the Station Capture module and the player outside recon mode.
        // What happens next depends on the sign of onReconCapturable.
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.StationCapture) &&
            stationCapture && !inRecon)
        {
            // Values from 0 upward identify the capturable station. The id is written in 6 bits,
            // so only values 0 to 63 fit in the message.
            if (NetworkManager.Singleton.playerController.onReconCapturable > -1)
            {
                var msg = NetworkManager.Singleton.NewClientEventMessage(
                    ClientEventId.ReconCaptureRequest, true);
                msg.AddBits((ushort) NetworkManager.Singleton.playerController.onReconCapturable, 6);
                NetworkManager.Singleton.client.Send(msg, true);
            }
            else if (NetworkManager.Singleton.playerController.onReconCapturable < -10)
            {
                // Values below -10 encode the elapsed combat cooldown in ticks. Example with a
                // tick rate of 20: onReconCapturable -610 gives 620 ticks, 620/20 = 31 s, so
                // 120-31 = 89 s remain, shown as 01:29. Values from -10 to -1 send nothing and
                // show nothing.
                var combatCooldownSinceCap = -1 * NetworkManager.Singleton.playerController.onReconCapturable + 10;
                var onCooldown = 120 - combatCooldownSinceCap / (int)NetworkManager.Singleton.clientTickRate;
                int minutes = onCooldown / 60;
                int seconds = onCooldown % 60;
                // Seconds are padded to two digits, and a literal 0 is put before the minutes, so
                // 1 minute 5 seconds prints as 01:05.
                string secstr = seconds < 10 ? "0" + seconds.ToString() : seconds.ToString();
                ChatManager.Singleton.SendMessageToChat($"Station capture immunity still enabled for another 0{minutes}:{secstr}", Message.MessageType.error);
            }
        }

        // A gun spawn needs a Station Gun in stock, the player outside recon mode, and a station
        // without a gun. The station id is sent in 7 bits.
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.StationGun) &&
            stationGuns > 0 && !inRecon && NetworkManager.Singleton.playerController.onReconWithoutGun)
        {
            var msg = NetworkManager.Singleton.NewClientEventMessage(
                ClientEventId.ReconGunSpawn, true);
            int statId = NetworkManager.Singleton.playerController.onReconId;

            msg.AddBits((ushort) statId, 7);
            NetworkManager.Singleton.client.Send(msg, true);
        }

        var currentBattery = NetworkManager.Singleton.playerController.playerPower.currentBattery;

        if (!inRecon)
        {
            if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.FlagHolderToggle))
            {
                ToggleFlagHolder();
            }

            // Shift plus the lancer key while the lancer is off discharges it and returns at once.
            // That skips the remaining toggles and the battery-empty handling for this frame.
            // Without Shift, or with the lancer already on, the same key falls through to
            // ToggleLancer below.
            if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.LancerToggle) &&
                Input.GetKey(KeyCode.LeftShift) && lancer && lancerEnabled == false)
            {
                NetworkManager.Singleton.playerController.playerWeapons.LancerDeCharge();
                return;
            }

            if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.DecoySmokeToggle))
            {
                ToggleSmoke();
            }

            // Cloak, lancer, night vision, pack multiplier and stealth can be toggled only while
            // the battery is above zero. Flag holder and smoke do not depend on the battery.
            if (currentBattery > 0)
            {
                if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.CloakToggle))
                {
                    ToggleCloak();
                }

                if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.LancerToggle))
                {
                    ToggleLancer();
                }

                if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.NightVision))
                {
                    ToggleNightVision();
                }

                if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.PackMultiplierToggle))
                {
                    TogglePackMultiplier();
                }

                if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.StealthToggle))
                {
                    ToggleStealth();
                }
            }
        }

        // Edge detection: the first frame at zero battery turns off all powered modules; later
        // zero frames do nothing until the battery rises above zero again.
        if (currentBattery == 0)
        {
            if (!allDisabled)
            {
                DisableAllPowered();
            }

            allDisabled = true;
        }
        else
        {
            allDisabled = false;
        }
    }

    //**************
    // Inventory
    //**************

    public void SetInventory()
    {
        // Rebuilds every module flag and counter from equippedModulesNames. Boolean flags need a
        // name to appear exactly once, while counters multiply or add per copy. Some arena types
        // and tank ids grant modules without any being equipped. Because many targets are
        // UI-notifying properties, calling this also refreshes the matching UI.
        var arenaId = NetworkManager.Singleton.playerController.config.info.location;
        var mwars = ArenaPool.Singleton.IsMissileWarsArena(arenaId);
        var lwars = ArenaPool.Singleton.IsLaserWarsArena(arenaId);
        var mayhem = ArenaPool.Singleton.IsMissileMayhemArena(arenaId);
        cannon = equippedModulesNames.Count(n => n == "Cannon") == 1 ||
                 NetworkManager.Singleton.playerController.tankSelector.currentTankId == 3;
        
        // Rounds scale per copy: two AP Round modules give 2 × SHELLS_AP_PER_MODULE shells.
        apRounds = equippedModulesNames.Count(n => n == "AP Round") * GameParams.SHELLS_AP_PER_MODULE;
        heatRounds = equippedModulesNames.Count(n => n == "HEAT Round") * GameParams.SHELLS_HEAT_PER_MODULE;
        // One battery pack is always present, so one Extra Battery gives 2.
        batteryPacks = equippedModulesNames.Count(n => n == "Extra Battery") + 1;
        capacityDoubler = equippedModulesNames.Count(n => n == "Capacity Doubler") == 1 || mwars;
        feedDoubler = equippedModulesNames.Count(n => n == "Feed Doubler") == 1 || lwars;
        feedSuppressor = equippedModulesNames.Count(n => n == "Feed Suppressor") == 1 || mayhem || mwars;
        autoRepair = equippedModulesNames.Count(n => n == "Auto Repair") == 1 ||
                     NetworkManager.Singleton.playerController.tankSelector.currentTankId == 3;
        cloak = equippedModulesNames.Count(n => n == "Cloak") == 1 ||
                NetworkManager.Singleton.playerController.tankSelector.currentTankId == 2;
        // Cloak is switched on here only when tank id 2 is selected. For other tanks it is forced
        // off just after, even if a Cloak module gives cloak = true.
        cloakEnabled = cloak;

        if (NetworkManager.Singleton.playerController.tankSelector.currentTankId != 2)
        {
            cloakEnabled = false;
        }
        shields = equippedModulesNames.Count(n => n == "Shields") == 1;
        shieldsDoubler = equippedModulesNames.Count(n => n == "Shields Doubler") == 1;
        stealth = equippedModulesNames.Count(n => n == "Stealth") == 1 ||
                  NetworkManager.Singleton.playerController.tankSelector.currentTankId == 2;
        stealthEnabled = stealth;
        ionCannon = equippedModulesNames.Count(n => n == "Ion Cannon") == 1;
        lancer = equippedModulesNames.Count(n => n == "Lancer") == 1 ||
                 NetworkManager.Singleton.playerController.tankSelector.currentTankId == 2;
        lancerEnabled = lancer;
        lancerCell = equippedModulesNames.Count(n => n == "Lancer Cell") == 1;
        packMultiplier = equippedModulesNames.Count(n => n == "Pack Multiplier") == 1;
        packMultiplierEnabled = packMultiplier;
        packILaser = equippedModulesNames.Count(n => n == "PackI Laser") == 1 || mayhem;
        
        packIILaser = equippedModulesNames.Count(n => n == "PackII Laser") == 1;
        packIVLaser = equippedModulesNames.Count(n => n == "PackIV Laser") == 1 ||
                      NetworkManager.Singleton.playerController.tankSelector.currentTankId == 0;
        batteryMissiles = equippedModulesNames.Count(n => n == "Battery Missile");
        deactMissiles = equippedModulesNames.Count(n => n == "Deact Missile");
        flashMissiles = equippedModulesNames.Count(n => n == "Flash Missile");
        impulseMissiles = equippedModulesNames.Count(n => n == "Impulse Missile");
        if (ArenaPool.Singleton.IsImpulseWarsArena(NetworkManager.Singleton.playerController.config.info.location))
        {
            // Impulse Wars arenas double the impulse missile count, and this happens before the
            // cache copies it: 3 modules give 6 and the cache holds 6.
            impulseMissiles *= 2;
        }

        impulseMissilesCache = impulseMissiles;
        missileLaunchers = equippedModulesNames.Count(n => n == "Missile Launcher");
        phoenixMissiles = equippedModulesNames.Count(n => n == "Phoenix Missile");
        phoenixMissilesCache = phoenixMissiles;
        scorpionMissiles = equippedModulesNames.Count(n => n == "Scorpion Missile");
        scorpionMissilesCache = scorpionMissiles;
        deactMines = equippedModulesNames.Count(n => n == "Deact Mine");
        detnoMines = equippedModulesNames.Count(n => n == "Detno Mine");
        impulseMines = equippedModulesNames.Count(n => n == "Impulse Mine");
        proxMines = equippedModulesNames.Count(n => n == "Proximity Mine");
        mineSweepers = equippedModulesNames.Count(n => n == "Mine Sweeper");
        dampener = equippedModulesNames.Count(n => n == "Dampener") == 1;
        decoySmoke = equippedModulesNames.Count(n => n == "Decoy Smoke") == 1;
        decoySmokeEnabled = false;
        dopplerRadar = equippedModulesNames.Count(n => n == "Doppler Radar") == 1;
        dopplerReceiver = equippedModulesNames.Count(n => n == "Doppler Receiver") == 1;
        droneController = equippedModulesNames.Count(n => n == "Drone Controller") == 1;
        flagHolder = equippedModulesNames.Count(n => n == "Flag Holder") == 1;
        flagHolderEnabled = false;
        magnifier = equippedModulesNames.Count(n => n == "Magnifier") == 1;
        magnifierThresholdReached = false;
        // Night vision is granted to every loadout; only its on/off state is left as it was.
        nightVision = true;
        nightVisionEnabled = nightVisionEnabled;
        nvEnhancer = equippedModulesNames.Count(n => n == "NV Enhancer") == 1;
        stationCapture = equippedModulesNames.Count(n => n == "Station Capture") == 1;
        stationGuns = equippedModulesNames.Count(n => n == "Station Gun");
        thrustersPacks = equippedModulesNames.Count(n => n == "Thrusters Pack");
        thrustersFuel = thrustersPacks;
        thrustersFuelCache = thrustersFuel;
        turboBoosts = equippedModulesNames.Count(n => n == "Turbo Boost");
        turboBoostsCache = turboBoosts;
        turboSteering = (equippedModulesNames.Count(n => n == "Turbo Steering") == 1 ||
                         NetworkManager.Singleton.playerController.tankSelector.currentTankId == 3) || mayhem;
        // Any number of thrusters packs adds one air boost: 2 Air Boost modules and 3 packs give 2
        // + 1 = 3.
        airBoosts = equippedModulesNames.Count(n => n == "Air Boost") + Mathf.Min(thrustersPacks, 1);
        airBoostsCache = airBoosts;

        // The UI refreshes run after every flag is set, so each panel reads the final values.
        _ToggleRadarTexts();
        if (InventoryUI.Singleton != null)
        {
            InventoryUI.Singleton.SetInventoryText();
        }

        if (ThusterUI.Singleton != null)
        {
            ThusterUI.Singleton.SetThrustersUI();
        }

        if (ShieldUI.Singleton != null)
        {
            ShieldUI.Singleton.SetShieldsUI(shieldsDoubler);
        }

        if (TankIconUI.Singleton != null)
        {
            TankIconUI.Singleton.SetTurretColoring(packMultiplierEnabled);
            TankIconUI.Singleton.SetTurretAlpha(cloakEnabled);
        }
    }

    private void _ToggleRadarTexts()
    {
        if (AutoTargetUI.Singleton != null)
        {
            AutoTargetUI.Singleton.ToggleInventory();
        }
    }

    /// <summary>
    /// Unpowered cleanup: turns off flag holder, pack multiplier, stealth and smoke, but leaves
    /// cloak, lancer, night vision, Doppler and auto-target alone.
    /// </summary>
    public void DisableAll()
    {
        DisableFlagHolder();
        DisablePackMultiplier();
        DisableStealth();
        DisableSmoke();
        _ToggleRadarTexts();
    }

    /// <summary>
    /// Called from Update when the battery first reaches zero. It switches off every
    /// battery-dependent feature, including auto-target, which has no module guard.
    /// </summary>
    public void DisableAllPowered()
    {
        DisableAutoTarget();
        DisableCloak();
        DisableDoppler();
        DisableLancer();
        DisableNightVision();
        DisablePackMultiplier();
        DisableStealth();
        _ToggleRadarTexts();
    }

    public void DisableAutoTarget()
    {
        autoTarget = false;
    }

    /// <summary>
    /// The Disable helpers below change a state only when the module that owns it is present, so a
    /// missing module keeps its current enabled value.
    /// </summary>
    public void DisableCloak()
    {
        if (cloak)
        {
            cloakEnabled = false;
        }
    }

    /// <summary>
    /// Both the receiver colour state and the radar flag are cleared. FixedUpdate recomputes
    /// dopplerEnabled on the next physics step anyway.
    /// </summary>
    public void DisableDoppler()
    {
        if (dopplerRadar || dopplerReceiver)
        {
            dopplerEnabled = false;
            dopplerRadarEnabled = false;
        }

        _ToggleRadarTexts();
    }

    public void DisableFlagHolder()
    {
        if (flagHolder)
        {
            flagHolderEnabled = false;
        }
    }

    public void DisableLancer()
    {
        if (lancer)
        {
            lancerEnabled = false;
        }
    }

    public void DisablePackMultiplier()
    {
        if (packMultiplier)
        {
            packMultiplierEnabled = false;
        }
    }

    public void DisableNightVision()
    {
        if (nightVision)
        {
            nightVisionEnabled = false;
        }
    }

    public void DisableSmoke()
    {
        if (decoySmoke)
        {
            decoySmokeEnabled = false;
        }
    }

    public void DisableStealth()
    {
        if (stealth)
        {
            stealthEnabled = false;
        }
    }

    /// <summary>
    /// Flips the flag and tells the auto-target UI. The key handler in Update sets the flag to true
    /// instead of flipping it.
    /// </summary>
    public void ToggleAutoTarget()
    {
        autoTarget = !autoTarget;
        AutoTargetUI.Singleton.ToggleAutoTarget();
    }

    /// <summary>
    /// Enabling is refused with a chat error while the front or back shield is above zero, and the
    /// flag then stays off. Disabling is always allowed. With the chat preference set, each change
    /// is also reported in chat.
    /// </summary>
    public void ToggleCloak()
    {
        if (cloak)
        {
            if (cloakEnabled == false)
            {
                var hasShieldFront = NetworkManager.Singleton.playerController.playerHealth.shields.front > 0;
                var hasShieldBack = NetworkManager.Singleton.playerController.playerHealth.shields.back > 0;
                if (hasShieldFront || hasShieldBack)
                {
                    ChatManager.Singleton.SendMessageToChat(
                        ">> Module error: cloak may not be enabled while shields are present. " +
                        "Remove or disable shields first.", Message.MessageType.error);
                    return;
                }
            }

            cloakEnabled = !cloakEnabled;
            if (UserPrefs.Singleton.userOptions.ChatModuleToggles)
            {
                var boolString = cloakEnabled ? "enabled" : "disabled";
                ChatManager.Singleton.SendMessageToChat($">> Module cloak user {boolString}",
                    Message.MessageType.moduleToggle);
            }
        }
    }

    /// <summary>
    /// These toggles do nothing when the module is not equipped. Otherwise they flip the enabled
    /// property, whose setter updates the UI, and can echo the new state to chat.
    /// </summary>
    public void ToggleFlagHolder()
    {
        if (flagHolder)
        {
            flagHolderEnabled = !flagHolderEnabled;
            if (UserPrefs.Singleton.userOptions.ChatModuleToggles)
            {
                var boolString = flagHolderEnabled ? "enabled" : "disabled";
                ChatManager.Singleton.SendMessageToChat($">> Module flag holder user {boolString}",
                    Message.MessageType.moduleToggle);
            }
        }
    }

    public void ToggleLancer()
    {
        if (lancer)
        {
            lancerEnabled = !lancerEnabled;
            if (UserPrefs.Singleton.userOptions.ChatModuleToggles)
            {
                var boolString = lancerEnabled ? "enabled" : "disabled";
                ChatManager.Singleton.SendMessageToChat($">> Module lancer user {boolString}",
                    Message.MessageType.moduleToggle);
            }
        }
    }

    /// <summary>
    /// Night vision never reports to chat; the setter forwards the state to the visual settings
    /// toggle.
    /// </summary>
    public void ToggleNightVision()
    {
        if (nightVision)
        {
            nightVisionEnabled = !nightVisionEnabled;
        }
    }

    public void TogglePackMultiplier()
    {
        if (packMultiplier)
        {
            packMultiplierEnabled = !packMultiplierEnabled;
            if (UserPrefs.Singleton.userOptions.ChatModuleToggles)
            {
                var boolString = packMultiplierEnabled ? "enabled" : "disabled";
                ChatManager.Singleton.SendMessageToChat($">> Module pack multiplier user {boolString}",
                    Message.MessageType.moduleToggle);
            }
        }
    }

    public void ToggleSmoke()
    {
        if (decoySmoke)
        {
            decoySmokeEnabled = !decoySmokeEnabled;
            if (UserPrefs.Singleton.userOptions.ChatModuleToggles)
            {
                var boolString = decoySmokeEnabled ? "enabled" : "disabled";
                ChatManager.Singleton.SendMessageToChat($">> Module decoy smoke user {boolString}",
                    Message.MessageType.moduleToggle);
            }
        }
    }

    public void ToggleStealth()
    {
        if (stealth)
        {
            stealthEnabled = !stealthEnabled;
            if (UserPrefs.Singleton.userOptions.ChatModuleToggles)
            {
                var boolString = stealthEnabled ? "enabled" : "disabled";
                ChatManager.Singleton.SendMessageToChat($">> Module stealth user {boolString}",
                    Message.MessageType.moduleToggle);
            }
        }
    }

    /// <summary>
    /// Tank id 1 provides 2 missile slots of its own, and each Missile Launcher adds 2. Example:
    /// tank 1 with two launchers gives 2 + 4 = 6.
    /// </summary>
    public int AvailableMissileSlots()
    {
        var slots =
            (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 1 ? 2 : 0) +
            equippedModulesNames.Count(n => n == "Missile Launcher") *
            2;
        return slots;
    }

    /// <summary>
    /// Subtracts one per equipped missile of the six kinds, and only when some capacity exists.
    /// Example: 6 slots with 3 Phoenix and 1 Flash leave 2. With zero capacity it returns 0
    /// whatever is equipped, and overloading can return a negative number.
    /// </summary>
    public int RemainingMissileSlots()
    {
        var maxMissiles = AvailableMissileSlots();
        if (maxMissiles > 0)
        {
            maxMissiles -= equippedModulesNames.Count(n => n == "Battery Missile");
            maxMissiles -= equippedModulesNames.Count(n => n == "Deact Missile");
            maxMissiles -= equippedModulesNames.Count(n => n == "Flash Missile");
            maxMissiles -= equippedModulesNames.Count(n => n == "Impulse Missile");
            maxMissiles -= equippedModulesNames.Count(n => n == "Phoenix Missile");
            maxMissiles -= equippedModulesNames.Count(n => n == "Scorpion Missile");
        }

        return maxMissiles;
    }

    public void Reset()
    {
        ClearInventory();
    }

    /// <summary>
    /// Adds a catalog module when it fits in openSlots. A unique module already on the list is
    /// ignored, and a module that does not fit is dropped without notice. Nothing happens while the
    /// catalog is null.
    /// </summary>
    public void AddToInventory(string name)
    {
        if (modules != null)
        {
            var module = modules[name];
            if (module.unique)
            {
                for (var i = 0; i < equippedModules.Count; i++)
                {
                    if (equippedModules[i].name == name)
                    {
                        // Module is unique and already equipped
                        return;
                    }
                }
            }

            if (openSlots >= module.slots)
            {
                equippedModules.Add(module);
                equippedModulesNames.Add(name);

                // Example: 3 open slots and a module costing 2 leave 1; a module costing 4 would
                // not have been added.
                openSlots = openSlots - module.slots;
            }
        }
    }

    /// <summary>
    /// Removes the first entry with this name from each list and refunds the catalog slot cost. A
    /// name that is not equipped leaves everything unchanged.
    /// </summary>
    public void RemoveModule(string name)
    {
        var module = modules[name];

        if (equippedModulesNames.Contains(name))
        {
            equippedModulesNames.Remove(name);
            var Slots = module.slots;
            var module2 = equippedModules.FirstOrDefault(r => r.name == name);
            equippedModules.Remove(module2);
            openSlots = openSlots + Slots;
        }
    }

    /// <summary>
    /// Indices at or past the end of the name list are ignored; valid ones resolve to a name and go
    /// through RemoveModule.
    /// </summary>
    public void RemoveModuleByIndex(int idx)
    {
        if (idx < equippedModulesNames.Count)
        {
            var name = equippedModulesNames[idx];
            RemoveModule(name);
        }
    }

    private int _CountUsedSlots()
    {
        var used = 0;
        foreach (var module in equippedModules)
        {
            used += module.slots;
        }

        return used;
    }


    /// <summary>
    /// Empties the loadout and weapon lists and frees the whole budget, so slots must already be
    /// set for openSlots to be correct.
    /// </summary>
    public void ClearInventory()
    {
        equippedModules.Clear();
        equippedModulesNames.Clear();
        equippedWeaponIds.Clear();
        equippedWeaponNames.Clear();
        openSlots = slots;
    }

    //**************
    // Checkers
    //**************

    private void CheckMissilesCount()
    {
        // Walks the list in order, counting each missile kind, and removes the entry at the index
        // where the running count first exceeds AvailableMissileSlots, refunding its slot cost.
        // Example: with 2 slots, the third missile found is the one removed.
        var missilesCount = 0;
        for (var i = 0; i < equippedModules.Count; i++)
        {
            // Homings
            if (equippedModulesNames[i] == "Flash Missile" || equippedModulesNames[i] == "Impulse Missile" ||
                equippedModulesNames[i] == "Phoenix Missile" || equippedModulesNames[i] == "Scorpion Missile")
            {
                missilesCount += 1;
            }

            // Pitiful homings
            if (equippedModulesNames[i] == "Battery Missile" || equippedModulesNames[i] == "Deact Missile")
            {
                missilesCount += 1;
            }

            if (AvailableMissileSlots() < missilesCount)
            {
                openSlots += equippedModules[i].slots;
                equippedModules.RemoveAt(i);
                equippedModulesNames.RemoveAt(i);
            }
        }
    }

    private void CheckPackMulti()
    {
        // The Pack Multiplier needs a pulse laser, either from tank id 0 or from any of the three
        // PackI/II/IV laser modules; without one it is removed and 1 slot is refunded.
        var hasPulse = NetworkManager.Singleton.playerController.tankSelector.currentTankId == 0;
        if (!hasPulse)
        {
            hasPulse = equippedModulesNames.Contains("PackI Laser");
        }

        if (!hasPulse)
        {
            hasPulse = equippedModulesNames.Contains("PackII Laser");
        }

        if (!hasPulse)
        {
            hasPulse = equippedModulesNames.Contains("PackIV Laser");
        }

        if (!hasPulse)
        {
            for (var i = 0; i < equippedModules.Count; i++)
            {
                if (equippedModulesNames[i] == "Pack Multiplier")
                {
                    equippedModules.RemoveAt(i);
                    equippedModulesNames.RemoveAt(i);
                    openSlots += 1;
                }
            }
        }
    }

    private void CheckAirBoost()
    {
        // Air Boost needs tank id 2 or an equipped Thrusters Pack. Otherwise it is removed, and
        // the refund is read from the catalog, not hard-coded.
        var hasGMR = NetworkManager.Singleton.playerController.tankSelector.currentTankId == 2;
        if (!hasGMR)
        {
            hasGMR = equippedModulesNames.Contains("Thrusters Pack");
        }

        if (!hasGMR)
        {
            for (var i = 0; i < equippedModules.Count; i++)
            {
                if (equippedModulesNames[i] == "Air Boost")
                {
                    equippedModules.RemoveAt(i);
                    equippedModulesNames.RemoveAt(i);
                    openSlots += modules["Air Boost"].slots;
                }
            }
        }
    }

    private void CheckShields()
    {
        // A Shields Doubler without Shields is removed with a fixed 2-slot refund.
        var hasShields = equippedModulesNames.Contains("Shields");

        if (equippedModulesNames.Contains("Shields Doubler") && !hasShields)
        {
            for (var i = 0; i < equippedModules.Count; i++)
            {
                if (equippedModulesNames[i] == "Shields Doubler")
                {
                    equippedModules.RemoveAt(i);
                    equippedModulesNames.RemoveAt(i);
                    openSlots += 2;
                }
            }
        }
    }

    private void CheckTurboSteering()
    {
        var hasSteering = equippedModulesNames.Contains("Turbo Steering");
        var hasBoost = equippedModulesNames.Contains("Turbo Boost");
        var hasFlag = equippedModulesNames.Contains("Flag Holder");

        if (hasSteering && !hasBoost)
        {
            for (var i = 0; i < equippedModules.Count; i++)
            {
                if (equippedModulesNames[i] == "Turbo Steering")
                {
                    equippedModules.RemoveAt(i);
                    equippedModulesNames.RemoveAt(i);
                    openSlots += 1;
                }
            }
        }
    }

    /// <summary>
    /// Replaces both weapon lists with new instances, so references held elsewhere to the old lists
    /// stop tracking. IDs follow a fixed order: lasers 2, 4, 6, then lancer 8, ion cannon 9, then
    /// cannon rounds 16 and 17.
    /// </summary>
    private void SetWeaponIds()
    {
        equippedWeaponIds = new List<int>();
        equippedWeaponNames = new List<string>();

        if (packILaser)
        {
            equippedWeaponIds.Add(2);
            equippedWeaponNames.Add("PackI Laser");
        }

        if (packIILaser)
        {
            equippedWeaponIds.Add(4);
            equippedWeaponNames.Add("PackII Laser");
        }

        if (packIVLaser)
        {
            equippedWeaponIds.Add(6);
            equippedWeaponNames.Add("PackIV Laser");
        }

        if (lancer)
        {
            equippedWeaponIds.Add(8);
            equippedWeaponNames.Add("Lancer");
        }

        if (ionCannon)
        {
            equippedWeaponIds.Add(9);
            equippedWeaponNames.Add("Ion Cannon");
        }

        // Rounds count as weapons only when a cannon exists and that round type has at least one
        // shell.
        if (cannon)
        {
            if (apRounds > 0)
            {
                equippedWeaponIds.Add(16);
                equippedWeaponNames.Add("AP Round");
            }

            if (heatRounds > 0)
            {
                equippedWeaponIds.Add(17);
                equippedWeaponNames.Add("HEAT Round");
            }
        }

        if (InventoryUI.Singleton != null)
        {
            InventoryUI.Singleton.UpdateWeaponsText();
        }
    }

    /// <summary>
    /// Matches by the module's own name, removes the first match at the same index in both lists,
    /// refunds the catalog slot cost and stops.
    /// </summary>
    public void RemoveFromInventory(string name)
    {
        var module = modules[name];

        for (var i = 0; i < equippedModules.Count; i++)
        {
            if (equippedModules[i].name == name)
            {
                equippedModules.RemoveAt(i);
                equippedModulesNames.RemoveAt(i);

                openSlots = openSlots + module.slots;
                return;
            }
        }
    }
}
