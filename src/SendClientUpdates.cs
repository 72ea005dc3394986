/*
 * Each physics step while the client is connected and in game, decides whether to send the local
 * player's state and inventory to the server as bit-packed Riptide messages, and decodes server
 * messages about entering an arena, drones, reload stations, flags and login. FixedUpdate calls
 * PacketHandlerV2, which compares live values from playerController against the cached fields and
 * calls _SendUpdate_V2 or _SendInventoryUpdate when they differ. After a state send the caches are
 * refreshed, so the next comparison measures change since the last packet. OnEnable must run
 * before Start, and both before the first FixedUpdate, so that playerController, the arena-type
 * flags and sendIncrement are set before any check. The static handlers each read one server
 * message, and every read has to follow the order and bit widths the sender used.
 */
using Riptide;
using UnityEngine;

public class SendClientUpdates : MonoBehaviour
{
    /// <summary>
    /// The local player's controller, taken from NetworkManager in OnEnable. Every change check and
    /// every packet reads live state through it.
    /// </summary>
    [Header("Player Game Objects")]
    private Controller playerController;

    [Header("Send Update Thresholds")]
    public float angleRotationThreshold;
    /// <summary>
    /// A distance, squared in Start into squareMovementThreshold so that comparisons can use
    /// sqrMagnitude and skip the square root.
    /// </summary>
    public float movementThreshold;
    [SerializeField]
    private float squareMovementThreshold;
    [SerializeField]
    private uint sendIncrement;
    /// <summary>
    /// Goes true after more than four unchanged send slots in a row, and is written into every
    /// state packet. While it is true, unchanged slots send nothing at all.
    /// </summary>
    public bool updatesPaused;
    [SerializeField]
    private int updatesPausedCounter;

    [Header("Position Cache")]
    [SerializeField]
    private Vector3 cachedPosition;
    [SerializeField]
    private Quaternion cachedRotation;
    [SerializeField]
    private Quaternion cachedTurretRotation;

    [Header("Health Cache")]
    [SerializeField]
    private float cachedShieldsFront;
    [SerializeField]
    private float cachedShieldsRear;
    [SerializeField]
    private float cachedArmor;
    [SerializeField]
    private float cachedHealth;

    [Header("Actions Cache")]
    [SerializeField]
    private bool cachedCloakEnabled;
    [SerializeField]
    private bool cachedDecoySmokeEnabled;
    [SerializeField]
    private bool cachedFlagHolderEnabled;
    [SerializeField]
    private bool cachedInRecon;
    [SerializeField]
    private uint cachedLastWeaponFiredTick;
    [SerializeField]
    private uint cachedWeaponFiredPacket;
    [SerializeField]
    private ushort cachedMagnified;
    [SerializeField]
    private bool cachedStealthEnabled;
    [SerializeField]
    private ushort cachedTankId;
    [SerializeField]
    private bool cachedThrusters;
    [SerializeField]
    private int cachedZoomLevelInt;

    [Header("Info Cache")]
    [SerializeField]
    private uint packetCounter;
    /// <summary>
    /// The arena-type flags are computed once in OnEnable from the player's location and stay fixed
    /// until the component is enabled again. isRegArena covers both open and laser-wars arenas.
    /// </summary>
    [SerializeField]
    private bool isOpenArena;
    [SerializeField]
    private bool isRegArena;
    [SerializeField]
    private bool isImpulseArena;
    [SerializeField]
    private bool isPhoenixArena;

    [Header("Inventory Cache")]
    [SerializeField]
    private bool invCannon;
    [SerializeField]
    private int invApRounds;
    [SerializeField]
    private int invHeatRounds;
    [SerializeField]
    private int invBatteryPacks;
    [SerializeField]
    private bool invCapacityDoubler;
    [SerializeField]
    private bool invFeedDoubler;
    [SerializeField]
    private bool invFeedSuppressor;
    [SerializeField]
    private bool invAutoRepair;
    [SerializeField]
    private bool invCloak;
    [SerializeField]
    private bool invShields;
    [SerializeField]
    private bool invShieldsDoubler;
    [SerializeField]
    private bool invStealth;
    [SerializeField]
    private bool invIonCannon;
    [SerializeField]
    private bool invLancer;
    [SerializeField]
    private bool invLancerCell;
    [SerializeField]
    private bool invPackMultiplier;
    [SerializeField]
    private bool invPackILaser;
    [SerializeField]
    private bool invPackIILaser;
    [SerializeField]
    private bool invPackIVLaser;
    [SerializeField]
    private int invBatteryMissiles;
    [SerializeField]
    private int invDeactMissiles;
    [SerializeField]
    private int invFlashMissiles;
    [SerializeField]
    private int invMissileLaunchers;
    [SerializeField]
    private int invImpulseMissiles;
    [SerializeField]
    private int invPhoenixMissiles;
    [SerializeField]
    private int invDetnoMines;
    [SerializeField]
    private int invProxMines;
    [SerializeField]
    private int invMineSweepers;
    [SerializeField]
    private int invAirBoosts;
    [SerializeField]
    private bool invDampener;
    [SerializeField]
    private bool invDecoySmoke;
    [SerializeField]
    private bool invDopplerRadar;
    [SerializeField]
    private bool invDopplerReceiver;
    [SerializeField]
    private bool invDroneController;
    [SerializeField]
    private bool invFlagHolder;
    [SerializeField]
    private bool invMagnifier;
    [SerializeField]
    private bool invNVEnhancer;
    [SerializeField]
    private bool invStationCapture;
    [SerializeField]
    private int invStationGuns;
    [SerializeField]
    private int invThrustersPacks;
    [SerializeField]
    private int invTurboBoosts;
    [SerializeField]
    private bool invTurboSteering;

    [SerializeField]
    private bool notYetInit;
    [SerializeField]
    private uint weaponSendIncrement;
    /// <summary>
    /// Counts PacketHandlerV2 calls from 0. Its multiples of sendIncrement and clientTickRate
    /// schedule the state and inventory checks.
    /// </summary>
    private uint sendCounter;

    /// <summary>
    /// Resets the counters and forces a full first packet each time the component is enabled, then
    /// classifies the current arena from the player's configured location.
    /// </summary>
    private void OnEnable()
    {
        packetCounter = 0;
        updatesPausedCounter = 0;
        notYetInit = true;
        playerController = NetworkManager.Singleton.playerController;
        var arena = playerController.config.info.location;
        isOpenArena = ArenaPool.Singleton.IsOpenArena(arena);
        bool isLaserWarsArena = ArenaPool.Singleton.IsLaserWarsArena(arena);
        isRegArena = isOpenArena || isLaserWarsArena;
        isImpulseArena = ArenaPool.Singleton.IsImpulseWarsArena(arena);
        isPhoenixArena = ArenaPool.Singleton.IsPhoenixWarsArena(arena);
    }

    private void Start()
    {
        // Integer division. For example, a tick rate of 60 with a send rate of 20 gives 3, so the
        // state is checked on every third call.
        sendIncrement = NetworkManager.Singleton.clientTickRate / NetworkManager.Singleton.packetSendRate;
        squareMovementThreshold = movementThreshold * movementThreshold;
        // Continuing the example above, 3 × 3 gives a window of 9 ticks for attaching fire data.
        weaponSendIncrement = 3 * sendIncrement;
    }

