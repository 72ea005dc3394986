using UnityEngine;

/// <summary>
/// Standard loadouts: applies loadout n of the current arena type to the local tank's modules.
/// ArenaUI applies loadout 0 on every arena entry; the recon hot-swap keys apply 0 to 2 in Impulse
/// and Phoenix Wars.
/// </summary>
public class StandardLoadOut : MonoBehaviour
{
    private static StandardLoadOut _singleton;
    public static StandardLoadOut Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"StandardLoadOut instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    /// <summary>
    /// Entry n of an arena type's list is its loadout n: module names as in the module table,
    /// separated by commas, added in order. The Laser Wars hot-swap replaces module 5 of the
    /// loadout, so its loadouts list at least six modules.
    /// </summary>
    [Header("Standard Loadouts")]
    public string[] regularLoadOuts;
    public string[] impulseLoadOuts;
    public string[] phoenixLoadOuts;
    public string[] laserLoadOuts;
    public string[] mayhemLoadOuts;

    /// <summary>
    /// A loadout changed by hand matches no saved one any more, so every loadout button turns
    /// yellow, as on leaving the arena.
    /// </summary>
    public void ResetColors()
    {
        ArenaUI.Singleton.ResetColors();
    }

    /// <summary>
    /// Replaces the equipped modules; the caller re-inits the modules afterwards (ExitRecon or
    /// the spawn). Modules that do not fit are skipped by AddToInventory.
    /// </summary>
    public void SetInventory(int id)
    {
        ModulesController tankModules = NetworkManager.Singleton.playerController.tankModules;
        int l = NetworkManager.Singleton.playerController.config.info.location;

        string[] loadOuts = regularLoadOuts;
        if (ArenaPool.Singleton.IsImpulseWarsArena(l))
            loadOuts = impulseLoadOuts;
        else if (ArenaPool.Singleton.IsPhoenixWarsArena(l))
            loadOuts = phoenixLoadOuts;
        else if (ArenaPool.Singleton.IsLaserWarsArena(l))
            loadOuts = laserLoadOuts;
        else if (ArenaPool.Singleton.IsMissileMayhemArena(l))
            loadOuts = mayhemLoadOuts;

        tankModules.ClearInventory();

        // Kept from ArenaUI.OnEnable, which adds it just before applying loadout 0: tank 0 takes
        // the pack multiplier first when the option is on.
        if (NetworkManager.Singleton.playerController.tankSelector.currentTankId == 0
            && UserPrefs.Singleton.userOptions.AutoAddPackMulti)
            tankModules.AddToInventory("Pack Multiplier");

        // An empty entry is a loadout with no modules.
        foreach (string moduleName in loadOuts[id].Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            tankModules.AddToInventory(moduleName.Trim());
    }
}
