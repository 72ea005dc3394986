/*
 * Holds the local tank's tuning values, sets up its rigidbody and reacts to its collisions. A
 * collision may play a wall clank and push the tank off walls or level blocks with a capped
 * impulse and a torque. After enough airborne time, a landing on a floor layer deals falling
 * damage. FallingDamage applies the power curve and the event and global modifiers, and
 * playerHealth then takes the damage and the immunity. Forces go through NetworkManager's player
 * controller, which is the controller that Start stores.
 */
using UnityEngine;
using Random = System.Random;

public class TankProps : MonoBehaviour
{

    // Referenced Scripts
    public Controller controller;
    public Rigidbody rigidBody;

    // SoundFx
    public AudioClip fallingDamage;
    public AudioClip tankCollision;
    public AudioClip tankOnTankCollision;

    // Camera Stuff
    public Camera tankCamera;
    public CameraCulling tankCameraCuller;

    private MeshRenderer tankMesh;

    // Other Stuff
    public Vector3 com;

    // Statistics Here!
    public float acceleration;
    public float backwardsDrag;
    public float baseArmor;
    public float baseHealth;
    public float baseArmorHealth;
    public float baseVolume;
    public float batteryCapacity;
    public float fallingDamageMultiplier;
    public float flipTorque;
    public float flipTorqueRight;
    public float flipTorqueUp;
    public float defaultAngularDrag;
    public float defaultDrag;
    public float defaultMaxAngularVelocity;
    public float groundCastDistance;
    public float groundCastDistanceTorque;
    public float groundCastDistanceTurning;
    public float maxAngularVelocity;
    public float precisionAimMod;
    public float rocketsForceLift;
    public float slopeBoost;
    public ushort slots;
    public float speed;
    public float swivel;
    public float swivelXSens;
    public float swivelYSens;
    public float swivelDown;
    public float swivelUp;
    public float torqueFactor;
    public float turningAcceleration;
    public float turningSpeed;
    public float turningDecceleration;
    public float turretRecenterTimer;
    public float volumeDampener;

    private float bounceTimer;

    public PhysicsMaterial tankPhysics;



    private void OnEnable()
    {
        // Tagging as MainCamera lets Camera.main find this tank's camera.
        tankCamera.transform.gameObject.tag = "MainCamera";
    }

    // Start is called before the first frame update
    void Awake()
    {
        // Derived here, so an inspector value for baseArmorHealth is overwritten.
        baseArmorHealth = baseArmor + baseHealth;
        // The inspector value is kept as the default and copied to the rigidbody, whose own limit
        // would otherwise apply.
        defaultMaxAngularVelocity = this.maxAngularVelocity;

        rigidBody = GetComponent<Rigidbody>();
        rigidBody.maxAngularVelocity = maxAngularVelocity;
    }

    void Start()
    {
        controller = NetworkManager.Singleton.playerController;
        // Replaces the center of mass that Unity computes from the colliders.
        rigidBody.centerOfMass = com;
    }

    private void Update()
    {
        bounceTimer -= Time.deltaTime;
    }

    public float FallingDamage(float impactForce)
    {
        float final = 0;
        if (!controller.tankModules.dampener && !controller.fallingDamageImmunity)
        {
            // For example, an impact of 100 with multiplier 1.5 gives 1000 before the modifiers.
            // With the dampener module or immunity the result stays 0.
            final = Mathf.Pow(impactForce, fallingDamageMultiplier);
        }

        // Event!!!
        if (EventsController.Singleton.InEvent())
            final *= EventsController.Singleton.currentEventParams[1];

        return ImpulseParams.Singleton.fallingDamageGlobalMod * final;
    }