    /// <summary>
    /// Returns 0 when nothing compared has changed, 1 for recon, thruster, firing, movement,
    /// rotation, zoom, module or tank changes, and 5 for shield, armor or health changes alone. The
    /// first difference found decides the result, so a 1 check that passes hides any 5 change.
    /// PacketHandlerV2 uses the result as a divisor: a 1 sends at every send slot, a 5 only when
    /// sendCounter is also a multiple of 5.
    /// </summary>
    private int _ClientChangedState()
    {
        if (playerController.inRecon != cachedInRecon)
        {
            return 1;
        }
        if (playerController.usingThrusters != cachedThrusters)
        {
            return 1;
        }
        if (playerController.playerWeapons.lastWeaponFiredServerTick != cachedLastWeaponFiredTick)
        {
            return 1;
        }
        // Squared distance is compared with the squared threshold. With a threshold of 0.5, a move
        // of 0.6 gives 0.36 > 0.25 and counts as movement.
        if ((playerController.playerTank.transform.position - cachedPosition).sqrMagnitude > squareMovementThreshold)
        {
            return 1;
        }
        if (Mathf.Abs(Quaternion.Angle(playerController.playerTank.transform.rotation, cachedRotation)) > angleRotationThreshold)
        {
            return 1;
        }
        // The turret is tracked through the camera's local rotation, the same value _SendUpdate_V2
        // writes as the turret.
        if (Mathf.Abs(Quaternion.Angle(playerController.playerAim.cameraTransform.localRotation, cachedTurretRotation)) > angleRotationThreshold)
        {
            return 1;
        }
        // Zoom and stealth are compared only in regular arenas. Flag holder, decoy smoke, tank id,
        // cloak and shields are compared only in open arenas. Armor and health are compared in
        // every arena.
        if (isRegArena)
        {
            if (CameraCulling.Singleton.zoomLevelInt != cachedMagnified)
            {
                return 1;
            }
            if (playerController.tankModules.stealthEnabled != cachedStealthEnabled)
            {
                return 1;
            }
            if (isOpenArena)
            {
                if (playerController.tankModules.flagHolderEnabled != cachedFlagHolderEnabled)
                {
                    return 1;
                }
                if (playerController.tankModules.decoySmokeEnabled != cachedDecoySmokeEnabled)
                {
                    return 1;
                }
                if (playerController.tankSelector.currentTankId != cachedTankId)
                {
                    return 1;
                }
                if (playerController.tankModules.cloakEnabled != cachedCloakEnabled)
                {
                    return 1;
                }
                // Shield changes return 5, so they are sent at a fifth of the send-slot rate
                // unless a 1 change is also present.
                if (playerController.playerHealth.shields.front != cachedShieldsFront)
                {
                    return 5;
                }
                if (playerController.playerHealth.shields.back != cachedShieldsRear)
                {
                    return 5;
                }
            }
        }
        if (playerController.playerHealth.currentArmor != cachedArmor)
        {
            return 5;
        }
        if (playerController.playerHealth.currentHealth != cachedHealth)
        {
            return 5;
        }

        return 0;
    }

    /// <summary>
    /// Returns true at the first module field that differs from its inv* copy. Raw counts are
    /// compared, not the scaled values _SendInventoryUpdate writes. For example, apRounds going
    /// from 30 to 31 counts as a change even though both are sent as 10.
    /// </summary>
    private bool _ClientChangedInventory()
    {
        if (playerController.tankModules.cannon != invCannon)
        { return true; }
        if (playerController.tankModules.apRounds != invApRounds)
        { return true; }
        if (playerController.tankModules.heatRounds != invHeatRounds)
        { return true; }
        if (playerController.tankModules.batteryPacks != invBatteryPacks)
        { return true; }
        if (playerController.tankModules.capacityDoubler != invCapacityDoubler)
        { return true; }
        if (playerController.tankModules.feedDoubler != invFeedDoubler)
        { return true; }
        if (playerController.tankModules.feedSuppressor != invFeedSuppressor)
        { return true; }
        if (playerController.tankModules.autoRepair != invAutoRepair)
        { return true; }
        if (playerController.tankModules.cloak != invCloak)
        { return true; }
        if (playerController.tankModules.shields != invShields)
        { return true; }
        if (playerController.tankModules.shieldsDoubler != invShieldsDoubler)
        { return true; }
        if (playerController.tankModules.stealth != invStealth)
        { return true; }
        if (playerController.tankModules.ionCannon != invIonCannon)
        { return true; }
        if (playerController.tankModules.lancer != invLancer)
        { return true; }
        if (playerController.tankModules.lancerCell != invLancerCell)
        { return true; }
        if (playerController.tankModules.packMultiplier != invPackMultiplier)
        { return true; }
        if (playerController.tankModules.packILaser != invPackILaser)
        { return true; }
        if (playerController.tankModules.packIILaser != invPackIILaser)
        { return true; }
        if (playerController.tankModules.packIVLaser != invPackIVLaser)
        { return true; }
        if (playerController.tankModules.batteryMissiles != invBatteryMissiles)
        { return true; }
        if (playerController.tankModules.deactMissiles != invDeactMissiles)
        { return true; }
        if (playerController.tankModules.flashMissiles != invFlashMissiles)
        { return true; }
        if (playerController.tankModules.missileLaunchers != invMissileLaunchers)
        { return true; }
        if (playerController.tankModules.impulseMissiles != invImpulseMissiles)
        { return true; }
        if (playerController.tankModules.phoenixMissiles != invPhoenixMissiles)
        { return true; }
        if (playerController.tankModules.detnoMines != invDetnoMines)
        { return true; }
        if (playerController.tankModules.proxMines != invProxMines)
        { return true; }
        if (playerController.tankModules.mineSweepers != invMineSweepers)
        { return true; }
        if (playerController.tankModules.airBoosts != invAirBoosts)
        { return true; }
        if (playerController.tankModules.dampener != invDampener)
        { return true; }
        if (playerController.tankModules.decoySmoke != invDecoySmoke)
        { return true; }
        if (playerController.tankModules.dopplerRadar != invDopplerRadar)
        { return true; }
        if (playerController.tankModules.dopplerReceiver != invDopplerReceiver)
        { return true; }
        if (playerController.tankModules.droneController != invDroneController)
        { return true; }
        if (playerController.tankModules.flagHolder != invFlagHolder)
        { return true; }
        if (playerController.tankModules.magnifier != invMagnifier)
        { return true; }
        if (playerController.tankModules.nvEnhancer != invNVEnhancer)
        { return true; }
        if (playerController.tankModules.stationCapture != invStationCapture)
        { return true; }
        if (playerController.tankModules.stationGuns != invStationGuns)
        { return true; }
        if (playerController.tankModules.thrustersPacks != invThrustersPacks)
        { return true; }
        if (playerController.tankModules.turboBoosts != invTurboBoosts)
        { return true; }
        if (playerController.tankModules.turboSteering != invTurboSteering)
        { return true; }
        return false;
    }

    /// <summary>
    /// Copies every module field that _ClientChangedInventory compares. Adding a field to one of
    /// these two methods requires adding it to the other, or detection and cache drift apart.
    /// </summary>
    private void _UpdateInventoryCache()
    {
        invCannon = playerController.tankModules.cannon;
        invApRounds = playerController.tankModules.apRounds;
        invHeatRounds = playerController.tankModules.heatRounds;
        invBatteryPacks = playerController.tankModules.batteryPacks;
        invCapacityDoubler = playerController.tankModules.capacityDoubler;
        invFeedDoubler = playerController.tankModules.feedDoubler;
        invFeedSuppressor = playerController.tankModules.feedSuppressor;
        invAutoRepair = playerController.tankModules.autoRepair;
        invCloak = playerController.tankModules.cloak;
        invShields = playerController.tankModules.shields;
        invShieldsDoubler = playerController.tankModules.shieldsDoubler;
        invStealth = playerController.tankModules.stealth;
        invIonCannon = playerController.tankModules.ionCannon;
        invLancer = playerController.tankModules.lancer;
        invLancerCell = playerController.tankModules.lancerCell;
        invPackMultiplier = playerController.tankModules.packMultiplier;
        invPackILaser = playerController.tankModules.packILaser;
        invPackIILaser = playerController.tankModules.packIILaser;
        invPackIVLaser = playerController.tankModules.packIVLaser;
        invBatteryMissiles = playerController.tankModules.batteryMissiles;
        invDeactMissiles = playerController.tankModules.deactMissiles;
        invFlashMissiles = playerController.tankModules.flashMissiles;
        invMissileLaunchers = playerController.tankModules.missileLaunchers;
        invImpulseMissiles = playerController.tankModules.impulseMissiles;
        invPhoenixMissiles = playerController.tankModules.phoenixMissiles;
        invDetnoMines = playerController.tankModules.detnoMines;
        invProxMines = playerController.tankModules.proxMines;
        invMineSweepers = playerController.tankModules.mineSweepers;
        invAirBoosts = playerController.tankModules.airBoosts;
        invDampener = playerController.tankModules.dampener;
        invDecoySmoke = playerController.tankModules.decoySmoke;
        invDopplerRadar = playerController.tankModules.dopplerRadar;
        invDopplerReceiver = playerController.tankModules.dopplerReceiver;
        invDroneController = playerController.tankModules.droneController;
        invFlagHolder = playerController.tankModules.flagHolder;
        invMagnifier = playerController.tankModules.magnifier;
        invNVEnhancer = playerController.tankModules.nvEnhancer;
        invStationCapture = playerController.tankModules.stationCapture;
        invStationGuns = playerController.tankModules.stationGuns;
        invThrustersPacks = playerController.tankModules.thrustersPacks;
        invTurboBoosts = playerController.tankModules.turboBoosts;
        invTurboSteering = playerController.tankModules.turboSteering;
    }

