// Host: the arena's screen and camera: /UI/ArenaUI with the HUD scripts and the in-arena chat, the game camera, and the wiring of the arena objects into the scene.
using System.Reflection;
using TMPro;
using Enviro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// /UI/ArenaUI holds its parts at the child indices ArenaUI.SetScale scales (0 the bottom panel with the chat, 5, 8,
/// 9 with three children, 10 with one, 11, 12, 13, 18 with children 4 and 5, 24, 29). The loadout, descriptions
/// and chat scripts sit on /UI/ArenaUI itself, before ArenaUI, whose OnEnable uses them.
/// </summary>
public static partial class Scene
{
    // The arena part of the scene, built before it wakes; returns the arena layout that ArenaCopies copies after.
    static GameObject Arena(NetworkManager network, UIController screens, Transform prefabs)
    {
        // Layer names the code asks for and the layers it uses by number (arena notes).
        LayerMask.layerNames[7] = "RemoteShells";
        LayerMask.layerNames[10] = "Walls";
        LayerMask.layerNames[13] = "LocalShells";
        LayerMask.layerNames[17] = "NpcShells";
        LayerMask.layerNames[20] = "Levels";
        LayerMask.layerNames[31] = "FastLanes";
        // The collision matrix the code relies on: shells never hit shells, the local tank's shells not the local
        // tank (they leave the muzzle inside it), remote shells not remote tanks (they spawn inside the shooter's copy).
        foreach (int a in new[] { 7, 13, 17 })
            foreach (int b in new[] { 7, 13, 17 })
                Physics.IgnoreLayerCollision(a, b);
        Physics.IgnoreLayerCollision(13, 6);
        Physics.IgnoreLayerCollision(7, 8);
        // NPC shells (17) leave from inside the drone or station gun that fires them: those stand on layer 18.
        LayerMask.layerNames[18] = "Drones";
        Physics.IgnoreLayerCollision(17, 18);

        Controller controller = network.playerController;
        WeaponPool weapons = Pools(prefabs);
        network.weaponPool = weapons;
        controller.playerWeapons.weaponPool = weapons;
        // The event weapons are the pooled shells of the impulse and phoenix missiles and the PackIV laser: the
        // events change the prefab that the pool copies and the copies already under its manager.
        EventsController events = GameObject.Find("/EventsController").GetComponent<EventsController>();
        foreach (GameObject stand in new[] { events.m_forceMissileFab, events.m_phoenixMissileFab, events.m_PK4Fab,
            events.w_impulseMissiles, events.w_phoenixMissiles, events.w_PK4Lasers })
        {
            stand.transform.SetParent(null, false);
            Object.Destroy(stand);
        }
        events.m_forceMissileFab = weapons.transform.GetChild(10).GetComponent<WeaponPoolManager>().m_Prefab;
        events.w_impulseMissiles = weapons.transform.GetChild(10).gameObject;
        events.m_phoenixMissileFab = weapons.transform.GetChild(11).GetComponent<WeaponPoolManager>().m_Prefab;
        events.w_phoenixMissiles = weapons.transform.GetChild(11).gameObject;
        events.m_PK4Fab = weapons.transform.GetChild(6).GetComponent<WeaponPoolManager>().m_Prefab;
        events.w_PK4Lasers = weapons.transform.GetChild(6).gameObject;
        network.dronePool = Obj("DronePool").AddComponent<DronePool>();
        // Distances tracks the missiles in flight: the pooled shells of the missile weapon ids.
        Distances distances = GameObject.Find("/Distances").GetComponent<Distances>();
        distances.ImpulseMissileObjects = weapons.transform.GetChild(10);
        distances.PhoenixMissileObjects = weapons.transform.GetChild(11);
        distances.DeactMissileObjects = weapons.transform.GetChild(12);
        distances.FlashMissileObjects = weapons.transform.GetChild(13);
        distances.BatteryMissileObjects = weapons.transform.GetChild(14);
        distances.ScorpionMissileObjects = weapons.transform.GetChild(15);
        // The respawn effect's sound, switched with the respawn effects.
        ToggleBeautifySettings effects = GameObject.Find("/PostProcessing").GetComponent<ToggleBeautifySettings>();
        effects.respawnAudio = Obj("RespawnAudio", effects.transform, false);
        effects.respawnAudio.AddComponent<AudioSource>();
        Tuning();
        GameObject layout = ArenaLayoutTemplate(prefabs);
        layout.transform.Find("Level/Wall").GetComponent<BoxCollider>().sharedMaterial = controller.wallPhysics;
        World(layout.transform);
        ArenaPool arenas = GameObject.Find("/ArenaPool").GetComponent<ArenaPool>();
        arenas.goldenFlagAlertSound = arenas.gameObject.AddComponent<AudioSource>();
        // Leaving an arena deactivates every child of the arena scene: the arenas.
        screens.arenaScene = arenas.transform;

        // The game camera follows the tank's camera; its culler is awake from the start, as the Controller's first
        // enable resets it. Child 0 looks where the camera looks.
        GameObject camera = Obj("GameCamera");
        Camera view = camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();
        CameraCulling culling = camera.AddComponent<CameraCulling>();
        culling.tankCamera = view;
        culling.available = Color.green;
        culling.waiting = Color.yellow;
        culling.availableRed = Color.red;
        culling.waitingRed = new Color(0.5f, 0f, 0f);
        culling.invalid = Color.grey;
        culling.waitingInvalid = Color.black;
        camera.AddComponent<CameraFollower>();
        Obj("View", camera.transform);
        screens.gameCamera = camera;
        controller.tankCam = view;

        Hud(screens.arenaUI, controller, prefabs);
        ModulesHud(screens.arenaUI.transform, controller, layout.transform);
        return layout;
    }

