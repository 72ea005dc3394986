/*
 * Pushes another tank away when its Controller's collider touches this trigger. On entry, the
 * closing speed and the entering tank's mass become one capped impulse. A hard enough hit also
 * plays a sound, adds a yaw spin and, when this collider belongs to a player, sends the hit to the
 * server. While contact lasts, smaller weight-scaled nudges follow at most every 0.05 seconds. All
 * forces go to the entering Controller's rigidbody.
 */
using UnityEngine;

public class TankCollider : MonoBehaviour
{
    [Header("Serialized")]
    [SerializeField] private PlayerManager playerManager;
    [SerializeField] private bool isNpc;

    private PlayerInterpolator playerInterpolator;

    private float nudgeTimer;

    public AudioClip tankOnTankCollision;

    void Start()
    {
        playerInterpolator = GetComponentInParent<PlayerInterpolator>();
        playerManager = GetComponentInParent<PlayerManager>();
        // A collider with no PlayerManager above it counts as an NPC, which uses no interpolated
        // velocity and sends no collision message.
        isNpc = (playerManager == null);
    }

    private void OnTriggerEnter(Collider col)
    {
        Controller controller = col.gameObject.GetComponentInParent<Controller>();
        if (controller != null)
        {
            // We want to use some of our local data to reflect back to the attacked player
            // We'll interpolate one of the directions

            Vector3 attackerVelocity = controller.tankProps.rigidBody.linearVelocity;
            // An NPC is treated as standing still, so only the entering tank's own velocity
            // counts.
            Vector3 rawVelocity = isNpc ? -attackerVelocity : playerInterpolator.velocity - attackerVelocity;

            var victimPosition = controller.tankProps.transform.position;
            Vector3 hitDir = (transform.position - victimPosition).normalized;
            // Closing speed along the hit direction times the entering tank's mass, e.g. 5 units/s
            // head-on with mass 300 gives 1500, capped at 3600, or 7200 under turbo.
            float momentum = Mathf.Abs(Vector3.Dot(rawVelocity.normalized, hitDir) * rawVelocity.magnitude * controller.tankProps.rigidBody.mass);
            momentum = Mathf.Clamp(momentum, 0, controller.turboActive ? 7200 : 3600);

            float sentImpact = momentum;

            // Turbo and not grounded-turning each halve the pushed impulse, so 7200 becomes 1800.
            // The sound, the spin threshold and the message still use the unhalved momentum.
            if (controller.turboActive)
            {
                sentImpact *= 0.5f;
            }

            if (!controller.groundedTurning)
            {
                sentImpact *= 0.5f;
            }

            Vector3 impact = hitDir * sentImpact;

            // hitDir points from the entering tank toward this one, so the negated impulse pushes
            // it away.
            controller.tankProps.rigidBody.AddForce(-impact, ForceMode.Impulse);

            if (momentum > 100)
            {
                // If momentum is big enough, play tank on tank collision sound
                if (momentum > 500)
                {
                    // Volume follows momentum, e.g. 750 gives 0.5.
                    AudioSource.PlayClipAtPoint(tankOnTankCollision, transform.position, momentum / 1500);
                }

                // If momentum is big enough, spin off centerline
                Vector3 spinVector = Vector3.Cross(hitDir, -rawVelocity) * sentImpact * 0.125f;
                // Keeping only Y makes the spin a pure yaw, whose sign follows which side of the
                // centerline was struck.
                spinVector.x = 0;
                spinVector.z = 0;
                controller.tankProps.rigidBody.AddRelativeTorque(spinVector, ForceMode.Impulse);

                PlayerManager manager = GetComponentInParent<PlayerManager>();
                if (manager != null)
                {
                    // We can spec to the client for a more accurate physics response
                    ushort collisionTargetId = manager.info.clientId;
                    Riptide.Message tankCollisionMessage = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.TankCollision, true);
                    // Id and momentum take 12 bits each, so 0 to 4095; momentum is clamped to
                    // 2000. Velocity goes out in hundredths, e.g. 1.234 becomes 123.
                    tankCollisionMessage.AddBits(collisionTargetId, 12);
                    tankCollisionMessage.AddBits((uint)Mathf.Clamp(momentum, 0, 2000), 12);

                    tankCollisionMessage.AddShort((short)(rawVelocity.x * 100)); // 16
                    tankCollisionMessage.AddShort((short)(rawVelocity.y * 100)); // 16
                    tankCollisionMessage.AddShort((short)(rawVelocity.z * 100)); // 16

                    NetworkManager.Singleton.client.Send(tankCollisionMessage, true);
                }

            }

        }
    }

    private void OnTriggerStay(Collider col)
    {
        if (Time.time > nudgeTimer)
        {
            Controller controller = col.gameObject.GetComponentInParent<Controller>();
            if (controller != null)
            {
                // Victim positions
                Vector3 victimPosition = controller.tankProps.transform.position;
                Vector3 posDiff = transform.position - victimPosition;

                // Closer overlap on an axis means a bigger push: a gap of 0 gives 6 and a gap of 1
                // gives 2, while a positive gap over 0.5 uses a flat 1. The Y axis uses a tenth of
                // these values.
                float multX = posDiff.x > 0.5f ? 1f : 3f / (0.5f + Mathf.Abs(posDiff.x));
                float multY = posDiff.y > 0.5f ? 0.1f : 0.3f / (0.5f + Mathf.Abs(posDiff.y));
                float multZ = posDiff.z > 0.5f ? 1f : 3f / (0.5f + Mathf.Abs(posDiff.z));


                Vector3 posDirNorm = posDiff.normalized;
                float finalX = posDirNorm.x * multX;
                float finalY = posDirNorm.y * multY;
                float finalZ = posDirNorm.z * multZ;

                Vector3 atkDirNorm = new Vector3(finalX, finalY, finalZ);
                
                // For an NPC, both weights come from the entering tank's id, so the ratio is 1.
                float atkWeight = isNpc ? _GetPlayerWeight(controller.tankSelector.currentTankId) : _GetPlayerWeight(playerManager.color.tankId);
                float vicWeight = _GetPlayerWeight(controller.tankSelector.currentTankId);

                // For example, tank 3 (1800) against tank 1 (320) gives 5.625, which is clamped to
                // 2.5.
                float tankWeightDifference = atkWeight / vicWeight;
                tankWeightDifference = Mathf.Clamp(tankWeightDifference, 0.4f, 2.5f);
                
                
                if (!controller.groundedTurning)
                {
                    tankWeightDifference *= 0.5f;
                }
                
                Vector3 impact = atkDirNorm * vicWeight * tankWeightDifference;
                controller.tankProps.rigidBody.AddForce(-impact, ForceMode.Impulse);

                // Refresh timer
                nudgeTimer = Time.time + 0.05f;

            }
        }
    }

    float _GetPlayerWeight(ushort tankId)
    {
        switch (tankId)
        {
            case 0:
                return 600;
            case 1:
                return 320;
            case 2:
                return 320;
            case 3:
                return 1800;
            default:
                return 320;
        }
    }

   
}