    /// <summary>
    /// Snapshots the values _ClientChangedState compares, apart from position and the two
    /// rotations, which _SendUpdate_V2 caches itself only when it writes them. Clearing notYetInit
    /// here ends the forced full first packet.
    /// </summary>
    private void _UpdateRemainingActionsCache()
    {
        notYetInit = false;
        cachedThrusters = playerController.usingThrusters;
        // Zoom, stealth, decoy smoke and shields are cached in regular arenas. Cloak, flag holder
        // and tank id are cached only in open arenas, matching where the checks read them.
        if (isRegArena)
        {
            cachedDecoySmokeEnabled = playerController.tankModules.decoySmokeEnabled;
            cachedMagnified = CameraCulling.Singleton.zoomLevelInt;
            cachedStealthEnabled = playerController.tankModules.stealthEnabled;
            cachedShieldsFront = playerController.playerHealth.shields.front;
            cachedShieldsRear = playerController.playerHealth.shields.back;
            if (isOpenArena)
            {
                cachedCloakEnabled = playerController.tankModules.cloakEnabled;
                cachedFlagHolderEnabled = playerController.tankModules.flagHolderEnabled;
                cachedTankId = playerController.tankSelector.currentTankId;
            }
        }
        cachedArmor = playerController.playerHealth.currentArmor;
        cachedHealth = playerController.playerHealth.currentHealth;
        cachedLastWeaponFiredTick = playerController.playerWeapons.lastWeaponFiredServerTick;
        cachedInRecon = playerController.inRecon;
    }

    /// <summary>
    /// Packs the inventory into an unreliable InventoryUpdate message. Flags take one bit each, and
    /// counts are scaled or clamped to fit small bit fields. A reader must take the fields in
    /// exactly this order and with these widths.
    /// </summary>
    private void _SendInventoryUpdate()
    {
        Riptide.Message message = Riptide.Message.Create(MessageSendMode.Unreliable, ClientToServerId.InventoryUpdate);

        message.AddBool(playerController.tankModules.cannon);
        // Sent in units of three, capped at 15 to fit 4 bits. 40 rounds gives 13, while 50 gives
        // 16, which is clamped to 15.
        int tempInventoryValue = playerController.tankModules.apRounds / 3;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 15);
        message.AddBits((ushort)tempInventoryValue, 4);