    static void Hud(GameObject arenaUI, Controller controller, Transform prefabs)
    {
        Transform hud = arenaUI.transform;
        // Loadouts per mode, by the index the recon screen and the hot-swap keys choose.
        StandardLoadOut loadOuts = arenaUI.AddComponent<StandardLoadOut>();
        loadOuts.regularLoadOuts = new[] { "Shields, Extra Battery, PackII Laser, Proximity Mine", "Shields, Cannon, AP Round, Turbo Boost", "Cloak, PackI Laser, Thrusters Pack, Air Boost" };
        loadOuts.impulseLoadOuts = new[] { "Impulse Missile, Turbo Boost", "Scorpion Missile, Turbo Boost", "Impulse Missile, Thrusters Pack" };
        loadOuts.phoenixLoadOuts = new[] { "Phoenix Missile, Air Boost", "Phoenix Missile, Thrusters Pack", "Phoenix Missile, Dampener" };
        loadOuts.laserLoadOuts = new[] { "PackII Laser, Shields, Extra Battery", "PackI Laser, Shields, Turbo Boost", "PackIV Laser, Extra Battery" };
        loadOuts.mayhemLoadOuts = new[] { "Impulse Missile, Phoenix Missile, Turbo Boost", "Deact Missile, Flash Missile, Air Boost", "Battery Missile, Scorpion Missile, Thrusters Pack" };
        DescriptionsTogglerUI descriptions = arenaUI.AddComponent<DescriptionsTogglerUI>();
        ChatManager chat = arenaUI.AddComponent<ChatManager>();
        ArenaUI arena = arenaUI.AddComponent<ArenaUI>();

        // 0: the bottom panel with the chat (its line template first, as in the lobby chat) and the chat inputs.
        GameObject bottom = Ui("Bottom", hud);
        GameObject chatView = Ui("Chat", bottom.transform);
        chat.scrollRect = chatView.AddComponent<ScrollRect>();
        chat.chatPanel = Ui("Content", chatView.transform);
        chat.textObject = Text("Line", chat.chatPanel.transform).gameObject;
        chat.arenaChatInput = Field("Input", chatView.transform);
        chat.teamChatInput = Field("TeamInput", chatView.transform);
        chat.playerMessage = Color.white;
        chat.info = Color.yellow;
        chat.killMessage = new Color(1f, 0.5f, 0f);
        chat.privateMessage = Color.cyan;
        chat.moduleToggle = Color.green;
        chat.error = Color.red;
        chat.bountyAlert = Color.red;
        chat.weather = Color.grey;
        arena.chatContent = chat.chatPanel;

        // 1: throttle.
        SpeedUI speed = Ui("Speed", hud).AddComponent<SpeedUI>();
        speed.speedText = Text("Value", speed.transform);
        // 2: thrusters fuel.
        ThusterUI thrusters = Ui("Thrusters", hud).AddComponent<ThusterUI>();
        thrusters.thrustersPanel = Ui("Panel", thrusters.transform, false);
        thrusters.fuelText = Text("Fuel", thrusters.thrustersPanel.transform);
        // 3: flipping notice: child 0 with its timer text and two arrows.
        Transform flipping = Ui("Flipping", hud).transform;
        GameObject flippingPanel = Ui("Panel", flipping, false);
        flippingPanel.AddComponent<Image>();
        Text("Timer", flippingPanel.transform);
        Ui("ArrowLeft", flippingPanel.transform).AddComponent<Image>();
        Ui("ArrowRight", flippingPanel.transform).AddComponent<Image>();
        flipping.gameObject.AddComponent<FlippingUI>();
        // 4: falling damage notice.
        GameObject falling = Ui("FallingDamage", hud);
        Text("Notice", falling.transform, "FALLING DAMAGE").gameObject.SetActive(false);
        falling.AddComponent<FallingDmgNotifUI>();
        // 5: on a recon pad.
        OnReconUI onRecon = Ui("OnRecon", hud).AddComponent<OnReconUI>();
        onRecon.onReconPanel = Ui("Panel", onRecon.transform, false);
        onRecon.onReconText = Text("Text", onRecon.onReconPanel.transform, "RECON");
        onRecon.colorOrange = new Color(1f, 0.5f, 0f);
        onRecon.hotSwapPhx = Text("HotSwapPhoenix", onRecon.transform, "1 2 3: Phoenix loadouts").gameObject;
        onRecon.hotSwapImpulse = Text("HotSwapImpulse", onRecon.transform, "1 2 3: Impulse loadouts").gameObject;
        onRecon.hotSwapLasers = Text("HotSwapLasers", onRecon.transform, "1 to 7: Laser modules").gameObject;
        // 6: station capture and station gun notices.
        CaptureNotice capture = Ui("Capture", hud).AddComponent<CaptureNotice>();
        capture.capturePanel = Text("Capture", capture.transform, "Station capture available").gameObject;
        capture.gunPanel = Text("Gun", capture.transform, "Station gun available").gameObject;
        capture.capturePanel.SetActive(false);
        capture.gunPanel.SetActive(false);
        // 7: modules, weapons and consumables.
        InventoryUI inventory = Ui("Inventory", hud).AddComponent<InventoryUI>();
        inventory.inventoryText = Text("Modules", inventory.transform);
        inventory.weaponsText = Text("Weapons", inventory.transform);
        inventory.consumablesText = Text("Consumables", inventory.transform);
        // 8: the Alt+Q countdown, shown while leaving.
        AltQ altQ = Ui("AltQ", hud).AddComponent<AltQ>();
        altQ.logoutTxt = Text("Countdown", altQ.transform);
        altQ.logoutTxt.gameObject.SetActive(false);
        // 9: score, the stats board and the zone (three parts).
        StatsUI stats = Ui("Stats", hud).AddComponent<StatsUI>();
        stats.controller = controller;
        stats.statsText = Text("Text", stats.transform);
        stats.statsBoard = Ui("Board", stats.transform, false);
        // The board (F5): a column per colour, two headings, then PlayerStatsList's ten rows (name, bounty, emblem).
        GameObject statsRow = Ui("StatsRow", prefabs);
        Text("Name", statsRow.transform);
        Text("Bounty", statsRow.transform);
        Emblems("Emblem", statsRow.transform);
        for (int c = 0; c < 4; c++)
        {
            GameObject column = Ui(colorNames[c], stats.statsBoard.transform);
            Text("Team", column.transform, colorNames[c]);
            Text("Heading", column.transform, "Bounty");
            PlayerStatsList list = column.AddComponent<PlayerStatsList>();
            list.colorId = c + 1;
            list.statsPrefab = statsRow;
        }
        Ui("Zone", stats.transform);
        // 10: the radar: its pools (child 0), icons, zoom labels and clock.
        Radar(Ui("Radar", hud).transform, prefabs);
        // 11: respawn notice; 12: the recon screen with the tank choice.
        GameObject respawn = Ui("Respawn", hud);
        Text("Notice", respawn.transform, "RESPAWNING").gameObject.SetActive(false);
        respawn.AddComponent<RespawnUI>();
        GameObject recon = Ui("Recon", hud);
        GameObject reconScreen = Ui("Screen", recon.transform, false);
        arena.reconTankSelector = reconScreen.AddComponent<ReconTankSelector>();
        Transform tankButtons = Ui("Tanks", reconScreen.transform).transform;
        for (ushort id = 0; id < 4; id++)
        {
            ushort tankId = id;
            Button(tankNames[id], tankButtons, tankNames[id]).onClick.AddListener(() => controller.ChangeTank(tankId));
        }
        recon.AddComponent<ReconUI>();
        // 13: the proximity targets: five boxes (four corners and a label each), then the radar labels.
        Transform targets = Ui("Targets", hud).transform;
        for (int i = 0; i < 5; i++)
        {
            Transform box = Ui("Target" + i, targets, false).transform;
            foreach (string corner in new[] { "UL", "UR", "LL", "LR" })
                Ui(corner, box).AddComponent<Image>();
            Text("Label", box);
        }
        Transform labels = Ui("Labels", targets).transform;
        Text("RadarOn", labels, "RADAR");
        Text("RadarOff", labels, "RADAR OFF");
        Text("Offline", labels, "OFFLINE");
        ProxTargetsUI prox = targets.gameObject.AddComponent<ProxTargetsUI>();
        prox.proxTargetLabels = labels;
        prox.targetColor = Color.red;
        // 14 to 16: connection lost, the practice arena's health bar, night vision.
        arena.connectionScreen = Text("Connection", hud, "CONNECTION LOST").gameObject;
        arena.hpBar = Ui("HpBar", hud, false);
        arena.nvTextObj = Text("NightVision", hud, "NV").gameObject;
        arena.nvTextObj.SetActive(false);
        // 17: the loadout buttons (standard and custom).
        Transform loadouts = Ui("Loadouts", hud).transform;
        arena.loadoutsStandard = Ui("Standard", loadouts).transform;
        arena.loadoutsCustom = Ui("Custom", loadouts).transform;
        for (int i = 0; i < 3; i++)
        {
            int loadout = i;
            Button standard = Button("Loadout" + i, arena.loadoutsStandard, "Loadout " + (i + 1));
            standard.gameObject.AddComponent<Image>();
            standard.onClick.AddListener(() => loadOuts.SetInventory(loadout));
            Ui("Custom" + i, arena.loadoutsCustom).AddComponent<Image>();
        }
        arena.loadoutStandard = arena.loadoutsStandard.GetChild(0).GetComponent<Image>();
        // 18: the info panel; children 4 and 5 hold a part each.
        Transform info = Ui("Info", hud).transform;
        for (int i = 0; i < 6; i++)
        {
            Transform part = Ui("Info" + i, info).transform;
            if (i >= 4)
                Ui("Part", part);
        }
        // 19: the crosshairs, one per weapon id; 20: the module descriptions; up to 29: the HUD's other places.
        Transform crosshairs = Ui("Crosshairs", hud).transform;
        for (int id = 0; id < 18; id++)
            Ui("Crosshair" + id, crosshairs, false).AddComponent<Image>();
        crosshairs.gameObject.AddComponent<CrosshairsUI>();
        descriptions.descriptions = Ui("Descriptions", hud).transform;
        for (int i = 0; i < 4; i++)
            Text(tankNames[i], descriptions.descriptions, tankNames[i]).gameObject.SetActive(false);
        // 21: the shot counter (#counter in the arena chat), hidden until turned on.
        ShotCounterUI shotCounter = Ui("ShotCounter", hud).AddComponent<ShotCounterUI>();
        shotCounter.counterText = Text("Count", shotCounter.transform, "0");
        shotCounter.counterText.gameObject.SetActive(false);
        // 22: armour, health and the shield bars (ShieldUI finds its parts by name).
        ShieldUI shield = Ui("Shields", hud).AddComponent<ShieldUI>();
        Ui("Lower", shield.transform).AddComponent<Image>();
        Ui("Upper", shield.transform).AddComponent<Image>();
        Text("TextLower", shield.transform, "0");
        Text("TextUpper", shield.transform, "0");
        Text("Armor", shield.transform, "0");
        Text("Crits", shield.transform, "0");
        shield.allocUIBackText = Text("AllocLower", shield.transform, "0");
        shield.allocUIFrontText = Text("AllocUpper", shield.transform, "0");
        // 23: the target box on the spotted or auto-targeted tank and its info panel; 24: the practice bots' box.
        RadarUIv2 radar = hud.GetChild(10).GetComponent<RadarUIv2>();
        EnemyBox(Ui("EnemyBox", hud).transform, radar);
        BotBox(Ui("BotBox", hud).transform, radar);
        prox.autoTargetMethod = hud.Find("EnemyBox").GetComponent<EnemyBoxUIv2>();
        // 25: the auto-target label and the bot radar's.
        AutoTargetUI autoTarget = Ui("AutoTarget", hud).AddComponent<AutoTargetUI>();
        autoTarget.text = Text("Label", autoTarget.transform, "AUTO TARGET");
        autoTarget.textEnabled = "AUTO TARGET";
        autoTarget.colorEnabled = Color.green;
        autoTarget.textDisabled = "MANUAL TARGET";
        autoTarget.colorDisabled = Color.grey;
        autoTarget.botRadarText = Text("BotRadar", autoTarget.transform, "REZNET RADAR").gameObject;
        autoTarget.botRadarText.SetActive(false);
        // 26 and 27: the flashed and deactivated screens, each a hidden panel with its countdown under an active holder.
        FlashedUI flashed = Ui("Flashed", hud).AddComponent<FlashedUI>();
        flashed.parentScreen = Ui("Screen", flashed.transform, false);
        flashed.textOutput = Text("Text", flashed.parentScreen.transform);
        DeactivatorUI deact = Ui("Deactivated", hud).AddComponent<DeactivatorUI>();
        deact.parentObj = Ui("Screen", deact.transform, false);
        deact.textOutput = Text("Text", deact.parentObj.transform);
        while (hud.childCount < 30)
            Ui("Place" + hud.childCount, hud);
    }

