using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the starting tank by arena and grants that tank's module flags.
/// </summary>
public class TankSelector : MonoBehaviour
{
    public enum Tanks { Jackal, Lite, Phantom, Mammoth }

    // Tanks!

    [SerializeField] private List<GameObject> tankObjects = new List<GameObject>();

    // Current selected tank id
    public ushort currentTankId;

    private void OnEnable()
    {
        // Tank selection logic done here

        // Default by location
        ushort spawnTankId = 0;
        // The player's location is used as the arena id.
        int arenaId = NetworkManager.Singleton.playerPool.localPlayerManager.info.location;

        if (ArenaPool.Singleton.IsMissileWarsArena(arenaId) || ArenaPool.Singleton.IsMissileMayhemArena(arenaId))
        {
            spawnTankId = 1; // S - 1 MW/M3
        }

        // Finally, make change
        NetworkManager.Singleton.playerController.ChangeTank(spawnTankId, true);

        // Send to tank
        Init(spawnTankId);
    }

    private void Awake()
    {
        // Collect all tanks
        for (int i = 0; i < transform.childCount; i++)
        {
            // Awake runs before OnEnable, so the list is filled before any selection. Serialized
            // entries stay in front.
            tankObjects.Add(transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Flags are only ever set to true here, so flags granted for an earlier tank stay set after a
    /// switch.
    /// </summary>
    public void Init(ushort spawnTankId)
    {
        currentTankId = spawnTankId;

        // Netcode! Manually excluded from controller swap automation on client
        
        // Give player certain runtime variables
        if (currentTankId == 0)
        {
            NetworkManager.Singleton.playerController.tankModules.packIVLaser = true;
        }

        if (currentTankId == 2)
        {
            // Must hardcode certain player variables client side, to temporarily appear to belong to the user
            NetworkManager.Singleton.playerController.tankModules.lancer = true;
            NetworkManager.Singleton.playerController.tankModules.lancerEnabled= true;
            NetworkManager.Singleton.playerController.tankModules.cloak = true;
            NetworkManager.Singleton.playerController.tankModules.cloakEnabled = true;
            NetworkManager.Singleton.playerController.tankModules.stealth = true;
            NetworkManager.Singleton.playerController.tankModules.stealthEnabled = true;
        }

        // Give player certain unlocked modules
        if (currentTankId == 3)
        {
            NetworkManager.Singleton.playerController.tankModules.autoRepair = true;
        }
    }


}
