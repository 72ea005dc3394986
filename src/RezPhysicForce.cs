using System.Collections;
using System.Collections.Generic;
using Enviro;
using UnityEngine;

public class RezPhysicForce : MonoBehaviour
{
    [Header("Force Vars")]
    public float radius = 12.0F;
    public float force = 1600.0F;
    public float upwardModifier = 0.4f;
    public float delay = 0.2f;
    
    [Header("Damage Vars")]
    public bool damage_enabled = true;
    public float damage_shields = 9f;
    public float damage_armor = 6f;
    public float damage_radius_start = 2f; //full damage
    public float damage_radius_end = 12f; //zero damage

    [Header("Serialized")] 
    [SerializeField]
    private float _damage_radius;
    [SerializeField]
    private float _dr;
    private LayerMask self;

    private void Awake()
    {
        self = LayerMask.GetMask("Self");
        // Computed once in Awake; later inspector changes to the start or end radius do not update
        // it.
        _damage_radius = damage_radius_end - damage_radius_start;
    }
    private void OnEnable()
    {
        // Runs on every enable, so a pooled object reused later explodes again.
        StartCoroutine(Explode());
    }
    
    //ONLY COMPUTE THIS ON THE FIRST CORRECT COLLIDER. STOPS ENHANCED DAMAGE
    private Vector3 _RayDirection(Vector3 location){ //ensure raycast just goes out from that one explosive point from a wrong angle
        return (location - transform.position).normalized;
        
    }
    /// <summary>
    /// Returns true only when the ray toward the point first hits a layer 6 collider, which lets
    /// the caller stop after the first success.
    /// </summary>
    private bool _ExplosionForce(Vector3 locationPoint){
        RaycastHit hit;
        Vector3 ray_direction = _RayDirection(locationPoint);
        bool has_hit = Physics.Raycast(transform.position, ray_direction, out hit, radius);
        bool _worked = false;
        
        // Any collider in between blocks the blast, so cover stops both the push and the damage.
        if (has_hit && hit.transform.gameObject.layer == 6)
        {
            Vector3 ray_direction_force = force * ray_direction;
            // Only the vertical part is scaled, so an upwardModifier below 1 flattens the push.
            Vector3 ray_direction_force_final = new Vector3(ray_direction_force.x, upwardModifier * ray_direction_force.y, ray_direction_force.z);
            NetworkManager.Singleton.playerController.tankProps.rigidBody.AddForce(ray_direction_force_final, ForceMode.Impulse);
            _worked = true;
            
            //Damage Calculations / Checks
            if (damage_enabled) //apply Damage
            {
                float damage_factor = 1.0f;
                float dr_sqrt = Mathf.Sqrt(_dr);
                if (dr_sqrt > damage_radius_start)
                {
                    if (dr_sqrt > damage_radius_end) { //out of range of dmg
                        damage_factor = 0.0f;

                    } else { //in linear decline in power as function of pow 0.5
                        // Example: start 2, end 12, distance 4.5 gives 1 - sqrt(2.5/10) = 0.5.
                        damage_factor = 1.0f - Mathf.Sqrt((dr_sqrt - damage_radius_start) / _damage_radius);
                    }
                }
                damage_factor = Mathf.Clamp(damage_factor, 0f, 1f);
                
                //shells do not exist anymore, but this is a safety check
                if (damage_factor > 0)
                {
                    // Ids below 10000 index the player pool directly; larger ids skip the team
                    // colour check and always count as hostile.
                    ushort fromClientId = GetComponentInParent<ObjectBehavior>().fromClientId;
                    bool isOtherPlayer = false;
                    //1-1 if not a scenery object, it must be a player object
                    if (fromClientId < 10000)
                    {
                        isOtherPlayer = NetworkManager.Singleton.playerPool.players[fromClientId].color.colorId != NetworkManager.Singleton.playerController.config.color.colorId;
                    }
                    else
                    {
                        //glitch projectiles always do damage
                        isOtherPlayer = true;
                    }

                    if (isOtherPlayer)
                    {
                        HealthController pH = NetworkManager.Singleton.playerController.playerHealth;
                        
                        bool successfulFire = true;
                        //client pluto hitreg, cant change dmg as this is called on clients
                        //do not update damage ids if less than 40 arial ticks (cancelled if not arial tho)
                        if (fromClientId > 50000)
                        {
                            // For ids above 50000 the attacker record only updates while
                            // arialTimer is under 40, but the damage below still applies.
                            successfulFire = NetworkManager.Singleton.playerController.arialTimer < 40;
                        }
                    
                        //do not update 
                        if (successfulFire)
                        {
                            // Shifting the previous attacker into the second slot keeps the last
                            // two hits; RampManager reads lastHitByWhen for its bounce penalty.
                            pH.lastHitByPlayerId2 = pH.lastHitByPlayerId;
                            pH.lastHitByPlayerId = fromClientId;
                            pH.lastHitByWhen2 = pH.lastHitByWhen;
                            pH.lastHitByWhen = NetworkManager.Singleton.ServerTick;
                        } 
                        pH.shotCounter++;

                        //if you aren't grounded and firing, the rockets are disabled on the first shot
                        if (!NetworkManager.Singleton.playerController.grounded)
                        {
                            NetworkManager.Singleton.playerController.rocketsEnabled = false;
                        }
                        
                        //front / rear damages both of these cases derived from how damage was handled in shells
                        if (Vector3.Dot(ray_direction, NetworkManager.Singleton.playerController.tankProps.transform.forward) > 0)
                        {
                            NetworkManager.Singleton.playerController.playerHealth.shields.back -= (damage_shields * damage_factor);
                        }
                        else
                        {
                            NetworkManager.Singleton.playerController.playerHealth.shields.front -= (damage_shields * damage_factor);
                        }
                        NetworkManager.Singleton.playerController.playerHealth.currentArmorHealthCombined -= (damage_armor * damage_factor);
                    }
                }
            } 
        }
        return _worked;
    }