    // The four corners (Images) of a target box and its name under them.
    static void Corners(Transform box, out Image ul, out Image ur, out Image ll, out Image lr)
    {
        ul = Ui("UL", box).AddComponent<Image>();
        ur = Ui("UR", box).AddComponent<Image>();
        ll = Ui("LL", box).AddComponent<Image>();
        lr = Ui("LR", box).AddComponent<Image>();
    }

    // A tank icon per tank id.
    static Transform TankIcons(Transform parent)
    {
        Transform icons = Ui("TankIcons", parent).transform;
        foreach (string tank in tankNames)
            Ui(tank, icons, false).AddComponent<Image>();
        return icons;
    }

    // EnemyBoxUIv2: the box (corners and name), the info panel (name, range and bounty, tank icon, shields, critical,
    // emblem) and the one-line summary; the radar's tank dots are highlighted by arena player id.
    static void EnemyBox(Transform holder, RadarUIv2 radar)
    {
        EnemyBoxUIv2 box = holder.gameObject.AddComponent<EnemyBoxUIv2>();
        box.targetBox = Ui("TargetBox", holder, false);
        Corners(box.targetBox.transform, out box.UL, out box.UR, out box.LL, out box.LR);
        box.targetBoxName = Text("Name", box.targetBox.transform);
        box.enemyInfoBox = Ui("InfoBox", holder, false);
        Transform info = box.enemyInfoBox.transform;
        box.enemyInfoBoxName = Text("Name", info);
        box.enemyInfoBoxInfo = Text("Info", info);
        box.enemyTankIcons = TankIcons(info);
        box.shieldUIBack = Ui("ShieldRear", info).AddComponent<Image>();
        box.shieldUIBackText = Text("ShieldRearText", info);
        box.shieldUIFront = Ui("ShieldFront", info).AddComponent<Image>();
        box.shieldUIFrontText = Text("ShieldFrontText", info);
        box.isCriticalText = Text("Critical", info, "CRITICAL").gameObject;
        box.isCriticalText.SetActive(false);
        box.emblemTransform = Emblems("Emblem", info);
        box.minEnemyInfoBoxName = Text("Summary", holder);
        box.colorEnemy = Color.red;
        box.colorFriendly = Color.green;
        box.radarTankObjects = radar.tankObjects.transform;
    }

