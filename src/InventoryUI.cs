using UnityEngine;
using TMPro;

/// <summary>
/// Inventory texts on the arena HUD: the equipped modules, the weapons with the selected one
/// marked, and the consumables left, rebuilt from the local player's ModulesController and
/// WeaponsController whenever those change.
/// </summary>
public class InventoryUI : MonoBehaviour
{
    private static InventoryUI _singleton;
    public static InventoryUI Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"InventoryUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    [Header("Inventory Texts")]
    public TMP_Text inventoryText;
    public TMP_Text weaponsText;
    public TMP_Text consumablesText;

    /// <summary>
    /// Called once the loadout is applied: one line per equipped module, in the order equipped.
    /// The consumable counts were reset with it, so that text is redrawn too.
    /// </summary>
    public void SetInventoryText()
    {
        inventoryText.text = string.Join("\n", NetworkManager.Singleton.playerController.tankModules.equippedModulesNames);
        UpdateConsumablesText();
    }

    /// <summary>
    /// One line per loaded weapon, the selected one marked "> "; the lancer shows its charge and
    /// the cannon rounds their count. A line per missile type left follows.
    /// </summary>
    public void UpdateWeaponsText()
    {
        var tankModules = NetworkManager.Singleton.playerController.tankModules;
        var playerWeapons = NetworkManager.Singleton.playerController.playerWeapons;
        string text = "";
        for (int i = 0; i < tankModules.equippedWeaponIds.Count; i++)
        {
            int weaponId = tankModules.equippedWeaponIds[i];
            // The same shift as WeaponsController: with the pack multiplier on, ids below 7 fire
            // the next pool entry, so the selected weapon is found by that entry.
            int poolIndex = weaponId < 7 && tankModules.packMultiplierEnabled ? weaponId + 1 : weaponId;
            text += (poolIndex == playerWeapons.currentLoadedWeaponPoolIndex ? "> " : "  ") + tankModules.equippedWeaponNames[i];
            if (weaponId == 8)
                text += " " + (int)Mathf.Round(playerWeapons.m_currentCharge[8] * 100) + "%";
            if (weaponId == 16)
                text += " x" + tankModules.apRounds;
            if (weaponId == 17)
                text += " x" + tankModules.heatRounds;
            text += "\n";
        }

        text += _CountLine("Impulse Missile", tankModules.impulseMissiles);
        text += _CountLine("Phoenix Missile", tankModules.phoenixMissiles);
        text += _CountLine("Deact Missile", tankModules.deactMissiles);
        text += _CountLine("Flash Missile", tankModules.flashMissiles);
        text += _CountLine("Battery Missile", tankModules.batteryMissiles);
        text += _CountLine("Scorpion Missile", tankModules.scorpionMissiles);
        weaponsText.text = text;
    }

    /// <summary>
    /// One line per consumable the tank still has: mines, sweepers, boosts, station guns and
    /// capture, the drone call and the magnifier zoom. The air boost line shows its cooldown while
    /// it runs.
    /// </summary>
    public void UpdateConsumablesText()
    {
        var controller = NetworkManager.Singleton.playerController;
        var tankModules = controller.tankModules;
        string text = "";
        text += _CountLine("Proximity Mine", tankModules.proxMines);
        text += _CountLine("Deact Mine", tankModules.deactMines);
        text += _CountLine("Impulse Mine", tankModules.impulseMines);
        text += _CountLine("Detno Mine", tankModules.detnoMines);
        text += _CountLine("Mine Sweeper", tankModules.mineSweepers);
        text += _CountLine("Turbo Boost", tankModules.turboBoosts);
        if (tankModules.airBoosts > 0)
        {
            text += "Air Boost x" + tankModules.airBoosts;
            if (controller.playerMovement.airBoostCoolDown > 0)
                text += " (" + controller.playerMovement.airBoostCoolDown.ToString("n1") + "s)";
            text += "\n";
        }
        text += _CountLine("Station Gun", tankModules.stationGuns);
        if (tankModules.stationCapture)
            text += "Station Capture\n";
        if (tankModules.droneController)
            text += "Drone Controller" + (controller.playerDrones.isReady ? " ready" : "") + "\n";
        // zoomLevelInt holds tenths of the zoom, so 40 shows "x4.0".
        if (tankModules.magnifier)
            text += "Magnifier x" + (CameraCulling.Singleton.zoomLevelInt / 10f).ToString("n1") + "\n";
        consumablesText.text = text;
    }

    /// <summary>
    /// "Name xN" and a line break, or nothing when none is left.
    /// </summary>
    private string _CountLine(string name, int count)
    {
        return count > 0 ? name + " x" + count + "\n" : "";
    }
}
