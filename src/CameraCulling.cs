/*
 * Each frame while the local player is in a game, casts a ray up to 500 units along the camera's
 * forward axis and records what it hit. The crosshair is then colored from the hit's layer,
 * distance and cloak state, and from the weapon cooldown. It also keeps per-layer culling
 * distances on the camera. Reset picks the mode's default from ArenaPool's cached flags, and
 * UpdateFOV widens those distances as the field of view narrows for zoom.
 */
using System.Collections;
using UnityEngine;

public class CameraCulling : MonoBehaviour
{
    // singleton references
    private static CameraCulling _singleton;
    public static CameraCulling Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(CameraCulling)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    // serialized
    public Camera tankCamera;

    /// <summary>
    /// Holds the last raycast result. When nothing is hit, ResetHits sets layer 0, distance 1000
    /// and null references.
    /// </summary>
    public int hitLayer;
    public Transform hitTransform;
    public PlayerManager hitPlayerManager;
    public float hitDistance;

    [SerializeField] private float currentCullingDistance;
    private int _defaultMask;
    private float _defaultCullingDistance;
    private float[] _distances;
    private WaitForSeconds waitTime = new WaitForSeconds(0.1f);
    
    // change to public if able to tweak FOV through settings
    public float defaultFov = 50f;
    // old culling distance
    public float defaultCullingDistance1 = 50f;
    // new culling distance that is more aggressive and allows FOV to shrink
    public float defaultCullingDistance2 = 100f;

    public float currentFoV;
    public ushort zoomLevelInt;
    
    [Header("CrossHair Colors")]
    public Color available;
    public Color waiting;
    public Color availableRed;
    public Color waitingRed;
    public Color invalid;
    public Color waitingInvalid;

    private IEnumerator targetDetector;
    private LayerMask detectLayers;

    // INITIALIZATION METHODS
    private void Awake()
    {
        Singleton = this;
        
        detectLayers = 646974721;
    }

    private void OnEnable()
    {
        // Unity expects 32 entries, one per layer, and layers left at 0 use the camera's far clip
        // plane. The array is allocated before Reset, which writes into it.
        _distances = new float[32];
        Reset();
        tankCamera.tag = "MainCamera";
        tankCamera.fieldOfView = defaultFov;
        _defaultMask = tankCamera.cullingMask;
    }
    
    public void Reset()
    {
        var info = NetworkManager.Singleton.playerController.config.info;
        
        // Missile Wars modes default to 100, and Total or Laser Wars to 50. ArenaPool.SetArena
        // must have run for the current arena for this choice to match it.
        _defaultCullingDistance = defaultCullingDistance2;  // missile wars
        if (ArenaPool.Singleton.isTotalWarsArena || ArenaPool.Singleton.isLaserWarsArena)
            _defaultCullingDistance = defaultCullingDistance1;
        
        currentFoV = defaultFov;
        _SetCullingDistance(_defaultCullingDistance);
        ResetHits();
    }
    
    

    // spring arm :: zoom
    private void _SetCullingDistance(float distance)
    {
        // Only these seven layers follow the zoom distance. Every other layer keeps its existing
        // entry, which is 0 unless set elsewhere.
        _distances[(int)ArenaDetails.Layers.TankBaseArmored]          = distance;
        _distances[(int)ArenaDetails.Layers.TankBaseUnarmored]        = distance;
        _distances[(int)ArenaDetails.Layers.LandedMissileBaseArmored] = distance;
        _distances[(int)ArenaDetails.Layers.MissileBaseDrones]        = distance;
        _distances[(int)ArenaDetails.Layers.MissileBaseEMP]           = distance;
        _distances[(int)ArenaDetails.Layers.MissileBaseRadar]         = distance;
        _distances[(int)ArenaDetails.Layers.MissileBaseUnarmored]     = distance;
        _distances[(int)ArenaDetails.Layers.TankMissileBaseGround]    = defaultCullingDistance2; // always culled quick
        tankCamera.layerCullDistances = _distances;
        currentCullingDistance = distance;
    }
    