    // BotTargetBox: the practice bots' box and info panel, with the bot's health bar and heart; the radar's bot dots.
    static void BotBox(Transform holder, RadarUIv2 radar)
    {
        BotTargetBox box = holder.gameObject.AddComponent<BotTargetBox>();
        box.targetBox = Ui("TargetBox", holder, false);
        box.targetBox.AddComponent<Image>();
        box.targetBoxName = Text("Name", box.targetBox.transform);
        box.botInfoBox = Ui("InfoBox", holder, false);
        Transform info = box.botInfoBox.transform;
        box.botInfoBoxName = Text("Name", info);
        box.botInfoBoxInfo = Text("Info", info);
        box.enemyTankIcons = TankIcons(info);
        box.isCriticalNotifText = Text("Critical", info, "CRITICAL").gameObject;
        box.isCriticalNotifText.SetActive(false);
        box.hpBar = Ui("HpBar", info, false).AddComponent<Slider>();
        box.heartTransform = Ui("Heart", info, false);
        box.heartTransform.AddComponent<Image>();
        box.minEnemyInfoBoxName = Text("Summary", holder);
        box.rezNetTankObjects = radar.rezNetTankObjects.transform;
    }

    // Each arena's sky, which sets the time of day from the server's clock as the arena opens, and its night lights
    // (on from 18 through 5 h, ArenaLightingManager's default hours). Enviro's weather types carry two effects
    // (snow) and three sounds (rain), as SkyboxSetter sets them.
    static void World(Transform arena)
    {
        Obj("Sky", arena).AddComponent<SkyboxSetter>();
        ArenaLightingManager lighting = Obj("Lighting", arena).AddComponent<ArenaLightingManager>();
        lighting.lightingObjects = Obj("Lights", lighting.transform, false);
        for (int b = 0; b < 5; b++)
            Obj("Light" + b, lighting.lightingObjects.transform).AddComponent<Light>();
        EnviroManager enviro = GameObject.Find("/EnviroManager").GetComponent<EnviroManager>();
        // Enviro's clock keeps pace with the server's, from which SkyboxSetter starts it: a day of 864000 ticks at 120 a
        // second (two hours), an hour of daylight 63000 ticks (525 s), of night 9000 (75 s).
        enviro.Time.Settings.cycleLengthInMinutes = 120f;
        enviro.Time.Settings.dayLengthModifier = 300f / 525f;
        enviro.Time.Settings.nightLengthModifier = 300f / 75f;
        EnviroWeatherType weather = enviro.Weather.targetWeatherType;
        while (weather.effectsOverride.effectsOverride.Count < 2)
            weather.effectsOverride.effectsOverride.Add(new EnviroEffectOverride());
        while (weather.audioOverride.weatherOverride.Count < 3)
            weather.audioOverride.weatherOverride.Add(new EnviroAudioClipOverride());
    }

