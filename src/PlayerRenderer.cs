/*
 * Mirrors the state of the parent PlayerManager onto visual objects every frame: it hides meshes
 * while cloaked, tints shields by player color and shield health, plays smoke and fire, and
 * toggles thruster and air boost objects. OnEnable must run first, because it caches the manager,
 * the smoke system and the child renderers that the LateUpdate handlers read.
 */
using UnityEngine;
using Enviro;

public class PlayerRenderer : MonoBehaviour
{
    [Header("Player Data")]
    public PlayerManager playerManager;

    [Header("Render Objects")]
    public ParticleSystem smokeParticles;
    public ParticleSystem fireParticles;
    public GameObject thrusterParticles;

    public MeshRenderer shieldsFront;
    public MeshRenderer shieldsRear;
    public MeshRenderer shieldsTurret;
    public MeshRenderer shieldsTurretVert;

    /// <summary>
    /// Filled in OnEnable with every MeshRenderer under this object, inactive ones included, so
    /// CloakHandler also covers parts that are currently inactive.
    /// </summary>
    private MeshRenderer[] partsRenderer;

    public GameObject airBoostParent;
    public bool airBoostUseCache;

    /// <summary>
    /// Wanted and applied smoke state; SmokeHandler compares them so Play and Stop run only when
    /// the state changes.
    /// </summary>
    [SerializeField]
    private bool newSmokeStatus;
    [SerializeField]
    private bool smokePlaying;

    public bool smokeStatus = false;
    private ParticleSystem smokeParticleSystem;

    void OnEnable()
    {
        playerManager = transform.GetComponentInParent<PlayerManager>();
        smokeParticleSystem = smokeParticles.GetComponent<ParticleSystem>();
        // All three smoke flags are seeded from the decoy module, so the first SmokeHandler call
        // sees no change and does not restart the system.
        bool hasSmokeModule = playerManager.modules.decoySmoke;
        if (hasSmokeModule)
        {
            smokeParticleSystem.Play();
        }
        else
        {
            smokeParticleSystem.Stop();
        }
        newSmokeStatus = hasSmokeModule;
        smokeStatus = hasSmokeModule;
        smokePlaying = hasSmokeModule;

        airBoostUseCache = false;
        partsRenderer = GetComponentsInChildren<MeshRenderer>(true);
    }

    private void LateUpdate()
    {
        CloakHandler();
        ShieldHandler();
        SmokeHandler();
        ThrustersHandler();
        AirBoostHandler();
    }

    private void CloakHandler()
    {
        foreach (MeshRenderer _renderer in partsRenderer)
        {
            bool cloakStatus = playerManager.modules.cloak && !playerManager.modules.cloakDisabled;
            _renderer.enabled = !cloakStatus;
        }
    }

    private void ShieldHandler()
    {
        // Each shield side is either fully shown or fully transparent, with no fade by remaining
        // strength.
        float opacity = 1;
        if (playerManager.health.shieldsFront <= 0)
        {
            opacity = 0.0f;
        }

        float opacityRear = 1;
        if (playerManager.health.shieldsRear <= 0)
        {
            opacityRear = 0.0f;
        }

        shieldsFront.material.color = ColorConversion.getRGBShieldColor(playerManager.color.colorId, 0.2f * opacity);
        shieldsRear.material.color = ColorConversion.getRGBShieldColor(playerManager.color.colorId, 0.25f * opacityRear);
        // Both turret shields follow the rear shield value, with lower base alphas of 0.2 and 0.1.
        shieldsTurret.material.color = ColorConversion.getRGBShieldColor(playerManager.color.colorId, 0.2f * opacityRear);
        shieldsTurretVert.material.color = ColorConversion.getRGBShieldColor(playerManager.color.colorId, 0.1f * opacityRear);

        // Solar time is clamped to 0.5–1: solarTime 0.3 gives 0.8, and with no EnviroManager the
        // glow stays at 1.
        float glow = EnviroManager.instance != null ? Mathf.Clamp(0.5f + EnviroManager.instance.solarTime, 0.5f, 1) : 1f;
        float sdGlow = glow;
        // Night vision on the local controller cuts shield emission to a fifth, so a glow of 0.8
        // becomes 0.16.
        if (NetworkManager.Singleton.playerController.tankModules.nightVisionEnabled)
        {
            sdGlow *= 0.2f;
        }

        shieldsFront.material.SetColor("_EmissionColor", shieldsFront.material.color * sdGlow);
        shieldsRear.material.SetColor("_EmissionColor", shieldsRear.material.color * sdGlow);
        shieldsTurret.material.SetColor("_EmissionColor", shieldsTurret.material.color * sdGlow);
        shieldsTurretVert.material.SetColor("_EmissionColor", shieldsTurretVert.material.color * sdGlow);
    }

    private void SmokeHandler()
    {
        bool smokeModule = playerManager.modules.decoySmoke;
        // Smoke plays while the decoy module is on or the player is smoking.
        newSmokeStatus = smokeModule || playerManager.health.isSmoking;

        if (newSmokeStatus != smokePlaying)
        {
            smokePlaying = newSmokeStatus;
            if (smokePlaying)
            {
                smokeParticleSystem.Play();
            }
            else
            {
                smokeParticleSystem.Stop();
            }
        }

        fireParticles.gameObject.SetActive(playerManager.health.isOnFire);
    }

    private void ThrustersHandler()
    {
        thrusterParticles.SetActive(playerManager.modules.usingThrusters);
    }

    private void AirBoostHandler()
    {
        bool usingModule = playerManager.modules.usingAirBoost;

        // When the module switches off, the child for the current direction is turned off before
        // the cache is updated.
        if (airBoostUseCache && !usingModule)
        {
            airBoostParent.transform.GetChild((int)playerManager.modules.usingAirBoostDir).gameObject.SetActive(false);
        }
        airBoostUseCache = usingModule;

        if (usingModule)
        {
            // Children before the chosen direction are turned off and the loop stops there, so for
            // direction 2, children 0 and 1 are disabled, 2 is enabled, and later children keep
            // their state.
            for (int i = 0; i < airBoostParent.transform.childCount; i++)
            {
                bool isUsingAB = i == playerManager.modules.usingAirBoostDir;
                airBoostParent.transform.GetChild(i).gameObject.SetActive(isUsingAB);
                if (isUsingAB)
                {
                    break;
                }
            }
        }

        airBoostParent.SetActive(usingModule);
    }
}
