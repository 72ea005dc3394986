/*
 * Every frame, recomputes the tank's free slots and sets each child button's interactable flag by
 * combining many rules. The rules cover slot budget, uniqueness, module prerequisites, mutually
 * exclusive pairs, free missile slots, per-tank-id restrictions and per-arena whitelists. Each
 * child GameObject's name is used as the key into tankModules.modules, so children must be named
 * after modules. Start finds the parent ArenaUI and builds the whitelists before Update uses them.
 * The justEntered flag on ArenaUI lets recon-base-only modules be picked, and it is cleared when
 * this object is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Selects which modules are displayed in your inventory based on whether you are incapacitated or not/
/// </summary>
public class ModulesEnablerUI : MonoBehaviour
{
    public ArenaUI arenaUIController;
    public int remainingSlots;

    private List<string> laserWarsModules;
    private List<string> impulseWarsModules;
    private List<string> phoenixWarsModules;
    private List<string> missileMayhemModules;

    private void OnDisable()
    {
        // After this, recon-base-only modules stay selectable on later openings only while the
        // player is on a recon base.
        arenaUIController.justEntered = false;
    }

    void Start()
    {
        // Replaces any inspector-assigned value with the ArenaUI found on this object or its
        // parents.
        arenaUIController = base.GetComponentInParent<ArenaUI>();

        // Each list is consulted only in an arena of its own type. There, only the listed names
        // can be enabled; in other arenas the list has no effect.
        impulseWarsModules = new List<string>();
        impulseWarsModules.Add("Missile Launcher");
        impulseWarsModules.Add("Impulse Missile");
        impulseWarsModules.Add("NV Enhancer");
        impulseWarsModules.Add("Scorpion Missile");

        phoenixWarsModules = new List<string>();
        phoenixWarsModules.Add("Missile Launcher");
        phoenixWarsModules.Add("Phoenix Missile");
        phoenixWarsModules.Add("Air Boost");
        phoenixWarsModules.Add("NV Enhancer");
        phoenixWarsModules.Add("Thrusters Pack");

        laserWarsModules = new List<string>();
        laserWarsModules.Add("Capacity Doubler");
        laserWarsModules.Add("Extra Battery");
        laserWarsModules.Add("Shields");
        laserWarsModules.Add("Shields Doubler");
        laserWarsModules.Add("PackII Laser");
        laserWarsModules.Add("PackIV Laser");
        laserWarsModules.Add("Pack Multiplier");
        laserWarsModules.Add("Auto Repair");
        laserWarsModules.Add("Decoy Smoke");
        laserWarsModules.Add("Magnifier");
        laserWarsModules.Add("NV Enhancer");
        laserWarsModules.Add("Thrusters Pack");
        laserWarsModules.Add("Turbo Boost");

        missileMayhemModules = new List<string>();
        missileMayhemModules.Add("Missile Launcher");
        missileMayhemModules.Add("Battery Missile");
        missileMayhemModules.Add("Deact Missile");
        missileMayhemModules.Add("Flash Missile");
        missileMayhemModules.Add("Impulse Missile");
        missileMayhemModules.Add("Phoenix Missile");
        missileMayhemModules.Add("Air Boost");
        missileMayhemModules.Add("Decoy Smoke");
        missileMayhemModules.Add("NV Enhancer");
        missileMayhemModules.Add("Thrusters Pack");
        missileMayhemModules.Add("Turbo Boost");
    }

    void Update()
    {
        // Used slots is the sum of each equipped module's slots, added one at a time. Example:
        // equipped modules of 2 and 1 slots give 3, so a tank with 8 slots has 5 remaining.
        int usedSlots = 0;
        int moduleCount = NetworkManager.Singleton.playerController.tankModules.equippedModules.Count;
        for (int i = 0; i < moduleCount; i++)
        {
            int moduleSlots = NetworkManager.Singleton.playerController.tankModules.equippedModules[i].slots;
            for (int j = 0; j < moduleSlots; j++)
            {
                usedSlots++;
            }
        }

        // If the equipped modules exceed the tank's slots, the result is negative. Every module
        // with a non-negative slot count then fails correctSlots.
        remainingSlots = NetworkManager.Singleton.playerController.tankModules.slots - usedSlots;

        for (int i = 0; i < base.transform.childCount; i++)
        {
            Transform moduleSelection = base.transform.GetChild(i);
            string moduleName = moduleSelection.gameObject.name;

            // determines if recon modules are equipped
            bool reconEquipped = true;
            // Recon-only modules are allowed only on a recon base, or while justEntered is still
            // set.
            if (NetworkManager.Singleton.playerController.tankModules.modules[moduleName].baseReconOnly)
            {
                reconEquipped = NetworkManager.Singleton.playerController.onReconBase || this.arenaUIController.justEntered;
            }

            // determines if a module has already been equipped
            bool singleModule = true;
            // A unique module is disabled once its name appears among the equipped modules.
            if (NetworkManager.Singleton.playerController.tankModules.modules[moduleName].unique)
            {
                singleModule = !NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains(moduleName);
            }

            // have these modules been equipped?
            bool correctConfig = true;
            // double shields requires shields
            if (moduleName == "Shields Doubler")
            {
                correctConfig = NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("Shields");
            }
            // turbo steering requires turbo boost
            if (moduleName == "Turbo Steering")
            {
                correctConfig = NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("Turbo Boost");
            }
            // pack multiplier requires pack I, II, or IV
            if (moduleName == "Pack Multiplier")
            {
                // Any one of the three pack lasers satisfies the prerequisite.
                correctConfig = NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("PackI Laser");
                correctConfig = correctConfig || NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("PackII Laser");
                correctConfig = correctConfig || NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("PackIV Laser");
                // Tank id 0 may take a Pack Multiplier without any pack laser equipped.
                correctConfig = correctConfig || (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 0);
            }
            // air boost requires thrusters pack
            if (moduleName == "Air Boost")
            {
                correctConfig = NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("Thrusters Pack");
            }
            // HEAT and AP requires cannon
            if ((moduleName == "AP Round") || (moduleName == "HEAT Round"))
            {
                // Tank id 3 may take AP or HEAT rounds without a Cannon, and it is also barred
                // from taking a Cannon below.
                correctConfig = NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("Cannon");
                correctConfig = correctConfig || (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 3);
            }

            // turbo steering incompatible with flag holder
            bool compatibleConfig = true;
            // Each pair checks for the other, so whichever module is equipped first blocks its
            // partner.
            if (moduleName == "Turbo Steering")
            {
                compatibleConfig = !NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("Flag Holder");
            }
            if (moduleName == "Flag Holder")
            {
                compatibleConfig = !NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("Turbo Steering");
            }
            if (moduleName == "Doppler Radar")
            {
                compatibleConfig = !NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("Doppler Receiver");
            }
            if (moduleName == "Doppler Receiver")
            {
                compatibleConfig = !NetworkManager.Singleton.playerController.tankModules.equippedModulesNames.Contains("Doppler Radar");
            }

            bool correctMissileSlots = true;
            // These six missile types need at least one free missile slot besides the general slot
            // budget.
            if ((moduleName == "Impulse Missile") || (moduleName == "Phoenix Missile") || (moduleName == "Flash Missile") || (moduleName == "Battery Missile") || (moduleName == "Deact Missile") || (moduleName == "Scorpion Missile"))
            {
                correctMissileSlots = (NetworkManager.Singleton.playerController.tankModules.RemainingMissileSlots() > 0);
            }

            // venom doesn't get a cannon
            bool validForTank = true;
            if (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 3)
            {
                validForTank = (moduleName != "Cannon");
            }

            // validate slots available
            bool correctSlots = NetworkManager.Singleton.playerController.tankModules.modules[moduleName].slots <= remainingSlots;

            // validate spettro doesn't get stealth or cloak
            bool validForTank1 = true;
            bool validForTank2 = true;
            bool validForTank3 = true;
            // Tank id 2 is barred from Cloak, Lancer and Stealth.
            if (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 2)
            {
                if (moduleName == "Cloak")
                {
                    validForTank1 = false;
                }
                if (moduleName == "Lancer")
                {
                    validForTank2 = false;
                }
                if (moduleName == "Stealth")
                {
                    validForTank3 = false;
                }
            }

            // validate only spectro gets lancer cell
            bool validForTank4 = true;
            // Lancer Cell is allowed only on tank id 2.
            if ((moduleName == "Lancer Cell") && (NetworkManager.Singleton.playerController.tankSelector.currentTankId != 2))
            {
                validForTank4 = false;
            }

            // PackIV not valid for Manta
            bool validForTank5 = true;
            if ((moduleName == "PackIV Laser") && (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 0))
            {
                validForTank5 = false;
            }

            // Auto Repair not valid for Venom
            bool validForTank6 = true;
            if ((moduleName == "Auto Repair") && (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 3))
            {
                validForTank6 = false;
            }

            bool validForArena1 = true;
            // The arena checks use the local player manager's location, while the slot and tank
            // checks use playerController.
            if (ArenaPool.Singleton.IsImpulseWarsArena(NetworkManager.Singleton.playerPool.localPlayerManager.info.location))
            {
                validForArena1 = impulseWarsModules.Contains(moduleName);
            }

            bool validForArena2 = true;
            if (ArenaPool.Singleton.IsPhoenixWarsArena(NetworkManager.Singleton.playerPool.localPlayerManager.info.location))
            {
                validForArena2 = phoenixWarsModules.Contains(moduleName);
            }

            bool validForArena3 = true;
            if (ArenaPool.Singleton.IsLaserWarsArena(NetworkManager.Singleton.playerPool.localPlayerManager.info.location))
            {
                validForArena3 = laserWarsModules.Contains(moduleName);
            }

            bool validForArena4 = true;
            if (ArenaPool.Singleton.IsMissileMayhemArena(NetworkManager.Singleton.playerPool.localPlayerManager.info.location))
            {
                validForArena4 = missileMayhemModules.Contains(moduleName);
            }

            // enable/disable button if it cannot be equipped
            moduleSelection.GetComponent<Button>().interactable =
                correctSlots
                && singleModule
                && correctConfig
                && compatibleConfig
                && correctMissileSlots
                && validForTank5
                && validForArena1
                && validForArena2
                && reconEquipped
                && validForTank1
                && validForTank3
                && validForTank2
                && validForArena4
                && validForTank4
                && validForArena3
                && validForTank
                && validForTank6
                ;
        }
    }
}
