/*
 * Drives a physics-based bot tank that wanders between points on a small grid around its spawn.
 * Awake captures the spawn pose, configures the Rigidbody, and uses the sibling index to decide
 * whether the bot moves at all. Update derives a seed from the server tick and, whenever the seed
 * changes, picks a new target. FixedUpdate then throttles and steers toward that target with
 * forces and rotations. Respawn, called on enable and from outside, restores the spawn pose and
 * clears the motion state.
 */
using UnityEngine;

public class BasicMovementController : MonoBehaviour
{
    [Header("Controller")] public bool isMoving;
    /// <summary>
    /// Last seed derived from the server tick; a new target is chosen only when the current
    /// tick-derived seed differs from this value.
    /// </summary>
    [SerializeField] private uint lastSeed;

    [Header("States")]
    public Vector3 spawnPosition;
    public Quaternion spawnRotation;
    /// <summary>
    /// Point the bot steers toward; it starts at the spawn point, so a fresh or respawned bot stays
    /// put until the first seed change.
    /// </summary>
    [SerializeField] private Vector3 moveToPosition;
    /// <summary>
    /// Throttle in the range -1 to 1, ramped by acceleration each step; negative values drive the
    /// tank in reverse.
    /// </summary>
    [SerializeField] private float movementSpeed;
    /// <summary>
    /// Yaw in degrees applied each physics step, clamped by _TurningHandler to plus or minus the
    /// current maximum turn speed.
    /// </summary>
    [SerializeField] private float turningRate;
    
    
    [Header("Movement Props")]  
    public float acceleration;
    public float backwardsDrag;
    public Vector3 centerOfMass;
    public float linearDamping;
    public float mass;
    public float speed;

    public float turningAcceleration;
    public float turningSpeed;
    public float turningDeceleration;
    
    public float turretRecenterTimer;
    
    [Header("Attachments")]  
    public AudioSource tankEngine;
    public PhysicsMaterial tankPhysics;

    private EnemyController _enemyController;
    private System.Random _rand;
    private Rigidbody _rb;
    
    private void Awake()
    {
        // The spawn point is lifted 0.5 units above the placed position, and Respawn later puts
        // the body back at this raised point.
        spawnPosition = transform.position + new Vector3(0f, 0.5f, 0f);
        spawnRotation = transform.rotation;
        moveToPosition = spawnPosition;
        
        _rb = GetComponent<Rigidbody>();
        _rb.centerOfMass = centerOfMass;
        _rb.linearDamping = linearDamping;
        _rb.mass = mass;
        
        isMoving = IsMover();
        if (!isMoving)
        {
            // Stationary bots are locked in position and rotation, leaving only vertical movement
            // free.
            _rb.constraints = RigidbodyConstraints.FreezeAll & ~RigidbodyConstraints.FreezePositionY;
        }

        // Respawn, triggered by OnEnable after Awake, writes to this component, so an
        // EnemyController is expected on the same object.
        _enemyController = GetComponent<EnemyController>();
    }

    private void OnEnable()
    {
        Respawn();
    }