        // Sent in units of twelve within 6 bits (0 to 63). For example, 100 heat rounds gives 8.
        tempInventoryValue = playerController.tankModules.heatRounds / 12;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 63);
        message.AddBits((ushort)tempInventoryValue, 6);

        tempInventoryValue = playerController.tankModules.batteryPacks;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 15);
        message.AddBits((ushort)tempInventoryValue, 4);

        message.AddBool(playerController.tankModules.capacityDoubler);
        message.AddBool(playerController.tankModules.feedDoubler);
        message.AddBool(playerController.tankModules.feedSuppressor);
        message.AddBool(playerController.tankModules.autoRepair);
        message.AddBool(playerController.tankModules.cloak);
        message.AddBool(playerController.tankModules.shields);
        message.AddBool(playerController.tankModules.shieldsDoubler);
        message.AddBool(playerController.tankModules.stealth);
        message.AddBool(playerController.tankModules.ionCannon);
        message.AddBool(playerController.tankModules.lancer);
        message.AddBool(playerController.tankModules.lancerCell);
        message.AddBool(playerController.tankModules.packMultiplier);
        message.AddBool(playerController.tankModules.packILaser);
        message.AddBool(playerController.tankModules.packIILaser);
        message.AddBool(playerController.tankModules.packIVLaser);
        // Each count is clamped to the largest value its field holds: 3 for 2 bits, 7 for 3 bits
        // and 15 for 4 bits. Larger amounts arrive as that maximum.
        tempInventoryValue = playerController.tankModules.batteryMissiles;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 3);
        message.AddBits((ushort)tempInventoryValue, 2);
        tempInventoryValue = playerController.tankModules.deactMissiles;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 3);
        message.AddBits((ushort)tempInventoryValue, 2);
        tempInventoryValue = playerController.tankModules.flashMissiles;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 7);
        message.AddBits((ushort)tempInventoryValue, 3);
        tempInventoryValue = playerController.tankModules.missileLaunchers;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 7);
        message.AddBits((ushort)tempInventoryValue, 3);
        tempInventoryValue = playerController.tankModules.impulseMissiles;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 7);
        message.AddBits((ushort)tempInventoryValue, 3);
        tempInventoryValue = playerController.tankModules.phoenixMissiles;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 7);
        message.AddBits((ushort)tempInventoryValue, 3);
        tempInventoryValue = playerController.tankModules.detnoMines;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 15);
        message.AddBits((ushort)tempInventoryValue, 4);
        tempInventoryValue = playerController.tankModules.proxMines;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 15);
        message.AddBits((ushort)tempInventoryValue, 4);
        tempInventoryValue = playerController.tankModules.mineSweepers;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 15);
        message.AddBits((ushort)tempInventoryValue, 4);
        message.AddBool(playerController.tankModules.dampener);
        message.AddBool(playerController.tankModules.decoySmoke);
        message.AddBool(playerController.tankModules.dopplerRadar);
        message.AddBool(playerController.tankModules.dopplerReceiver);
        message.AddBool(playerController.tankModules.droneController);
        message.AddBool(playerController.tankModules.flagHolder);
        message.AddBool(playerController.tankModules.magnifier);
        message.AddBool(playerController.tankModules.nvEnhancer);
        message.AddBool(playerController.tankModules.stationCapture);
        tempInventoryValue = playerController.tankModules.stationGuns;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 3);
        message.AddBits((ushort)tempInventoryValue, 2);
        tempInventoryValue = playerController.tankModules.thrustersPacks;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 15);
        message.AddBits((ushort)tempInventoryValue, 4);
        tempInventoryValue = playerController.tankModules.turboBoosts;
        tempInventoryValue = Mathf.Clamp(tempInventoryValue, 0, 15);
        message.AddBits((ushort)tempInventoryValue, 4);

        NetworkManager.Singleton.client.Send(message);
    }

    /// <summary>
    /// Builds one StateChange packet. The header holds the client id (12 bits), the server tick (28
    /// bits), the packet counter (20 bits), the paused flag and three health bits. The rest depends
    /// on recon: a recon packet holds base, height and turret data, while a field packet holds
    /// round-trip time, movement, rotations, firing and arena-specific bits. Each optional field
    /// follows a bool that tells the reader whether it is present.
    /// </summary>
    private void _SendUpdate_V2()
    {
        var message = Riptide.Message.Create(MessageSendMode.Unreliable, ClientToServerId.StateChange);
        message.AddBits(NetworkManager.Singleton.client.Id, 12);
        message.AddBits(NetworkManager.Singleton.ServerTick, 28);
        message.AddBits(packetCounter, 20);
        // Incremented after the write, so the first packet after OnEnable carries 0.
        packetCounter++;
        message.AddBool(updatesPaused);
        // The three health bits are: still alive (health above 0), armor at exactly 0, and health
        // below 20.
        bool dataPacketFlag = playerController.playerHealth.currentHealth > 0;
        message.AddBool(dataPacketFlag);
        dataPacketFlag = playerController.playerHealth.currentArmor == 0;
        message.AddBool(dataPacketFlag);
        dataPacketFlag = playerController.playerHealth.currentHealth < 20;
        message.AddBool(dataPacketFlag);

        // The position comes from the tank, but the rotation starts as the camera's local
        // rotation, which is the turret value the recon branch sends.
        Vector3 tempPosition = playerController.playerTank.transform.position;
        Quaternion tempRotation = playerController.playerAim.cameraTransform.localRotation;
        dataPacketFlag = playerController.inRecon;
        message.AddBool(dataPacketFlag);
        if (dataPacketFlag) // in recon
        {
            // On a recon base, the tank id goes in 2 bits (0 to 3), followed by x and z only when
            // ArenaUI reports the player just entered.
            dataPacketFlag = playerController.onReconBase;
            message.AddBool(dataPacketFlag);
            if (dataPacketFlag)
            {
                message.AddBits(playerController.tankSelector.currentTankId, 2);
                dataPacketFlag = ArenaUI.Singleton.justEntered;
                message.AddBool(dataPacketFlag);
                if (dataPacketFlag)
                {
                    // Coordinates travel as hundredths in a short, so 12.345 becomes 1234 (the
                    // cast truncates), and the range is about ±327.67 units.
                    short tempShort = (short)(tempPosition.x * 100);
                    message.AddShort(tempShort);
                    tempShort = (short)(tempPosition.z * 100);
                    message.AddShort(tempShort);
                    // Only x and z are updated here. The cached y is kept for the height check
                    // that follows.
                    cachedPosition = new Vector3(tempPosition.x, cachedPosition.y, tempPosition.z);
                }
            }
            // The squared height difference is compared with the squared movement threshold.
            dataPacketFlag = Mathf.Pow(tempPosition.y - cachedPosition.y, 2) > squareMovementThreshold;
            // With a 0.5 threshold, a height change of 0.6 gives 0.36 > 0.25, so y is sent and
            // cached.
            message.AddBool(dataPacketFlag);
            if (dataPacketFlag)
            {
                message.AddShort((short)(tempPosition.y * 100));
                cachedPosition = new Vector3(cachedPosition.x, tempPosition.y, cachedPosition.z);
            }
            dataPacketFlag = notYetInit || Mathf.Abs(Quaternion.Angle(tempRotation, cachedTurretRotation)) > angleRotationThreshold;
            message.AddBool(dataPacketFlag);
            if (dataPacketFlag)
            {
                // Each quaternion component in -1..1 is mapped to 0..2000 by ×1000 + 1000, which
                // fits 11 bits (up to 2047). For example, 0.7071 becomes 1707 and -0.5 becomes
                // 500. ClientEnterArena reverses this with /1000 - 1.
                uint tempValue = (uint)(tempRotation.x * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(tempRotation.y * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(tempRotation.z * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(tempRotation.w * 1000 + 1000);
                message.AddBits(tempValue, 11);
                cachedTurretRotation = tempRotation;
            }
            NetworkManager.Singleton.client.Send(message, true);
            // Returning here skips _UpdateRemainingActionsCache, so after a recon packet
            // notYetInit and the action and health caches keep their earlier values.
            return;
        }
        else
        {
            // Smoothed round-trip time from the Riptide connection, written with 12 bits.
            message.AddBits((uint)NetworkManager.Singleton.client.Connection.SmoothRTT, 12);

            // All three axes are sent together when the squared distance from the last sent
            // position exceeds the squared threshold, or when the packet is the first since
            // OnEnable.
            dataPacketFlag = notYetInit || (tempPosition - cachedPosition).sqrMagnitude > squareMovementThreshold;
            message.AddBool(dataPacketFlag);
            if (dataPacketFlag)
            {
                short tempShort = (short)(tempPosition.x * 100);
                message.AddShort(tempShort);
                tempShort = (short)(tempPosition.y * 100);
                message.AddShort(tempShort);
                tempShort = (short)(tempPosition.z * 100);
                message.AddShort(tempShort);
                cachedPosition = tempPosition;
            }

            // tempRotation is reused for the chassis here, and then for the turret before the
            // turret check.
            tempRotation = playerController.playerTank.transform.rotation;
            dataPacketFlag = notYetInit || Mathf.Abs(Quaternion.Angle(tempRotation, cachedRotation)) > angleRotationThreshold;
            message.AddBool(dataPacketFlag);
            if (dataPacketFlag)
            {
                uint tempValue = (uint)(tempRotation.x * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(tempRotation.y * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(tempRotation.z * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(tempRotation.w * 1000 + 1000);
                message.AddBits(tempValue, 11);
                cachedRotation = tempRotation;
            }
            tempRotation = playerController.playerAim.cameraTransform.localRotation;
            dataPacketFlag = notYetInit || Mathf.Abs(Quaternion.Angle(tempRotation, cachedTurretRotation)) > angleRotationThreshold;
            message.AddBool(dataPacketFlag);
            if (dataPacketFlag)
            {
                uint tempValue = (uint)(tempRotation.x * 1000f + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(tempRotation.y * 1000f + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(tempRotation.z * 1000f + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(tempRotation.w * 1000f + 1000);
                message.AddBits(tempValue, 11);
                cachedTurretRotation = tempRotation;
            }
            // Base zone index in 2 bits, followed by the grounded-turning and thruster flags.
            message.AddBits((ushort)Distances.Singleton.arenaBaseZoneInt, 2);
            message.AddBool(playerController.groundedTurning);
            message.AddBool(playerController.usingThrusters);
            dataPacketFlag = playerController.playerMovement.justUsedAirBoost;
            message.AddBool(dataPacketFlag);
            // The air-boost direction (3 bits, 0 to 7) is present only when the boost flag is
            // true.
            if (dataPacketFlag)
            {
                message.AddBits((uint)playerController.playerMovement.lastAirBoostDirecton, 3);
            }
            // Phoenix arenas test arialTimer against 240, and other arenas test arialTimerAirShots
            // against 120. Only the resulting bool is sent.
            dataPacketFlag = (isPhoenixArena ? playerController.arialTimer / 240 : playerController.arialTimerAirShots / 120) != 0;
            message.AddBool(dataPacketFlag);
            // Only the low 16 bits of the last fire tick fit in the ushort.
            message.AddUShort((ushort)playerController.playerWeapons.lastWeaponFiredServerTick);
            // Fire data is attached while the tick distance is under weaponSendIncrement. With a
            // window of 9 ticks, a shot at tick 1000 is included up to ServerTick 1008 and dropped
            // at 1009. Position uses hundredths in shorts, while rotation and the forward vector
            // use the 11-bit component encoding.
            if (NetworkManager.Singleton.ServerTick - playerController.playerWeapons.lastWeaponFiredServerTick < weaponSendIncrement)
            {
                dataPacketFlag = true;
                message.AddBool(dataPacketFlag);
                short tempShort = (short)(playerController.playerWeapons.lastWeaponFiredPos.x * 100);
                message.AddShort(tempShort);
                tempShort = (short)(playerController.playerWeapons.lastWeaponFiredPos.y * 100);
                message.AddShort(tempShort);
                tempShort = (short)(playerController.playerWeapons.lastWeaponFiredPos.z * 100);
                message.AddShort(tempShort);
                uint tempValue = (uint)(playerController.playerWeapons.lastWeaponFiredRot.x * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(playerController.playerWeapons.lastWeaponFiredRot.y * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(playerController.playerWeapons.lastWeaponFiredRot.z * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(playerController.playerWeapons.lastWeaponFiredRot.w * 1000 + 1000);
                message.AddBits(tempValue, 11);
                // The forward direction has three components, with no w. A unit vector's
                // components stay inside the same -1..1 range the encoding expects.
                tempValue = (uint)(playerController.playerWeapons.lastWeaponFiredForward.x * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(playerController.playerWeapons.lastWeaponFiredForward.y * 1000 + 1000);
                message.AddBits(tempValue, 11);
                tempValue = (uint)(playerController.playerWeapons.lastWeaponFiredForward.z * 1000 + 1000);
                message.AddBits(tempValue, 11);
            }
            else
            {
                dataPacketFlag = false;
                message.AddBool(dataPacketFlag);
            }
            // Arena-specific bits: impulse arenas send whether weapon id 10 was last fired, and
            // phoenix arenas send whether armor is above 11.
            if (isImpulseArena)
            {
                message.AddBool(playerController.playerWeapons.lastWeaponIdFired == 10);
            }
            if (isPhoenixArena)
            {
                message.AddBool((playerController.playerHealth.currentArmor > 11));
            }
            if (isRegArena)
            {
                // Weapon id in 5 bits (0 to 31). Shields are cast to ushort, dropping the
                // fraction, and written in 8 bits (0 to 255).
                message.AddBits(playerController.playerWeapons.lastWeaponIdFired, 5);
                message.AddBits((ushort)playerController.playerHealth.shields.front, 8);
                message.AddBits((ushort)playerController.playerHealth.shields.back, 8);
                message.AddBool(playerController.tankModules.decoySmokeEnabled);
                message.AddBool(playerController.tankModules.shieldsDoubler);
                message.AddBool(playerController.tankModules.stealthEnabled);
                // Zoom is written in 8 bits only when it differs from cachedZoomLevelInt. The
                // cache is updated only here.
                dataPacketFlag = CameraCulling.Singleton.zoomLevelInt != cachedZoomLevelInt;
                message.AddBool(dataPacketFlag);
                if (dataPacketFlag)
                {
                    message.AddBits(CameraCulling.Singleton.zoomLevelInt, 8);
                    cachedZoomLevelInt = CameraCulling.Singleton.zoomLevelInt;
                }
                if (isOpenArena)
                {
                    message.AddBool(playerController.tankModules.cloakEnabled);
                    message.AddBool(playerController.tankModules.dopplerRadarEnabled);
                    message.AddBool(playerController.tankModules.flagHolderEnabled);
                    // The movement flag is true when tank velocity exceeds 1.5.
                    message.AddBool(playerController.playerMovement.tankVelocity > 1.5f);
                }
            }

            // Advances the write position by 16 bits without writing a value.
            message.ReserveBits(16);
            NetworkManager.Singleton.client.Send(message, true);
        }

        // Only non-recon packets reach this point.
        _UpdateRemainingActionsCache();
    }

    /// <summary>
    /// Called once per FixedUpdate while connected and in game. State is checked every
    /// sendIncrement calls, and inventory every clientTickRate calls. Unchanged slots still send
    /// until updatesPaused sets. From a reset, unchanged slots 1 to 4 send with the flag false,
    /// slot 5 sends with it true, and later unchanged slots send nothing until a change appears.
    /// With sendIncrement 3, a health-only change (result 5) sends only at sendCounter 0, 15, 30
    /// and so on.
    /// </summary>
    public void PacketHandlerV2()
    {
        if (sendCounter % sendIncrement == 0)
        {
            // Both checks are skipped while playerHealth.shields is null.
            if (playerController.playerHealth.shields != null)
            {
                var clientChanged = _ClientChangedState();
                if (clientChanged > 0)
                {
                    // A change at a slot that does not divide by the result still resets the pause
                    // counter but sends nothing. updatesPaused is cleared only when a packet
                    // actually goes out.
                    if (sendCounter % clientChanged == 0)
                    {
                        updatesPaused = false;
                        _SendUpdate_V2();
                    }
                    updatesPausedCounter = 0;
                }
                else if (!updatesPaused)
                {
                    updatesPausedCounter++;
                    updatesPaused = updatesPausedCounter > 4;
                    _SendUpdate_V2();
                }
            }
        }
        // Inventory is checked at sendCounter 0 and then once every clientTickRate calls. Nothing
        // is sent while the values match their inv* copies.
        if (sendCounter % NetworkManager.Singleton.clientTickRate == 0)
        {
            if (playerController.playerHealth.shields != null)
            {
                if (_ClientChangedInventory())
                {
                    _SendInventoryUpdate();
                }
            }
        }
        sendCounter++;
    }

    /// <summary>
    /// Sending requires both a live client connection and the player's config marking them as in
    /// game.
    /// </summary>
    private bool _ValidSendMode()
    {
        return NetworkManager.Singleton.client.IsConnected && playerController.config.info.isInGame;
    }

    private void FixedUpdate()
    {
        if (_ValidSendMode())
        {
            PacketHandlerV2();
        }
    }

    /// <summary>
    /// Handles the server's reply to an arena join. It reads the location, colour, optional byte
    /// alignment and a join result. On success it enters the arena and reads the players already
    /// there. In regular arenas it then reads base colours, and in open arenas gun states, captured
    /// drones, flag positions and carriers, the golden flag and moved feeds. Any change to a read's
    /// width or position has to match the server's write order.
    /// </summary>
    [MessageHandler((ushort)ServerToClientId.enterArena)]
    private static void ClientEnterArena(Riptide.Message message)
    {
        // Returns without reading anything when the local config location is 0.
        if (NetworkManager.Singleton.playerController.config.info.location == 0)
        {
            return;
        }
        message.GetBits(8, out ushort location);
        message.GetBits(2, out ushort colorId);
        // Colour ids travel zero-based and are shifted up to start at 1.
        colorId++;
        if (message.GetBool())
        {
            // Moves the read position to the next byte boundary. For example, after 11 bits read,
            // 11 % 8 = 3, so 5 bits are skipped to reach 16. When already aligned, a full 8 bits
            // are skipped.
            message.SkipBits(8 - message.ReadBits % 8);
        }
        // A result code: 0 means the team is full, 2 means the rank is
        // too high, 3 means the rank is too low, and 1 means success.
        message.GetBits(2, out ushort joinResult);
        if (joinResult == 0)
        {
            ArenasChatManager.Singleton.SendMessageToChat($"Join error: This team color is full. Please wait or try a different team color.", Message.MessageType.info);
            return;
        }
        if (joinResult == 2)
        {
            ArenasChatManager.Singleton.SendMessageToChat($"Join error: Your rank for this game mode is too high. Only PrivateFC and lower may enter this arena.", Message.MessageType.info);
            return;
        }
        if (joinResult == 3)
        {
            ArenasChatManager.Singleton.SendMessageToChat($"Join error: Your rank for this game mode is too low. Only Master Sergeant and higher may enter this arena.", Message.MessageType.info);
            return;
        }
        if (joinResult == 1)
        {
            NetworkManager.Singleton.playerController.playerSounds.enterArena.Play();
            // Drones per base for the new arena. The captured-drone loop below needs it to split a
            // drone index into base and slot.
            int numberOfDronesPerBase = ArenaPool.Singleton.arenaData[location].numDronesPerBase;
            var playerPool = NetworkManager.Singleton.playerPool;
            // The local player's per-colour id (5 bits) and arena id (7 bits).
            message.GetBits(5, out ushort arenaColorPlayerId);
            message.GetBits(7, out ushort arenaPlayerId);
            playerPool.localPlayerManager.EnterArena(location, colorId, arenaColorPlayerId, arenaPlayerId, true);
            ArenaPool.Singleton.SetArena(location);
            UIController.Singleton.ArenaUIToggler(true, location, false);
            // These flags come from the new location, not from the OnEnable fields of this
            // component.
            bool IsOpenArena = ArenaPool.Singleton.IsOpenArena(location);
            bool isMWArena = ArenaPool.Singleton.IsMissileWarsArena(location);
            // Up to 127 other players, each a record of id (12 bits), arena id (7 bits), colour (2
            // bits, shifted by one), and a tank (3 bits) in open arenas only.
            message.GetBits(7, out ushort playersInArena);
            for (int i = 0; i < playersInArena; i++)
            {
                message.GetBits(12, out ushort id);
                message.GetBits(7, out ushort otherArenaPlayerId);
                message.GetBits(2, out ushort otherColorId);
                otherColorId++;
                ushort tank = 0;
                if (IsOpenArena)
                {
                    message.GetBits(3, out tank);
                }
                // In missile-wars arenas the tank is set to 1 after any read, so that value takes
                // effect.
                if (isMWArena)
                {
                    tank = 1;
                }
                // Constructor arguments are evaluated left to right, so the shorts are read as x,
                // y, z. A short of 1234 decodes to 12.34.
                Vector3 position = new(message.GetShort() / 100f, message.GetShort() / 100f, message.GetShort() / 100f);
                Quaternion chassisRotation = Quaternion.identity;
                // Decoding reverses the 11-bit encoding: 1707 / 1000 - 1 gives 0.707.
                message.GetBits(11, out uint tempRot);
                chassisRotation.x = tempRot / 1000f - 1;
                message.GetBits(11, out tempRot);
                chassisRotation.y = tempRot / 1000f - 1;
                message.GetBits(11, out tempRot);
                chassisRotation.z = tempRot / 1000f - 1;
                message.GetBits(11, out tempRot);
                chassisRotation.w = tempRot / 1000f - 1;
                Quaternion turretRotation = Quaternion.identity;
                message.GetBits(11, out tempRot);
                turretRotation.x = tempRot / 1000f - 1;
                message.GetBits(11, out tempRot);
                turretRotation.y = tempRot / 1000f - 1;
                message.GetBits(11, out tempRot);
                turretRotation.z = tempRot / 1000f - 1;
                message.GetBits(11, out tempRot);
                turretRotation.w = tempRot / 1000f - 1;
                // Two shield bytes and two health bools per player, followed by the bounty and
                // last fire tick.
                byte[] shields = new byte[2];
                shields[0] = message.GetByte();
                shields[1] = message.GetByte();
                bool[] health = new bool[2];
                health[0] = message.GetBool();
                health[1] = message.GetBool();
                message.GetBits(16, out uint bounty);
                // Bounties are sent in tens. For example, 1234 on the wire means 12340.
                bounty *= 10;
                ushort lastWeaponFiredTick = message.GetUShort();
                // GetBools(6) and GetByte are evaluated as arguments in order, after lastWeaponFiredTick, so
                // they must stay last in this list.
                playerPool.AddExistingPlayerToArena(location, id, otherArenaPlayerId, otherColorId, tank, position, chassisRotation, turretRotation, shields, health, bounty, lastWeaponFiredTick, message.GetBools(6), message.GetByte());
            }
            // Stored after the player list has been read.
            ArenaPool.Singleton.enteredTick = NetworkManager.Singleton.ServerTick;
            bool isRegularArena = IsOpenArena || ArenaPool.Singleton.IsLaserWarsArena(location);
            if (isRegularArena)
            {
                string name = ArenaPool.Singleton.arenaData[location].name;
                // Base colours are applied to recon stations by child index, so the 6-bit count
                // must not exceed the number of station children. Colours here are 3 bits and are
                // not shifted by one.
                var reconStations = ArenaPool.Singleton.ArenaReconStations();
                message.GetBits(6, out ushort numberBasesToSetup);
                for (int i = 0; i < numberBasesToSetup; i++)
                {
                    message.GetBits(3, out ushort color);
                    Transform reconStation = reconStations.GetChild(i);
                    reconStation.GetComponent<BaseConController>().SetColor(color);
                    reconStation.GetComponentInChildren<ReconGun>().SetColor(color);
                }
                if (IsOpenArena)
                {
                    // numberBasesToSetup is reused with a 7-bit count for gun-active flags, which
                    // are again applied by child index.
                    message.GetBits(7, out numberBasesToSetup);
                    for (int i = 0; i < numberBasesToSetup; i++)
                    {
                        bool active = message.GetBool();
                        reconStations.GetChild(i).GetComponent<BaseConController>().ToggleGunActive(active);
                    }
                    message.GetBits(6, out ushort numberDronesCaptured);
                    if (numberDronesCaptured > 0)
                    {
                        for (int i = 0; i < numberDronesCaptured; i++)
                        {
                            message.GetBits(7, out ushort v);
                            message.GetBits(7, out ushort k);
                            // A drone index packs base and slot. With 4 drones per base, k = 9
                            // gives base 9 / 4 + 1 = 3 and slot 9 % 4 = 1. numberOfDronesPerBase
                            // must be non-zero.
                            int v_base = k / numberOfDronesPerBase;
                            v_base += 1;
                            int droneId = k % numberOfDronesPerBase;
                            NetworkManager.Singleton.dronePool.Capture(v_base, droneId, v, true);
                        }
                    }
                    // Four coloured flags follow in the fixed order red, green, blue, grey, each
                    // as a Vector3 and then a carrier bool with a 12-bit carrier id. A non-zero
                    // vector is a world position. A zero vector places the flag at (0, 0.1, 0)
                    // relative to its parent. GameObject.Find must locate each path, or .transform
                    // fails.
                    string path = $"/ArenaPool/{name}/Bases";
                    Transform flag = GameObject.Find(path + "/Red/Flag").transform;
                    Vector3 flagPos = message.GetVector3();
                    if (flagPos != Vector3.zero)
                    {
                        flag.position = flagPos + new Vector3(0, 0.1f, 0);
                    }
                    else
                    {
                        flag.localPosition = flagPos + new Vector3(0, 0.1f, 0);
                    }
                    if (message.GetBool())
                    {
                        message.GetBits(12, out ushort v);
                        flag.GetComponent<FlagManager>().AttachFlagToPlayer(v);
                    }
                    flag = GameObject.Find(path + "/Green/Flag").transform;
                    flagPos = message.GetVector3();
                    if (flagPos != Vector3.zero)
                    {
                        flag.position = flagPos + new Vector3(0, 0.1f, 0);
                    }
                    else
                    {
                        flag.localPosition = flagPos + new Vector3(0, 0.1f, 0);
                    }
                    if (message.GetBool())
                    {
                        message.GetBits(12, out ushort v);
                        flag.GetComponent<FlagManager>().AttachFlagToPlayer(v);
                    }
                    flag = GameObject.Find(path + "/Blue/Flag").transform;
                    flagPos = message.GetVector3();
                    if (flagPos != Vector3.zero)
                    {
                        flag.position = flagPos + new Vector3(0, 0.1f, 0);
                    }
                    else
                    {
                        flag.localPosition = flagPos + new Vector3(0, 0.1f, 0);
                    }
                    if (message.GetBool())
                    {
                        message.GetBits(12, out ushort v);
                        flag.GetComponent<FlagManager>().AttachFlagToPlayer(v);
                    }
                    flag = GameObject.Find(path + "/Grey/Flag").transform;
                    flagPos = message.GetVector3();
                    if (flagPos != Vector3.zero)
                    {
                        flag.position = flagPos + new Vector3(0, 0.1f, 0);
                    }
                    else
                    {
                        flag.localPosition = flagPos + new Vector3(0, 0.1f, 0);
                    }
                    if (message.GetBool())
                    {
                        message.GetBits(12, out ushort v);
                        flag.GetComponent<FlagManager>().AttachFlagToPlayer(v);
                    }
                    // The golden flag state is stored per location. Its position, chat alert,
                    // sound and optional carrier follow only when it is on. When it is off, the
                    // message holds no golden flag data.
                    GameObject flagBase = GameObject.Find(path + "/Gold");
                    bool flagOn = message.GetBool();
                    flagBase.GetComponent<BaseFeedController>().ToggleObjects(flagOn);
                    ArenaPool.Singleton.goldenFlagIsOn[location] = flagOn;
                    if (flagOn)
                    {
                        flag = GameObject.Find(path + "/Gold/Flag").transform;
                        flagPos = message.GetVector3();
                        if (flagPos != Vector3.zero)
                        {
                            flag.position = flagPos + new Vector3(0, 0.1f, 0);
                        }
                        else
                        {
                            flag.localPosition = flagPos + new Vector3(0, 0.1f, 0);
                        }
                        ChatManager.Singleton.SendMessageToChat("A golden flag event is running!", Message.MessageType.bountyAlert);
                        ArenaPool.Singleton.goldenFlagAlertSound.Play();
                        if (message.GetBool())
                        {
                            message.GetBits(12, out ushort v);
                            flag.GetComponent<FlagManager>().AttachFlagToPlayer(v);
                        }
                    }
                    // Each moved feed has a base (2 bits, shifted by one), a spot (4 bits, 0 to
                    // 15) and two hundredth-unit shorts forming a Vector2.
                    message.GetBits(7, out ushort numberFeedsToMove);
                    if (numberFeedsToMove > 0)
                    {
                        for (int i = 0; i < numberFeedsToMove; i++)
                        {
                            message.GetBits(2, out ushort basePos);
                            basePos++;
                            message.GetBits(4, out ushort newFeedSpot);
                            float x = message.GetShort() / 100f;
                            float y = message.GetShort() / 100f;
                            Vector2 newPos = new(x, y);
                            NetworkManager.Singleton.dronePool.SetLocation(basePos, newFeedSpot, newPos);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the killer id (12 bits) and a 7-bit drone index, and splits the index into base number
    /// and slot as ClientEnterArena does. For example, with 4 per base, 6 gives base 2 and slot 2.
    /// The local player scores only when they are the killer and their colour id differs from the
    /// base number. The drone is respawned in every case.
    /// </summary>
    [MessageHandler((ushort)ServerToClientId.droneKill)]
    private static void DroneKill(Riptide.Message message)
    {
        var localPlayer = NetworkManager.Singleton.playerPool.localPlayerManager;
        ushort localId = localPlayer.info.clientId;
        ushort localColor = localPlayer.color.colorId;
        message.GetBits(12, out ushort id);
        message.GetBits(7, out ushort enemyDroneInfo);
        int location = localPlayer.info.location;
        int numberDronesPerBase = ArenaPool.Singleton.arenaData[location].numDronesPerBase;
        int enemyRef = (enemyDroneInfo / numberDronesPerBase) + 1;
        if (id == localId && localColor != enemyRef)
        {
            NetworkManager.Singleton.playerPool.AddScoreToClient(GameParams.scoreDroneKill, "Enemy drone destroyed.", false);
        }
        int dronePos = enemyDroneInfo % numberDronesPerBase;
        NetworkManager.Singleton.dronePool.Respawn(enemyRef, dronePos); // Ref is the base and then the pos within the base
    }

    /// <summary>
    /// Reads the killer id and a 7-bit station index, then marks the station destroyed before
    /// reading its colour. The local player scores only when they are the killer and the station's
    /// colour differs from theirs.
    /// </summary>
    [MessageHandler((ushort)ServerToClientId.reconGunKill)]
    private static void ReconGunKill(Riptide.Message message)
    {
        var localPlayer = NetworkManager.Singleton.playerPool.localPlayerManager;
        ushort localId = localPlayer.info.clientId;
        ushort localColor = localPlayer.color.colorId;
        message.GetBits(12, out ushort id);
        message.GetBits(7, out ushort reconId);
        Transform stations = ArenaPool.Singleton.ArenaReconStations();
        BaseConController reconStation = stations.GetChild(reconId).GetComponentInChildren<BaseConController>();
        reconStation.Destroyed();
        int reconColor = reconStation.colorId;
        if (id == localId && localColor != reconColor)
        {
            NetworkManager.Singleton.playerPool.AddScoreToClient(GameParams.scoreReconGunKill, "Enemy reload station gun destroyed.", false);
        }
    }

    /// <summary>
    /// Reads the drone id (4 bits), station index (6 bits), new colour (2 bits, shifted by one) and
    /// capturer id (12 bits). It finishes the drone capture and recolours the station and its gun.
    /// The original colour is read before SetColor because it decides the score.
    /// </summary>
    [MessageHandler((ushort)ServerToClientId.reconIDChangeColor)]
    private static void ReconIdChangeColor(Riptide.Message message)
    {
        var localPlayer = NetworkManager.Singleton.playerPool.localPlayerManager;
        ushort localId = localPlayer.info.clientId;
        ushort localColor = localPlayer.color.colorId;
        message.GetBits(4, out ushort droneId);
        message.GetBits(6, out ushort basePos);
        message.GetBits(2, out ushort newColor);
        newColor++;
        message.GetBits(12, out ushort captureId);
        NetworkManager.Singleton.dronePool.FinishCapture(newColor, droneId);
        Transform reconStation = ArenaPool.Singleton.ArenaReconStations().GetChild(basePos);
        BaseConController reconStationControl = reconStation.GetComponent<BaseConController>();
        int originalColor = reconStationControl.colorId;
        reconStationControl.SetColor(newColor);
        reconStationControl.lastCapturedTick = NetworkManager.Singleton.ServerTick;
        reconStation.GetComponentInChildren<ReconGun>().SetColor(newColor);
        reconStationControl.ToggleGunActive(true);
        uint scoreGain = GameParams.scoreReconCapture;
        uint scoreTeam = GameParams.scoreReconCaptureTeam;
        // Taking a station that already had a colour (above 0) doubles both awards. For example, a
        // base of 100 becomes 200.
        if (originalColor > 0)
        {
            scoreGain *= 2;
            scoreTeam *= 2;
        }
        bool sameColor = localPlayer.color.colorId == newColor;
        // A capturer on the new colour receives both the individual and the team award. Other
        // local players of that colour receive only the team award.
        if (localPlayer.info.clientId == captureId && sameColor)
        {
            NetworkManager.Singleton.playerPool.AddScoreToClient(scoreGain, "Reload station capture successful.", false);
        }
        if (sameColor)
        {
            NetworkManager.Singleton.playerPool.AddScoreToClient(scoreTeam, "Team reload station capture successful.", false);
        }
        localPlayer.stats.updated = true;
    }

    /// <summary>
    /// Reads no payload. The location is read after LeaveArena, so it is whatever that call leaves
    /// in info.location. The player is then marked AFK, the arena UI is closed and colour counts
    /// are recounted.
    /// </summary>
    [MessageHandler((ushort)ServerToClientId.AFKLeaveArena)]
    private static void AFKLeaveArena(Riptide.Message message)
    {
        NetworkManager.Singleton.playerPool.localPlayerManager.LeaveArena();
        int location = NetworkManager.Singleton.playerPool.localPlayerManager.info.location;
        NetworkManager.Singleton.playerPool.localPlayerManager.info.afk = true;
        NetworkManager.Singleton.ArenaUIToggle(false, location, true);
        ArenaPool.Singleton.UpdatePlayersColorCounts();
    }

    [MessageHandler((ushort)ServerToClientId.resetFlag)]
    private static void ResetFlag(Riptide.Message message)
    {
        // The colour id and winner data are read only when the local player is in the flag's
        // location. Otherwise the rest of the message is left unread.
        int location = message.GetUShort();
        if (NetworkManager.Singleton.playerPool.localPlayerManager.info.location == location)
        {
            int colorId = message.GetUShort();
            var bases = ArenaPool.Singleton.ArenaBases(0);
            // Colour ids 1 to 4 map to base children 0 to 3, so colour 3 resets child 2. Id 5 is
            // the golden flag at child 4, reset only when a FlagManager is found there.
            switch (colorId)
            {
                case 1:
                    bases.GetChild(0).GetComponentInChildren<FlagManager>().Reset();
                    break;
                case 2:
                    bases.GetChild(1).GetComponentInChildren<FlagManager>().Reset();
                    break;
                case 3:
                    bases.GetChild(2).GetComponentInChildren<FlagManager>().Reset();
                    break;
                case 4:
                    bases.GetChild(3).GetComponentInChildren<FlagManager>().Reset();
                    break;
                case 5:  // Golden Flag
                    FlagManager goldenFlag = bases.GetChild(4).GetComponentInChildren<FlagManager>();
                    if (goldenFlag != null)
                    {
                        goldenFlag.Reset();
                    }
                    break;
            }
            if (message.GetBool())
            {
                int winnerId = message.GetUShort();
                // The name of a winner whose id is the local client comes from the local config.
                // Otherwise it comes from the player pool entry for that id.
                string name = winnerId == NetworkManager.Singleton.client.Id ? NetworkManager.Singleton.playerController.config.info.name : NetworkManager.Singleton.playerPool.players[winnerId].info.name;
                ChatManager.Singleton.SendMessageToChat($"{name} has captured {ColorConversion.colorIdToString(colorId)} Flag", Message.MessageType.info);
                if (colorId == 5) // Golden Flag
                {
                    ArenaPool.Singleton.goldenFlagIsOn[location] = false;
                    bases.GetChild(4).GetComponent<BaseFeedController>().ToggleObjects(false);
                }
            }
        }
    }

    /// <summary>
    /// Reads a 3-bit login result. Value 1 carries a cached user name: it initialises the local
    /// player and sends a reliable ClientLogin with that name. Values 2 to 4 set an error text on
    /// the intro screen. Other values are ignored.
    /// </summary>
    [MessageHandler((ushort)ServerToClientId.connected)]
    private static void ClientConnect(Riptide.Message message)
    {
        message.GetBits(3, out ushort loginAndClearLocalStorage);
        switch (loginAndClearLocalStorage)
        {
            case 1:
                string cacheUserName = message.GetString();
                NetworkManager.Singleton.playerPool.localPlayerManager.InitNewPlayer(cacheUserName, NetworkManager.Singleton.client.Id, 0, 1, false, false, 0, 0, false);
                Riptide.Message clientNameMessage = Riptide.Message.Create(MessageSendMode.Reliable, ClientToServerId.ClientLogin);
                clientNameMessage.AddString(cacheUserName);

                NetworkManager.Singleton.client.Send(clientNameMessage);
                break;
            case 2: // current Build != Server Build
                IntroUIController.Singleton.returnMsg.text = "Your build version outdated. Please download the latest to login.";
                break;
            case 3: // Invalid username or password
                IntroUIController.Singleton.returnMsg.text = "Invalid username or password. Please try again.";
                break;
            case 4: // Client already logged in
                IntroUIController.Singleton.returnMsg.text = "Username already logged in. Server will auto-kick shortly if stuck.";
                break;
            case 20:
                IntroUIController.Singleton.returnMsg.text = "Error 20. Please contact the developer or admin (Discord preferred).";
                break;
        }
    }

    /// <summary>
    /// Reads a string, an optional byte alignment, and the current event (4-bit id; when non-zero,
    /// a 7-bit location and up to 7 float parameters). It then reads the full client list and
    /// switches the UI from the intro form to the lobby.
    /// </summary>
    [MessageHandler((ushort)ServerToClientId.loggedIn)]
    private static void ClientLogin(Riptide.Message message)
    {
        string Test = message.GetString();
        if (message.GetBool())
        {
            message.SkipBits(8 - message.ReadBits % 8);
        }
        message.GetBits(4, out uint evId);
        EventsController.Singleton.currentEventId = (int)evId;
        if (evId > 0)
        {
            message.GetBits(7, out uint evLoc);
            EventsController.Singleton.currentEventLocation = (int)evLoc;
            message.GetBits(3, out uint evNumParams);
            // Cleared before refilling so parameters from an earlier login do not accumulate.
            // SetEvent runs only after all parameters are added.
            EventsController.Singleton.currentEventParams.Clear();
            for (int i = 0; i < evNumParams; i++)
            {
                EventsController.Singleton.currentEventParams.Add(message.GetFloat());
            }
            EventsController.Singleton.SetEvent();
        }
        NetworkManager.Singleton.playersOnline = 1;

        NetworkManager.Singleton.playerLoggedIn = true;
        // Up to 4095 clients, each a fixed record. The arena id (7 bits) is present only when
        // isInGame is true.
        message.GetBits(12, out ushort totalClients);
        for (ushort i = 0; i < totalClients; i++)
        {
            message.GetBits(12, out ushort id);
            message.GetBits(14, out ushort serverPId);
            string userName = message.GetString();
            bool isInGame = message.GetBool();
            ushort arenaPlayerId = 0;
            if (isInGame)
            {
                message.GetBits(7, out arenaPlayerId);
            }
            bool isAFK = message.GetBool();
            message.GetBits(8, out ushort location);
            // The colour id uses 4 bits here and is not shifted by one, unlike the 2-bit colour
            // ids in the arena messages.
            message.GetBits(4, out ushort colorId);
            message.GetBits(3, out ushort tankId);
            short rankingIdLobby = message.GetShort();
            // Three 5-bit ranks and four emblems, each 0 to 31, passed in this order to AssignPlayerRankings.
            message.GetBits(5, out byte rankingIdRegular);
            message.GetBits(5, out byte rankingIdForce);
            message.GetBits(5, out byte rankingIdPhoenix);
            message.GetBits(5, out byte emblemIdLobby);
            message.GetBits(5, out byte emblemIdRegular);
            message.GetBits(5, out byte emblemIdForce);
            message.GetBits(5, out byte emblemIdPhoenix);
            bool hasTeam = message.GetBool();
            ushort teamId = 0;
            string teamName = null;
            ushort teamRanking = 0;
            bool tagPresent = false;
            string tag = null;
            bool tagMandatory = false;
            bool tagOn = false;
            // The team fields are present only when hasTeam is true, and the tag fields only
            // when tagPresent is true. Otherwise the defaults above are passed on.
            if (hasTeam)
            {
                teamName = message.GetString();
                teamId = message.GetUShort();
                message.GetBits(2, out teamRanking);
                tagPresent = message.GetBool();
                if (tagPresent)
                {
                    tag = message.GetString();
                    tagMandatory = message.GetBool();
                    tagOn = message.GetBool();
                }
            }
            // The next two calls look the player up by id, so AddPlayerToPool is called first.
            PlayerPool.Singleton.AddPlayerToPool(id, serverPId, userName, location, isInGame, isAFK, colorId, tankId, arenaPlayerId);
            PlayerPool.Singleton.AssignPlayerRankings(id, rankingIdLobby, rankingIdRegular, rankingIdForce, rankingIdPhoenix, emblemIdLobby, emblemIdRegular, emblemIdForce, emblemIdPhoenix);
            PlayerPool.Singleton.players[id].SetNewTeam(teamId, teamName, teamRanking, tagPresent, tag, tagMandatory, tagOn);
        }
        // Colour counts are recomputed once, after every listed player has been added.
        ArenaPool.Singleton.UpdatePlayersColorCounts();

        IntroUIController.Singleton.ResetFormInputs();
        UIController.Singleton.lobbyScreens.SetActive(true);
        UIController.Singleton.lobbyScreen.SetActive(true);
        IntroUIController.Singleton.connectButtonGroup.SetActive(false);
        IntroUIController.Singleton.gameObject.SetActive(false);
    }

    [MessageHandler((ushort)ServerToClientId.FlagEnemyWasCaptured)]
    private static void FlagEnemyWasCaptured(Riptide.Message message)
    {
        // Reads the kills (5 bits) and a bounty sent in tens. Kills and the full bounty count
        // toward score only outside practice arenas. The bounty stat always gains half: a wire
        // value of 123 gives 1230, and 615 is added.
        message.GetBits(5, out ushort kills);
        uint bounty = message.GetUShort() * 10u;
        var localPlayer = NetworkManager.Singleton.playerPool.localPlayerManager;
        if (!ArenaPool.Singleton.isPracticeWarsArena)
        {
            localPlayer.stats.kills += kills;
            localPlayer.stats.score += bounty;
        }
        localPlayer.stats.bounty += bounty / 2;
        localPlayer.stats.updated = true;
        NetworkManager.Singleton.playerPool.FlagCaptureBounsMsg(bounty);
    }

    /// <summary>
    /// Counts a death outside practice arenas, resets the bounty, sends an Exploded client event
    /// carrying 10001, and then forces a respawn.
    /// </summary>
    [MessageHandler((ushort)ServerToClientId.FlagFriendlyWasCaptured)]
    private static void FlagFriendlyWasCaptured(Riptide.Message message)
    {
        var localPlayer = NetworkManager.Singleton.playerPool.localPlayerManager;
        if (!ArenaPool.Singleton.isPracticeWarsArena)
        {
            localPlayer.stats.deaths++;
        }
        localPlayer.ResetBounty();
        Riptide.Message explodedMessage = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.Exploded, true);
        explodedMessage.AddUShort(10001);
        NetworkManager.Singleton.client.Send(explodedMessage);
        NetworkManager.Singleton.playerController.playerHealth.ForceRespawn();
    }
}
