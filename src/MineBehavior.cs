using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MineBehavior : MonoBehaviour
{
    public Rigidbody rb;
    private MinePoolManager_v2 minePoolManager;

    public int colorId;
    public ushort ownerClientId;
    public ushort mineId;
    private bool triggered = false;

    [Header("Mine Properties")]
    public int mineType; // Should only be 0, 1, or 2 but range is 0, 1, 2, 3, 4, 5, 6
    public ushort explosionId;

    [Header("Damage Properties")]
    public float damageMinRadiusSqr;    
    public float damageMaxRadiusSqr;
    public float dmgArmor;
    public float dmgShields;
    public float force;
    public float delay;

    // Unique npcId,
    // 0 is net mine, 1 is base mine, 2 is spike mine, 3 is device neutral, 4 is device colored    // 0.  Net mine:      Sine * Cosine / npcId of owner client Id  
    //    [20000, 25000 - 1]
    // 1.  Base mine:     Sine * npcId of owner client Id (we don't listen to our own mine hits on client)    
    //    [25000, 30000 - 1]
    // 2.  Spike mine:    Cosine * npcId or owner client id
    //    [30000, 35000 - 1]
    // 3.  Feed Neutral:  Tan * npcId or owner client id
    //    [35000, 40000 - 1]
    // 4.  Feed Owned:    Cot * npcId of owner client id
    //    [40000, 45000 - 1]
    // 5.  Drone:      Tanh + feedId + weaponId * weaponDamage
    //    [50000] + base colorId/player color
    // 6.  Bot Gun:    Tanh (+ botId?)    
    //     [55000] + Bot ID    
    // 7.  Arena Device  
    //     [60000] + Arena Device ID
    // 8.  Player Downed?
    //    clientId + [65000]

    [SerializeField] private int _npcId; 

    void Awake()
    {        
        rb = transform.GetComponent<Rigidbody>();
        minePoolManager = transform.GetComponentInParent<MinePoolManager_v2>();
    }

    private void _SetMatsColors()
    {
        // Hold persistent reference set in Awake, just alter attributes here
        Renderer R = transform.GetChild(0).GetChild(0).GetComponent<Renderer>();
        Material mat = R.materials[0];
        mat.color = ColorConversion.getRGBMineColor(colorId);
        R.materials[0] = mat;
    }

    public void OnDisable()
    {
        ownerClientId = 0;
        SetProps(0, 0, 0);
        rb.isKinematic = true;
        triggered = false;        
    }

    // Mine Deploy ID is arena wide network mine id [0-2]    
    public void SetProps(ushort fromClientId, int setMineType, ushort localMineId)
    {
        // Client id 0 means the local player, so its colour comes from the local player manager.
        ownerClientId = fromClientId > 0 ? fromClientId : (ushort)0;
        mineType = setMineType;
        // Determine color id from player of origin
        colorId = ownerClientId == 0
                    ? PlayerPool.Singleton.localPlayerManager.color.colorId
                    : PlayerPool.Singleton.players[fromClientId].color.colorId;

        // Because GetRGBTankColor is an expensive access to dictionary, run infrequently
        _SetMatsColors();

        mineId = localMineId;
        
        // Types 0-2 are shifted into a block of 300 ids per colour. Example: colour 3, local id 5
        // gives 605.
        if(setMineType < 3)
        {
            ushort arenaMineIdOffset = (ushort)(((colorId - 1) * GameParams.maxMineTypePerColor));
            mineId += arenaMineIdOffset;
        }

        _SetNPCId();
    }

    private void _SetNPCId()
    {
        // Multiply set the offsets per mine type by its constant "prime proof" multiplier needed for T.M.E. NPCIDS
        _npcId = 20000;
        // Example: mine type 1 owned by client 12 gives 20000 + 5000 + 12 = 25012, inside the
        // base-mine range.
        _npcId += 5000 * mineType;

        // Offset by clientId = ownerClientId + npcIdOffsetValue (always less than 65535)
        _npcId += ownerClientId;

    }
    public void ExplodeAnimation()
    {
        // spawn explosion with everyone
        ExplosionPool.Singleton.SpawnObject(explosionId, transform.position, 0);
    }
    public void Sweep(ushort fromClientId)
    {
        ownerClientId = fromClientId;

        // Update NPC ID with new owner client id
        _SetNPCId();
        _TriggerSequence();
    }

    public void TriggerMine()
    {
        StartCoroutine(_TriggerMine());
    }

    private void _TriggerSequence()
    {
        // Spawn explosion object
        ExplodeAnimation();

        // Assign damage    
        AssignDamage();

        // deactivate & release
        triggered = false;        
        // The mine is released to the pool here, and OnDisable then resets its owner and kinematic
        // state.
        minePoolManager.pool.Release(gameObject);
    }

    public void AssignDamage()
    {
        // Check if eligible
        Vector3 position = transform.position - NetworkManager.Singleton.playerController.playerTank.transform.position;
        float dist = position.magnitude;
        
        // These fields are compared with a plain, unsquared distance, so they have to hold radii
        // in world units despite their names.
        if (dist < damageMinRadiusSqr)
        {
            dist = damageMinRadiusSqr;
        }

        if (dist < damageMaxRadiusSqr)
        {
            // clamp distances and turn it into 0 to 1 value by player exposure to mine
            float diff = dist - damageMinRadiusSqr;
            // Falls off linearly. Example: min 2, max 10, distance 6 gives 1 - 4/8 = 0.5 of full
            // damage.
            float tFactor = 1 - (diff / (damageMaxRadiusSqr - damageMinRadiusSqr));
            tFactor = Mathf.Clamp(tFactor, 0, 1);

            // Armor Damage
            if (dmgArmor > 0)
            {
                float realtiveArmorDamage = tFactor * dmgArmor;
                // Damage is added into the pool manager's totals, so several mines in one step
                // stack.
                minePoolManager.armorDamage += realtiveArmorDamage;
            }

            // Shield Damage - Clamped in the ServerHealth.cs method
            if (dmgShields > 0 || mineType == 1)
            {

                // shift damage to sheild
                Vector3 towards = NetworkManager.Singleton.playerController.playerTank.transform.forward;
                Vector3 towardsMineNormal = position.normalized;
                // Just assume x and z for dot product, point on horizontal plane for shield test
                float dot = towardsMineNormal.x * towards.x + towardsMineNormal.z * towards.z;

                if (dmgShields > 0)
                {
                    float realtiveShieldDamage = tFactor * dmgShields;
                    // A positive dot means the mine lies ahead of the tank, so the front shield
                    // takes the hit.
                    if (dot >= 0)
                    {
                        minePoolManager.shieldsDamageFront += realtiveShieldDamage;
                    }
                    else
                    {
                        minePoolManager.shieldsDamageRear += realtiveShieldDamage;
                    }
                }


                if (mineType == 1)
                {
                    // Front counts with half rate vs rearwards
                    if (dot >= 0)
                    {
                        // A side with shields up adds 1 s of deactivation; a side with shields
                        // down adds 2 s.
                        float frontDeactFactor = NetworkManager.Singleton.playerController.playerHealth.shields.front > 0 ? 1f : 2f;
                        minePoolManager.deactTime += frontDeactFactor;
                    }
                    else
                    {
                        float backDeactFactor = NetworkManager.Singleton.playerController.playerHealth.shields.back > 0 ? 1f : 2f;
                        minePoolManager.deactTime += backDeactFactor;
                    }
                }
            }

            // Apply force
            if (force > 0)
            {
                // this makes rotation easier
                position -= new Vector3(0, 0.25f, 0);
                Vector3 dirForce = -position.normalized;

                minePoolManager.forceAmount += tFactor * force * dirForce;
                // The torque point sums scaled offsets across mines and is not normalised here.
                minePoolManager.torquePoint += tFactor * position;
            }
            if (dmgArmor > 0 || dmgShields > 0 || force > 0)
            {
                // Triggers animation for player
                NetworkManager.Singleton.playerController.playerHealth.lastHitByPlayerId = (ushort)_npcId;
                NetworkManager.Singleton.playerController.playerHealth.lastHitByWhen = NetworkManager.Singleton.ServerTick;
            }
        }
    }
    void OnCollisionEnter(Collision col)
    {
        //Terrain =   layer = 0
        if (col.gameObject.layer == 0)
        {

            Vector3 normal = col.contacts[0].normal;
            // On landing on terrain the mine freezes and aligns its up axis with the surface.
            rb.isKinematic = true;
            // Rotate transform so that normal points upward in same eigen-basis.
            transform.up = normal;
        }
    }


    private void OnTriggerEnter(Collider col)
    {
       
        if (mineType < 3 && !triggered)
        {
            // trigger sweep
            Controller controller = col.gameObject.GetComponentInParent<Controller>();

            // The manager's trigger list is keyed by mineId, so each mine is reported once until
            // the list is cleared.
            if (controller != null && controller.config.color.colorId != colorId && !minePoolManager.triggerList.Contains(mineId))
            {
                minePoolManager.triggerList.Add(mineId);
                minePoolManager.lastTriggerTick = NetworkManager.Singleton.ServerTick;
                triggered = true;
            }
        }
    }
    private void OnTriggerExit(Collider col)
    {
        // Any collider leaving clears the flag, even one that did not trigger the mine.
        triggered = false;
    }
    private IEnumerator _TriggerMine()    
    {
        float counter = 0;
        while (counter < delay)
        {
            counter += Time.deltaTime;
            yield return null;
        }
        _TriggerSequence();
    }
}