    private IEnumerator Explode()
    {
        yield return (new WaitForSeconds(delay));

        // Distance is taken once, after the first delay; a tank that moves later is still judged
        // by this cached value.
        _dr = (transform.position - NetworkManager.Singleton.playerController.tankProps.rigidBody.position).sqrMagnitude; //cached distance squared from player
        // Farther blasts wait longer: at 20 units, 400/1000 adds 0.4 s on top of delay.
        var time_wait = delay + _dr / 1000f;

        yield return (new WaitForSeconds(time_wait)); //rocket hangs around 0.2-4ms.
        
        // The 1.25 factor lets distances up to about 1.12 times the radius try the rays, though
        // each ray still reaches only radius.
        if (_dr < 1.25f * radius * radius) {
            Controller controller = NetworkManager.Singleton.playerController;
            Vector3 position = controller.tankProps.rigidBody.position;
            Vector3 forward = controller.tankProps.rigidBody.transform.forward;
            Vector3 right = controller.tankProps.rigidBody.transform.right;
            
            // Up to four probe points, front right, front left, back right, back left, are tried
            // in order so damage applies at most once.
            Vector3 center_front = position + 1.2f * forward;
            Vector3 center_back = position - 0.5f * forward;
            
            Vector3 adjustment = 0.5f * right;
            Vector3 force_location_target = center_front + adjustment;
            bool successfulSearch = _ExplosionForce(force_location_target);
            if (!successfulSearch) {
                Vector3 force_location_target2 = center_front - adjustment;
                successfulSearch = _ExplosionForce(force_location_target2);    
            } 
            if (!successfulSearch) {
                Vector3 force_location_target3 = center_back + adjustment;
                successfulSearch = _ExplosionForce(force_location_target3);
            } 
            if (!successfulSearch) {
                Vector3 force_location_target4 = center_back - adjustment;
                successfulSearch = _ExplosionForce(force_location_target4);
            } 
        }
    }
}
