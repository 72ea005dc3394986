/*
 * Holds one scene's tuning numbers for wall and ramp bounces, missile impulses, drag recovery, air
 * boost and falling damage as public inspector fields. It exposes the first instance through the
 * static Singleton property. Each instance registers itself in Awake, and the private setter keeps
 * only the first one and removes any later one. Singleton reads null until an instance has woken.
 */
using UnityEngine;

/// <summary>
/// Scene-wide tuning values for knock-back, bounces and falling damage, set in the inspector and
/// reached through the singleton.
/// </summary>
public class ImpulseParams : MonoBehaviour
{
    private static ImpulseParams _singleton;
    public static ImpulseParams Singleton
    {
        get => _singleton;
        private set
        {
            // Unity's overloaded == treats a destroyed object as null, so once the kept instance
            // is destroyed, the next one to wake takes its place.
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"ImpulseParams instance already exists, destroying duplicate!");
                // Destroy is given the component, not its GameObject, so only this script comes
                // off the duplicate and the rest of that object stays in the scene.
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        // Registering in Awake rather than Start sets Singleton before any Start of objects loaded
        // alongside it runs.
        Singleton = this;
    }

    [Header("Wall Bounce")]
    public float minWallBounciness;
    public float wallBounceScaler;
    public float maxWallBounciness;

    [Header("Ramp Bounce")]
    public float rampBounceTimer;
    public float rampBounceTimerConsecutive;
    public float rampBounceTimerFromWall; // in server ticks since the last wall hit
    public float minRampBounceVelocitySqr;
    public float bounceVelocityScaler;
    public float maxRampBounceVelocity;
    public float finalBounceScaler;
    public float rampTorqueScaling;
    public float rampTorqueDelayTime;
    // Server ticks since the last hit; signed, since RampManager divides by ticksCutOff2 -
    // ticksCutOff1.
    public int ticksCutOff1 = 50; // 50 server ticks catches projectiles midflight (RampManager)
    /// <summary>
    /// Starts at 0 unless set in the inspector, like every field here except ticksCutOff1. Saved
    /// inspector values replace these initializers.
    /// </summary>
    public int ticksCutOff2;
    public float ticksFactor1;
    public float ticksFactor2;

    [Header("Impulse Missile")]
    public float missilePower;
    public float missilePowerScorpion;
    public float scorpionAirShootBooster;
    public int maxContactPointsInc;
    public float missileContactPointsInc;
    public uint maxDTicksForDirMod;
    public float missileUpMod;
    public float missileUpModMax;
    public float missileDownMod;
    public float missileDownModMax;
    public float momentumSlopeFactor;
    public float momentumFinalScaling;
    public float upsideDownPower;
    public float torqueScaling;

    [Header("Drag Recovery")]
    public float modTimer;
    public float dragFrac1;
    public float fricFrac1;
    public float weightModTimer;
    public uint throttleReactivationTicks;

    [Header("Phoenix Missile")]
    public float missilePowerPhx;
    public float modTimerPhx;

    [Header("Air Boost")]
    public float airBoostPower;

    [Header("Falling Damage")]
    public float fallingDamageVelocity;
    public float fallingDamagePlanarMod;
    public float fallingDamageGlobalMod;
    public float fallingDamageImmunityTimer;
    public float fallingDamageImmunityTimerInit;
    public float fallingDamageImmunityTimerScorp;
}
