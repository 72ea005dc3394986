/*
 * Fires shots by weapon id from one WeaponPoolManager per child, where the id is the child's
 * index. SpawnWeapon takes a pooled shot and sets its shell layer, magnification, target and
 * owner. It then gives the shot an impulse and runs the timed return to the pool on this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class WeaponPool : MonoBehaviour
{

    [SerializeField]
    public List<WeaponPoolManager> weaponPoolManagers;

    public static WeaponPool Singleton
    {
        get => _singleton;
        private set
        {
            // The first instance wins, and a later, different one has its component destroyed.
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"WeaponPool instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    private static WeaponPool _singleton;

    private void Awake()
    {
        Singleton = this;
    }

    // Start is called before the first frame update
    void Start()
    {

        // Rebuilt from the children, replacing any inspector entries, so ids follow child order.
        weaponPoolManagers = new List<WeaponPoolManager>();
        for (int i = 0; i < transform.childCount; i++)
        {

            WeaponPoolManager weaponPoolManager = transform.GetChild(i).GetComponent<WeaponPoolManager>();

            weaponPoolManagers.Add(weaponPoolManager);

        }

    }

    public float GetBatteryDrain(ushort weaponId) 
    {
        // Read from the prefab's ShotBehavior, which the manager fetches in its Start.
        return weaponPoolManagers[weaponId].m_ShotBehavior.batteryDrain;
    }

    public float GetShotRate(ushort weaponId)
    {
        return weaponPoolManagers[weaponId].m_ShotBehavior.shotRate;
    }

    public void SpawnWeapon(ushort weaponId, Vector3 spawnPosition, Quaternion spawnRotation, Vector3 spawnForward, ushort clientId, bool fromNetwork = false, bool fromNPC = false)
    {
        GameObject shotObj = weaponPoolManagers[weaponId].pool.Get();

        int shellLayer = fromNetwork ? 7 : 13; // "NetworkedShell" layer
        // NPC overrides networked. The loop also covers the shot itself, which
        // GetComponentsInChildren includes.
        shellLayer = fromNPC ? 17 : shellLayer; // "NpcShell" layer
        shotObj.layer = shellLayer;
        foreach (Transform child in shotObj.GetComponentsInChildren<Transform>())
        {
            child.gameObject.layer = shellLayer;
        }

        ShotBehavior shotBehavior = shotObj.GetComponent<ShotBehavior>();
        shotBehavior.fromNetwork = fromNetwork;
        shotBehavior.fromNPC = fromNPC;

        float magnifiedCam = 1f;
        // Only ids 2 to 7 are magnified, by camera zoom locally or by the sender's module
        // remotely, divided by 10, e.g. 30 gives 3.
        if (weaponId > 1 && weaponId < 8)
        {
            if (!fromNetwork)
            {
                if (NetworkManager.Singleton.playerController.tankModules.magnifier)
                {
                    magnifiedCam = CameraCulling.Singleton.zoomLevelInt / 10f;
                }
            }
            else
            {
                magnifiedCam = NetworkManager.Singleton.playerPool.players[clientId].modules.magnified / 10f;
            }
        }

        // "Cap" magnification level based on weapon
        if (weaponId == 2 || weaponId == 3)
        {
            // Anvil
            magnifiedCam = Mathf.Clamp(magnifiedCam, 1f, 8f);
        }
        // A value of 3 stays for Anvil and Maxim but drops to 2 for Flail. A zoom under 10 rises
        // to 1.
        if (weaponId == 4 || weaponId == 5)
        {
            // Maxim
            magnifiedCam = Mathf.Clamp(magnifiedCam, 1f, 4f);
        }
        if (weaponId == 6 || weaponId == 7)
        {
            // Flail
            magnifiedCam = Mathf.Clamp(magnifiedCam, 1f, 2f);
        }

        shotBehavior.setMagnified(magnifiedCam);
        shotBehavior.setTarget(spawnPosition, spawnRotation.normalized, spawnForward, weaponId);

        // Remote shots carry a death count of 0.
        ushort deathCount = fromNetwork ? (ushort)0 : NetworkManager.Singleton.playerController.config.stats.deaths;
        shotBehavior.setOriginPlayerId(clientId, deathCount);

        Rigidbody rb = shotObj.GetComponent<Rigidbody>();
        rb.AddForce(spawnForward * shotBehavior.realSpeed, ForceMode.Impulse);

        StartCoroutine(weaponPoolManagers[weaponId].ReturnToPoolAfterTime(shotObj, shotBehavior.realLifeTime));
    }

}
