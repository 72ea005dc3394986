using System.Collections.Generic;
using UnityEngine;

public class PlayerInterpolator : MonoBehaviour {

    [Header("Timing Variables")]
    [SerializeField] private float timeElapsed;
    [SerializeField] private float avgTimeToReachTarget;
    [SerializeField] private float timeToReachTarget;
    [SerializeField] private float maxTimeToReachTarget;
    [Header("Packet Variables")]
    [SerializeField] private uint avgTicksPerPacket;
    [SerializeField] private int discardedPackets;
    [Header("Movement Variables")]
    [SerializeField] private float angleRotationThreshold;
    [SerializeField] private float newAngleDistance;
    private bool finishedRotation;    
    [SerializeField] private float newTurretAngleDistance;
    private bool finishedTurretRotation;
    [SerializeField] private float movementThreshold;
    [SerializeField] private float squareMovementThreshold;
    [SerializeField] private float newMovementDistance;
    private bool finishedMovement;
    [SerializeField] private float lerpAmount;
    [SerializeField] private float maxLerpAmount;
    public Vector3 velocity;
    private bool _tankSoundOff;
    private FixedSizeFloatStack<float> velocityStack;
    public TransformUpdate from;
    private Vector3 lastPosition;
    private TransformUpdate to;
    private TransformUpdate previous;
    private Vector3 turretForward;

    public PlayerManager playerManager;
    public Transform turret;
    public Transform turretBase;
    private Queue<TransformUpdate> targetsQueue;
    private List<TransformUpdate> targetsList;
    private TransformUpdate target;
    public AudioSource tankSound;
    private bool wasDisabled;

    public float baseVolume;
    public float volumeDampener;

    private void OnEnable() {
        playerManager = GetComponentInParent<PlayerManager>();
        // Starts from the current transform so the first Snap keeps the tank where it is.
        from = new TransformUpdate(0, NetworkManager.Singleton.InterpolationTick, false, transform.position, transform.rotation, turret.localRotation);
        to = from;
        previous = from;
        Snap();
        // Reset(false) keeps timeToReachTarget, which is zero here until Start sets it.
        Reset();
        _tankSoundOff = false;
    }

    private void OnDisable() {
    }

    private void Start() {
        angleRotationThreshold = 0.1f;
        discardedPackets = 0;
        movementThreshold = 0.001f;
        // With the max at 120 / packetSendRate, lerping stops once elapsed time is 120 times the
        // average gap; before that LerpUnclamped extrapolates past the target.
        maxLerpAmount = 120.0f / NetworkManager.Singleton.packetSendRate;
        //Average time to reach target should be 1.0f / packetSendRate
        avgTimeToReachTarget = 1.0f / NetworkManager.Singleton.packetSendRate;
        //double this amount, instead
        maxTimeToReachTarget = 2 * avgTimeToReachTarget;
        timeToReachTarget = avgTimeToReachTarget;
        // Square the movement threshold so that we can avoid taking the square roots.
        squareMovementThreshold = movementThreshold * movementThreshold;
        targetsQueue = playerManager.targetsQueue;
        targetsList = playerManager.targetsList;
        // Integer division, so a tick rate that isn't a multiple of the send rate is rounded down.
        avgTicksPerPacket = NetworkManager.Singleton.clientTickRate / NetworkManager.Singleton.packetSendRate;
        velocityStack = new FixedSizeFloatStack<float>(20);
    }

    private void UpdateFrom() {
        // Estimates the tick we are at now by counting fixed steps elapsed since the previous
        // target, so the new segment starts from the rendered pose.
        uint newTick = previous.Tick + (uint)(timeElapsed / Time.fixedDeltaTime);
        from.Set(previous.PacketId, newTick, false, transform.position, transform.rotation, turret.localRotation);
    }

    /// <summary> Called whenever new information on transform state... may be resetted when previous updates are discarded</summary>
    private void Reset(bool resetTimer = false) {
        discardedPackets = 0;
        lerpAmount = 1.0f;
        timeElapsed = 0.0f;
        if(resetTimer) {
            timeToReachTarget = 0.0f;
        }
    }

    private void Snap() {
        SnapToPosition();
        SnapToRotation();
        SnapToTurretForward();
    }

