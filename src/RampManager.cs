using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RampManager : MonoBehaviour
{
    private LayerMask rampMask;

    private void Start()
    {
        rampMask = LayerMask.GetMask("Default");
    }
    private void OnCollisionEnter(Collision col)
    {
        // Measured before any bounce so the torque lever arm uses the contact point relative to
        // the local tank.
        Vector3 positionRelative = col.contacts[0].point - NetworkManager.Singleton.playerController.tankProps.rigidBody.transform.position;

        //if not active. Note, this timer will be reset to zero when conducting core functions. Bounce timers simply do not work
        //Or time durations just need to be very short and not cause super-attacks
        uint serverTick = NetworkManager.Singleton.ServerTick;
        if (col.gameObject.layer == 6 && NetworkManager.Singleton.playerController.rampBounceTimer < ImpulseParams.Singleton.rampBounceTimer) 
        {
            //bounce timer works in conjunction with the wallbounce timer
            //it converts all the time back to 1 as the player collides with the ramp multiple times after hitting the wall
            float factorRampTime = Mathf.Clamp((Time.time - NetworkManager.Singleton.playerController.rampBounceTimestamp) / ImpulseParams.Singleton.rampBounceTimerConsecutive, 0f, 1f);

            //must not have hit a wall recently
            if ((float)(serverTick - NetworkManager.Singleton.playerController.wallBounceTick) > ImpulseParams.Singleton.rampBounceTimerFromWall)
            {
                Vector3 relativeVelocity = col.relativeVelocity;
            
            
                // Only horizontal speed counts, so dropping straight onto a ramp never bounces.
                float horizontalVelocitySqr = relativeVelocity.x * relativeVelocity.x + relativeVelocity.z * relativeVelocity.z; 
                if (horizontalVelocitySqr < ImpulseParams.Singleton.minRampBounceVelocitySqr)
                {
                    _Reset(); //reset the timer
                    return;
                }
                
                Vector3 contactNormal = col.contacts[0].normal;
            
                //get the ramps normal
                RaycastHit this_hit = new RaycastHit();
                // The ray starts one unit behind the contact and casts along the normal to fetch
                // the ramp surface normal; on a miss the normal stays zero.
                Physics.Raycast(col.contacts[0].point - contactNormal, contactNormal, out this_hit, 3, rampMask);
            
                Vector3 rampNormal = this_hit.normal;

                //return if collision is with wall
                if (rampNormal.y > .971f) //extents of the terrain itself
                {
                    return;
                }
            
                //get the direction that the ball should bounce off the ramp
                Vector3 playerVelocity = relativeVelocity.normalized;
                float scale = Vector3.Dot(playerVelocity, rampNormal);

                // A non-negative dot means the tank is moving away from or along the surface, so
                // reflecting would push it the wrong way.
                if (scale >= 0) //double check they are properly colliding
                {
                    return;
                }

                // Standard mirror reflection: r = v - 2(v·n)n, which keeps the length of the
                // normalized velocity at 1.
                Vector3 tankReflectionDirection = playerVelocity - 2f * scale * rampNormal;

                //Fix velocity prior to any penalty functions (high ping / gunner chain)
                //max velocity determines force / impulse strength on bounce
                float factorVelocity = (horizontalVelocitySqr - ImpulseParams.Singleton.minRampBounceVelocitySqr) / (ImpulseParams.Singleton.bounceVelocityScaler * ImpulseParams.Singleton.minRampBounceVelocitySqr);
                factorVelocity = Mathf.Clamp(factorVelocity, 0f, 1f);

                float magnitude = relativeVelocity.magnitude;

                //if grounded, your bounces will be penalized for staying on the ground too much without any aerial movement
                if (NetworkManager.Singleton.playerController.groundedTurningTimer > 30)
                {
                    uint cachedTicks = NetworkManager.Singleton.ServerTick - NetworkManager.Singleton.playerController.playerHealth.lastHitByWhen;
                    
                    //### Warning, if these penalties need to be adjusted, adjust the killcam display functions as well.
                    //   This ensures the displayed "damage" is as close to the adjusted value as possible
                    
                    //50 server ticks catches projectiles midflight, cutting off preventing bounces with negligible errors (20 ticks is way too agressive)
                    if (cachedTicks < ImpulseParams.Singleton.ticksCutOff1)
                    {
                        float factorCachedTicks = (ImpulseParams.Singleton.ticksFactor1 * cachedTicks) / (float)ImpulseParams.Singleton.ticksCutOff1;
                        factorVelocity = 1f - factorCachedTicks;
                    }
                    else if (cachedTicks < ImpulseParams.Singleton.ticksCutOff2)
                    {
                        // factorCached grows from 0 at cutOff1 to ticksFactor1 - 0.01 at cutOff2, so
                        // factorVelocity tapers down from ticksFactor2 as ticks grow.
                        float factorCached = (ImpulseParams.Singleton.ticksFactor1 - 0.01f) * ((float)(cachedTicks - ImpulseParams.Singleton.ticksCutOff1)) / (float)(ImpulseParams.Singleton.ticksCutOff2 - ImpulseParams.Singleton.ticksCutOff1);
                        factorVelocity = ImpulseParams.Singleton.ticksFactor2 - factorCached;
                    }
                    else 
                    {
                        factorVelocity = .02f;
                    }
                }

                // Incremented before dividing, so the first bounce gets the full force and each
                // later one is divided by the running count.
                NetworkManager.Singleton.playerController.bounces++;
                
                //velocity scale maximum value cap
                float velocityMag = Mathf.Sqrt(horizontalVelocitySqr);
                if (velocityMag > ImpulseParams.Singleton.maxRampBounceVelocity)
                {
                    velocityMag = ImpulseParams.Singleton.maxRampBounceVelocity;
                }

                float forceMag = ImpulseParams.Singleton.finalBounceScaler * factorRampTime * factorVelocity * velocityMag *
                                 NetworkManager.Singleton.playerController.tankProps.rigidBody.mass;

                Vector3 forceFinal = forceMag * tankReflectionDirection /
                                     NetworkManager.Singleton.playerController.bounces;
                 
                Vector3 force_rotational = Vector3.Cross(positionRelative, tankReflectionDirection);
                // The torque is negated and scaled by forceMag so it grows with the bounce
                // strength.
                Vector3 torque_final = -ImpulseParams.Singleton.rampTorqueScaling * forceMag * force_rotational;
                 
                // Recorded before the force is applied; factorRampTime reads it on the next hit so
                // rapid repeat bounces start near zero strength.
                NetworkManager.Singleton.playerController.rampBounceTimestamp = Time.time;

                StartCoroutine(AddTorque(torque_final));
                
                NetworkManager.Singleton.playerController.tankProps.rigidBody.AddForce(forceFinal, ForceMode.Impulse);
                
                _Reset();
            }
        }
    }
    
    private void _Reset(){ //reset the timer
        NetworkManager.Singleton.playerController.rampBounceTimer = ImpulseParams.Singleton.rampBounceTimer;
    }

    //side note, this coroutine is a very low priority, as it keeps the tank bouncier and more fun, but not needed for gameplay for 1v1s
    IEnumerator AddTorque(Vector3 finalTorqueDirectional)
    {
        float counter = 0;
        // Waits about rampTorqueDelayTime seconds so the tilt lands after the impulse rather than
        // in the same frame.
        while (counter < ImpulseParams.Singleton.rampTorqueDelayTime) //add in a little delay for the titled bounce
        {
            counter += Time.deltaTime;
            yield return null;
        }
        
        NetworkManager.Singleton.playerController.tankProps.rigidBody.AddTorque(finalTorqueDirectional, ForceMode.Impulse);
    }
}
