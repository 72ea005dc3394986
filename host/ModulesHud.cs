// Host: the modules' part of the scene: the module icons, tank icon and battery of the arena HUD, the recon screen's module buttons with their descriptions, the game tips, the night vision volume, the remote tanks' renderer and the Impulse Wars pink pad.
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Appended to /UI/ArenaUI after the places ArenaUI.SetScale scales: TankIcon, Modules (ModulesUI), Battery (BatteryUI)
/// and GameTips (GameTipsUI, its box child 0). The recon screen gets Modules, a button per module (a click shows its
/// description under /UI/ArenaUI/Descriptions, a double click adds it to the loadout).
/// </summary>
public static partial class Scene
{
    // A button and a description per module of the module table (ModulesIds), in its order; FRAG Round and Guided
    // Missile are left out, as no code reads them.
    static readonly string[] moduleTexts =
    {
        "Cannon|2 slots. Fires AP and HEAT rounds; the Mammoth has one built in.",
        "AP Round|1 slot. Three armour-piercing cannon rounds.",
        "HEAT Round|1 slot. Twelve high-explosive cannon rounds.",
        "Capacity Doubler|1 slot. Doubles the battery's capacity.",
        "Extra Battery|1 slot. One more battery pack.",
        "Feed Doubler|1 slot. Your base, drones and stations feed the battery from further away.",
        "Feed Suppressor|1 slot. Enemy bases, drones and stations drain the battery less.",
        "Auto Repair|1 slot. Repairs the armour; the Mammoth has it built in.",
        "Cloak|2 slots, key 2. Hides the tank and drains the battery; not while the shields hold charge.",
        "Shields|1 slot. Front and rear shields of 50 (Q and E shift them, Right Ctrl evens them).",
        "Shields Doubler|2 slots. Shields of 100; needs Shields.",
        "Stealth|1 slot, key 1. Hides the tank from the enemy's radar.",
        "Ion Cannon|2 slots. A heavy energy shot.",
        "Lancer|2 slots, key K. A charged shot; Shift+K discharges it.",
        "Lancer Cell|1 slot. Keeps the lancer's charge; Phantom only.",
        "Pack Multiplier|1 slot, key 5. Pulse lasers fire the next pack; needs a pulse laser.",
        "PackI Laser|1 slot. A pulse laser.",
        "PackII Laser|1 slot. A stronger pulse laser.",
        "PackIV Laser|2 slots. The strongest pulse laser; the Jackal has it built in.",
        "Battery Missile|2 slots. A missile that drains the target's battery.",
        "Deact Missile|2 slots. A missile that switches the target's modules off.",
        "Flash Missile|1 slot. A missile that blinds the target.",
        "Impulse Missile|1 slot. A missile that knocks the target away.",
        "Missile Launcher|2 slots. Two more missile slots.",
        "Phoenix Missile|1 slot. A homing missile.",
        "Scorpion Missile|1 slot. A missile that pulls the target in.",
        "Deact Mine|1 slot, key U. A mine that switches modules off.",
        "Detno Mine|1 slot, key O. A mine set off by its owner.",
        "Impulse Mine|1 slot, key I. A mine that knocks tanks away.",
        "Proximity Mine|1 slot, key P. A mine that goes off under an enemy.",
        "Mine Sweeper|1 slot, key M. Clears the enemy mines around the tank.",
        "Air Boost|2 slots. A jump while in the air; needs a Thrusters Pack.",
        "Dampener|1 slot. Softens the knocks the tank takes.",
        "Decoy Smoke|1 slot, key 8. Trails smoke.",
        "Doppler Radar|2 slots. Shows stealthed enemies on the radar while the battery holds.",
        "Doppler Receiver|1 slot. Shares a teammate's doppler radar within 50 m.",
        "Drone Controller|2 slots, key 9. Calls a drone of your colour to the tank.",
        "Flag Holder|1 slot, key 3. Lets the tank carry a flag.",
        "Magnifier|1 slot, keypad + - *. Zooms the view.",
        "Night Vision|1 slot, key 4. Brightens the view at night; every tank has it.",
        "NV Enhancer|1 slot. Stronger night vision.",
        "Station Capture|6 slots, key 7, on a base station. Captures an enemy or neutral station.",
        "Station Gun|3 slots, key 6, on a base station. Puts a gun on your colour's station.",
        "Thrusters Pack|1 slot. Fuel for the thrusters.",
        "Turbo Boost|1 slot, key T. A burst of speed.",
        "Turbo Steering|1 slot. Steering while in turbo; needs Turbo Boost.",
    };

