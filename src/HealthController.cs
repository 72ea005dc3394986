/*
 * Tracks the local player's tank integrity and reacts to hits reported by the server. Armor and
 * health share one pool, currentArmorHealthCombined. The front and back shields live in
 * ShieldsController2. Damage is subtracted from a shield, and any amount that drives the shield
 * below zero is carried into the pool on the next FixedUpdate. The shields are then clamped back
 * to zero. FixedUpdate also runs shield cooldowns and recharge from the battery, regeneration
 * zones, and death detection: a death posts a kill message, sends an Exploded client event and
 * starts the Respawn coroutine. The static attackReport handler decodes a bit-packed message and
 * dispatches to the HitBy methods, some of which push the tank through drag-modifier coroutines.
 */
using Enviro;
using Riptide;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static ShieldUI;

public class HealthController : MonoBehaviour
{
    public Controller controller;

    [Header("Player Health Variables")]
    public float baseArmorHealthCombined;
    private float _currentArmor = 0;
    /// <summary>
    /// Every assignment pushes the value, truncated to an int, to ShieldUI when that singleton
    /// exists. FixedUpdate may assign this several times per step.
    /// </summary>
    public float currentArmor
    {
        get { return _currentArmor; }
        set
        {
            _currentArmor = value;
            if (ShieldUI.Singleton != null)
            {
                ShieldUI.Singleton.UpdateArmor((int)value);
            }
        }
    }
    private float _currentHealth = 0;
    public float currentHealth
    {
        get { return _currentHealth; }
        set
        {
            _currentHealth = value;
            if (ShieldUI.Singleton != null)
            {
                ShieldUI.Singleton.UpdateHealth((int)value);
            }
        }
    }
    /// <summary>
    /// The shared armor and health pool. Armor is the part above tankProps.baseHealth, and health
    /// is the rest. For example, with baseHealth 100 a pool of 60 means no armor and 60 health.
    /// </summary>
    public float currentArmorHealthCombined = 0;


    /// <summary>
    /// FixedUpdate does nothing while this is false. It is false before Init, after a death, and
    /// during the Respawn wait.
    /// </summary>
    public bool isAlive = false;

    /// <summary>
    /// The attacker id and server tick of the most recent qualifying hit. ClientEventAction shifts
    /// the previous pair into the "2" fields, so the death code can compare the last two hits.
    /// </summary>
    public ushort lastHitByPlayerId;
    public ushort lastHitByPlayerId2;
    /// <summary>
    /// Also refreshed by DragModifierByForce when an impulse hit lands. That resets the
    /// shot-counter timeout and the 1800-tick attribution window.
    /// </summary>
    public uint lastHitByWhen;
    public uint lastHitByWhen2;

    private int _shotCounter = 0;
    /// <summary>
    /// Counts attack reports received. The UI is updated only while shotCounterEnabled is true.
    /// </summary>
    public int shotCounter
    {
        get { return _shotCounter; }
        set
        {
            _shotCounter = value;
            if (shotCounterEnabled)
            {
                ShotCounterUI.Singleton.UpdateCounterText(_shotCounter);
            }
        }
    }
    public bool shotCounterEnabled;
    /// <summary>
    /// Set by HitByImpulseMissile when the tank is airborne. The death code reads it to choose the
    /// moonshot kill phrase.
    /// </summary>
    public bool wasAirShot;


    /// <summary>
    /// With spawn false, the pool, the attacker history and the shot counter are kept, and only
    /// shields and the drag flag are reset. With spawn true, armor and health are refilled from
    /// tankProps and the base total is recorded.
    /// </summary>
    public void Init(bool spawn = true)
    {
        isAlive = true;
        if (spawn)
        {
            // Armor and health are assigned through their properties so that ShieldUI shows the
            // fresh values.
            currentArmor = controller.tankProps.baseArmor;
            currentHealth = controller.tankProps.baseHealth;
            currentArmorHealthCombined = currentArmor + currentHealth;
            baseArmorHealthCombined = currentArmorHealthCombined;
            lastHitByPlayerId = 0;
            lastHitByPlayerId2 = 0;
            lastHitByWhen = 0;
            lastHitByWhen2 = 0;
            shotCounter = 0;
        }
        InitShields();
        dragModRunning = false;
    }

    [Header("Player Shields Module Variable")]
    public ShieldsController2 shields;
    [SerializeField]
    private bool shieldsFrontWereUp;
    [SerializeField]
    private bool shieldsBackWereUp;
    /// <summary>
    /// Set each step while a disabled shield is being drained back into the battery.
    /// </summary>
    public bool shieldsChargingBattery;
    /// <summary>
    /// Shield capacity is 0, 50 or 100, depending on the shields and shieldsDoubler modules.
    /// </summary>
    public void InitShields()
    {
        float _maxShields = 0;
        if (controller.tankModules.shields)
        {
            _maxShields += 50;
        }
        if (controller.tankModules.shieldsDoubler)
        {
            _maxShields += 50;
        }

        shields.Init(_maxShields, 0f);
    }

    /// <summary>
    /// Derives armor from the pool by removing the health share. The callers cap the result at
    /// baseArmor.
    /// </summary>
    private float getCurrentArmor()
    {
        return currentArmorHealthCombined - controller.tankProps.baseHealth;
    }

    private float getCurrentHealth()
    {
        return currentArmorHealthCombined - controller.tankProps.baseHealth;
    }