    private bool _ValidDistance()
    {
        // Hits closer than about 0.25 units count as invalid unless they are on the UI layer. With
        // no hit the distance is 1000, so it stays valid.
        return hitDistance > 0.2499f || hitLayer == (int) ArenaDetails.Layers.UI;
    }

    private Color _XHairColorReady()
    {        
        return !_ValidDistance() ? invalid : available;
    }
    
    private Color _XHairColorWaiting()
    {        
        return !_ValidDistance()? waitingInvalid : waiting;
    }

    public void ResetSS()
    {
        currentFoV = defaultCullingDistance1;
        zoomLevelInt = 10;
        _SetCullingDistance(_defaultCullingDistance);
    }

    public void UpdateFOV()
    {
        // The FoV is held between 6.25 and defaultCullingDistance1 (50 by default). From 50 down
        // to 25, the zoom rises linearly as 1 + (50 − fov)/8.3333, reaching 4 at 25. Below 25 it
        // is 100/fov, which is also 4 at 25 and 16 at 6.25. zoomLevelInt stores ten times the
        // zoom, truncated: 10 unzoomed and 160 at full zoom.
        currentFoV = Mathf.Clamp(currentFoV, 6.25f, defaultCullingDistance1);
        var multiplier = currentFoV >= 25f ? 1f + (50f - currentFoV) / 8.3333f : 100f / currentFoV;
        zoomLevelInt = (ushort) (multiplier * 10);
        
        // The culling distance grows with the square root of the zoom from the mode's default. At
        // 16× it is 50 × 4 = 200 in Total and Laser Wars.
        var cullingMultiplier = Mathf.Sqrt(multiplier);
        // At 4× zoom the square root is 2, so Missile Wars modes cull at 200 instead of 100.
        _SetCullingDistance(_defaultCullingDistance * cullingMultiplier);
        tankCamera.fieldOfView = currentFoV;
    }

    private Color _GetXHairColor()
    {
        // is shooting requirements are not met
        var InCoolDownMode = NetworkManager.Singleton.playerController.playerWeapons.InCoolDownMode();
        // Hits on the Player, AI or Platforms layers show the red colors. Only a player hit whose
        // PlayerManager has the cloak module falls back to the normal colors, where a too-close
        // hit shows as invalid. In every branch, cooldown picks the waiting variant.
        if (hitLayer == (int)ArenaDetails.Layers.Player
            || hitLayer == (int) ArenaDetails.Layers.AI 
            || hitLayer == (int) ArenaDetails.Layers.Platforms) 
        {
            if (hitPlayerManager != null)
            {
                if (hitPlayerManager.modules.cloak)
                    return !InCoolDownMode
                        ? _XHairColorReady()
                        : _XHairColorWaiting();

                return !InCoolDownMode ? availableRed : waitingRed;
            }
            return !InCoolDownMode ? availableRed : waitingRed;
        }
        
        return !InCoolDownMode ? _XHairColorReady() : _XHairColorWaiting();
    }

    private void Update()
    {
        if(NetworkManager.Singleton.playerController.config.info.isInGame)
        {
            // With no hit, the out RaycastHit keeps its default value, whose transform is null.
            // That null check drives the else branch.
            Physics.Raycast(tankCamera.transform.position, tankCamera.transform.forward, out var hit,
                500f, detectLayers);

            if (hit.transform != null)
            {
                hitTransform = hit.transform;
                hitLayer = hitTransform.gameObject.layer;
                hitDistance = hit.distance;

                // A PlayerManager is looked up on the parents only for Player-layer hits. Other
                // layers clear it, so the cloak check applies only to players.
                hitPlayerManager = hitLayer == (int)ArenaDetails.Layers.Player
                        ? hitTransform.GetComponentInParent<PlayerManager>()
                        : null;                
            }
            else
                ResetHits();

            // set valid crosshair color
                var color = _GetXHairColor();
            CrosshairsUI.Singleton.crosshairImage.color = color;
            if (CrosshairsUI.Singleton.crosshairImageLabel != null)
                CrosshairsUI.Singleton.crosshairImageLabel.color = color;

        }
    }

    private void ResetHits()
    {
        hitPlayerManager = null;
        hitTransform = null;
        hitLayer = 0;
        hitDistance = 1000f;
    }
}
