/*
 * Runs the local player's weapon loop. Awake sizes per-weapon charge and cooldown arrays from
 * WeaponPool, FixedUpdate refills charge from the battery, and Update checks input and readiness
 * before Shoot spawns a projectile. Ids below 10 use charge and battery, 10 to 15 are missiles
 * with a shared cooldown, 16 and 17 are AP and HEAT rounds, and 8 is the lancer.
 * InitCurrentLoadedWeaponParams maps the selected equipped slot to a pool index. Each shot also
 * records its position, rotation and server tick for prediction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// assigned to each player
public class WeaponsController : MonoBehaviour
{
    /// <summary>
    /// Set to the weapon pool's child count, and every per-weapon array is this long, so a weapon
    /// id is a child index of the pool.
    /// </summary>
    [SerializeField] int numWeapons;
    [SerializeField] int numLoadedWeapons;
    /// <summary>
    /// The position in equippedWeaponIds, which the next field turns into a pool id.
    /// </summary>
    [SerializeField] int currentLoadedWeaponIndex;
    public int currentLoadedWeaponPoolIndex;

    //internal physics scripts
    public Camera cameraInfo;
    public Transform turretTransform;
    public Transform turretTransformLocal;

    //global weapon prefab pool
    public WeaponPool weaponPool;

    //Holders for current tank equipped parameters for each weapon
    public float[] m_batteryDrain;
    float[] m_shotRate;
    /// <summary>
    /// The Time.time after which each weapon may fire again.
    /// </summary>
    public float[] m_shootRateTimeStamp;
    /// <summary>
    /// Ranges from 0 to 1, and a weapon may fire only at 1.
    /// </summary>
    public float[] m_currentCharge;

    //timer to prevent switching weapons rapidly
    public float m_switchWeaponTimer, m_missileWeaponTimer;
    
    //last shot, kept for client prediction
    public ushort lastWeaponIdFired;
    public uint lastWeaponFiredServerTick;
    public Vector3 lastWeaponFiredPos;
    public Quaternion lastWeaponFiredRot;
    public Vector3 lastWeaponFiredForward;

    //global anchors
    public Controller playerController;

    //lancer
    IEnumerator lancerRoutine;
    public bool lancerRecharging = false;

    /// <summary>
    /// Shoot sets this and the next _NextWeapon clears it, so the switch delay starts only on the
    /// first switch after a shot.
    /// </summary>
    bool triggerWeaponTimer = false;

    void OnDisable()
    {
        // Clears the prediction record when the controller is disabled.
        lastWeaponIdFired = 0;
        lastWeaponFiredServerTick = 0;
    }

    void Awake()
    {
        numWeapons = weaponPool.transform.childCount;
        m_batteryDrain = new float[numWeapons];
        m_shotRate = new float[numWeapons];
        m_shootRateTimeStamp = new float[numWeapons];
        m_currentCharge = new float[numWeapons];
        for(int i = 0; i < numWeapons; i++)
        {
            m_batteryDrain[i] = weaponPool.GetBatteryDrain((ushort)i);
            m_shotRate[i] = weaponPool.GetShotRate((ushort)i);
            // Charges start empty, so each weapon must fill up in FixedUpdate before its first
            // shot.
            m_shootRateTimeStamp[i] = 0;
            m_currentCharge[i] = 0f;
        }
    }

    private void Start()
    {
        Init();
    }

    void _ReInit()
    {
        // Called after a round type runs out. It re-reads the loaded count and, if any weapons
        // remain, selects slot 0; otherwise the indices are left unchanged.
        numLoadedWeapons = playerController.tankModules.equippedWeaponIds.Count;
        if (numLoadedWeapons > 0)
        {
            currentLoadedWeaponIndex = 0;
            InitCurrentLoadedWeaponParams(0);
        }
    }

    public void Init()
    {
        numLoadedWeapons = playerController.tankModules.equippedWeaponIds.Count;

        //get local refernces
        cameraInfo = GetComponentInChildren<Camera>();
        // Depends on the camera's parent having turret transforms at children 2 and 3, and Shoot
        // fires from child 3.
        turretTransform = cameraInfo.transform.parent.transform.GetChild(2); //includes delay
        turretTransformLocal = cameraInfo.transform.parent.transform.GetChild(3);

        currentLoadedWeaponIndex = 0;
        InitCurrentLoadedWeaponParams(0);
        
        if(InventoryUI.Singleton != null)
        {
            InventoryUI.Singleton.UpdateWeaponsText();
        }
        if (CrosshairsUI.Singleton != null)
            CrosshairsUI.Singleton.ActivateNewCrosshair(); // the crosshair follows the first loaded weapon, as Tab's does
    }

    public bool InCoolDownMode()
    {
        // Reads the stamps of the controller held by NetworkManager. The 0.1 s margin ends
        // cooldown mode just before firing is allowed, so a stamp of 5.0 reports false from 4.9.
        float cooldownTimer = NetworkManager.Singleton.playerController.playerWeapons.m_shootRateTimeStamp[currentLoadedWeaponPoolIndex] - 0.1f;
        if(Time.time < cooldownTimer || m_switchWeaponTimer > Time.time)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void ResetLancer()
    {
        //re-initialize lancer charge params to 0
        m_shootRateTimeStamp[8] = Time.time;
        m_currentCharge[8] = 0f;
        InventoryUI.Singleton.UpdateWeaponsText();
    }

    void InitCurrentLoadedWeaponParams(int weaponIndex)
    {
        if (numLoadedWeapons > 0)
        {
            // Only slots below 10 are mapped. The calls Update makes with 10 to 15 leave the pool
            // index unchanged, and Shoot receives the missile id directly.
            if (weaponIndex < 10)
            {
                currentLoadedWeaponPoolIndex = playerController.tankModules.equippedWeaponIds[weaponIndex];

                // With the pack multiplier on, pool ids below 7 move to the next pool entry, so
                // equipped id 3 fires pool weapon 4.
                if (currentLoadedWeaponPoolIndex < 7)
                {
                    if (playerController.tankModules.packMultiplierEnabled)
                    {
                        currentLoadedWeaponPoolIndex = playerController.tankModules.equippedWeaponIds[weaponIndex] + 1;
                    }
                }
            }
        }
    }

    bool _IsValidFireMode(int weaponId)
    {
        // Fire mode needs a CameraCulling hit on a player, or a hit distance above 0.2499 or below
        // 0.01. Distances in between block firing.
        bool fireModeActive = (CameraCulling.Singleton.hitPlayerManager != null);
        if (!fireModeActive)
        {
            fireModeActive = (CameraCulling.Singleton.hitDistance > 0.2499f);
            if (!fireModeActive)
                fireModeActive = CameraCulling.Singleton.hitDistance < 0.01f;
        }
        // The deact and battery checks apply only to ids below 10, and ids 16 and 17 also need at
        // least one round in stock.
        return fireModeActive
            && !(Time.time < m_switchWeaponTimer) // weapon switch delay ok
            && !(Time.time < m_shootRateTimeStamp[weaponId])
            && m_currentCharge[weaponId] >= 1
            && !playerController.inRecon //not in drone mode
            && !playerController.typingInChat
            && !(weaponId < 10 && playerController.deactTimer > 0f) // and not deacted
            && !(weaponId < 10 && playerController.playerPower.currentBattery == 0) // and enough battery
            && !(weaponId == 16 && !(NetworkManager.Singleton.playerController.tankModules.apRounds > 0)) // and rounds left
            && !(weaponId == 17 && !(NetworkManager.Singleton.playerController.tankModules.heatRounds > 0));
    }

    void FixedUpdate () {
        float timeStamp = Time.time;
        // Charges every weapon each step, not only the selected one. With a 2 s shot rate and 0.02
        // s steps, each step adds 0.01 charge and drains 0.01 × batteryDrain.
        for (int i = 0; i < m_shootRateTimeStamp.Length; i++)
        {
            if(m_currentCharge[i] < 1f)
            {
                bool AllowCharge = true;
                if (i == 8)
                {
                    // The lancer charges only while it is enabled, but the other code in this loop
                    // still runs for it.
                    AllowCharge = NetworkManager.Singleton.playerController.tankModules.lancerEnabled;
                }

                if(AllowCharge){
                    float timeFraction = Time.deltaTime / m_shotRate[i];
                    float powerDrainFraction = timeFraction * m_batteryDrain[i];

                    //if we have the battery allow charging
                    if (NetworkManager.Singleton.playerController.playerPower.currentBattery > powerDrainFraction)
                    {
                        // The battery must strictly exceed this step's cost; otherwise the step
                        // adds no charge at all.
                        NetworkManager.Singleton.playerController.playerPower.currentBattery -= powerDrainFraction;
                        m_currentCharge[i] += timeFraction;
                        if (m_currentCharge[i] > 1f)
                        {
                            // Clamped so the readiness check of at least 1 holds without going
                            // over.
                            m_currentCharge[i] = 1f;
                        }
                    }
                }
                
                if (i == 8)
                {
                    if (AllowCharge)
                    {
                        //while the lancer charges update UI
                        InventoryUI.Singleton.UpdateWeaponsText();
                    }
                }
            }
        }
    }

    public void LancerDeCharge()
    {
        if (lancerRecharging)
        {
            StopCoroutine(lancerRoutine);
        }

        // A running drain routine is stopped before a new one starts, so two routines never refund
        // battery at the same time.
        lancerRoutine = _LancerDeCharge();
        StartCoroutine(lancerRoutine);
    }

    IEnumerator _LancerDeCharge()
    {
        lancerRecharging = true;
        // The step is computed once, from the deltaTime of the starting frame, and reused every
        // frame until the loop ends.
        float timeFraction = Time.deltaTime / m_shotRate[8];
        float powerDrainFraction = timeFraction * m_batteryDrain[8];
        // Refunds battery and lowers charge each frame until the charge reaches 0 or the lancer is
        // enabled again.
        while (m_currentCharge[8] > 0f && !NetworkManager.Singleton.playerController.tankModules.lancerEnabled)
        {
            NetworkManager.Singleton.playerController.playerPower.currentBattery += powerDrainFraction;
            m_currentCharge[8] -= timeFraction;
            InventoryUI.Singleton.UpdateWeaponsText();
            yield return null;
        }
        lancerRecharging = false;
    }

    void _NextWeapon()
    {
        if (numLoadedWeapons > 0)
        {
            // Wraps around, so with 3 weapons loaded, index 2 goes back to 0.
            currentLoadedWeaponIndex++;
            currentLoadedWeaponIndex = currentLoadedWeaponIndex % numLoadedWeapons;
            InitCurrentLoadedWeaponParams(currentLoadedWeaponIndex);
            //trigger switch weapon delay timer
            if (triggerWeaponTimer)
            {
                m_switchWeaponTimer = Time.time + GameParams.switchWeaponCooldownTimer;
                triggerWeaponTimer = false;
            }
            //update crosshairs
            CrosshairsUI.Singleton.ActivateNewCrosshair();
            InventoryUI.Singleton.UpdateWeaponsText();
        }
    }

    private void Update()
    {
        // Switching needs more than one loaded weapon and no recon mode.
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.SwitchWeapon) && !NetworkManager.Singleton.playerController.inRecon && (numLoadedWeapons > 1))
        {
            _NextWeapon();
        }

        // Main fire checks a held key, while the missile branches below check key presses, and
        // those are considered only when this branch does not enter.
        if (CustomInputManager.Singleton.GetKey(KeybindingActions.FireMain) // fire button
            && numLoadedWeapons > 0 // we have equipped the weapon 
            && playerController.playerPower.currentBattery > 0 // and enough power
            && _IsValidFireMode(currentLoadedWeaponPoolIndex) // and ready to fire
        ){
            // Resolves the pool index again so a changed pack multiplier is used for this shot,
            // which fires only when that weapon is ready too.
            InitCurrentLoadedWeaponParams(currentLoadedWeaponIndex);
            if (_IsValidFireMode(currentLoadedWeaponPoolIndex))
                Shoot((ushort)currentLoadedWeaponPoolIndex);
            
        //track impulse missiles
        }else if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MissileImpulse) && _IsValidFireMode(10) && NetworkManager.Singleton.playerController.tankModules.impulseMissiles > 0)
        {
            InitCurrentLoadedWeaponParams(10);
            Shoot(10);
            // One missile is spent per shot. The following call restores the main pool index, and
            // the UI shows the new count.
            NetworkManager.Singleton.playerController.tankModules.impulseMissiles--;
            InitCurrentLoadedWeaponParams(currentLoadedWeaponIndex);
            InventoryUI.Singleton.UpdateWeaponsText();

          //track phoenix missiles
        }else if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MissilePhoenix) && _IsValidFireMode(11) && NetworkManager.Singleton.playerController.tankModules.phoenixMissiles > 0)
        {
            InitCurrentLoadedWeaponParams(11);
            Shoot(11);
            NetworkManager.Singleton.playerController.tankModules.phoenixMissiles--;
            InitCurrentLoadedWeaponParams(currentLoadedWeaponIndex);
            InventoryUI.Singleton.UpdateWeaponsText();

          //track deact missiles
        }else if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MissileDeact) && _IsValidFireMode(12) && NetworkManager.Singleton.playerController.tankModules.deactMissiles > 0)
        {
            InitCurrentLoadedWeaponParams(12);
            Shoot(12);
            NetworkManager.Singleton.playerController.tankModules.deactMissiles--;
            InitCurrentLoadedWeaponParams(currentLoadedWeaponIndex);
            InventoryUI.Singleton.UpdateWeaponsText();

          //track flash missiles
        }else if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MissileFlash) && _IsValidFireMode(13) && NetworkManager.Singleton.playerController.tankModules.flashMissiles > 0)
        {
            InitCurrentLoadedWeaponParams(13);
            Shoot(13);
            NetworkManager.Singleton.playerController.tankModules.flashMissiles--;
            InitCurrentLoadedWeaponParams(currentLoadedWeaponIndex);
            InventoryUI.Singleton.UpdateWeaponsText();

          //track battery missiles
        }else if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MissileBattery) && _IsValidFireMode(14) && NetworkManager.Singleton.playerController.tankModules.batteryMissiles > 0)
        {
            InitCurrentLoadedWeaponParams(14);
            Shoot(14);
            NetworkManager.Singleton.playerController.tankModules.batteryMissiles--;
            InitCurrentLoadedWeaponParams(currentLoadedWeaponIndex);
            InventoryUI.Singleton.UpdateWeaponsText();

          //track scoripon missiles
          }else if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MissileScorpion) && _IsValidFireMode(15) && NetworkManager.Singleton.playerController.tankModules.scorpionMissiles > 0)
        {
            InitCurrentLoadedWeaponParams(15);
            Shoot(15);
            NetworkManager.Singleton.playerController.tankModules.scorpionMissiles--;
            InitCurrentLoadedWeaponParams(currentLoadedWeaponIndex);
            InventoryUI.Singleton.UpdateWeaponsText();
        }
    }

    void Shoot(ushort weaponId)
    {
        //set cooldown and signal to start the weapon switch delay
        m_shootRateTimeStamp[weaponId] = Time.time + m_shotRate[weaponId];
        triggerWeaponTimer = true;

        // resync missiles to the same cooldown
        if(weaponId > 9)
        {
            if(weaponId != 10)
            {
                m_shootRateTimeStamp[10] = m_shootRateTimeStamp[weaponId];
            }

            if(weaponId != 11)
            {
                m_shootRateTimeStamp[11] = m_shootRateTimeStamp[weaponId];
            }

            if(weaponId != 12)
            {
                m_shootRateTimeStamp[12] = m_shootRateTimeStamp[weaponId];
            }

            if(weaponId != 13)
            {
                m_shootRateTimeStamp[13] = m_shootRateTimeStamp[weaponId];
            }

            if(weaponId != 14)
            {
                m_shootRateTimeStamp[14] = m_shootRateTimeStamp[weaponId];
            }

            if(weaponId != 15)
            {
                m_shootRateTimeStamp[15] = m_shootRateTimeStamp[weaponId];
            }
        }

        //spawn weapon projectile
        weaponPool.SpawnWeapon(weaponId, turretTransformLocal.position, turretTransformLocal.rotation, turretTransformLocal.forward, NetworkManager.Singleton.client.Id, false, false);

        //de-charge main weapons
        if(weaponId < 10)
        {
            // Only ids below 10 lose their charge; missiles and rounds are limited by cooldown and
            // stock instead.
            m_currentCharge[weaponId] = 0;
        }

        //record for prediction
        lastWeaponIdFired = weaponId;
        // The id, server tick and turret pose are kept together so client prediction can replay
        // this shot.
        lastWeaponFiredServerTick = NetworkManager.Singleton.ServerTick;
        lastWeaponFiredPos = turretTransformLocal.position;
        lastWeaponFiredRot = turretTransformLocal.rotation;
        lastWeaponFiredForward = turretTransformLocal.forward;

        //if we are using a conumable,
        if(weaponId > 15 && weaponId < 18)
        {
            //apply recoil using main gun forward vector
            var tempForwardDir = NetworkManager.Singleton.playerController.playerAim.cameraTransform.transform.forward;
            NetworkManager.Singleton.playerController.tankProps.rigidBody.AddForce(-tempForwardDir* 1000, ForceMode.Impulse);

            //decrease the number of consumables we have
            if(weaponId == 16)
            {
                NetworkManager.Singleton.playerController.tankModules.apRounds--;
                // When the last round is spent, the weapon is removed by id and by name, _ReInit
                // selects slot 0, and _NextWeapon moves on to slot 1 modulo the new count, so with
                // 3 weapons left the selection lands on slot 1.
                if(NetworkManager.Singleton.playerController.tankModules.apRounds == 0){
                    NetworkManager.Singleton.playerController.tankModules.equippedWeaponIds.Remove(16);
                    NetworkManager.Singleton.playerController.tankModules.equippedWeaponNames.Remove("AP Round");
                    _ReInit();
                    _NextWeapon();
                }
                
                InventoryUI.Singleton.UpdateWeaponsText();
                
            }else if(weaponId == 17)
            {
                NetworkManager.Singleton.playerController.tankModules.heatRounds--;
                if(NetworkManager.Singleton.playerController.tankModules.heatRounds == 0){
                    NetworkManager.Singleton.playerController.tankModules.equippedWeaponIds.Remove(17);
                    NetworkManager.Singleton.playerController.tankModules.equippedWeaponNames.Remove("HEAT Round");
                    _ReInit();
                    _NextWeapon();
                }
                
                InventoryUI.Singleton.UpdateWeaponsText();
            }
            
        }
    }
}