    public void Update() {
        if(targetsList.Count > 0) {
            //network condition control
            int currentPing = NetworkManager.Singleton.client.Connection.SmoothRTT + playerManager.info.pingMs;
            currentPing += 25;//buffer ping time
            currentPing = Mathf.Clamp(currentPing, 100, 300);//keep the buffer within fixed bounds, to handle jitter or reordering

            // Ping is in milliseconds but is added straight to a tick count; a packet is consumed
            // once its tick falls inside that window.
            if(NetworkManager.Singleton.ServerTick + currentPing > targetsList[0].Tick) {

                target = targetsList[0];
                playerManager.cache.packetId = target.PacketId;
                playerManager.cache.aimingVector = target.TurretRotation;
                playerManager.cache.position = target.Position;
                playerManager.cache.rotation = target.Rotation;
                playerManager.cache.tick = target.Tick;
                // The entry is taken off the list here, so every early return below still consumes
                // it.
                targetsList.RemoveAt(0);

                if (playerManager.info.isRespawning || !playerManager.health.isAlive) {
                    to = target;
                    target = null;
                    Snap();
                    Reset(true);
                    return;
                }
                // PacketId is unsigned, so an older or reordered packet wraps to a huge difference
                // and takes the snap branch below.
                uint newPacketDifference = target.PacketId - to.PacketId;
                if(newPacketDifference > 8) {
                    //if its really out of sync (half the buffer of packets) we should just snap to proper location
                    to = target;
                    target = null;
                    Snap();
                    Reset(true);
                    return;
                }
                
                // Time still owed on the current segment, counted in packet lengths: lerpAmount
                // 0.4 with one new packet gives (0.4 - 1) * 0.1 = -0.06 s, which lengthens the
                // next segment; a gap of two packets shortens it instead.
                float overlappingTime = (lerpAmount - newPacketDifference) * timeToReachTarget;
                //if we skipped packets in between, we use the avg value, otherwise we use the difference in ticks between the received packets
                uint tickDifference = newPacketDifference > 1 ? avgTicksPerPacket : (target.Tick - to.Tick);
                //old target.tick - to.tick might not equal what we expected, since we can get/lose packets in between
                //if so, we must lerp given on experience (meaning older packets), which means we need to reduce previous timeToReachTarget
                timeToReachTarget = (tickDifference * Time.fixedDeltaTime) - overlappingTime;
                //Avoid really small numbers. Since you aren't lerping between two updates, you're jumping between packets
                if(timeToReachTarget < Time.fixedDeltaTime) {
                    discardedPackets++;
                    //after more than 4 discarded packets, snap to the latest one
                    int maximumDiscards = 4;
                    // The discarded packet has already left the list; only after five in a row do
                    // we jump straight to it, otherwise the current interpolation keeps running.
                    if(discardedPackets > maximumDiscards) {
                        to = target;
                        target = null;
                        Snap();
                        Reset(true);
                    }
                    return;
                }
                //Avoid huge pauses (but this means if the delta is really high, the client will skip frames since he won't use direct interpolation anymore)
                if(timeToReachTarget > maxTimeToReachTarget) {
                    timeToReachTarget = maxTimeToReachTarget;
                }
                previous = to;
                to = target;
                UpdateFrom();
                target = null;

                //Sqr Mag should only occur if we receive new position
                newMovementDistance = playerManager.cache.changedPosition ? (to.Position - from.Position).sqrMagnitude : 0f;
                //Only if we use different angles, should we check for rotation differences
                newAngleDistance = playerManager.cache.changedRotation ? Mathf.Abs(Quaternion.Angle(to.Rotation, from.Rotation)) : 0.0f;
                newTurretAngleDistance = playerManager.cache.changedAimingVector ? Mathf.Abs(Quaternion.Angle(to.TurretRotation, from.TurretRotation)) : 0.0f;

                // Moves under the threshold are not worth lerping, and moves over 10 units (100
                // squared) count as teleports, so both snap.
                finishedMovement = newMovementDistance < squareMovementThreshold || newMovementDistance > 100;
                if(finishedMovement) {
                    SnapToPosition();
                }

                finishedRotation = newAngleDistance < angleRotationThreshold;
                if(finishedRotation) {
                    SnapToRotation();
                }

                finishedTurretRotation = newTurretAngleDistance < angleRotationThreshold;
                if(finishedTurretRotation) {
                    SnapToTurretForward();
                }

                Reset();
            }
        }

        // timeToReachTarget is zero after a snap, so nothing is interpolated until a regular
        // packet sets a new segment.
        if(timeToReachTarget > Time.fixedDeltaTime) {
            // Update uses frame time, while segment lengths are built from fixed ticks.
            timeElapsed += Time.deltaTime;
            // While paused the lerp is pinned to the target.
            lerpAmount = playerManager.cache.paused ? 1.0f : timeElapsed / timeToReachTarget;

            if(lerpAmount < maxLerpAmount) {
                if(!finishedMovement) {
                    InterpolatePosition();
                }
                if(!finishedRotation) {
                    InterpolateRotation();
                }
                if(!finishedTurretRotation) {
                    InterpolateTurretForward();
                }
            }
        }

        //doing here, because in fixed update, it only happens every physics step, meaning it has really choppy audio
        _SetTankSound();
    }