    private void FixedUpdate()
    {
        if (isMoving && !_enemyController.isDestroyed)
        {
            Vector3 direction2Target = moveToPosition - transform.position;
            // A squared-distance threshold of 0.8 means driving stops once the bot is within about
            // 0.89 units of the target; throttle and turn rate are then zeroed.
            if (direction2Target.sqrMagnitude > 0.8f)
            {
                float accelDelta = Time.deltaTime * acceleration;   // adjusts FPS into this world

                Vector3 normB2T = direction2Target.normalized;
                float dotTest = Vector3.Dot(normB2T, transform.forward);
                // A target in front raises the throttle toward full forward, and a target behind
                // lowers it toward full reverse, so the tank backs up rather than turning around;
                // a target exactly abeam cuts the throttle.
                if (dotTest > 0)
                {
                    movementSpeed += accelDelta;
                    if (movementSpeed > 1)
                        movementSpeed = 1;
                }
                else if (dotTest < 0)
                {
                    movementSpeed -= accelDelta;
                    if (movementSpeed < -1)
                        movementSpeed = -1;
                }
                else
                    movementSpeed = 0;

                // Reverse motion is scaled by backwardsDrag; forward motion keeps a factor of 1.
                float movementDrag = movementSpeed < 0 ? backwardsDrag : 1;
                var angleModel2TargetRaw = Vector3.SignedAngle(normB2T, transform.forward, Vector3.up);
                float lastTurnDirection;
                // A 5-degree dead zone on each side stops small corrections; the turn direction
                // takes the opposite sign of the angle from target direction to forward.
                if (angleModel2TargetRaw > 5)
                    lastTurnDirection = -1;
                else if (angleModel2TargetRaw < -5)
                    lastTurnDirection = 1;
                else
                    lastTurnDirection = 0;

                if (lastTurnDirection != 0)
                {
                    _TurningHandler(lastTurnDirection);
                    
                }
                else
                {
                    turningRate = 0f;
                }

                // Inside FixedUpdate Unity reports Time.deltaTime as the fixed step, so the time
                // ratio here is 1. The force is forward times throttle, drag factor and speed,
                // applied as an acceleration that ignores mass.
                var force = transform.forward * movementSpeed * movementDrag * speed * Time.deltaTime / Time.fixedDeltaTime;
                _rb.AddForce(force, ForceMode.Acceleration);
                
                {
                    // turningRate is applied as degrees of yaw per physics step on top of the
                    // body's current rotation.
                    var rotationThisFrameInFixable = Quaternion.Euler(0f, turningRate, 0f);
                    _rb.MoveRotation(_rb.rotation * rotationThisFrameInFixable);
                }
            }
            else
            {
                movementSpeed = 0;
                turningRate = 0f;
            }
        }
    }

    
    private void Update()
    {
        if (isMoving)
        {
            // The tick is divided by 480, so the seed, and with it the target, changes once every
            // 480 server ticks; clients at the same tick get the same seed.
            uint currentSeed = NetworkManager.Singleton.ServerTick / (2 * 60 * 4);
            if (currentSeed != lastSeed)
            {
                // The new seed is stored first, so the target comes from the shared tick seed.
                lastSeed = currentSeed;
                _SetNewPosition();
            }
        }
    }

    public bool IsMover()
    {
        // Sibling indices 0 and 1 of every group of four move, while 2 and 3 stay put; for
        // example, index 5 moves and index 6 does not.
        return transform.GetSiblingIndex() % 4 < 2;
    }

    public void Respawn()
    {
        _enemyController.isDestroyed = false;
        // Writing the Rigidbody position and rotation directly places the body at the spawn pose
        // instead of moving it there.
        _rb.position = spawnPosition;
        _rb.rotation = spawnRotation;

        moveToPosition = spawnPosition;
        movementSpeed = 0;
        turningRate = 0;
    }

    private void _SetNewPosition()
    {
        // Seeding with sibling index plus tick seed gives each bot its own reproducible sequence,
        // so the same bot and seed always yield the same target.
        _rand = new(transform.GetSiblingIndex() + (int)lastSeed);
        // Next(1, 4) yields 1 to 3, so each offset is -3, 0 or 3. For example, rolls of 3 and 1
        // place the target 3 units along x and -3 along z from spawn, one of nine grid points.
        int rawMoveX = 3 * (_rand.Next(1, 4) - 2);
        int rawMoveZ = 3 * (_rand.Next(1, 4) - 2);
        moveToPosition = spawnPosition + new Vector3(rawMoveX, 0, rawMoveZ);
    }

    private void _TurningHandler(float _lastTurnDirection)
    {
        // Turning is up to 12.5% faster when driving forward: at throttle 1 the limit is 1.125
        // times turningSpeed, while reversing or standing keeps a factor of 1.
        float speedFactor = movementSpeed > 0 ? 1f + 0.125f * movementSpeed : 1f;

        float maxTurnSpeed = turningSpeed * speedFactor;

        float turnDelta = maxTurnSpeed * turningAcceleration * Time.deltaTime;

        // If the current turn already goes the wanted way (or is zero), the rate grows by
        // turnDelta; if it must swing to the other side, it changes 2.5 times as fast. With
        // turningSpeed 2, throttle 1, turningAcceleration 1 and a 0.02 step, turnDelta is 0.045
        // and a reversal adds 0.1125 per step.
        if (turningRate * _lastTurnDirection >= 0f)
            turningRate += turnDelta * _lastTurnDirection;
        else
            turningRate += 2.5f * turnDelta * _lastTurnDirection;

        turningRate = Mathf.Clamp(turningRate, -maxTurnSpeed, maxTurnSpeed);
    }
}
