/*
 * An automated recon gun. While active, it looks on each physics step for the nearest player of
 * another color in its location and fires a pooled shot at them, limited by m_shotRate. Its color
 * comes from the parent BaseConController and also sets the npc id its shots carry. Hits on it are
 * reported to the server rather than applied here, and Respawn and DestroyedAnimation switch it on
 * and off through ToggleGun.
 */
using System.Collections;
using Riptide;
using UnityEngine;

public class ReconGun : MonoBehaviour
{
    [Header("Gun Info")]
    public Transform model;
    public int colorId;
    public bool isActive;
    
    [Header("Weapon & Health Info")]
    public float gunSpeed;
    float m_shootRateTimeStamp;
    public float m_shotRate;
    
    Controller _playerController;
    ushort _location;
    
    /// <summary>
    /// Set to 60000 plus colorId, so color 3 gives 60003.
    /// </summary>
    [SerializeField] ushort _npcId;
    [Header("Explosion Refs")]
    public GameObject exploding;
    float _gunRadiusSqr;
    float _gunRayCastDistance;
    Vector3 _largeDistance;
    BoxCollider _collider;
    
    void OnEnable()
    {
        colorId = GetComponentInParent<BaseConController>().colorId;
        _collider = GetComponent<BoxCollider>();
        
        _SetGunColor();
    }

    void Start()
    {
        _playerController = NetworkManager.Singleton.playerController;
        _location = _playerController.config.info.location;
        
        // A squared radius of 400 keeps targets within 20 units, and the 21-unit ray can still
        // reach a target at that edge.
        _gunRadiusSqr = 400f;
        _gunRayCastDistance = 21f;
        _largeDistance = new Vector3(1000, 1000, 1000);
    }

    void _SetGunColor()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.material.color = ColorConversion.getRGBTankColor(colorId);
        }
        _npcId = (ushort)(60000 + colorId);
    }

    public void SetColor(int newColorId)
    {
        colorId = newColorId;
        _SetGunColor();
    }
    
    public void ToggleGun(bool toggle)
    {
        isActive = toggle;
        
        model.gameObject.SetActive(toggle);
        GetComponent<BoxCollider>().enabled = toggle;
        
        _SetGunColor();
    }
    
    void FixedUpdate()
    {
        // Fires only when the gun is active and more than m_shotRate seconds have passed since the
        // last shot.
        if (isActive && Time.time > m_shootRateTimeStamp + m_shotRate) CheckForShots();
    }

    void CheckForShots()
    {
        Vector3 target = _largeDistance;
        // Starts far above the 400 radius, so the radius check decides the first candidate and
        // each later candidate must be closer.
        float targetDistSqr = 100000;
        int targetTankId = -1;
        
        foreach (var currPlayer in NetworkManager.Singleton.playerPool.PlayersInLocationId(_location))
        {
            // Players of the gun's own color are never targeted.
            if (colorId == currPlayer.color.colorId) continue;
            
            Vector3 targetDiff = currPlayer.tankObject.transform.position - transform.position;
            float targetDistSqrCurr = targetDiff.sqrMagnitude;
            if (targetDistSqrCurr >= _gunRadiusSqr || targetDistSqrCurr >= targetDistSqr)
                continue;

            // The ray toward the player must hit something within 21 units.
            if (!Physics.Raycast(transform.position, targetDiff, 
                    out RaycastHit hit, _gunRayCastDistance))
                continue;
            
            // The candidate is kept only when the first hit is on layer 6, 8 or 14; the default
            // case's continue moves on to the next player.
            switch (hit.transform.gameObject.layer)
            {
                case 6: case 8: case 14:
                    target = targetDiff;
                    targetDistSqr = targetDistSqrCurr;
                    targetTankId = currPlayer.info.clientId;
                    break;
                default:
                    continue;
            }
        }

        // targetTankId only marks that a target was found. The shot goes along the normalized
        // direction and carries the gun's npc id.
        if (targetTankId >= 0)
        {
            WeaponPool.Singleton.SpawnWeapon(1, transform.position, 
                Quaternion.identity, target.normalized, 
                _npcId, false, true);
            m_shootRateTimeStamp = Time.time;
        }
    }

    void OnCollisionEnter(Collision col)
    {
        // Only guns with a colorId from 1 to 4 report hits from layer 13 objects, and the damage
        // goes to the server instead of being applied here.
        if (colorId > 0 && colorId < 5 && col.gameObject.layer == 13)
        {
            ShotBehavior shot = col.gameObject.transform.GetComponent<ShotBehavior>();
            
            Riptide.Message message = Riptide.Message.Create(MessageSendMode.Unreliable, ClientToServerId.ReconGunHealthUpdate);
            // The parent's sibling index, the damage and the weapon id are written as 7, 7 and 5
            // bits, so they fit only below 128, 128 and 32.
            message.AddBits((ushort)transform.parent.transform.GetSiblingIndex(), 7);
            message.AddBits((ushort)shot.damage, 7);
            message.AddBits(shot.m_weaponId, 5);
            NetworkManager.Singleton.client.Send(message);
        }
    }

    public void Respawn()
    {
        _SetGunColor();
        ToggleGun(true);
    }
    public void DestroyedAnimation()
    {
        StartCoroutine(IDestroyedAnimation());
    }

    /// <summary>
    /// Shows the explosion for about one second of frame time, then hides it and disables the gun.
    /// </summary>
    IEnumerator IDestroyedAnimation()
    {
        exploding.SetActive(true);
        
        float counter = 0;
        while (counter < 1)
        {
            counter += Time.deltaTime;
            yield return null;
        }
        
        exploding.SetActive(false);
        ToggleGun(false);
    }
}
