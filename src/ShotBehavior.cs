/*
 * Handles a fired projectile: the setter methods configure it, and OnCollisionEnter resolves its
 * impact. Every collision first flashes any shields on the hit object, chosen by layer, and then
 * calls explode. Shots replicated from the network afterwards only refresh bot engagement. Local
 * player shots that hit bots or players are reported to the server in Riptide messages and can add
 * score. NPC shots that land on layer 6 go to the local player's HealthController. hitTick and
 * lastHitTick stop one projectile from counting repeated contacts.
 */
using FXV;
using Riptide;
using System.Linq;
using UnityEngine;

public class ShotBehavior : MonoBehaviour
{
    [Header("Impact Location")]
    public Vector3 m_position;
    /// <summary>
    /// Used as a direction: it is normalised before a player hit is sent, and passed as it is to
    /// the impulse, phoenix and AP shell handlers.
    /// </summary>
    public Vector3 m_target;
    /// <summary>
    /// Compared against WeaponId values to pick how a hit is handled, and sent in 5 bits, so it
    /// must stay within 0 to 31.
    /// </summary>
    public ushort m_weaponId;

    /// <summary>
    /// Server tick of the last NPC hit on the local tank that counted. It starts at 0, so the first
    /// hit passes once the server tick is above 6.
    /// </summary>
    public uint hitTick = 0;

    [Header("Weapon Properties")]
    public float batteryDrain;
    public float damage;
    public ushort explosionId;
    public float force;
    public bool fromNetwork;
    public bool fromNPC;
    public float lifetime;
    public bool magnified;
    public float shotRate;
    public float speed;

    [Header("Magnified Properties")]
    public float realLifeTime;
    public float realSpeed;

    private HealthController healthController;

    [SerializeField] private ushort fromClientId;
    /// <summary>
    /// Stored by setOriginPlayerId. A player hit is reported only while the local player's death
    /// count still equals it.
    /// </summary>
    private ushort fromClientIdDeathCount;
    /// <summary>
    /// Server tick of the last player hit that was processed. A contact in the same or an earlier
    /// tick is ignored.
    /// </summary>
    private uint lastHitTick = 0;

    /// <summary>
    /// Moves the Rigidbody rather than the Transform, so the physics body starts at the given pose.
    /// The target and weapon id are read back on impact.
    /// </summary>
    public void setTarget(Vector3 pos, Quaternion rot, Vector3 target, ushort weaponId)
    {
        transform.GetComponent<Rigidbody>().position = pos;
        transform.GetComponent<Rigidbody>().rotation = rot;
        m_target = target;
        m_weaponId = weaponId;
    }

    public void setMagnified(float adjustment)
    {
        // Only the lifetime is scaled: an adjustment of 2 with a lifetime of 3 gives 6, while
        // realSpeed copies speed unchanged.
        realLifeTime = adjustment * lifetime;
        realSpeed = speed;
    }

    public void setOriginPlayerId(ushort playerOriginId, ushort playerOriginDeathCount)
    {
        fromClientId = playerOriginId;
        fromClientIdDeathCount = playerOriginDeathCount;
    }

    /// <summary>
    /// Stops the body and hides its first child, then spawns explosionId from the pool at the
    /// body's position, tagged with the shooter's id. The projectile object itself stays active.
    /// </summary>
    private void explode()
    {
        Rigidbody r = GetComponent<Rigidbody>();
        r.linearVelocity = Vector3.zero;
        transform.GetChild(0).gameObject.SetActive(false);
        ExplosionPool.Singleton.SpawnObject(explosionId, r.position, fromClientId);
    }
    /// <summary>
    /// Calls OnHit on every Shield under the hit object, all at the first contact's point and
    /// normal, with the given splash size.
    /// </summary>
    private void ActivateShield(Collision col, float splashSize)
    {
        Shield[] shields = col.gameObject.GetComponentsInChildren<Shield>();

        foreach (Shield shield in shields)
        {
            shield.OnHit(col.contacts[0].point, col.contacts[0].normal, splashSize, 1f);
        }
    }

