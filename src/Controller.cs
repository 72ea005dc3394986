/*
 * Drives the local player's tank. It picks the active tank child, places it at a colour-based
 * spawn point, and runs per-physics-step timers plus friction, drag and wall-bounce tuning. It
 * also manages recon, a state in which the body is frozen and movement, aim and weapons are off.
 * OnEnable resets state, initialises the tank and then enters recon, so every enable starts in
 * recon. FixedUpdate and Update call ExitRecon on input, on number-key loadout swaps, or when
 * module counts drift from their caches; ExitRecon re-initialises modules and re-enables control.
 * The onRecon, onReconColorId and upsideDown setters notify UI singletons only when the value
 * actually changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Controller : MonoBehaviour
{
    [Header("Player Configs")]
    public PlayerManager config;
    public ModulesController tankModules;
    public TankSelector tankSelector;

    [Header("Tank Configs")]
    public TankProps tankProps;
    public AudioSource tankSound;
    public PhysicsMaterial wallPhysics;

    [Header("Player Game Object")]
    public GameObject playerTank;
    public Vector3 spawnPoint;
    public Vector3 spawnRotation;

    [Header("Player Scripts")]
    public DronesController playerDrones;
    public HealthController playerHealth;
    public MovementController playerMovement;
    public PowerController playerPower;
    public SoundsController playerSounds;
    public TurretController playerAim;
    public WeaponsController playerWeapons;
    public MinesController playerMines;

    [Header("Other")]
    public AudioSource reloadSound;

    [Header("Player Variables")]
    public uint arialTimer;
    /// <summary>
    /// Increments on airborne steps only while arialTimerAirShotsOn is set, and is zeroed on every
    /// grounded step.
    /// </summary>
    public uint arialTimerAirShots;
    public bool arialTimerAirShotsOn;
    public int bounces;
    /// <summary>
    /// While positive, FixedUpdate caps it at 5 seconds, counts it down, keeps the tank stopped
    /// with all modules disabled, and returns before any later checks.
    /// </summary>
    public float deactTimer;
    public bool fallingDamageImmunity;
    public float flashTimer;
    public int holdingFlagColorId;
    public bool grounded;
    public bool groundedTurning;
    /// <summary>
    /// Counts consecutive grounded FixedUpdate steps and is 0 in the air; several recoveries need
    /// it above 10, and hot-swapping needs it above 120.
    /// </summary>
    public uint groundedTimer;
    public uint groundedTurningTimer;
    public Vector3 groundNormal;
    public Vector3 groundNormalCached;
    public bool justEnteredCached;
    public bool inRecon;
    [SerializeField] private bool _onRecon;
    public uint onReconTimer;
    /// <summary>
    /// Seconds since the last ExitRecon; entering recon and hot-swapping both need it above 1.
    /// </summary>
    public float offReconTimer;
    public bool onReconBase;
    [SerializeField] private int _onReconColorId;
    public bool onReconWithoutGun;
    public int onReconCapturable;
    public int onReconId;
    public bool loggingOut;
    public int numContactPoints;
    public float rampBounceTimer;
    public float rampBounceTimestamp;
    public bool rocketsEnabled;
    public float teleportTimer;
    /// <summary>
    /// Starts counting on the first grounded step; once above 0, it keeps rising every step even in
    /// the air.
    /// </summary>
    public uint thrustersTimer;
    public bool turboActive;
    public bool typingInChat;
    [SerializeField] private bool _upsideDown;
    public bool usedThrusters;
    public bool usingThrusters;
    public uint wallBounceTick;
    public bool wasJustDestroyed;
    public bool wasJustHitByForce;
    public bool wasJustHitByPhx;
    public float wasJustTankCollision;
    public bool weightModifierOff;

    /// <summary>
    /// Seconds since the last mouse movement or cursor-resetting recon exit; Update hides the
    /// cursor once it reaches 2 outside recon.
    /// </summary>
    private float cursorTimer;
    /// <summary>
    /// Filled by ChangeTank so that the newly selected tank appears at the old tank's pose.
    /// </summary>
    private Vector3 cachedPosition;
    private Quaternion cachedRotation;
    [SerializeField] private Camera specCam;
    public bool inSpecMode = false;
    public Camera tankCam;

    #region Accessors
    public bool onRecon{
        get {return _onRecon;}
        set
        {
            // Same-value assignments are ignored, so the recon UI and capture notice refresh only
            // on real transitions.
            if (_onRecon != value)
            {
                _onRecon = value;
                if (OnReconUI.Singleton != null)
                {
                    OnReconUI.Singleton.SetOnRecon(value);
                }
                
                if (CaptureNotice.Singleton != null)
                {
                    CaptureNotice.Singleton.SetCaptureNotice();
                }
            }
        }
    }

    public int onReconColorId
    {
        get { return this._onReconColorId; }
        set 
        {
            if (this._onReconColorId != value)
            {
                this._onReconColorId = value;
                if (OnReconUI.Singleton != null)
                {
                    // Only whether the new id is above 4 reaches the UI: for example, 6 passes
                    // true and 3 passes false.
                    OnReconUI.Singleton.SetOnReconSqColor(value > 4);
                }
            }
        }
    }

    public bool upsideDown
    {
        get { return this._upsideDown; }
        set 
        {
            if (this._upsideDown != value)
            {
                this._upsideDown = value;
                if (FlippingUI.Singleton != null)
                {
                    FlippingUI.Singleton.ToggleActive(value);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Starts from the child of arena base 0 at index colorId - 1 (colorId is 1-based), raises it
    /// by 1.75 units, then shifts it on x/z by arenaColorPlayerId. For example, colorId 2 with
    /// player id 4 gives child 1's position + (3, 1.75, 3). Ids outside 1–9 get no horizontal
    /// shift.
    /// </summary>
    private void _setSpawnPoint()
    {
        Transform baseArena = ArenaPool.Singleton.ArenaBases(0);

        int colorId = this.config.color.colorId - 1;
        
        this.spawnPoint = baseArena.GetChild(colorId).transform.position;
        this.spawnPoint += new Vector3(0f, 1.75f, 0f);

        switch (this.config.color.arenaColorPlayerId)
        {
            case 1:
                this.spawnPoint += new Vector3(-3f, 0f, -3f);
                break;

            case 2:
                this.spawnPoint += new Vector3(-3f, 0f, 3f);
                break;

            case 3:
                this.spawnPoint += new Vector3(3f, 0f, -3f);
                break;

            case 4:
                this.spawnPoint += new Vector3(3f, 0f, 3f);
                break;

            case 5:
                this.spawnPoint += new Vector3(0f, 0f, 3f);
                break;

            case 6:
                this.spawnPoint += new Vector3(3f, 0f, 0f);
                break;

            case 7:
                this.spawnPoint += new Vector3(-3f, 0f, 0f);
                break;

            case 8:
                this.spawnPoint += new Vector3(0f, 0f, -3f);
                break;

            case 9:
                this.spawnPoint += new Vector3(-1.5f, 0f, 0f);
                break;
        }
    }

    /// <summary>
    /// Defaults to the controller's own Euler angles; colorId 1–4 override this with yaws of 45,
    /// 135, 225 and -45 degrees, and any other id keeps the default.
    /// </summary>
    private void _setSpawnRotation()
    {
        spawnRotation = transform.eulerAngles;
        
        switch (this.config.color.colorId)
        {
            case 1:
                this.spawnRotation = new Vector3(0f, 45f, 0f);
                break;
            
            case 2:
                this.spawnRotation = new Vector3(0f, 135f, 0f);
                break;

            case 3:
                this.spawnRotation = new Vector3(0f, 225f, 0f);
                break;

            case 4:
                this.spawnRotation = new Vector3(0f, -45f, 0f);
                break;
        }
    }

    /// <summary>
    /// The order matters. Reset clears flags, InitTankObject places and initialises the tank, and
    /// ResetTank enables control. _EnterRecon then freezes the body and disables control again.
    /// </summary>
    private void OnEnable()
    {
        Reset();
        InitTankObject();
        ResetTank();

        // The spectator camera is the first child of the current arena; _ToggleSpecMode flips
        // between it and tankCam.
        specCam = ArenaPool.Singleton.currentArena.GetChild(0).GetComponent<Camera>();

        this.inRecon = true;
        // With onReconBase set, FixedUpdate's check for changed module counts applies whatever
        // square colour the tank is on.
        onReconBase = true;
        this.cursorTimer = 0f;
        this._EnterRecon();
    }

    private void OnDisable()
    {
        Cursor.visible = true;

        // _ToggleSpecMode flips both cameras, so calling it here returns to the tank camera before
        // the component goes inactive.
        if (inSpecMode)
        {
            _ToggleSpecMode();
        }
    }

    private void Reset()
    {
        this.ToggleRespawnMode(false);
        this.ResetOnDestroy();
        this.wasJustDestroyed = false;
        this.holdingFlagColorId = 0;
    }

    public void ResetOnRespawn()
    {
        this.inRecon = false;
        this.onRecon = false;
        this.onReconBase = false;
        this.onReconWithoutGun = false;
        this.onReconCapturable = -1;
        this.onReconId = -1;
        this.usingThrusters = false;
        this.wasJustHitByForce = false;
        this.wasJustHitByPhx = false;
        // Releases the recon freeze: the body becomes non-kinematic and the rotation and
        // Y-position constraints are lifted.
        this.playerTank.GetComponent<Rigidbody>().isKinematic = false;
        this.playerTank.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
    }

    /// <summary>
    /// Does everything ResetOnRespawn does, and also clears the logout and chat-typing flags.
    /// </summary>
    public void ResetOnDestroy()
    {
        this.ResetOnRespawn();
        this.loggingOut = false;
        this.typingInChat = false;
    }

    private void InitTankObject(bool spawning=true, bool changingTank=false)
    {
        // The tank is the controller's child at index currentTankId, so callers must set that id
        // first, as ChangeTank does.
        this.playerTank = this.transform.GetChild(this.tankSelector.currentTankId).gameObject;
        this.config.tankObject = this.playerTank;

        if (spawning == true)
        {
            this._setSpawnPoint();
            this.playerTank.transform.position = this.spawnPoint;
            this._setSpawnRotation();
            this.playerTank.transform.eulerAngles = this.spawnRotation;
        } else
        {
            // When not spawning, the cached pose is written to both the Transform and the
            // Rigidbody, so the physics body does not keep the old pose.
            this.playerTank.transform.position = this.cachedPosition;
            this.playerTank.GetComponent<Rigidbody>().position = this.cachedPosition;
            this.playerTank.transform.rotation = this.cachedRotation;
            this.playerTank.GetComponent<Rigidbody>().rotation = this.cachedRotation;
        }
        this.playerTank.GetComponent<Rigidbody>().isKinematic = true;
        this.playerTank.GetComponent<Rigidbody>().isKinematic = false;

        this.tankProps = this.playerTank.GetComponent<TankProps>();
        this.tankSound = this.playerTank.GetComponent<AudioSource>();

        // InitTank runs before the object is activated; StopMovement afterwards clears any motion
        // carried over.
        this.InitTank(spawning, changingTank);
        this.playerTank.SetActive(true);
        this.playerMovement.StopMovement();
    }

    /// <summary>
    /// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step, so every rate here is per
    /// second of physics time.
    /// </summary>
    private void FixedUpdate()
    {
        if (this.groundNormalCached != this.groundNormal)
        {
            this.groundNormalCached = this.groundNormal;
        }

        this.rampBounceTimer += Time.deltaTime;
        this.wasJustTankCollision -= Time.deltaTime;

        // bounciness
        this.tankProps.tankPhysics.bounciness = this.usedThrusters ? 0.25f : 0;

        #region wall physics
        // Wall bounciness grows with the square root of vertical speed and is capped at the
        // maximum. For example, with minWallBounciness 0.2, wallBounceScaler 0.01 and a fall at 16
        // units/s, it is 0.2 + sqrt(0.16) = 0.6. wallPhysics is a single material, so the value
        // reaches every collider that shares it.
        float bounciness = ImpulseParams.Singleton.minWallBounciness + Mathf.Sqrt(Mathf.Abs(ImpulseParams.Singleton.wallBounceScaler * this.tankProps.rigidBody.linearVelocity.y));
        if (bounciness > ImpulseParams.Singleton.maxWallBounciness)
        {
            bounciness = ImpulseParams.Singleton.maxWallBounciness;
        }

        wallPhysics.bounciness = bounciness;
        #endregion

        // The pre-increment stores the increased value; any non-grounded step drops the count
        // straight to 0.
        this.groundedTimer = this.grounded ? ++this.groundedTimer : 0;
        this.groundedTurningTimer = this.groundedTurning ? ++this.groundedTurningTimer : 0;

        if (this.grounded || this.thrustersTimer > 0)
        {
            this.thrustersTimer++;
        }

        if (this.groundedTimer == 0)
        {
            this.arialTimer++;
            if (this.arialTimerAirShotsOn)
            {
                this.arialTimerAirShots++;
            }
        }

        bool noForcesApplied = !this.wasJustHitByForce && !this.wasJustHitByPhx;

        // Once the tank has been grounded for more than 10 steps with no force flags, friction
        // climbs at 3 per second, taking it from 0 to 1 in about a third of a second. This branch
        // also clears arialTimer and usedThrusters, but only while friction is still below 1.
        if (this.tankProps.tankPhysics.dynamicFriction < 1f && noForcesApplied && this.groundedTimer > 10)
        {
            this.arialTimer = 0;
            this.tankProps.tankPhysics.dynamicFriction += 3f * Time.deltaTime;
            this.tankProps.tankPhysics.dynamicFriction = Mathf.Clamp(this.tankProps.tankPhysics.dynamicFriction, 0, 1f);
            this.usedThrusters = false;
        }

        if (this.tankProps.rigidBody.linearDamping < this.tankProps.defaultDrag && noForcesApplied && this.groundedTimer > 10)
        {
            // Drag recovers at three times defaultDrag per second, so it reaches defaultDrag from
            // 0 in about a third of a second and is clamped there.
            this.tankProps.rigidBody.linearDamping += 3f * this.tankProps.defaultDrag * Time.deltaTime;
            this.tankProps.rigidBody.linearDamping = Mathf.Clamp(this.tankProps.rigidBody.linearDamping, 0, this.tankProps.defaultDrag);
        }

        if (this.grounded == true)
        {
            // Copied on every grounded step, so the value held at takeoff decides whether
            // arialTimerAirShots runs during the next airborne phase.
            this.arialTimerAirShotsOn = this.wasJustHitByForce;
            this.arialTimerAirShots = 0;

            if (this.groundedTimer > 10)
            {
                this.playerHealth.wasAirShot = false;

                // The force flags stay set while the health controller's drag modifier is running,
                // which also holds off the friction and drag recovery above.
                if (this.playerHealth.dragModRunning == false)
                {
                    this.wasJustHitByForce = false;
                    this.wasJustHitByPhx = false;
                    this.weightModifierOff = false;
                }
                
                this.arialTimer = 0;
                this.rocketsEnabled = true;
            }
            
        }

        if (this.groundedTurning == true && !this.weightModifierOff)
        {
            if (this.groundedTurningTimer > 10 && !this.playerMovement.isFlipping)
            {
                // Adds an extra downward acceleration of 250 × step time (5 units/s² at a 0.02 s
                // step) while the tank is turning on the ground, is not flipping, and has the
                // weight modifier on.
                this.playerTank.GetComponent<Rigidbody>().AddForce(Vector3.down * 250f * Time.deltaTime, ForceMode.Acceleration);
            }
        }

        // Zeroed every step; any feed for this step has to be set again after this point.
        this.playerPower.currentFeed = 0f;
        if (this.typingInChat)
        {
            // While typing, only aiming is switched off. Otherwise the next branch re-applies
            // movement, aim and weapons every step, following whether the tank object is active.
            this.playerAim.enabled = false;
        } else
        {
            if (this.playerMovement != null)
            {
                this.TankMovementEnabled(this.playerTank.activeInHierarchy);
            }
        }

        // The early return skips the flash timer, the logout lock and all recon handling while the
        // tank is deactivated.
        if (this.deactTimer > 0f)
        {
            this.deactTimer = this.deactTimer > 5f ? 5f : deactTimer;
            this.deactTimer -= Time.deltaTime;

            // DEACTIVATED
            {
                this.playerMovement.StopMovement();
                this.tankModules.DisableAll();
                this.tankModules.DisableAllPowered();
            }

            return;
        }

        if (this.flashTimer > 0f)
        {
            this.flashTimer -= Time.deltaTime;
        }

        if (this.loggingOut == true)
        {
            // This runs after the re-enable above in the same step, so a logging-out tank stays
            // disabled.
            this.TankMovementEnabled(false);
        }

        // This is GetButton, not GetButtonDown, so holding the key exits recon on the first step
        // where the conditions hold.
        if (Input.GetButton("ExitRecon") && this.inRecon == true && this.playerHealth.isAlive == true)
        {
            this.ExitRecon(true);
        }

        if (this.onRecon == true)
        {
            this.onReconTimer++;
        }

        // While grounded and alive on a base or on the matching square id, any difference between
        // module counts and their caches exits recon without resetting the cursor. In Phoenix
        // arenas, fuel triggers an exit only when it drops below its cache, not when it rises.
        if (this.grounded == true)
        {
            if (ArenaPool.Singleton.IsImpulseWarsArena(this.config.info.location))
            {
                if (this.onReconColorId == 6 || this.onReconBase == true)
                {
                    if (this.playerHealth.isAlive == true)
                    {
                        bool impulseWeaponsChanged = this.tankModules.impulseMissiles != this.tankModules.impulseMissilesCache
                                                     || this.tankModules.scorpionMissiles != this.tankModules.scorpionMissilesCache;
                        bool turboBoostsChanged = this.tankModules.turboBoosts != this.tankModules.turboBoostsCache;

                        if (impulseWeaponsChanged || turboBoostsChanged)
                        {
                            this.ExitRecon(false);                                
                        }
                    }
                }
            }

            if (ArenaPool.Singleton.IsPhoenixWarsArena(this.config.info.location))
            {
                if (this.onReconColorId == 7 || this.onReconBase == true)
                {
                    if (this.playerHealth.isAlive == true)
                    {
                        bool phoenixWeaponsChanged = this.tankModules.phoenixMissiles != this.tankModules.phoenixMissilesCache;
                        bool airBoostsChanged = this.tankModules.airBoosts != this.tankModules.airBoostsCache;
                        bool fuelChanged = this.tankModules.thrustersFuel < this.tankModules.thrustersFuelCache;
                        
                        if (phoenixWeaponsChanged || airBoostsChanged || fuelChanged)
                        {
                            this.ExitRecon(false);                                
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Freezes rotation and vertical position while leaving horizontal movement free, centres the
    /// turret, and disables control and modules. Callers check validity first; this method does
    /// not.
    /// </summary>
    private void _EnterRecon()
    {
        Rigidbody tankRg = this.playerTank.GetComponent<Rigidbody>();
        tankRg.isKinematic = true;
        tankRg.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
        tankRg.isKinematic = false;

        this.inRecon = true;
        this.playerAim.CenterTurret();
        this.TankMovementEnabled(false);
        this.tankModules.DisableAll();
    }

    private void Update()
    {
        // Update only dismisses the tips box; the actual recon exit for this button happens in
        // FixedUpdate.
        if (Input.GetButtonDown("ExitRecon"))
        {
            // Disables GameTips
            if (GameTipsUI.Singleton != null)
            {
                GameObject gameTipsBox = GameTipsUI.Singleton.transform.GetChild(0).gameObject;
                if (gameTipsBox.activeSelf)
                {
                    gameTipsBox.SetActive(false);
                }
            }
        }

        if (Input.GetButtonDown("EnterRecon"))
        {
            if (this.ValidReconMode())
            {
                this._EnterRecon();
            }

            // Entering and exiting in the same frame re-runs module initialisation through
            // ExitRecon; the return skips the hot-swap and timer code for this frame.
            if (this.ValidPurpleReconMode())
            {
                this._EnterRecon();
                this.ExitRecon(false);
                return;
            }
        }

        // Each number key applies one loadout and exits recon, returning so that only one swap
        // happens per frame. Phoenix arenas map keys 1 and 2 to inventories 1 and 0, while Impulse
        // arenas map them to 0 and 1.
        if (this.ValidReconHotSwapMode())
        {
            #region Phoenix Hotswapping
            if (ArenaPool.Singleton.IsPhoenixWarsArena(this.config.info.location))
            {

                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    StandardLoadOut.Singleton.SetInventory(1);
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    StandardLoadOut.Singleton.SetInventory(0);
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    StandardLoadOut.Singleton.SetInventory(2);
                    this.ExitRecon(false);
                    return;
                }
            }
            #endregion

            #region Impulse Hotswapping
            if (ArenaPool.Singleton.IsImpulseWarsArena(this.config.info.location))
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    StandardLoadOut.Singleton.SetInventory(0);
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    StandardLoadOut.Singleton.SetInventory(1);
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    StandardLoadOut.Singleton.SetInventory(2);
                    this.ExitRecon(false);
                    return;
                }
            }
            #endregion

            #region Laser Hotswapping
            if (ArenaPool.Singleton.IsLaserWarsArena(this.config.info.location))
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    // Laser swaps replace whatever module sits at index 5 with the named module.
                    this.tankModules.RemoveModuleByIndex(5);
                    this.tankModules.AddToInventory("Auto Repair");
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    this.tankModules.RemoveModuleByIndex(5);
                    this.tankModules.AddToInventory("Decoy Smoke");
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    this.tankModules.RemoveModuleByIndex(5);
                    this.tankModules.AddToInventory("NV Enhancer");
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha4))
                {
                    this.tankModules.RemoveModuleByIndex(5);
                    this.tankModules.AddToInventory("Magnifier");
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha5))
                {
                    this.tankModules.RemoveModuleByIndex(5);
                    this.tankModules.AddToInventory("PackII Laser");
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha6))
                {
                    this.tankModules.RemoveModuleByIndex(5);
                    this.tankModules.AddToInventory("Thrusters Pack");
                    this.ExitRecon(false);
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Alpha7))
                {
                    this.tankModules.RemoveModuleByIndex(5);
                    this.tankModules.AddToInventory("Turbo Boost");
                    this.ExitRecon(false);
                    return;
                }
            }
            #endregion
        }

        // Skipped on frames that returned early above, so both timers pause for those frames.
        this.offReconTimer += Time.deltaTime;
        this.cursorTimer += Time.deltaTime;
        
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Alpha0))
        {
            _ToggleSpecMode();
        }

        // Counts down with no lower bound, so it keeps going further negative.
        this.teleportTimer -= Time.deltaTime;

        // Any mouse movement resets the idle timer; the cursor hides after 2 idle seconds unless
        // the player is in recon.
        if (Input.GetAxisRaw("Mouse X") != 0f || Input.GetAxisRaw("Mouse Y") != 0f)
        {
            this.cursorTimer = 0f;
        }

        Cursor.visible = this.cursorTimer < 2f || this.inRecon == true;
    }
    
    public void ToggleRespawnMode(bool toggle)
    {
        ToggleBeautifySettings.Singleton.ToggleRespawnFx(toggle);
    }

    private void _ToggleSpecMode()
    {
        // Both cameras are flipped, which relies on exactly one of them being enabled beforehand;
        // the audio listeners follow so that only the active camera hears.
        this.tankCam.enabled = !this.tankCam.enabled;
        this.specCam.enabled = !this.specCam.enabled;
        
        this.config.tankObject.transform.GetChild(0).GetComponent<AudioListener>().enabled = this.tankCam.enabled;
        this.specCam.transform.GetComponent<AudioListener>().enabled = this.specCam.enabled;
        
        this.inSpecMode = this.specCam.enabled;
        // The leading slash makes Find look up the path from a root object; the arena UI canvas is
        // hidden while spectating.
        GameObject.Find("/UI/ArenaUI").GetComponent<Canvas>().enabled = !this.inSpecMode;
    }

    public bool ValidReconMode()
    {
        // Check for the color 6 square first to avoid the velocity condition
        if (this.onReconColorId == 6 && this.playerHealth.currentArmorHealthCombined >= this.playerHealth.baseArmorHealthCombined)
        {
            return false;
        }

        // Cannot Recon if you are moving any meaningful velocity
        Vector3 velocity = this.tankProps.rigidBody.linearVelocity;
        // This compares squared horizontal speed, so the limit is about 1.73 units/s. For example,
        // velocity (1.5, 0, 1) gives 2.25 + 1 = 3.25, which blocks recon.
        if (velocity.x * velocity.x + velocity.z * velocity.z > 3f)
        {
            return false;
        }
        return (this.onRecon == true && this.inRecon == false && this.playerHealth.isAlive && this.typingInChat == false && this.offReconTimer > 1f);
    }

    /// <summary>
    /// Unlike ValidReconMode, this check uses full 3D speed with a much tighter limit of 0.05,
    /// needs more than 120 grounded steps, and does not require being in recon.
    /// </summary>
    public bool ValidReconHotSwapMode()
    {
        Rigidbody tankRg = this.playerTank.GetComponent<Rigidbody>();
        float tankRg_cachedSpeed = tankRg.linearVelocity.magnitude;
        return (this.onReconColorId > 4 && this.playerHealth.isAlive && this.typingInChat == false 
                && this.groundedTimer > 120 && this.offReconTimer > 1f && tankRg_cachedSpeed < 0.05f);
    }

    public bool ValidPurpleReconMode()
    {
        Rigidbody tankRg = this.playerTank.GetComponent<Rigidbody>();
        // This is squared horizontal speed, with the same bound of 3 that ValidReconMode uses.
        float tankRg_cachedSpeed = (tankRg.linearVelocity.x * tankRg.linearVelocity.x + tankRg.linearVelocity.z * tankRg.linearVelocity.z);
        return (this.onReconColorId == 7 && this.playerHealth.isAlive 
                && this.typingInChat == false && this.offReconTimer > 1f && tankRg_cachedSpeed < 3f);
    }

    /// <summary>
    /// The order matters: constraints are released before the modules are re-initialised and
    /// control is restored. resetCursor is false for automatic exits, so the idle cursor timer
    /// keeps running.
    /// </summary>
    public void ExitRecon(bool resetCursor=true)
    {
        this.playerTank.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        // justEnteredCached acts as the spawning flag here, so power and health are fully
        // re-initialised only when it is set; it is cleared right after.
        this.InitModules(this.justEnteredCached, false);

        this.TankMovementEnabled(true);

        this.justEnteredCached = false;
        this.inRecon = false;
        this.onReconBase = false;
        // Resetting this blocks re-entry and hot-swapping for the next second.
        this.offReconTimer = 0f;
        
        if (this.tankSelector.currentTankId != 2) // not a mauler
        {
            // Weapon slot 8 gets a fresh shot timestamp and zero charge, so it restarts its rate
            // and charge cycle from the moment of exit.
            this.playerWeapons.m_shootRateTimeStamp[8] = Time.time;
            this.playerWeapons.m_currentCharge[8] = 0f;
        }

        CameraCulling.Singleton.zoomLevelInt = 10;

        this.reloadSound.Play();

        if (resetCursor == true)
        {
            this.cursorTimer = 0f;
        }
    }

    public void InitTank(bool spawning, bool changingTank = false)
    {
        // Modules are initialised first, then the turret, and then movement only if a movement
        // controller is assigned.
        this.InitModules(spawning, changingTank);

        this.playerAim.Init();
        if (this.playerMovement != null)
        {
            this.playerMovement.Init();
        }
    }

    private void InitModules(bool spawning=true, bool changingTank=false)
    {
        this.tankModules.Init();
        // Power and health receive true on spawn or tank change, so a plain recon exit does not
        // count as a spawn for them.
        this.playerPower.Init(spawning || changingTank);
        this.playerHealth.Init(spawning || changingTank);
        this.playerWeapons.Init();
    }

    public void TankMovementEnabled(bool toggle)
    {
        // Speed and turning rate are zeroed only on disable; this method does not restore them
        // when enabling.
        if (toggle == false)
        {
            this.playerMovement.movementSpeed = 0;
            this.playerMovement.turningRate = 0;
        }
        
        this.playerMovement.enabled = toggle;
        this.playerAim.enabled = toggle;
        this.playerWeapons.enabled = toggle;
        this.SetWeaponActive(toggle);
    }

    public void ResetTank()
    {
        this.inRecon = false;
        this.TankMovementEnabled(true);
        this.playerTank.GetComponent<Rigidbody>().isKinematic = false;
    }

    /// <summary>
    /// The old pose is cached before deactivation, and the tank id is updated before InitTankObject
    /// reads it. With the default spawning=false, the new tank appears at the old tank's pose.
    /// </summary>
    public void ChangeTank(ushort tankId, bool spawning=false)
    {
        this.cachedPosition = this.playerTank.transform.position;
        this.cachedRotation = this.playerTank.transform.rotation;

        this.playerTank.SetActive(false);

        this.transform.GetChild(tankId).gameObject.SetActive(true);
        this.tankSelector.currentTankId = tankId;
        this.config.color.tankId = tankId;

        this.tankModules.Reset();
        this.InitTankObject(spawning, true);
    }

    private void SetWeaponActive(bool isActive)
    {
        // Searches every descendant of the player controller, including inactive ones and the root
        // itself, and toggles only the first object found on layer 7.
        Transform[] playerGameObjects = GameObject.Find(Constants.PLAYER_CONTROLLER_PATH).transform.GetComponentsInChildren<Transform>(true);

        for (int i = 0; i < playerGameObjects.Length; i++)
        {
            Transform currentGameObject = playerGameObjects[i];

            if (currentGameObject.gameObject.layer == 7)
            {
                currentGameObject.gameObject.SetActive(isActive);
                break;
            }
        }
    }
}
