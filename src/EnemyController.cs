/*
 * Drives one bot tank that fights back against whoever engaged it. Engage, called directly or
 * through UpdateState with server data, binds the bot to a target player, copies that weapon's
 * speed, rate and range, and starts an engagement timer. DisEngage undoes all of this and restores
 * full health. Each frame, Update ends the engagement when the timer runs out or the target leaves
 * this location. Otherwise it aims the turret, checks line of sight and fires the stored weapon
 * from the pool, leading toward a predicted position. The shield colours show every frame whether
 * the bot is engaged, and with whom.
 */
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    public string botName = "Bot";
    public int botId;
    [SerializeField] private int tankId;
    public float baseHealth;
    public float currentHealth;
    public float bounty;

    [Header("Engagement Info")]
    public bool isDestroyed;
    public bool isEngaged;
    public ushort toClientId;
    [SerializeField] private bool isLocal;
    [SerializeField] private PlayerManager playerManager;
    [SerializeField] private PlayerInterpolator playerInterpolator;
    [SerializeField] private bool m_playerVisible;
    /// <summary>
    /// Seconds left in the engagement; UpdateState overwrites it with the server's value.
    /// </summary>
    public float m_engagementTimer;
    /// <summary>
    /// Delay before a bot engaged with the local player may fire, counted down in Update.
    /// </summary>
    [SerializeField] private float m_preEngagementTimer;
    [SerializeField] private float m_shootRateTimeStamp;
    /// <summary>
    /// Target velocity stored at the last shot, averaged with the current one to smooth the lead.
    /// </summary>
    private Vector3 priorVelocity;

    [Header("Weapon Info")]    
    public ushort lastHitByWeaponId;
    public float rof;
    public float weaponDistance;
    [SerializeField] private float weaponDistanceSqr;
    public float weaponSpeed;
    /// <summary>
    /// Lead time used at the last shot, blended into the next one; reset to 0 on enable.
    /// </summary>
    [SerializeField] private float priorDt;

    [Header("Mesh Structures Info")]
    public Transform enemyTurret; 
    public Transform weaponSpawn;
    public MeshRenderer shieldFront;
    public MeshRenderer shieldRear;
    public MeshRenderer shieldTop;    
    [SerializeField] private Color defaultColor;

    /// <summary>
    /// Bots are grouped four per tank type by sibling order. botId 9 gives tankId 2 and a bounty of
    /// 200, doubled to 400 when the movement controller reports a mover. Any other tankId leaves
    /// bounty at its current value.
    /// </summary>
    void Awake()
    {
        botId = transform.GetSiblingIndex();
        tankId = botId / 4;

        switch (tankId)
        {
            // follow bounty layout
            case 0:
                bounty = 400;
                break;
            case 1:
                bounty = 300;
                break;
            case 2:
                bounty = 200;
                break;
            case 3:
                bounty = 500;
                break;
            default:
                break;
        }

        if (transform.GetComponent<BasicMovementController>().IsMover())
        {
            bounty *= 2;
        }
    }

    private void OnEnable()
    {
        baseHealth = _GetBaseHealth();
        currentHealth = baseHealth;
        priorDt = 0;
    }

    /// <summary>
    /// Moving bots use tank colour 7 as their idle shield colour; others keep the front shield's
    /// material colour.
    /// </summary>
    void Start()
    {
        defaultColor = transform.GetComponent<BasicMovementController>().isMoving ? ColorConversion.getRGBTankColor(7) : shieldFront.material.color;
    }
    
    private void OnDisable()
    {
        DisEngage();
    }
    /// <summary>
    /// The weapon id indexes the weapon pool. Range is speed times lifetime: speed 30 and lifetime
    /// 0.9 give 27 units, or 729 squared.
    /// </summary>
    private void _SetWeapon(ushort weaponId)
    {
        lastHitByWeaponId = weaponId;
        ShotBehavior weapon = WeaponPool.Singleton.weaponPoolManagers[lastHitByWeaponId].m_ShotBehavior;
        weaponSpeed = weapon.speed;
        rof = weapon.shotRate;
        weaponDistance = weapon.speed * weapon.lifetime;
        weaponDistanceSqr = weaponDistance * weaponDistance;        
    }
    /// <summary>
    /// weaponId is not used; each call resets the timer to 10 s.
    /// </summary>
    public void SetEngagementTimer(ushort weaponId)
    {
        m_engagementTimer = 10; // bots stay engaged 10 seconds
    }

    public void SetEngagementWeapon(ushort weaponId)
    {
        _SetWeapon(weaponId);
    }
    /// <summary>
    /// Client id 0 stands for the local player; UpdateState maps the local network id to 0 before
    /// calling.
    /// </summary>
    public void Engage(ushort weaponId, ushort engageToClientId)
    {
        // A new target ends the engagement with the old one first.
        if (isEngaged && engageToClientId != toClientId)
            DisEngage();
        if (isEngaged)
        {
            // When already engaged with this target, a hit only refreshes the timer and the weapon.
            SetEngagementTimer(weaponId);
            _SetWeapon(weaponId);
            return;
        }

        isEngaged = true;
        toClientId = engageToClientId;
        isLocal = toClientId == 0;
        // Remote targets supply velocity through their PlayerInterpolator in Update; the local
        // target's rigidbody is read instead.
        playerManager = isLocal ? PlayerPool.Singleton.localPlayerManager : PlayerPool.Singleton.players[toClientId];
        playerInterpolator = isLocal ? null : playerManager.tankObject.transform.GetComponent<PlayerInterpolator>();
        SetEngagementTimer(weaponId);
        _SetWeapon(weaponId);

        if (isLocal)
        {
            // A half-second grace period before the bot may fire at the local player.
            m_preEngagementTimer = 0.5f;
            BotControllers.Singleton.localEngagedToBotId = botId + 1; // Used to display engaged bot
        }
    }


    /// <summary>
    /// Resets all engagement state and restores full health; it also runs whenever the bot is
    /// disabled.
    /// </summary>
    public void DisEngage()
    {
        isEngaged = false;
        m_engagementTimer = 0f;
        m_preEngagementTimer = 0f;

        if (isLocal)
        {
            BotControllers.Singleton.localEngagedToBotId = 0; // Used to display engaged bot
        }
        isLocal = false;
        toClientId = 0;
        playerManager = null;
        playerInterpolator = null;
        lastHitByWeaponId = 0;
        currentHealth = baseHealth;
    }
    /// <summary>
    /// Ignored once destroyed. The server's remaining time replaces the 10 s set by Engage, and
    /// health is capped at baseHealth but given no lower bound.
    /// </summary>
    public void UpdateState(ushort weaponId, ushort engageToClientId, float timeRemaining, float hp)
    {                      
        if (!isDestroyed)
        {
            if (engageToClientId == NetworkManager.Singleton.client.Id)
            {
                engageToClientId = 0;
            }

            // A new target comes through Engage, which drops the old one; the same target only
            // refreshes the timer and weapon.
            if (!isEngaged || (isEngaged && engageToClientId != toClientId))
            {
                Engage(weaponId, engageToClientId);
            }
            m_engagementTimer = timeRemaining;

            if (hp > baseHealth)
            {
                hp = baseHealth; //Just in case so we don't do anything funny
            }
            currentHealth = hp;
        } 
    }

    /// <summary>
    /// Called from OnEnable, after Awake has set tankId.
    /// </summary>
    private float _GetBaseHealth()
    {
        switch (tankId)
        {
            // Averaged from previous accounts
            case 0:
                return 320;
            case 1:
                return 280;
            case 2:
                return 200;
            case 3:
                return 400;
            default:
                Debug.LogWarning("Base Health set for tankId that was not in range of 0 through 3!");
                return 320;
        }
    }

    /// <summary>
    /// True while the target is in the same location as the local player; needs playerManager, so
    /// it is only called while engaged.
    /// </summary>
    private bool _PlayerPresent()
    {
        return playerManager.info.location == NetworkManager.Singleton.playerController.config.info.location;
    }

    private void _SetShieldColors()
    {
       
        // Engaged with the local player uses tank colour 8, engaged with someone else uses 5, and
        // otherwise the idle colour from Start.
        Color shieldColor = isEngaged ? (isLocal ? ColorConversion.getRGBTankColor(8) : ColorConversion.getRGBTankColor(5)) : defaultColor;
        shieldFront.material.SetColor("_Color", shieldColor);
        shieldRear.material.SetColor("_Color", shieldColor);
        shieldTop.material.SetColor("_Color", shieldColor);
    }

    void Update()
    {
        // Active bot will engage or particpate in battle actively
        // as long as the target is in the same location        
        if (isEngaged)
        {
            isEngaged = _PlayerPresent();
            if (!isEngaged)
            {
                DisEngage();
                return;
            }

            // The timer is checked before it is decremented, so the frame that takes it below zero
            // still runs the firing logic.
            if (m_engagementTimer <= 0)
            {
                DisEngage();
                return;
            }
            else
            {
                m_engagementTimer -= Time.deltaTime;
            }

            bool canFire = true;
            if (isLocal)
            {
                m_preEngagementTimer -= Time.deltaTime;
                canFire = m_preEngagementTimer <= 0;
            }

            if (canFire)
            {
                Vector3 targetPosition = playerManager.tankObject.transform.position;
                Vector3 towardsPlayer = targetPosition - (weaponSpawn.transform.position );
                float towardsDistSqr = towardsPlayer.sqrMagnitude;

                if (towardsDistSqr < weaponDistanceSqr)
                {

                    // lets get a dist to player guess
                    float dist = Mathf.Sqrt(towardsDistSqr);
                    float projectileTimeGuess = dist / weaponSpeed;
                    // Average of the target's current velocity and the one stored at the last
                    // shot.
                    Vector3 playerVelocity = toClientId == 0 ? NetworkManager.Singleton.playerController.tankProps.rigidBody.linearVelocity : playerInterpolator.velocity;
                    playerVelocity += priorVelocity;
                    playerVelocity *= 0.5f;

                    if (playerVelocity.sqrMagnitude > 0.001f)
                    {
                        // Only while the target moves, the lead is scaled by the low four bits of
                        // the server tick divided by 10. That factor ranges from 0 to 1.5 and
                        // varies between ticks.
                        int offset = ((int)NetworkManager.Singleton.ServerTick) & 15;
                        projectileTimeGuess *= offset / 10f;
                                        
                    }

                    // Example: 20 units at speed 40 gives 0.5 s; tick bits of 12 make it 0.6;
                    // blended with a priorDt of 0.4, the result is 0.5 s.
                    projectileTimeGuess = 0.5f * projectileTimeGuess + 0.5f * priorDt;

                    // lets also consider player position over time
                    Vector3 playerPredictionOffset = playerManager.tankObject.transform.position + playerVelocity * projectileTimeGuess - weaponSpawn.transform.position;
                    Vector3 towardsPrediction = playerPredictionOffset.normalized;

                
                    // The turret faces the target directly; only the shot direction uses the
                    // prediction.
                    enemyTurret.transform.forward = towardsPlayer.normalized;
                

                    // direct to player straight shot
                    if (Physics.Raycast(weaponSpawn.transform.position, towardsPlayer, out RaycastHit hit, 27 * 27))
                    {
                        // The ray follows the straight line to the target out to 729 units.
                        // Visibility is updated only when the ray hits something.
                        switch (hit.transform.gameObject.layer)
                        {
                            //Neutral Mine, Feed, Player Mine, Player, Bot
                            case 6:
                            case 8: 
                            case 14:
                                m_playerVisible = true;
                                break;
                            default:
                                m_playerVisible = false;
                                break;
                        }
                
                        // A shot is allowed once rof seconds have passed since the last one. The
                        // velocity and lead history is updated only when a shot is actually fired.
                        if (m_playerVisible)
                        {
                            // we need one check on rof
                            if (Time.time > m_shootRateTimeStamp + rof)
                            {
                                // fire w/ forward - fire shot from pool manager, pool manager handles pooling
                                WeaponPool.Singleton.SpawnWeapon(
                                    lastHitByWeaponId,
                                    weaponSpawn.position,
                                    enemyTurret.transform.rotation,
                                    towardsPrediction,
                                    65535,
                                    false, // not local using remote
                                    true); // bot 

                                // we need to update timestamp
                                m_shootRateTimeStamp = Time.time;
                                priorVelocity = playerVelocity;
                                priorDt = projectileTimeGuess;
                            }                         
                        }

                    }
                }
            }

        }
        else
        {
            // this should prevent from turret flings on opposite side if disengage happens
            enemyTurret.transform.localRotation = Quaternion.identity;
        }


        // Regardless, always show battle on color change
        _SetShieldColors();
    }
}