    private void OnCollisionEnter(Collision hit)
    {
        GameObject hitObject = hit.collider.gameObject;
        // The layer sets the shield splash size: 1 for layers 8 and 23, 2 for layer 25, 3 for
        // layer 20. Other layers get no shield effect, but the projectile still explodes.
        switch (hitObject.layer)
        {
            case 8:
                ActivateShield(hit, 1);
                break;
            case 20:
                ActivateShield(hit, 3);
                break;
            case 23:
                ActivateShield(hit, 1);
                break;
            case 25:
                ActivateShield(hit, 2);
                break;
            default:
                // do nothing since projectile hit a non-shield object
                break;
        }
        explode();

        // A replicated shot never sends messages or adds score. On layer 23 it only refreshes a
        // bot that is already engaged with the shooter.
        if (fromNetwork)
        {
            if (hit.transform.gameObject.layer == 23)
            {
                EnemyController hit_tankController = hitObject.GetComponentInParent<EnemyController>();
                if (hit_tankController != null)
                {
                    if (hit_tankController.isEngaged && hit_tankController.toClientId == fromClientId)
                    {
                        hit_tankController.SetEngagementTimer(m_weaponId);
                        hit_tankController.SetEngagementWeapon(m_weaponId);
                    }
                }
                
            }

            // no other fromNetwork behavior.
            return;
        }

        if (!fromNetwork)
        {
            // An unengaged bot gets a BotRequest. An engaged bot whose toClientId is 0 is
            // refreshed locally and gets a BotHealthUpdate. Bots engaged with any other client are
            // left alone, and the method returns in every case.
            if (!fromNPC && hit.transform.gameObject.layer == 23)
            {
                // "shot hit"
                EnemyController hit_tankController = hitObject.GetComponentInParent<EnemyController>();
                if (hit_tankController != null)
                {
                    if (!hit_tankController.isEngaged)
                    {
                        int botIndex = hit_tankController.transform.GetSiblingIndex(); // this is effectively the murphyId
                        Riptide.Message hitMessage = Riptide.Message.Create(MessageSendMode.Unreliable, ClientToServerId.BotRequest);
                        // Bot index and weapon id each take 5 bits, so both must fit within 0 to
                        // 31.
                        hitMessage.AddBits((ushort)botIndex, 5);
                        hitMessage.AddBits(m_weaponId, 5);
                        NetworkManager.Singleton.client.Send(hitMessage);
                    }
                    else
                    {
                        if (hit_tankController.toClientId == 0)
                        {
                            int botIndex = hit_tankController.transform.GetSiblingIndex(); // this is effectively the murphyId
                            
                            hit_tankController.SetEngagementTimer(m_weaponId);
                            hit_tankController.SetEngagementWeapon(m_weaponId);

                            Riptide.Message hitMessage = Riptide.Message.Create(MessageSendMode.Unreliable, ClientToServerId.BotHealthUpdate);
                            hitMessage.AddBits((ushort)botIndex, 5);
                            hitMessage.AddBits(m_weaponId, 5);
                            NetworkManager.Singleton.client.Send(hitMessage);
                        }
                    }
                }
                return;
            }

            PlayerManager localPM = NetworkManager.Singleton.playerPool.localPlayerManager;
            ushort localDeaths = localPM.stats.deaths;

            // For a non-NPC shot that fails this test, the NPC check below also fails, so the
            // collision does nothing further.
            if (!fromNPC && hit.transform.tag == "Player" && localDeaths == fromClientIdDeathCount)
            {
                // "from Player shot hit"

                PlayerManager pm = hitObject.GetComponentInParent<PlayerManager>();
                // Lets this projectile process at most one player hit per server tick.
                if (NetworkManager.Singleton.ServerTick <= lastHitTick)
                {
                    return;
                }
                // A matching colour id counts as a team hit. Nothing is sent, but the tick is
                // still recorded, so further contacts in this tick are dropped.
                if (pm.color.colorId == localPM.color.colorId)
                {
                    // team kill not permited
                    lastHitTick = NetworkManager.Singleton.ServerTick;
                    return;
                }

                // Contact point in the victim's local space. Positive z means the front half,
                // which picks front or rear shields below and is also sent to the server.
                Vector3 local_hit = hit.transform.InverseTransformPoint(hit.contacts[0].point);
                bool fromFront = local_hit.z > 0.0f;

                Riptide.Message playerHealthMessage = Riptide.Message.Create(MessageSendMode.Reliable, ClientToServerId.PlayerHealthUpdate);
                ushort victimClientId = pm.info.clientId; // to be used in Server Health as index for client to determine team
                // The bit widths bound the fields: client ids from 0 to 4095, and force from 0 to
                // 16383 after it is truncated to a whole number.
                playerHealthMessage.AddBits(victimClientId, 12);
                playerHealthMessage.AddBits(m_weaponId, 5);
                playerHealthMessage.AddBool(fromFront);
                playerHealthMessage.AddBits((ushort)force, 14);
                // Plasma shots send their flight direction (explode() has already zeroed the
                // velocity); other weapons send the normalised target.
                Vector3 shotTarget = m_weaponId == (ushort)WeaponId.PlasmaCannon ? transform.forward : m_target.normalized;
                // Each direction component between -1 and 1 is shifted into 0 to 200 so it fits in
                // 8 bits; for example, 0.5 becomes 150.
                playerHealthMessage.AddBits((ushort)(shotTarget.x * 100f + 100f), 8);
                playerHealthMessage.AddBits((ushort)(shotTarget.y * 100f + 100f), 8);
                playerHealthMessage.AddBits((ushort)(shotTarget.z * 100f + 100f), 8);
                // Local offsets are scaled by 20 and shifted by 100 into 10 bits, so 1.5 becomes
                // 130 and -5 becomes 0.
                playerHealthMessage.AddBits((ushort)(local_hit.x * 20f + 100f), 10);
                playerHealthMessage.AddBits((ushort)(local_hit.y * 20f + 100f), 10);
                playerHealthMessage.AddBits((ushort)(local_hit.z * 20f + 100f), 10);
                playerHealthMessage.AddBits(localPM.info.clientId, 12);
                NetworkManager.Singleton.SendIfConnected(playerHealthMessage);

                // The moonshot bonus uses the airShotCapable flag of the player looked up by the
                // victim id that was just sent.
                if (m_weaponId == (ushort)WeaponId.ImpulseMissile || m_weaponId == (ushort)WeaponId.ImpulseCannon)
                {
                    // test for missile being an airshot
                    if (NetworkManager.Singleton.playerPool.players[victimClientId].info.airShotCapable)
                    {
                        PlayerPool.Singleton.localPlayerManager.stats.impulseAirShots++;
                        NetworkManager.Singleton.playerPool.AddScoreToClient(GameParams.scoreAirShot, "Impulse missile moonshot successful!");
                    }
                }

                // Score starts at the base and adds 8 for each point below 50 on the shield side
                // that was hit; front shields at 30 add 160. If the previous deact hit was less
                // than eventMissileTimer ticks ago, the score is multiplied by that fraction
                // squared, so a hit half a timer later keeps a quarter.
                if (m_weaponId == (ushort)WeaponId.DeactMissile)
                {
                    // test for adjustment
                    float adj = GameParams._BASE_SCORE_DEACT_MISSILE;
                    float shieldHit = 0f;

                    if (fromFront)
                    {
                        shieldHit = pm.health.shieldsFront;
                    } else
                    {
                        shieldHit = pm.health.shieldsRear;
                    }

                    if (shieldHit < 50)
                    {
                        adj = adj + (50 - shieldHit) * 8f;
                    }
                    // test for still spawning
                    uint tickDiff = NetworkManager.Singleton.ServerTick - localPM.events.deactMissileHitTick;
                    if (tickDiff < GameParams.eventMissileTimer) // range of values 0 : 60.0 (7200 / 120)
                    {
                        float perc = (float)tickDiff / GameParams.eventMissileTimer;
                        adj = adj * perc * perc;
                    }

                    // Stored after every award, so each hit restarts the ramp for the next one.
                    localPM.events.deactMissileHitTick = NetworkManager.Singleton.ServerTick;
                    NetworkManager.Singleton.playerPool.AddScoreToClient(adj, "Deact missile impact sucessful.");
                }
                // Same scheme as deact, but 3.2 per point below 50: shields at 25 add 80. It uses
                // its own stored tick.
                if (m_weaponId == (ushort)WeaponId.FlashMissile)
                {
                    // test for adjustment
                    float adj = GameParams._BASE_SCORE_FLASH_MISSILE;
                    float shieldHit = 0f;

                    if (fromFront)
                    {
                        shieldHit = pm.health.shieldsFront;
                    }
                    else
                    {
                        shieldHit = pm.health.shieldsRear;
                    }

                    if (shieldHit < 50)
                    {
                        adj = adj + (50 - shieldHit) * 3.2f;
                    }
                    // test for still spawning
                    uint tickDiff = NetworkManager.Singleton.ServerTick - localPM.events.flashMissileHitTick;
                    if (tickDiff < GameParams.eventMissileTimer) // range of values 0 : 60.0 (7200 / 120)
                    {
                        float perc = (float)tickDiff / GameParams.eventMissileTimer;
                        adj = adj * perc * perc;
                    }

                    localPM.events.flashMissileHitTick = NetworkManager.Singleton.ServerTick;
                    NetworkManager.Singleton.playerPool.AddScoreToClient(adj, "Flash missile impact sucessful.");
                }
                // Uses a 100-point threshold at 4 per point: shields at 75 add 100. The ramp uses
                // batteryMissileHitTick.
                if (m_weaponId == (ushort)WeaponId.BatteryMissile)
                {
                    // test for adjustment
                    float adj = GameParams._BASE_SCORE_BATTERY_MISSILE;
                    float shieldHit = 0f;

                    if (fromFront)
                    {
                        shieldHit = pm.health.shieldsFront;
                    }
                    else
                    {
                        shieldHit = pm.health.shieldsRear;
                    }

                    if (shieldHit < 100)
                    {
                        adj = adj + (100 - shieldHit) * (100 / 25f);
                    }
                    // test for still spawning
                    uint tickDiff = NetworkManager.Singleton.ServerTick - localPM.events.batteryMissileHitTick;
                    if (tickDiff < GameParams.eventMissileTimer) // range of values 0 : 60.0 (7200 / 120)
                    {
                        float perc = (float)tickDiff / GameParams.eventMissileTimer;
                        adj = adj * perc * perc;
                    }


                    localPM.events.batteryMissileHitTick = NetworkManager.Singleton.ServerTick;
                    NetworkManager.Singleton.playerPool.AddScoreToClient(adj, "Battery missile impact sucessful.");
                }
                lastHitTick = NetworkManager.Singleton.ServerTick;
            }
            else if (fromNPC && hit.transform.gameObject.layer == 6)
            {
                // "NPC shot hit"
                const uint MAX_SHOT_TICKS = 6u;

                HealthController pHealth = NetworkManager.Singleton.playerController.playerHealth;

                if (NetworkManager.Singleton.ServerTick - hitTick <= MAX_SHOT_TICKS)
                {
                    return;
                }
                hitTick = NetworkManager.Singleton.ServerTick;

                NetworkManager.Singleton.playerController.rocketsEnabled = false;

                // A damaging hit resets the lancer, except when the lancer cell module is fitted
                // and the shields sum to no more than zero.
                if (damage > 0)
                {
                    if (!NetworkManager.Singleton.playerController.tankModules.lancerCell)
                    {
                        NetworkManager.Singleton.playerController.playerWeapons.ResetLancer();
                    } else
                    {
                        if (pHealth.shields.Sum() > 0)
                        {
                            NetworkManager.Singleton.playerController.playerWeapons.ResetLancer();
                        }
                    }
                }

                if (NetworkManager.Singleton.playerController.arialTimer < 40u)
                {
                    pHealth.lastHitByPlayerId = fromClientId;
                    pHealth.lastHitByWhen = hitTick;
                }

                pHealth.shotCounter++;

                Vector3 local_hit = hit.transform.InverseTransformPoint(hit.contacts[0].point);
                bool fromFront = local_hit.z > 0.0f;
                // Relies on WeaponId order: every id below IonCannon takes fixed damage from the
                // damage field. An id that matches no handler keeps only the rocket, lancer,
                // attacker and counter updates above.
                if (m_weaponId < (ushort)WeaponId.IonCannon)
                {
                    pHealth.ApplyFixedDamage(fromFront, damage);
                    return;
                }
                if (m_weaponId == (ushort)WeaponId.IonCannon)
                {
                    pHealth.HitByIonCannon(fromFront);
                    return;
                }
                if (m_weaponId == (ushort)WeaponId.ImpulseMissile || m_weaponId == (ushort)WeaponId.ImpulseCannon)
                {
                    pHealth.HitByImpulseMissile(local_hit, m_weaponId, m_target);
                    return;
                }
                if (m_weaponId == (ushort)WeaponId.PhoenixMissile)
                {
                    pHealth.HitByPhoenixMissile(fromFront, m_target);
                    return;
                }
                if (m_weaponId == (ushort)WeaponId.DeactMissile)
                {
                    pHealth.HitByDeactMissile(fromFront);
                    return;
                }
                if (m_weaponId == (ushort)WeaponId.FlashMissile)
                {
                    pHealth.HitByFlashMissile(fromFront);
                    return;
                }
                if (m_weaponId == (ushort)WeaponId.BatteryMissile)
                {
                    pHealth.HitByBatteryMissile(fromFront);
                    return;
                }
                if (m_weaponId == (ushort)WeaponId.APHeavyAugment)
                {
                    pHealth.HitByApShell(m_target);
                    return;
                }
            }
        }
    }
}
