/*
 * Builds a name-keyed table of every tank module at Awake, giving each entry a sequential id, a
 * section number, a slot count, and unique and base-recon flags. Ids come from the moduleId
 * getter, which pre-increments, so they run from 1 to 48 in the order of the ModuleAdd calls. The
 * current section value is stamped onto each entry as it is added. NameFromId reverses the lookup
 * by scanning the values.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ModulesInfo {
    public string name;
    public int id;
    public int section;
    public int slots;
    public bool unique;
    public bool equipped;
    public bool baseReconOnly;

    public ModulesInfo(string _name, int _id, int _section, int _slots, bool _unique, bool _baseReconOnly) {
        name = _name;
        id = _id;
        section = _section;
        slots = _slots;
        unique = _unique;
        equipped = false;
        baseReconOnly = _baseReconOnly;
    }
}

public class ModulesIds : MonoBehaviour
{
    [Header("Modules List")]
    public Dictionary<string, ModulesInfo> modules;

    private ushort _moduleId;
    public ushort moduleId {
        // Every read increments and returns the counter, so reading it anywhere other than
        // ModuleAdd uses up an id and shifts all later ones.
        get { return ++_moduleId; }
        private set { _moduleId = value; }
    }
    /// <summary>
    /// Current section, set before each group of ModuleAdd calls and copied into every entry added
    /// after it.
    /// </summary>
    private ushort section;

    void Awake()
    {
        modules = new Dictionary<string, ModulesInfo>();

        section = 1;
        // Ids follow call order: Cannon gets 1, AP Round 2, and so on up to Turbo Steering at 48.
        // Inserting or reordering a line renumbers everything after it.
        ModuleAdd("Cannon", 2, true, false);
        ModuleAdd("AP Round", 1, false, false);
        ModuleAdd("FRAG Round", 1, false, false);
        ModuleAdd("HEAT Round", 1, false, false);

        section = 2;
        ModuleAdd("Capacity Doubler", 1, true, false);
        ModuleAdd("Extra Battery", 1, false, false);
        ModuleAdd("Feed Doubler", 1, true, false);
        ModuleAdd("Feed Suppressor", 1, true, false);

        section = 3;
        ModuleAdd("Auto Repair", 1, true, false);
        ModuleAdd("Cloak", 2, true, false);
        ModuleAdd("Shields", 1, true, false);
        ModuleAdd("Shields Doubler", 2, true, false);
        ModuleAdd("Stealth", 1, true, false);

        section = 4;
        ModuleAdd("Ion Cannon", 2, true, false);
        ModuleAdd("Lancer", 2, true, false);
        ModuleAdd("Lancer Cell", 1, true, false);
        ModuleAdd("Pack Multiplier", 1, true, false);
        ModuleAdd("PackI Laser", 1, true, false);
        ModuleAdd("PackII Laser", 1, true, false);
        ModuleAdd("PackIV Laser", 2, true, false);

        section = 5;
        ModuleAdd("Battery Missile", 2, false, false);
        ModuleAdd("Deact Missile", 2, false, false);
        ModuleAdd("Flash Missile", 1, false, false);
        ModuleAdd("Guided Missile", 1, false, false);
        ModuleAdd("Impulse Missile", 1, false, false);
        ModuleAdd("Missile Launcher", 2, false, false);
        ModuleAdd("Phoenix Missile", 1, false, false);
        ModuleAdd("Scorpion Missile", 1, false, false);
        ModuleAdd("Deact Mine", 1, false, false);
        ModuleAdd("Detno Mine", 1, false, false);
        ModuleAdd("Impulse Mine", 1, false, false);
        ModuleAdd("Proximity Mine", 1, false, false);
        ModuleAdd("Mine Sweeper", 1, false, false);

        section = 6;
        ModuleAdd("Air Boost", 2, false, false);
        ModuleAdd("Dampener", 1, true, false);
        ModuleAdd("Decoy Smoke", 1, true, false);
        ModuleAdd("Doppler Radar", 2, true, false);
        ModuleAdd("Doppler Receiver", 1, true, false);
        ModuleAdd("Drone Controller", 2, true, false);
        ModuleAdd("Flag Holder", 1, true, false);
        ModuleAdd("Magnifier", 1, true, false);
        ModuleAdd("Night Vision", 1, true, false);
        ModuleAdd("NV Enhancer", 1, true, false);
        // Only Station Capture and Station Gun pass baseReconOnly as true.
        ModuleAdd("Station Capture", 6, true, true);
        ModuleAdd("Station Gun", 3, false, true);
        ModuleAdd("Thrusters Pack", 1, false, false);
        ModuleAdd("Turbo Boost", 1, false, false);
        ModuleAdd("Turbo Steering", 1, true, false);
    }

    void ModuleAdd(string name, ushort slots, bool unique, bool baseReconOnly = false) {
        // Dictionary.Add throws on a duplicate name, so every name must be unique. The ushort
        // slots and section values widen to int.
        modules.Add(name, new ModulesInfo(name, moduleId, section, slots, unique, baseReconOnly));
    }

    public string NameFromId(int id)
    {
        // Linear scan over the values that returns the first matching name, or an empty string
        // when no module has that id.
        foreach (ModulesInfo modInfo in modules.Values)
        {
            if (modInfo.id == id)
            {
                return modInfo.name;
            }
        }

        return "";
    }
}