    // The radar: pools of dots (a prefab each: an Image, a tank's highlight, a drone's colour) under child 0, the player's icon, compass, field of view, zoom labels and tick.
    static void Radar(Transform radar, Transform prefabs)
    {
        RadarUIv2 r = radar.gameObject.AddComponent<RadarUIv2>();
        r.radarPools = Ui("Pools", radar).transform;
        foreach (FieldInfo field in typeof(RadarUIv2).GetFields())
            if (field.FieldType == typeof(RadarPoolManager))
            {
                RadarPoolManager pool = Ui(field.Name, r.radarPools).AddComponent<RadarPoolManager>();
                pool.m_Prefab = Ui(field.Name, prefabs);
                pool.m_Prefab.AddComponent<Image>();
                if (field.Name == "tankObjects")
                    pool.m_Prefab.AddComponent<Highlighted>().highlightColor = Color.white;
                if (field.Name == "droneObjects")
                    pool.m_Prefab.AddComponent<RadarDroneColor>();
                if (field.Name == "rezNetTankObjects")
                    pool.m_Prefab.AddComponent<BotHighlighter>().highlightColor = Color.white;
                field.SetValue(r, pool);
            }
        r.playerIcon = Ui("PlayerIcon", radar).AddComponent<Image>();
        r.compass = Ui("Compass", radar).transform;
        r.radarFov = Ui("Fov", radar).transform;
        r.zoomLabels = Ui("Zoom", radar).transform;
        foreach (string label in new[] { "160m", "60m", "40m", "20m" })
            Text(label, r.zoomLabels, label);
        r.zoomTick = Ui("ZoomTick", radar).transform;
        r.detnoObject = Ui("Detno", radar);
        r.radarTime = Text("Time", radar);
        r.dopplerRadar = Text("DopplerRadar", radar, "DOPPLER").gameObject;
        r.dopplerReceiver = Text("DopplerReceiver", radar, "RECEIVER").gameObject;
    }
}