    private void OnCollisionEnter(Collision col)
    {
        // Only the first contact supplies the normal, the sound position and the bounce.
        Vector3 impactNormal = col.contacts[0].normal;

        if (col.gameObject.layer == 10) // Walls
        {
            // We want to update tick on collision, so we can disable control inputs for PlayerController

            controller.wallBounceTick = NetworkManager.Singleton.ServerTick;

            // Clank when bounce!
            if (col.relativeVelocity.sqrMagnitude > 2 && Mathf.Abs(impactNormal.y) < 0.001f)
            {
                // The clank needs a speed above about 1.41 against an almost vertical face. Volume
                // is 0.25 times the square root of the speed along the normal, e.g. 4 gives 0.5,
                // and it caps at 0.7 from 7.84.
                float impactFactor = Vector3.Dot(impactNormal, col.relativeVelocity);
                if (impactFactor > 0)
                {
                    float sfxVolume = 0.25f * Mathf.Sqrt(impactFactor);
                    sfxVolume = Mathf.Clamp(sfxVolume, 0f, 0.7f);
                    AudioSource.PlayClipAtPoint(tankCollision, col.contacts[0].point, sfxVolume);

                }
            }
        }


        // Walls bounce only while grounded, and level blocks bounce while grounded or once the
        // airborne timer passes clientTickRate.
        bool groundedBounce = (col.gameObject.layer == 10 && NetworkManager.Singleton.playerController.grounded); // walls
        bool arialBounce = (col.gameObject.layer == 20 && NetworkManager.Singleton.playerController.arialTimer > NetworkManager.Singleton.clientTickRate); // levels (not ground, staggered to allow for slopes)
        bool bBounce = (col.gameObject.layer == 20 && NetworkManager.Singleton.playerController.grounded); // levels current block bounce only (to avoid b bounce while on b slope)
        
        if (groundedBounce || arialBounce || bBounce)
        {
            Vector3 impactNormalDir = col.contacts[0].normal;
            Vector3 collisionDirection = col.relativeVelocity.normalized;

            float collisionDot = Vector3.Dot(impactNormalDir, collisionDirection);
            // Grazing contacts, where the normal and the closing direction align less than 0.1,
            // get no bounce.
            if (collisionDot > 0.1f)
            {
                float impulseForce = Mathf.Abs(collisionDot) * rigidBody.mass * col.relativeVelocity.magnitude;
                if (NetworkManager.Singleton.playerController.turboActive)
                {
                    impulseForce *= 2;
                }

                // Clamped between mass/6 and 51·√mass, e.g. mass 900 gives 150 to 1530. Turbo
                // doubles the force before the clamp.
                float floorMax = rigidBody.mass / 6;
                float maxMax = 51 * Mathf.Sqrt(rigidBody.mass);
                float fullCap = Mathf.Clamp(impulseForce, floorMax, maxMax);

                // Full-rate turning cancels the bounce, and half rate halves it.
                float turnMitigation = 1 - Mathf.Abs(NetworkManager.Singleton.playerController.playerMovement.turningRate);
                Vector3 bounceVector = impactNormalDir * fullCap * turnMitigation;

                NetworkManager.Singleton.playerController.tankProps.rigidBody.AddForce(bounceVector, ForceMode.Impulse);

                // Torque should be perpendicular to collision normal, and different based on direction traveling
                Vector3 collisionDirectionNoY = new Vector3(collisionDirection.x, 0, collisionDirection.z).normalized;
                Vector3 collisionAsPerpendicular = Vector3.Cross(impactNormalDir, collisionDirectionNoY);
                float torqueMultiplier = 0; // torque direction
                if (collisionAsPerpendicular.y > 0)
                {
                    // The spin sign follows the cross product's Y, and the size is largest near
                    // zero: Y 0.3 gives 0.7, -0.3 gives -0.7 and 0 gives -1.
                    torqueMultiplier = 1 - collisionAsPerpendicular.y;
                }
                else
                {
                    torqueMultiplier = -1 - collisionAsPerpendicular.y;
                }

                float torqueStr = (NetworkManager.Singleton.playerController.turboActive) ? 1.5f : 0.2f;
                if (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 1)
                {
                    torqueStr *= 0.75f;
                }
                if (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 3)
                {
                    torqueStr *= 0.4f;
                }

                // A turning rate of 0.5 leaves 0.4 of the torque, and rates above about 0.83 flip
                // its sign.
                torqueStr *= 1 - Mathf.Abs(1.2f * NetworkManager.Singleton.playerController.playerMovement.turningRate);

                // Grounded bounces spin about Y only, while aerial ones also tilt by the cross
                // product's X and Z. Torque uses impulseForce, not the clamped fullCap.
                Vector3 torqueVector = (groundedBounce || bBounce) ? new Vector3(0f, impulseForce * torqueMultiplier * torqueStr, 0f) : impulseForce * torqueStr * new Vector3(collisionAsPerpendicular.x, torqueMultiplier, collisionAsPerpendicular.z);
                NetworkManager.Singleton.playerController.tankProps.rigidBody.AddRelativeTorque(torqueVector, ForceMode.Impulse);
            }
        }



        if ((controller.arialTimer > GameParams.fallingDamageArialImmunityTimer) && !controller.fallingDamageImmunity)
        {
            bool yVelocityCheck = (col.relativeVelocity.y > ImpulseParams.Singleton.fallingDamageVelocity);
            bool verticalNormal = impactNormal.y > 0.1f; // rough 'floor collision' check

            if (yVelocityCheck && verticalNormal)
            {
                // only apply fall damage on valid layers
                if (col.gameObject.layer == 0 || col.gameObject.layer == 9 || col.gameObject.layer == 26) // concrete, arena boundary, or mesh floor
                {

                    // Tilt of the normal from vertical in the XY and ZY planes; both must stay
                    // under the threshold, so steep slopes deal no fall damage.
                    float impactAngleX = Mathf.Abs(Mathf.Atan2(impactNormal.x, impactNormal.y) * Mathf.Rad2Deg);
                    float impactAngleZ = Mathf.Abs(Mathf.Atan2(impactNormal.z, impactNormal.y) * Mathf.Rad2Deg);

                    if (impactAngleX < GameParams.fallingDamageSurfaceAngleThreshold && impactAngleZ < GameParams.fallingDamageSurfaceAngleThreshold)
                    {
                        // Planar velocity is scaled by its own modifier before the hit's
                        // squareness is measured, and the speed along the normal is capped at 100.
                        Vector3 trueVelocity = new Vector3(ImpulseParams.Singleton.fallingDamagePlanarMod * col.relativeVelocity.x, col.relativeVelocity.y, ImpulseParams.Singleton.fallingDamagePlanarMod * col.relativeVelocity.z);
                        float impactDot = Mathf.Abs(Vector3.Dot(impactNormal.normalized, trueVelocity.normalized));
                        float falloff = trueVelocity.magnitude * impactDot;

                        if (falloff > 100)
                            falloff = 100;

                        if (controller.playerHealth.isAlive)
                        {
                            float fallingDamage = FallingDamage(falloff);
                            controller.playerHealth.currentArmorHealthCombined -= fallingDamage;
                            // Damage and the new immunity window apply only to a living player,
                            // but the sound plays either way.
                            controller.playerHealth.FallingDamageImmunity(ImpulseParams.Singleton.fallingDamageImmunityTimer);
                        }
                        AudioSource.PlayClipAtPoint(fallingDamage, col.contacts[0].point, 1);
                    }
                }
            }
        }
    }

}