    /// <summary>
    /// The step order matters. Cooldowns run first, then shield drops and overflow into the pool,
    /// then recharge, regeneration, death detection and auto repair. The final clamps run last, so
    /// negative shield overflow is consumed exactly once before the shields are reset to zero.
    /// </summary>
    private void FixedUpdate()
    {

        if (isAlive)
        {
            // The counter resets once more than ShotCounterResetTimer times clientTickRate server
            // ticks have passed since the last recorded hit.
            if (shotCounterEnabled && NetworkManager.Singleton.ServerTick - lastHitByWhen > UserPrefs.Singleton.userOptions.ShotCounterResetTimer * NetworkManager.Singleton.clientTickRate)
            {
                shotCounter = 0;
            }

            // Falling below y = -100 respawns the tank directly. No kill message or Exploded event
            // is sent, and no death is counted.
            if (controller.playerTank.transform.position.y < -100)
            {
                isAlive = false;
                StartCoroutine(Respawn());
            }

            // While a cooldown timer runs, that side does not recharge. When the timer expires,
            // recharging is flagged on for that side.
            if (shields.coolDownBack)
            {
                shields.coolDownBackTimer -= Time.deltaTime;
                if (shields.coolDownBackTimer < 0)
                {
                    shields.coolDownBack = false;
                    shields.backRecharging = 1;
                }
            }
            if (shields.coolDownFront)
            {
                shields.coolDownFrontTimer -= Time.deltaTime;
                if (shields.coolDownFrontTimer < 0)
                {
                    shields.coolDownFront = false;
                    shields.frontRecharging = 1;
                }
            }

            // A shield that dropped since the stored last value but is still positive puts both
            // sides on the normal cooldown, not just the side that was hit.
            if (shields.back < shields.lastBack && shields.back > 0)
            {
                controller.playerSounds.shieldLossSound.Play();
                shields.coolDownBack = true;
                shields.coolDownBackTimer = GameParams.shieldsCoolDownTimer;
                shields.coolDownFront = true;
                shields.coolDownFrontTimer = GameParams.shieldsCoolDownTimer;
            }
            if (shields.front < shields.lastFront && shields.front > 0)
            {
                controller.playerSounds.shieldLossSound.Play();
                shields.coolDownFront = true;
                shields.coolDownFrontTimer = GameParams.shieldsCoolDownTimer;
                shields.coolDownBack = true;
                shields.coolDownBackTimer = GameParams.shieldsCoolDownTimer;
            }

            // A negative back shield is overflow damage. It is added to the pool here, and a sound
            // is picked by whether the pool has fallen into the health range.
            if (shields.back < 0)
            {
                if (shieldsBackWereUp)
                {
                    controller.playerSounds.shieldLossSound.Play();
                    shieldsBackWereUp = false;
                    shields.backRecharging = 0;
                }
                currentArmorHealthCombined += shields.back;

                if (currentArmorHealthCombined < controller.tankProps.baseHealth)
                {
                    controller.playerSounds.armorLossSound.Play();
                }
                else
                {
                    controller.playerSounds.armorLoss1Sound.Play();
                }

                // An already running cooldown is left alone. Otherwise the zero-shield cooldown
                // timer is used.
                if (!shields.coolDownBack)
                {
                    shields.coolDownBack = true;
                    shields.coolDownBackTimer = GameParams.shieldsZeroCoolDownTimer;
                }
            }
            if (shields.front < 0)
            {
                if (shieldsFrontWereUp)
                {
                    controller.playerSounds.shieldLossSound.Play();
                    shieldsFrontWereUp = false;
                    shields.frontRecharging = 0;
                }
                currentArmorHealthCombined += shields.front;
                if (currentArmorHealthCombined < controller.tankProps.baseHealth)
                {
                    controller.playerSounds.armorLossSound.Play();
                }
                else
                {
                    controller.playerSounds.armorLoss1Sound.Play();
                }

                if (!shields.coolDownFront)
                {
                    shields.coolDownFront = true;
                    shields.coolDownFrontTimer = GameParams.shieldsZeroCoolDownTimer;
                }
            }


            // Recharge needs battery charge, no cloak and no active deactivation. Each enabled
            // side gains shieldsRechargeRate per physics step and costs shieldsPowerDrainRate of
            // battery. The amounts are per step, not scaled by time, and each side is capped at
            // its allocation.
            if (controller.playerPower.currentBattery > 0 && !controller.tankModules.cloakEnabled && controller.deactTimer <= 0)
            {
                if (shields.front < shields.frontAllocation && !shields.coolDownFront && shields.frontEnabled)
                {
                    shields.front += GameParams.shieldsRechargeRate * 1;
                    controller.playerPower.currentBattery -= GameParams.shieldsPowerDrainRate * 1;
                    if (shields.front > shields.frontAllocation)
                    {
                        shields.front = shields.frontAllocation;
                    }
                }
                if (shields.back < shields.backAllocation && !shields.coolDownBack && shields.backEnabled)
                {
                    shields.back += GameParams.shieldsRechargeRate * 1;
                    controller.playerPower.currentBattery -= GameParams.shieldsPowerDrainRate * 1;
                    if (shields.back > shields.backAllocation)
                    {
                        shields.back = shields.backAllocation;
                    }
                }
            }

            // A disabled side bleeds its shield back into the battery at the same per-step rates
            // used for recharge.
            shieldsChargingBattery = false;
            if (!shields.frontEnabled)
            {
                if (shields.front > 0)
                {
                    shields.front -= GameParams.shieldsRechargeRate * 1;
                    controller.playerPower.currentBattery += GameParams.shieldsPowerDrainRate * 1;
                    shieldsChargingBattery = true;
                }
            }
            if (!shields.backEnabled)
            {
                if (shields.back > 0)
                {
                    shields.back -= GameParams.shieldsRechargeRate * 1;
                    controller.playerPower.currentBattery += GameParams.shieldsPowerDrainRate * 1;
                    shieldsChargingBattery = true;
                }
            }

            //explicit integrity regeneration
            if (controller.onReconColorId > 5)
            {
                // Recon color ids 6 and 7 heal the pool once onReconTimer exceeds 60. Id 6 heals
                // 16 per second. Id 7 heals 8 per second, and only if more than clientTickRate
                // ticks have passed since the last hit. At a 0.02 s fixed step, 16 per second adds
                // 0.32 per step.
                bool shouldRegen = false;

                if (controller.onReconColorId == 6 && controller.onReconTimer > 60)
                {
                    currentArmorHealthCombined += Time.deltaTime * 16;
                    shouldRegen = true;
                }

                if (controller.onReconColorId == 7 && controller.onReconTimer > 60 && NetworkManager.Singleton.ServerTick - lastHitByWhen > NetworkManager.Singleton.clientTickRate)
                {
                    currentArmorHealthCombined += Time.deltaTime * 8;
                    shouldRegen = true;
                }

                if (shouldRegen)
                {
                    // The pool is capped at baseArmorHealth first. Armor and health are then
                    // rederived from it and capped individually.
                    if (currentArmorHealthCombined > controller.tankProps.baseArmorHealth)
                    {
                        currentArmorHealthCombined = controller.tankProps.baseArmorHealth;
                    }
                    currentArmor = getCurrentArmor();
                    if (currentArmor > controller.tankProps.baseArmor)
                    {
                        currentArmor = controller.tankProps.baseArmor;
                    }
                    currentHealth = getCurrentHealth();
                    if (currentHealth > controller.tankProps.baseHealth)
                    {
                        currentHealth = controller.tankProps.baseHealth;
                    }
                }
            }

            //base regeneration
            if (controller.onReconBase && !controller.inRecon)
            {
                // On a recon base outside recon, arenas whose location is an Impulse Wars arena
                // heal 16 per second and Phoenix Wars arenas heal 8 per second. If a location
                // matched both, the rates would add.
                int _loc = controller.config.info.location;
                bool shouldRegen = false;

                if (ArenaPool.Singleton.IsImpulseWarsArena(_loc))
                {
                    currentArmorHealthCombined += Time.deltaTime * 16;
                    shouldRegen = true;
                }

                if (ArenaPool.Singleton.IsPhoenixWarsArena(_loc))
                {
                    currentArmorHealthCombined += Time.deltaTime * 8;
                    shouldRegen = true;
                }


                if (shouldRegen)
                {
                    if (currentArmorHealthCombined > controller.tankProps.baseArmorHealth)
                    {
                        currentArmorHealthCombined = controller.tankProps.baseArmorHealth;
                    }
                    currentArmor = getCurrentArmor();
                    if (currentArmor > controller.tankProps.baseArmor)
                    {
                        currentArmor = controller.tankProps.baseArmor;
                    }
                    currentHealth = getCurrentHealth();
                    if (currentHealth > controller.tankProps.baseHealth)
                    {
                        currentHealth = controller.tankProps.baseHealth;
                    }
                }
            }

            // In recon, the shields are emptied and their allocation reset. The pool heals 8 per
            // second, and tank id 3 gets another 8, for 16 in total.
            if (controller.inRecon)
            {
                shields.ZeroOutShields();
                shields.ResetAllocation();
                currentArmorHealthCombined += Time.deltaTime * 8;

                if (controller.tankSelector.currentTankId == 3)
                {
                    currentArmorHealthCombined += Time.deltaTime * 8;
                }

                if (currentArmorHealthCombined > controller.tankProps.baseArmorHealth)
                {
                    currentArmorHealthCombined = controller.tankProps.baseArmorHealth;
                }
                currentArmor = getCurrentArmor();
                if (currentArmor > controller.tankProps.baseArmor)
                {
                    currentArmor = controller.tankProps.baseArmor;
                }
                currentHealth = getCurrentHealth();
                if (currentHealth > controller.tankProps.baseHealth)
                {
                    currentHealth = controller.tankProps.baseHealth;
                }
            }

            // These flags are recorded before the final clamp, so a shield left negative this step
            // counts as down.
            shieldsBackWereUp = shields.back > 0;
            shieldsFrontWereUp = shields.front > 0;
            // A negative armor value means the pool is below baseHealth, so health becomes the
            // whole pool. Below 0.99 the tank is destroyed. For example, with baseHealth 100 and a
            // pool of 0.5, armor is -99.5 and health 0.5, which kills the tank.
            currentArmor = currentArmorHealthCombined - controller.tankProps.baseHealth;

            if (currentArmor < 0)
            {
                currentHealth = currentArmorHealthCombined;
                if (currentHealth < 0.99f)
                {
                    currentHealth = 0;
                    isAlive = false;
                    controller.wasJustDestroyed = true;

                    if (!ArenaPool.Singleton.isPracticeWarsArena)
                    {
                        // Deaths are counted only outside practice arenas. The bounty is reset
                        // everywhere to startingBounty times the arena's scoreBooster, truncated
                        // to uint.
                        NetworkManager.Singleton.playerPool.localPlayerManager.stats.deaths++;
                    }

                    int _loc = controller.config.info.location;
                    NetworkManager.Singleton.playerPool.localPlayerManager.stats.bounty = (uint)(GameParams.startingBounty * ArenaPool.Singleton.arenaData[_loc].scoreBooster);

                    var tickDif = NetworkManager.Singleton.ServerTick - lastHitByWhen;


                    bool fell = false;
                    // A hit within the last 1800 server ticks credits the attacker. Otherwise the
                    // death is reported as a fall.
                    if (tickDif < 1800)
                    {
                        // An id in the 20001–24999, 30001–34999 or 35001–39999 band whose offset
                        // from the band base equals the local client id is collapsed to the band
                        // base before the name lookup. For example, with client id 7, 20007
                        // becomes 20000.
                        if (lastHitByPlayerId > 20000 && lastHitByPlayerId < 25000 && (lastHitByPlayerId - 20000) == NetworkManager.Singleton.client.Id)
                        {
                            lastHitByPlayerId = 20000;
                        }
                        if (lastHitByPlayerId > 30000 && lastHitByPlayerId < 35000 && (lastHitByPlayerId - 30000) == NetworkManager.Singleton.client.Id)
                        {
                            lastHitByPlayerId = 30000;
                        }
                        if (lastHitByPlayerId > 35000 && lastHitByPlayerId < 40000 && (lastHitByPlayerId - 35000) == NetworkManager.Singleton.client.Id)
                        {
                            lastHitByPlayerId = 35000;
                        }

                        string killPhrase = " was destroyed by ";
                        if (ArenaPool.Singleton.IsPhoenixWarsArena(_loc))
                        {
                            // In Phoenix Wars, a kill where the last two hits came from different
                            // ids reads "finished off". If both hits came from the same id below
                            // 10000, that player is above 50 hp, and the hits were under 600 ticks
                            // apart, the kill reads "pwned" instead.
                            if (lastHitByPlayerId != lastHitByPlayerId2)
                            {
                                killPhrase = " was finished off by ";
                            }

                            if (lastHitByPlayerId == lastHitByPlayerId2 && lastHitByPlayerId2 < 10000 && NetworkManager.Singleton.playerPool.players[lastHitByPlayerId2].health.above50hp && lastHitByWhen - lastHitByWhen2 < 600)
                            {
                                killPhrase = " was pwned by ";
                            }
                        }

                        // In Impulse Wars, an air shot takes priority. Otherwise, two different
                        // attackers within 180 ticks gives the "doubled last" phrase.
                        if (ArenaPool.Singleton.IsImpulseWarsArena(_loc))
                        {
                            if (wasAirShot)
                            {
                                killPhrase = " was moonshot by ";
                            }
                            else if (lastHitByPlayerId != lastHitByPlayerId2 && lastHitByWhen - lastHitByWhen2 < 180)
                            {
                                killPhrase = " was doubled last by ";
                            }
                        }


                        // When the last hit came from the local client itself, the death is
                        // reported as self-inflicted rather than looked up by name.
                        string enemyName = lastHitByPlayerId == NetworkManager.Singleton.client.Id ? "their own misjudgement" : NetworkManager.Singleton.playerPool.getName(lastHitByPlayerId);

                        ChatManager.Singleton.SendMessageToChat(NetworkManager.Singleton.playerPool.localPlayerManager.info.displayName + killPhrase + enemyName, Message.MessageType.killMessage);
                    }
                    else
                    {
                        fell = true;
                        ChatManager.Singleton.SendMessageToChat(NetworkManager.Singleton.playerPool.localPlayerManager.info.displayName + " was destroyed by falling", Message.MessageType.killMessage);
                    }


                    Riptide.Message message = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.Exploded, true);

                    if (fell)
                    {
                        // The fall case sends 10000 in place of an attacker id. The normal case
                        // sends the possibly band-collapsed lastHitByPlayerId.
                        message.AddUShort(10000); // stats for falling
                    }
                    else
                    {
                        message.AddUShort(lastHitByPlayerId);
                    }
                    NetworkManager.Singleton.client.Send(message);

                    StatsUI.Singleton.UpdateStatsText();

                    StartCoroutine(Respawn());
                }

            }
            else
            {
                // While the pool is at or above baseHealth, health is full.
                currentHealth = controller.tankProps.baseHealth;
            }

            // Auto repair adds 0.0055 to the pool per physics step and drains the same amount of
            // battery. It runs only while the pool is under baseArmor plus baseHealth.
            if (controller.tankModules.autoRepair && controller.playerPower.currentBattery > 0 && controller.deactTimer <= 0 && currentArmorHealthCombined < controller.tankProps.baseArmor + controller.tankProps.baseHealth)
            {
                currentArmorHealthCombined += 0.0055f;
                controller.playerPower.currentBattery -= 0.0055f;
            }



            // Shields are limited to twice maxShields. Clamping to zero here discards the overflow
            // that was already moved into the pool this step.
            shields.front = Mathf.Clamp(shields.front, 0, 2 * shields.maxShields);
            shields.back = Mathf.Clamp(shields.back, 0, 2 * shields.maxShields);

            currentArmor = Mathf.Clamp(currentArmor, 0, controller.tankProps.baseArmor);
            currentHealth = Mathf.Clamp(currentHealth, 0, controller.tankProps.baseHealth);

            // The shield state is stored at the end of the step, after all changes and clamps.
            // This is the last action of each live step.
            shields.StoreState();
        }
    }

    private void Update()
    {
        // Chat typing suppresses all shield keys. Each branch returns, so at most one shield
        // action happens per frame.
        if (controller.typingInChat) { return; }

        // The ShieldsToggle combinations are checked before the plain Forward and Rear keys.
        // Holding ShieldsToggle therefore toggles a side instead of also shifting shields.
        if (CustomInputManager.Singleton.GetKey(KeybindingActions.ShieldsToggle) && CustomInputManager.Singleton.GetKeyDown(KeybindingActions.ShieldsForward))
        {
            shields.frontEnabled = !shields.frontEnabled;
            string _e = shields.frontEnabled ? "enabled" : "disabled";
            ChatManager.Singleton.SendMessageToChat(">> Module shields front " + _e, Message.MessageType.moduleToggle);
            return;
        }

        if (CustomInputManager.Singleton.GetKey(KeybindingActions.ShieldsToggle) && CustomInputManager.Singleton.GetKeyDown(KeybindingActions.ShieldsRear))
        {
            shields.backEnabled = !shields.backEnabled;
            string _e = shields.backEnabled ? "enabled" : "disabled";
            ChatManager.Singleton.SendMessageToChat(">> Module shields rear " + _e, Message.MessageType.moduleToggle);
            return;
        }

        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.ShieldsRear))
        {
            shields.ShiftToBack();
            return;
        }
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.ShieldsForward))
        {
            shields.ShiftToFront();
            return;
        }
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.ShieldsEqualize))
        {
            shields.Equalize();
            return;
        }
    }

    /// <summary>
    /// Used to respawn without a death. Setting isAlive first stops FixedUpdate from running health
    /// logic while the coroutine waits.
    /// </summary>
    public void ForceRespawn()
    {
        isAlive = false;
        StartCoroutine(Respawn());
    }

    /// <summary>
    /// The tank is hidden and reset right away, with position, rotation, aim, movement, velocities
    /// and default damping. After GameParams.respawnTimer seconds of scaled frame time it is
    /// reactivated and reinitialized through InitTank(true), and only then marked alive.
    /// </summary>
    private IEnumerator Respawn()
    {
        controller.ToggleRespawnMode(true);

        controller.tankModules.flagHolderEnabled = false;

        CameraCulling.Singleton.ResetSS();

        controller.ResetOnRespawn();

        if (ArenaPool.Singleton.isPracticeWarsArena)
        {
            // Bot ids are 1-based child positions under ArenaBots, and 0 means no engaged bot. For
            // example, id 3 disengages child index 2.
            int _targetId = BotControllers.Singleton.localEngagedToBotId;
            if (_targetId > 0)
            {
                ArenaPool.Singleton.ArenaBots().GetChild(_targetId - 1).GetComponent<EnemyController>().DisEngage();
            }
        }

        controller.playerTank.SetActive(false);
        controller.playerTank.transform.position = controller.spawnPoint;
        controller.playerTank.transform.eulerAngles = controller.spawnRotation;

        controller.playerAim.swivelX = 0;
        controller.playerAim.swivelY = 0;

        controller.playerMovement.movementSpeed = 0;
        controller.playerMovement.moving = false;


        controller.tankProps.rigidBody.linearVelocity = new Vector3(0, 0, 0);
        controller.tankProps.rigidBody.angularVelocity = new Vector3(0, 0, 0);

        controller.tankProps.rigidBody.linearDamping = controller.tankProps.defaultDrag;
        controller.tankProps.rigidBody.angularDamping = controller.tankProps.defaultAngularDrag;


        ProxTargetsUI.Singleton.ToggleLabels();


        float counter = 0;
        while (counter < GameParams.respawnTimer)
        {
            counter += Time.deltaTime;
            yield return null;
        }

        controller.wasJustDestroyed = false;

        controller.playerTank.SetActive(true);

        controller.InitTank(true);

        isAlive = true;

        ProxTargetsUI.Singleton.ToggleLabels();

        controller.ToggleRespawnMode(false);
    }

    [Header("Drag Mods")]
    public bool dragModRunning = false;

    /// <summary>
    /// Zeroing angular damping and raising maxAngularVelocity to 10 lets the torque impulse spin
    /// the tank freely. The drag routine then restores linear drag and friction over time. Falling
    /// immunity lasts longer or shorter depending on whether a force missile or the cannon caused
    /// the hit.
    /// </summary>
    public void HitByForce(Vector3 forceDirectional, Vector3 torqueDirectional, bool isForceMissile)
    {
        controller.playerMovement.movementSpeed = 0;
        controller.playerMovement.moving = false;
        controller.playerMovement.flatSurfaceTimer = 0;

        controller.weightModifierOff = true;
        controller.arialTimerAirShotsOn = true;
        controller.wasJustHitByForce = true;
        controller.tankProps.rigidBody.angularDamping = 0;
        controller.tankProps.rigidBody.maxAngularVelocity = 10;

        if (dragModRunning)
        {
            StopCoroutine(dragModRoutine);
            dragModRunning = false;
        }

        dragModRoutine = DragModifierByForce(forceDirectional, torqueDirectional);
        StartCoroutine(dragModRoutine);

        FallingDamageImmunity(isForceMissile ? ImpulseParams.Singleton.fallingDamageImmunityTimerInit : ImpulseParams.Singleton.fallingDamageImmunityTimerScorp);


    }

    /// <summary>
    /// Vertical velocity is zeroed before the push, so the impulse acts from a level start. Any
    /// previous drag routine is stopped by its stored handle, and falling immunity is granted for
    /// 0.25 s.
    /// </summary>
    public void HitByPhx(Vector3 forceDirectional)
    {
        Rigidbody rigidBody = controller.playerTank.GetComponent<Rigidbody>();

        rigidBody.linearVelocity = new Vector3(rigidBody.linearVelocity.x, 0, rigidBody.linearVelocity.z);

        if (dragModRoutine != null)
        {
            StopCoroutine(dragModRoutine);
        }

        dragModRoutine = DragModifierByPhx(forceDirectional);
        StartCoroutine(dragModRoutine);

        FallingDamageImmunity(0.25f);

        controller.playerMovement.airBoostCoolDown = GameParams.airBoostCoolDownTimer;

        if (!controller.grounded)
        {
            controller.thrustersTimer = 0;
        }
    }

    /// <summary>
    /// The impulse force and relative torque are applied once at the start. Then, over modTimer
    /// seconds, linear drag rises from 0 to defaultDrag and dynamic friction rises from 0 to 1, but
    /// only while groundedTurning. Airborne steps reset the running totals to 0 and leave the
    /// rigidbody damping unchanged.
    /// </summary>
    IEnumerator DragModifierByForce(Vector3 forceDirectionLocal, Vector3 torqueDirectionLocal)
    {
        controller.wasJustHitByForce = true;

        dragModRunning = true;
        float counter = 0;
        float counterInner = 0;
        float newDragValue = 0;
        float newFrictionValue = 0;

        // timeScaler times fractionTime equals 1, so the first half delivers the dragFrac1 share
        // and the second half the remainder. For example, with modTimer 2, defaultDrag 5 and
        // dragFrac1 0.3, drag climbs 1.5 per second to 1.5, then 3.5 per second to 5.
        float fractionTime = ImpulseParams.Singleton.modTimer * 0.5f;
        float timeScaler = 2f / ImpulseParams.Singleton.modTimer;


        float dragFraction1 = timeScaler * controller.tankProps.defaultDrag * ImpulseParams.Singleton.dragFrac1;

        float dragFraction2 = timeScaler * controller.tankProps.defaultDrag * (1 - ImpulseParams.Singleton.dragFrac1);

        float fricFraction1 = timeScaler * ImpulseParams.Singleton.fricFrac1;

        float fricFraction2 = timeScaler * (1 - ImpulseParams.Singleton.fricFrac1);

        controller.tankProps.rigidBody.linearDamping = 0;
        controller.tankProps.tankPhysics.dynamicFriction = 0;

        // Stamping the hit tick here keeps death attribution and the shot-counter timeout tied to
        // when the push actually landed.
        lastHitByWhen = NetworkManager.Singleton.ServerTick;
        NetworkManager.Singleton.playerController.bounces = 0;
        NetworkManager.Singleton.playerController.rampBounceTimer = 0;
        NetworkManager.Singleton.playerController.rampBounceTimestamp = 0;


        NetworkManager.Singleton.playerController.tankProps.rigidBody.AddForce(forceDirectionLocal, ForceMode.Impulse);
        NetworkManager.Singleton.playerController.tankProps.rigidBody.AddRelativeTorque(torqueDirectionLocal, ForceMode.Impulse);

        while (counter < ImpulseParams.Singleton.modTimer)
        {
            if (controller.groundedTurning)
            {
                if (counterInner < fractionTime)
                {
                    newDragValue += dragFraction1 * Time.deltaTime;
                    newFrictionValue += fricFraction1 * Time.deltaTime;
                }
                else
                {
                    newDragValue += dragFraction2 * Time.deltaTime;
                    newFrictionValue += Time.deltaTime * fricFraction2;
                }

                // counterInner advances only on grounded steps, so the weight modifier is restored
                // after weightModTimer seconds of grounded time, not wall time.
                if (counterInner > ImpulseParams.Singleton.weightModTimer)
                {
                    controller.weightModifierOff = false;
                }

                newDragValue = Mathf.Clamp(newDragValue, 0, controller.tankProps.defaultDrag);
                controller.tankProps.rigidBody.linearDamping = newDragValue;

                newFrictionValue = Mathf.Clamp(newFrictionValue, 0, 1);
                controller.tankProps.tankPhysics.dynamicFriction = newFrictionValue;

                counterInner += Time.deltaTime;
            }
            else
            {
                newDragValue = 0;
                newFrictionValue = 0;
            }

            counter += Time.deltaTime;
            yield return null;
        }
        dragModRunning = false;
    }

    private IEnumerator dragModRoutine;
    /// <summary>
    /// Drag rises by defaultDrag per modTimerPhx seconds of grounded time. Friction starts at 0.5
    /// and is set each grounded step to 0.5 + 0.5 / modTimerPhx, capped at 1. For example,
    /// modTimerPhx 0.5 gives 1.5, which is clamped to 1.
    /// </summary>
    IEnumerator DragModifierByPhx(Vector3 forceDirectionLocal)
    {
        controller.wasJustHitByPhx = true;

        dragModRunning = true;

        controller.tankProps.rigidBody.linearDamping = 0;
        controller.tankProps.tankPhysics.dynamicFriction = 0.5f;

        NetworkManager.Singleton.playerController.bounces = 0;
        float newDragValue = 0;
        float newFrictionValue = 0.5f;
        // The drag rises by defaultDrag over modTimerPhx seconds.
        float timerScaler = 1 / ImpulseParams.Singleton.modTimerPhx;

        NetworkManager.Singleton.playerController.tankProps.rigidBody.AddForce(forceDirectionLocal, ForceMode.Impulse);
        float counter = 0;
        while (counter < ImpulseParams.Singleton.modTimerPhx)
        {
            if (controller.groundedTurning)
            {
                newDragValue += timerScaler * controller.tankProps.defaultDrag * Time.deltaTime;
                newFrictionValue = 0.5f + 0.5f * timerScaler;

                newDragValue = Mathf.Clamp(newDragValue, 0, controller.tankProps.defaultDrag);
                controller.tankProps.rigidBody.linearDamping = newDragValue;

                newFrictionValue = Mathf.Clamp(newFrictionValue, 0, 1);
                controller.tankProps.tankPhysics.dynamicFriction = newFrictionValue;
            }
            counter += Time.deltaTime;
            yield return null;
        }

        controller.wasJustHitByPhx = false;
    }

    /// <summary>
    /// Each call starts its own timer coroutine. Calls can overlap.
    /// </summary>
    public void FallingDamageImmunity(float timer)
    {
        StartCoroutine(_FallingDamageImmunity(timer));
    }

    private int fallingDamageImmunityWindow;
    IEnumerator _FallingDamageImmunity(float timer)
    {
        controller.fallingDamageImmunity = true;
        // Only the latest window ends the immunity.
        int window = ++fallingDamageImmunityWindow;

        float counter = 0;

        while (counter < timer)
        {
            counter += Time.deltaTime;
            yield return null;
        }
        // Only the coroutine holding the newest window number clears the flag. For example, a 1 s
        // window followed by a 0.25 s window ends immunity at 0.25 s, and the first window finds
        // its number stale and does nothing.
        if (window == fallingDamageImmunityWindow)
            controller.fallingDamageImmunity = false;
    }

    [Header("Health Related Objects")]
    public GameObject tankExplosion;
    /// <summary>
    /// Builds an impulse for the impulse missile (push) and the impulse cannon (pull, because the
    /// direction is reversed). The push is scaled by a vertical factor, a momentum factor and an
    /// upside-down factor, and a torque is taken from the contact point. Both are handed to
    /// HitByForce.
    /// </summary>
    public void HitByImpulseMissile(Vector3 contactPoint, ushort weaponId, Vector3 forceDirection)
    {
        if (weaponId == (ushort)WeaponId.ImpulseMissile || weaponId == (ushort)WeaponId.ImpulseCannon)
        {
            Vector3 forceDirectionLocal = forceDirection;

            float force = weaponId == (ushort)WeaponId.ImpulseMissile ? ImpulseParams.Singleton.missilePower : ImpulseParams.Singleton.missilePowerScorpion;
            float forceUP = 0;

            if (weaponId == (ushort)WeaponId.ImpulseMissile)
            {
                controller.playerSounds.forceMissileImpact.Play();
            }

            if (weaponId == (ushort)WeaponId.ImpulseCannon)
            {
                controller.playerSounds.scorpionMissileImpact.Play();
            }

            // This is integer division, so any arialTimerAirShots value of 150 or more counts as
            // an air shot.
            uint aTimer = controller.arialTimerAirShots / 150;

            if (aTimer > 0)
            {
                wasAirShot = true;
                if (weaponId == (ushort)WeaponId.ImpulseCannon) //force missile = 10, scorpion = 15
                {
                    forceUP = ImpulseParams.Singleton.scorpionAirShootBooster;
                }
            }


            if (weaponId == (ushort)WeaponId.ImpulseMissile)
            {
                // Fewer contact points add more force. For example, 3 contact points gives 7 - 3 =
                // 4 increments, limited to maxContactPointsInc, each worth
                // missileContactPointsInc.
                int inc = Mathf.Clamp(7 - controller.numContactPoints, 0, ImpulseParams.Singleton.maxContactPointsInc);
                force += inc * ImpulseParams.Singleton.missileContactPointsInc;
            }

            var forceNormalVector = controller.groundNormalCached;

            var onSlope = forceNormalVector.y < 0.999f;

            // On a slope, and only shortly after leaving the ground, the push is redirected along
            // the slope by removing its component along the ground normal. If that sliding
            // direction points downward, the original direction is kept instead, and any remaining
            // downward component is flattened.
            if (onSlope && controller.arialTimer < ImpulseParams.Singleton.maxDTicksForDirMod)
            {
                // Compute the projection factor
                float normalMagSq = forceNormalVector.sqrMagnitude;
                Vector3 proj = (Vector3.Dot(forceDirection, forceNormalVector) / normalMagSq) * forceNormalVector;

                // Subtract projection from forceDirection to get the sliding direction
                Vector3 slidingVector = forceDirection - proj;


                // normalized returns a zero vector for a zero input, which the next check replaces
                // with the original direction.
                forceDirectionLocal = slidingVector.y < 0 ? forceDirection : slidingVector.normalized;

                if (forceDirectionLocal == Vector3.zero)
                {
                    forceDirectionLocal = forceDirection;
                }
                else if (forceDirectionLocal.y < 0)
                {
                    forceDirectionLocal = new Vector3(forceDirectionLocal.x, 0, forceDirectionLocal.z).normalized;
                }
            }

            if (weaponId == (ushort)WeaponId.ImpulseCannon)
            {
                forceDirectionLocal *= -1;
            }
            if (weaponId == (ushort)WeaponId.ImpulseMissile)
            {
                // For the missile, the vertical lift comes from the push direction's y. It is
                // recorded before flat ground strips that y from the direction.
                forceUP = forceDirectionLocal.y;
            }

            if (!onSlope)
            {
                forceDirectionLocal = new Vector3(forceDirectionLocal.x, 0, forceDirectionLocal.z).normalized;
            }

            // Positive lift is compressed with a square root and capped. For example, missileUpMod
            // 0.5 and lift 0.5 give sqrt(0.25) = 0.5. Negative lift is scaled and floored only on
            // flat ground.
            if (forceUP > 0)
            {
                forceUP = Mathf.Sqrt(ImpulseParams.Singleton.missileUpMod * forceUP);
                if (forceUP > ImpulseParams.Singleton.missileUpModMax)
                {
                    forceUP = ImpulseParams.Singleton.missileUpModMax;
                }
            }
            if (forceUP < 0 && !onSlope)
            {
                forceUP = ImpulseParams.Singleton.missileDownMod * forceUP;
                if (forceUP < ImpulseParams.Singleton.missileDownModMax)
                {
                    forceUP = ImpulseParams.Singleton.missileDownModMax;
                }
            }



            var forceUPFactor = 1 + forceUP;
            var forceMomentumFactor = 1.0f;
            var dotProd = Vector3.Dot(controller.tankProps.rigidBody.linearVelocity.normalized, forceDirectionLocal);

            // When the tank moves against the push, the dot product is negative. The momentum term
            // is then dot times speed times up.y raised to momentumSlopeFactor. For example, a dot
            // of -0.5 at speed 10 on level ground gives -5, which momentumFinalScaling turns into
            // an adjustment of the factor of 1.
            if (dotProd < 0)
            {
                var momentum = dotProd * Mathf.Abs(controller.playerMovement.movementSpeed);
                var slopeFactor = Mathf.Pow(controller.tankProps.rigidBody.transform.up.y, ImpulseParams.Singleton.momentumSlopeFactor);
                var momentumFactor = momentum * slopeFactor;

                forceMomentumFactor += ImpulseParams.Singleton.momentumFinalScaling * momentumFactor;
            }

            var upsideDownPowerFactor = controller.upsideDown ? ImpulseParams.Singleton.upsideDownPower : 1;

            Vector3 appliedForce = force * forceUPFactor * forceMomentumFactor * upsideDownPowerFactor * forceDirectionLocal;

            // The torque is taken in the tank's local space, as the contact point's cross product
            // with the locally expressed direction. On an upright tank (up.y above 0.95), only yaw
            // is kept, at 0.1 with turbo or 0.3 without.
            Vector3 forceDirectionLocalTransformed = controller.tankProps.rigidBody.transform.InverseTransformVector(forceDirectionLocal);

            Vector3 torqueDirectionLocal = Vector3.Cross(contactPoint, forceDirectionLocalTransformed);

            if (controller.tankProps.rigidBody.transform.up.y > 0.95f)
            {
                torqueDirectionLocal.x = 0;
                torqueDirectionLocal.y *= controller.turboActive ? 0.1f : 0.3f;
                torqueDirectionLocal.z = 0;
            }

            // Torque scales with the base force only, not with the lift, momentum or upside-down
            // factors.
            Vector3 appliedTorque = ImpulseParams.Singleton.torqueScaling * force * torqueDirectionLocal;

            HitByForce(appliedForce, appliedTorque, weaponId == (ushort)WeaponId.ImpulseMissile);
        }

    }

    /// <summary>
    /// Takes 30 from the hit side's shield and 20 straight from the pool, bypassing shields. The
    /// push is horizontal only.
    /// </summary>
    public void HitByPhoenixMissile(bool hitFront, Vector3 forceDirection)
    {
        if (hitFront)
        {
            shields.front -= 30;
        }
        else
        {
            shields.back -= 30;
        }

        currentArmorHealthCombined -= 20;
        controller.playerSounds.missileImpact.Play();





        var forceDirectionLocal = new Vector3(forceDirection.x, 0, forceDirection.z).normalized * ImpulseParams.Singleton.missilePowerPhx;



        HitByPhx(forceDirectionLocal);
    }

    /// <summary>
    /// Damage beyond the shield is cut to a fifth. For example, a shield of 10 gives 10 - 25 = -15,
    /// then -3, so the shield ends at -3.001, and FixedUpdate carries that into the pool. A shield
    /// of 40 just loses 25.
    /// </summary>
    public void HitByIonCannon(bool hitFront)
    {
        float shieldLeft = hitFront ? shields.front : shields.back;

        shieldLeft -= 25;

        if (shieldLeft < 0)
        {
            shieldLeft /= 5;
        }

        if (hitFront)
        {
            if (shieldLeft < 0)
            {
                shields.front -= shields.front + 0.001f;
                shields.front += shieldLeft;
            }
            else
            {
                shields.front -= 25f;
            }
        }
        else
        {
            if (shieldLeft < 0)
            {
                shields.back -= shields.back + 0.001f;
                shields.back += shieldLeft;
            }
            else
            {
                shields.back -= 25f;
            }
        }
    }

    /// <summary>
    /// Only shields are reduced here. Any negative result is moved into the pool by the next
    /// FixedUpdate.
    /// </summary>
    public void ApplyFixedDamage(bool hitFront, float damage)
    {

        if (hitFront)
        {
            shields.front -= damage;
        }
        else
        {
            shields.back -= damage;
        }
    }

    /// <summary>
    /// Strength is whatever the hit side's shield lacks below 50, in tenths. For example, a shield
    /// of 20 adds 3 to deactTimer, and a shield of 50 or more has no effect.
    /// </summary>
    public void HitByDeactMissile(bool hitFront)
    {
        float strength = hitFront ? 50 - shields.front : 50 - shields.back;

        if (strength > 0)
        {
            controller.playerSounds.deactMissileImpact.Play();
            strength /= 10;
            controller.deactTimer += strength;


            DeactivatorUI.Singleton.CheckDeactScreen();
        }
    }

    /// <summary>
    /// Works like the deactivation hit, but the flash timer is kept within 0 to 5.
    /// </summary>
    public void HitByFlashMissile(bool hitFront)
    {
        var strength = hitFront ? 50 - shields.front : 50 - shields.back;

        if (strength > 0)
        {
            controller.playerSounds.deactMissileImpact.Play();
            strength /= 10;
            controller.flashTimer += strength;

            controller.flashTimer = Mathf.Clamp(controller.flashTimer, 0, 5);

            FlashedUI.Singleton.CheckFlashScreen();
        }
    }

    /// <summary>
    /// The drain is half of what the shield lacks below 100, plus 50. For example, a shield of 40
    /// drains 80. Battery never goes below 0.
    /// </summary>
    public void HitByBatteryMissile(bool hitFront)
    {
        float drain = hitFront ? 100 - controller.playerHealth.shields.front : 100 - controller.playerHealth.shields.back;

        drain /= 2;
        drain += 50;

        controller.playerPower.currentBattery -= drain;

        if (controller.playerPower.currentBattery < 0)
        {
            controller.playerPower.currentBattery = 0;
        }

        controller.playerSounds.deactMissileImpact.Play();
    }

    /// <summary>
    /// Takes 12 straight from the pool, bypassing shields, and applies an impulse of 1000 times the
    /// decoded direction.
    /// </summary>
    public void HitByApShell(Vector3 forceDirection)
    {
        currentArmorHealthCombined -= 12;

        controller.tankProps.rigidBody.AddForce(forceDirection * 1000, ForceMode.Impulse);

        controller.playerSounds.hitByAPShell.Play();
    }

    /// <summary>
    /// Applies no damage, only an impulse scaled by the decoded shell speed.
    /// </summary>
    public void HitByHeatShell(Vector3 forceDirection, float force)
    {
        controller.tankProps.rigidBody.AddForce(forceDirection * force, ForceMode.Impulse);
    }

    /// <summary>
    /// Riptide invokes this for each attackReport. Fields must be read in the sender's exact order
    /// and widths: 12-bit target, 5-bit weapon, hit-side bool, 14-bit shell speed, three 8-bit
    /// direction parts, three 10-bit contact parts, and then a 12-bit attacker id only on the
    /// recorded-hit path.
    /// </summary>
    [MessageHandler((ushort)ServerToClientId.attackReport)]
    private static void ClientEventAction(Riptide.Message message)
    {
        message.GetBits(12, out ushort targetId);
        message.GetBits(5, out ushort weaponId);

        if (targetId == NetworkManager.Singleton.client.Id)
        {
            var playerController = NetworkManager.Singleton.playerController;
            var playerHealth = playerController.playerHealth;
            Transform weaponPoolTransform = NetworkManager.Singleton.weaponPool.transform;
            // The weapon id indexes the weapon pool's children, so an out-of-range id stops
            // processing before any further fields are read.
            if (weaponId >= weaponPoolTransform.childCount)
            {
                Debug.LogWarning("Unknown weapon id reported in weapon collision");
                return;
            }
            float damage = weaponPoolTransform.GetChild(weaponId).GetComponent<WeaponPoolManager>().m_ShotBehavior.damage;

            if (damage > 0)
            {
                // The lancer is reset on any damaging hit, unless the lancerCell module is fitted
                // and the shields are already empty.
                if (!playerController.tankModules.lancerCell)
                {
                    playerController.playerWeapons.ResetLancer();
                }
                else
                {
                    if (playerHealth.shields.Sum() > 0)
                    {
                        playerController.playerWeapons.ResetLancer();
                    }
                }

                damage += 0.001f;
            }

            //reading the rest of the message
            bool hitFront = message.GetBool();
            // The shell speed is used only by the plasma cannon branch.
            message.GetBits(14, out ushort shellSpeed);
            float shellSpeedF = shellSpeed;


            message.GetBits(8, out ushort _x);
            message.GetBits(8, out ushort _y);
            message.GetBits(8, out ushort _z);
            // Each direction component is an 8-bit value offset by 100 and scaled by 100, so
            // 0..255 maps to -1.00..1.55. For example, 200 decodes to 1.0 and 100 to 0.
            var forceDir = new Vector3((_x - 100) / 100f, (_y - 100) / 100f, (_z - 100) / 100f);

            message.GetBits(10, out ushort p_x);
            message.GetBits(10, out ushort p_y);
            message.GetBits(10, out ushort p_z);

            // Contact point components are 10-bit values scaled by 20 and offset by 100, as the
            // shooter sends them, so 0..1023 maps to -5.00..46.15; for example 120 decodes to 1.0.
            var localContactPoint = new Vector3((p_x - 100) / 20f, (p_y - 100) / 20f, (p_z - 100) / 20f);
            // Impulse weapons always record the attacker. Other weapons do so only when their
            // damage exceeds the hit side's shield, that is, when the hit will reach the pool.
            bool isMissile = weaponId == (ushort)WeaponId.ImpulseMissile || weaponId == (ushort)WeaponId.ImpulseCannon;

            if (!isMissile)
            {
                isMissile = hitFront ? playerHealth.shields.front < damage : playerHealth.shields.back < damage;  // 0.001f added to damage to avoid syncing problems
            }
            if (isMissile)
            {
                // The previous attacker and tick move into the "2" fields before the new id is
                // read from the message and the current server tick is stored.
                playerHealth.lastHitByPlayerId2 = playerHealth.lastHitByPlayerId;
                message.GetBits(12, out playerHealth.lastHitByPlayerId);
                playerHealth.lastHitByWhen2 = playerHealth.lastHitByWhen;
                playerHealth.lastHitByWhen = NetworkManager.Singleton.ServerTick;
            }

            playerHealth.shotCounter += 1;

            // A hit while airborne disables rockets.
            if (!playerController.grounded)
            {
                playerController.rocketsEnabled = false;
            }

            playerController.loggingOut = false;
            switch (weaponId)
            {
                case (ushort)WeaponId.IonCannon:
                    playerHealth.HitByIonCannon(hitFront);
                    break;
                case (ushort)WeaponId.ImpulseMissile:
                    playerHealth.HitByImpulseMissile(localContactPoint, weaponId, forceDir);
                    break;
                case (ushort)WeaponId.ImpulseCannon:
                    playerHealth.HitByImpulseMissile(localContactPoint, weaponId, forceDir);
                    break;
                case (ushort)WeaponId.PhoenixMissile:
                    playerHealth.HitByPhoenixMissile(hitFront, forceDir);
                    break;
                case (ushort)WeaponId.DeactMissile:
                    playerHealth.HitByDeactMissile(hitFront);
                    break;
                case (ushort)WeaponId.FlashMissile:
                    playerHealth.HitByFlashMissile(hitFront);
                    break;
                case (ushort)WeaponId.BatteryMissile:
                    playerHealth.HitByBatteryMissile(hitFront);
                    break;
                case (ushort)WeaponId.APHeavyAugment:
                    playerHealth.HitByApShell(forceDir);
                    break;
                case (ushort)WeaponId.PlasmaCannon:
                    playerHealth.HitByHeatShell(forceDir, shellSpeedF);
                    break;
                // Weapons without a dedicated handler subtract their pool-defined damage from the
                // hit side's shield.
                default:
                    playerHealth.ApplyFixedDamage(hitFront, damage);
                    break;
            }
        }
        else
        {
            Debug.LogWarning("ClientId mismatch with weapon collison reported");
        }

    }

}