    private void InterpolatePosition() {
        transform.position = Vector3.LerpUnclamped(from.Position, to.Position, lerpAmount);
    }

    public void SnapToPosition() {
        transform.position = to.Position;
        playerManager.cache.changedPosition = false;
        finishedMovement = true;
    }

    private void InterpolateRotation() {
        transform.rotation = Quaternion.SlerpUnclamped(from.Rotation, to.Rotation, lerpAmount);
    }

    public void SnapToRotation() {
        transform.rotation = to.Rotation;
        playerManager.cache.changedRotation = false;
        finishedRotation = true;
    }

    private void InterpolateTurretForward() {
        turret.localRotation = Quaternion.SlerpUnclamped(from.TurretRotation, to.TurretRotation, lerpAmount);
        if(turretBase != null) {
            Vector3 rot = turret.localEulerAngles;
            turretBase.localRotation = Quaternion.Euler(0f, rot.y, 0f);
        }
    }

    public void SnapToTurretForward() {
        turret.localRotation = to.TurretRotation;
        if(turretBase != null) {
            Vector3 rot = turret.localEulerAngles;
            turretBase.localRotation = Quaternion.Euler(0f, rot.y, 0f);
        }
        playerManager.cache.changedAimingVector = false;
        finishedTurretRotation = true;
    }

    private void _SetTankSound() {
        // Speed is measured from how far the rendered tank moved this frame, so snaps show up as a
        // single spike.
        Vector3 frameVelocity = transform.position - lastPosition;
        float magnitude = frameVelocity.magnitude;
        velocity = frameVelocity / Time.deltaTime;
        float currentVel = magnitude / Time.deltaTime;
        // Frames with no movement are not pushed, so the average holds the last moving speed
        // instead of falling to zero.
        if(currentVel > 0f) {
            velocityStack.Push(currentVel);
        }
        currentVel = velocityStack.Average();
        // Example: an average of 3.3 units/s gives pitch 1.7; this tank id uses a slower curve, 4
        // units/s per unit of pitch.
        tankSound.pitch = 0.7f + (currentVel / 3.3f);
        if (playerManager.color.tankId == 3) {
            tankSound.pitch = 0.7f + (currentVel / 4f);
        }
        tankSound.pitch = Mathf.Clamp(tankSound.pitch, .7f, 3f);

        //flying sound should be turned off, and not back on, untill player has touched the ground
        if(_tankSoundOff) {
            _tankSoundOff = !playerManager.modules.grounded;
        }
        //however if the player isn't flying, and the throtle is being used to launch it, the flying sound should be turned on until it returns to the ground
        else {
            _tankSoundOff = playerManager.modules.usingThrusters;
        }
        // The sound is silent while muted; otherwise volume grows with speed and is clamped to the
        // AudioSource range 0..1.
        float volume = _tankSoundOff ? 0 : baseVolume + (currentVel / volumeDampener);
        tankSound.volume = Mathf.Clamp(volume, 0f, 1f);
        lastPosition = transform.position;
    }
}