    static void ModulesHud(Transform hud, Controller controller, Transform arena)
    {
        // The turret icon: pack multiplier colour, cloak alpha, swivel.
        TankIconUI tankIcon = Ui("TankIcon", hud).AddComponent<TankIconUI>();
        tankIcon.tankIcon = tankIcon.transform;
        tankIcon.turretIcon = Ui("Turret", tankIcon.transform).AddComponent<Image>();
        tankIcon.packMultiplierOff = Color.white;
        tankIcon.packMultiplierOn = new Color(1f, 0.5f, 0f);

        // The zoom starts at x1.0 (tenths), as a recon exit sets it, for the magnifier's line before the first exit.
        controller.tankCam.GetComponent<CameraCulling>().zoomLevelInt = 10;

        // The module icons; flag holder and smoke are coloured when switched on, the stealth text by speed.
        ModulesUI icons = Ui("Modules", hud).AddComponent<ModulesUI>();
        icons.dampenerUI = Text("Dampener", icons.transform, "DAMPENER").gameObject;
        icons.autoRepairUI = Text("AutoRepair", icons.transform, "AUTO REPAIR").gameObject;
        icons.feedDoubler = Text("FeedDoubler", icons.transform, "FEED DOUBLER").gameObject;
        icons.feedSuppressor = Text("FeedSuppressor", icons.transform, "FEED SUPPRESSOR").gameObject;
        icons.flagHolderUI = Text("FlagHolder", icons.transform, "FLAG HOLDER").gameObject;
        icons.flagHolderSprite = icons.flagHolderUI.AddComponent<Image>();
        icons.flagHolderEnabled = Color.green;
        icons.flagHolderDisabled = Color.grey;
        icons.decoySmokeUI = Text("DecoySmoke", icons.transform, "DECOY SMOKE").gameObject;
        icons.decoySmokeSprite = icons.decoySmokeUI.AddComponent<Image>();
        icons.smokeEnabled = Color.green;
        icons.smokeDisabled = Color.grey;
        icons.decoySmokeUI.SetActive(false);
        icons.stealth = Ui("Stealth", icons.transform);
        icons.stealthText = Text("Text", icons.stealth.transform, "STEALTH");
        icons.stealthEnabled = Color.green;
        icons.stealthPartial = Color.yellow;
        icons.stealthDisabled = Color.grey;

        // The battery bar (a HealthBar's slider, up to one pack's 100 until the tank's capacity is set) and its text, and
        // the feed bars, 0 to 25 a second: the most a tank takes from its own base, drones and station with the feed
        // doubler is 25.4.
        GameObject battery = Ui("Battery", hud);
        battery.AddComponent<HealthBar>().slider = battery.AddComponent<Slider>();
        battery.GetComponent<Slider>().maxValue = 100f;
        BatteryUI batteryUI = battery.AddComponent<BatteryUI>();
        batteryUI.labelText = Text("Label", battery.transform, "BATTERY");
        batteryUI.currentBattery = Text("Value", battery.transform, "0");
        batteryUI.feedBarPositive = FeedBar("FeedPositive", battery.transform);
        batteryUI.feedBarNegative = FeedBar("FeedNegative", battery.transform);

        // The game tips: the box (child 0) with the tip, previous and next, and the option's toggle.
        GameTipsUI tips = Ui("GameTips", hud).AddComponent<GameTipsUI>();
        Transform box = Ui("Box", tips.transform).transform;
        tips.tipTitle = Text("Title", box);
        tips.tipText = Text("Text", box);
        Button("Previous", box, "<").onClick.AddListener(() => tips.NextTip(-1));
        Button("Next", box, ">").onClick.AddListener(() => tips.NextTip(1));
        tips.gameTipsToggle = Ui("Show", box).AddComponent<Toggle>();
        tips.gameTipsToggle.isOn = true;
        tips.gameTipsToggle.onValueChanged.AddListener(on => tips.SetGameTips());

        // The recon screen's module buttons: a click shows the module's description (after the four tanks'), a double
        // click adds the module; the tank buttons show the tanks' descriptions.
        DescriptionsTogglerUI descriptions = hud.GetComponent<DescriptionsTogglerUI>();
        Transform screen = hud.Find("Recon/Screen");
        for (int id = 0; id < 4; id++)
        {
            int tank = id;
            screen.Find("Tanks").GetChild(id).GetComponent<Button>().onClick.AddListener(() => descriptions.ToggleDescription(tank));
        }
        ModulesEnablerUI enabler = Ui("Modules", screen).AddComponent<ModulesEnablerUI>();
        enabler.arenaUIController = hud.GetComponent<ArenaUI>();
        foreach (string entry in moduleTexts)
        {
            string[] parts = entry.Split('|');
            int child = descriptions.descriptions.childCount;
            Text(parts[0], descriptions.descriptions, parts[0] + ": " + parts[1]).gameObject.SetActive(false);
            Button button = Button(parts[0], enabler.transform, parts[0]);
            button.gameObject.AddComponent<AddToInventoryUI>();
            button.onClick.AddListener(() => descriptions.ToggleDescription(child));
        }

        // Night vision: a volume of its own, its exposure by the time of day (-4 x the curve: 0 at midnight, -2 at noon).
        ToggleBeautifySettings effects = GameObject.Find("/PostProcessing").GetComponent<ToggleBeautifySettings>();
        effects.nvVolume = Obj("NightVision", effects.transform).AddComponent<Volume>();
        effects.nvVolume.enabled = false;
        effects.nvProfile = new VolumeProfile();
        effects.nvProfile.Add<ColorAdjustments>();
        effects.nvVolume.profile = effects.nvProfile;
        effects.nvExposure = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.5f), new Keyframe(1f, 0f));

        // Impulse Wars' pink pad (recon colour 6, a special square: recon, a fast recharge and the loadout hot-swap keys),
        // north of the Red base; outside the stations, so it is no station of the server's.
        GameObject impulseParts = Obj("ImpulseParts", arena.Find("Level"));
        impulseParts.AddComponent<ArenaImpulsePartsEnabler>();
        GameObject pad = Block("PinkPad", impulseParts.transform, new Vector3(-60f, ArenaLayout.padTop / 2f, -36f),
            new Vector3(ArenaLayout.padSize, ArenaLayout.padTop, ArenaLayout.padSize), 9);
        BaseConController pink = pad.AddComponent<BaseConController>();
        pink.colorId = 6;
        pink.baseStation = true;
    }

    static FeedBar FeedBar(string name, Transform parent)
    {
        FeedBar bar = Ui(name, parent).AddComponent<FeedBar>();
        bar.slider = bar.gameObject.AddComponent<Slider>();
        bar.slider.maxValue = 25f;
        return bar;
    }

    // The remote tank's look: its hull's renderer (hidden while cloaked), the shields, smoke, fire, thrusters and air
    // boost (a child per direction, eight) that PlayerRenderer shows from the relayed state.
    static void RemoteTankLook(GameObject tank)
    {
        Obj("Hull", tank.transform).AddComponent<MeshRenderer>();
        PlayerRenderer look = tank.AddComponent<PlayerRenderer>();
        look.smokeParticles = Obj("Smoke", tank.transform).AddComponent<ParticleSystem>();
        look.fireParticles = Obj("Fire", tank.transform, false).AddComponent<ParticleSystem>();
        look.thrusterParticles = Obj("Thrusters", tank.transform, false);
        look.shieldsFront = Obj("ShieldFront", tank.transform).AddComponent<MeshRenderer>();
        look.shieldsRear = Obj("ShieldRear", tank.transform).AddComponent<MeshRenderer>();
        look.shieldsTurret = Obj("ShieldTurret", tank.transform).AddComponent<MeshRenderer>();
        look.shieldsTurretVert = Obj("ShieldTurretVert", tank.transform).AddComponent<MeshRenderer>();
        look.airBoostParent = Obj("AirBoost", tank.transform, false);
        for (int direction = 0; direction < 8; direction++)
            Obj("Direction" + direction, look.airBoostParent.transform);
    }
}
