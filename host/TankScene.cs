// Host: the tanks: the local player's Controller with its scripts and four tanks, and the four remote tanks of the pooled Player template.
using UnityEngine;

/// <summary>
/// Tanks by tank id: 0 Jackal, 1 Lite, 2 Phantom, 3 Mammoth. The turret is child 0 (for the Mammoth under a turret
/// base); the CameraHolder under it aims the tank camera (its child 0) and holds the delayed turret (child 2) and
/// the shot spawn (child 3), as TurretController and WeaponsController find them.
/// </summary>
public static partial class Scene
{
    static readonly string[] tankNames = { "Jackal", "Lite", "Phantom", "Mammoth" };
    // Hull size per tank (x, y, z) and mass (TankCollider weighs them 600/320/320/1800).
    static readonly Vector3[] tankSizes = { new Vector3(2.4f, 1f, 3.6f), new Vector3(2f, 0.8f, 3f), new Vector3(2.2f, 0.9f, 3.4f), new Vector3(3f, 1.2f, 4.4f) };
    static readonly float[] tankMasses = { 600f, 320f, 320f, 1800f };

    // The local player's tank scripts, in the order their Awake and OnEnable need: the loadout lists first, the
    // scripts the tank's Init calls, the tank choice (it activates the tank), then the Controller; the battery
    // steps after the Controller has zeroed the feed; the sender reads the tank last.
    static Controller LocalTank(GameObject controllerObject)
    {
        ModulesController modules = controllerObject.AddComponent<ModulesController>();
        HealthController health = controllerObject.AddComponent<HealthController>();
        health.shields = controllerObject.AddComponent<ShieldsController2>();
        MovementController movement = controllerObject.AddComponent<MovementController>();
        TurretController aim = controllerObject.AddComponent<TurretController>();
        WeaponsController weapons = controllerObject.AddComponent<WeaponsController>();
        DronesController drones = controllerObject.AddComponent<DronesController>();
        MinesController mines = controllerObject.AddComponent<MinesController>();
        TankSelector selector = controllerObject.AddComponent<TankSelector>();
        Controller controller = controllerObject.AddComponent<Controller>();
        PowerController power = controllerObject.AddComponent<PowerController>();
        SendClientUpdates updates = controllerObject.AddComponent<SendClientUpdates>();
        updates.angleRotationThreshold = 1f;
        updates.movementThreshold = 0.05f;

        controller.tankModules = modules;
        controller.tankSelector = selector;
        controller.playerHealth = health;
        controller.playerMovement = movement;
        controller.playerPower = power;
        controller.playerAim = aim;
        controller.playerWeapons = weapons;
        controller.playerDrones = drones;
        controller.playerMines = mines;
        controller.wallPhysics = new PhysicsMaterial();
        health.controller = controller;
        movement.controller = controller;
        movement.groundMask = -1879047679;
        aim.controller = controller;
        weapons.playerController = controller;
        power.controller = controller;

        for (int id = 0; id < 4; id++)
        {
            GameObject tank = Obj(tankNames[id], controllerObject.transform, false);
            Transform turret = Turret(tank, id);
            turret.gameObject.AddComponent<AudioListener>().enabled = false;
            Transform holder = Obj("CameraHolder", turret).transform;
            holder.localPosition = new Vector3(0f, 0.6f, 0f);
            GameObject view = Obj("Camera", holder);
            // Just above and behind the barrel, tilted so that its line of sight (the crosshair) crosses the shots' line
            // about 40 ahead and falls on a tank from about 24 out.
            view.transform.localPosition = new Vector3(0f, 0.5f, -5f);
            view.transform.localRotation = Quaternion.Euler(0.6f, 0f, 0f);
            Camera camera = view.AddComponent<Camera>();
            camera.enabled = false;
            Obj("Barrel", holder);
            Obj("DelayedTurret", holder);
            Obj("ShotSpawn", holder).AddComponent<WeaponSpawnPosController>();

            Rigidbody body = tank.AddComponent<Rigidbody>();
            body.mass = tankMasses[id];
            BoxCollider hull = Box(tank, tankSizes[id]);
            TankProps props = tank.AddComponent<TankProps>();
            Props(props, id);
            body.linearDamping = props.defaultDrag;
            body.angularDamping = props.defaultAngularDrag;
            hull.sharedMaterial = props.tankPhysics;
            props.controller = controller;
            props.rigidBody = body;
            props.tankCamera = camera;
            tank.AddComponent<AudioSource>();
            Layer(tank.transform, 6);
            if (id == 0)
            {
                // The first tank is the one wired in the scene: the Controller resets it before it picks one, the
                // camera follower reads its camera at load, the turret script finds its holder at Awake.
                controller.playerTank = tank;
                controller.tankProps = props;
                aim.cameraTransform = holder;
            }
        }
        GameObject audio = Obj("Audio", controllerObject.transform);
        controller.reloadSound = Obj("Reload", audio.transform).AddComponent<AudioSource>();
        movement.airBoostSound = Obj("AirBoost", audio.transform).AddComponent<AudioSource>();
        return controller;
    }

    // The remote tanks of a pooled player: moved by the interpolator, a solid hull on layer 8 for shots and a
    // slightly larger trigger (TankCollider) that pushes the local tank on contact.
    static void Tanks(Transform parent)
    {
        for (int id = 0; id < 4; id++)
        {
            GameObject tank = Obj(tankNames[id], parent, false);
            Transform turret = Turret(tank, id, true);
            Box(tank, tankSizes[id]);
            PlayerInterpolator interpolator = tank.AddComponent<PlayerInterpolator>();
            interpolator.turret = turret;
            if (id == 3)
                interpolator.turretBase = turret.parent;
            interpolator.tankSound = tank.AddComponent<AudioSource>();
            interpolator.baseVolume = 0.5f;
            interpolator.volumeDampener = 20f;
            GameObject bumper = Obj("Bumper", tank.transform);
            Box(bumper, tankSizes[id] + new Vector3(0.4f, 0.2f, 0.4f), true);
            bumper.AddComponent<TankCollider>().tankOnTankCollision = new AudioClip();
            RemoteTankLook(tank);
            Layer(tank.transform, 8);
        }
    }

    // Child 0 of a tank: the turret, or for the Mammoth a turret base holding it.
    static Transform Turret(GameObject tank, int id, bool solid = false)
    {
        tank.tag = "Player";
        Transform mount = id == 3 ? Obj("TurretBase", tank.transform).transform : tank.transform;
        GameObject turret = Obj("Turret", mount);
        turret.transform.localPosition = new Vector3(0f, tankSizes[id].y / 2f, 0f);
        // Another player's turret is a box on the hull, up to above the barrel's height (0.6), so that a level shot hits
        // it (the shooter reports the hit); a shot reads the tank's tag from the part it hits. The local tank's own
        // stays out of its physics: on its roof the tank must reach the ground with its rays.
        turret.tag = "Player";
        if (solid)
            Box(turret, new Vector3(tankSizes[id].x / 2f, 0.8f, tankSizes[id].z / 2f)).center = new Vector3(0f, 0.4f, 0f);
        return turret.transform;
    }

    static void Layer(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        foreach (Transform child in root)
            Layer(child, layer);
    }

    // Tank values the code leaves to the scene (README, "Scene values"): top speed = (speed - 9.5) / defaultDrag (ground
    // friction takes 9.5 m/s² of the drive), turning in degrees per step up to turningSpeed, ground casts just past half
    // the hull's height.
    static void Props(TankProps p, int id)
    {
        float half = tankSizes[id].y / 2f;
        p.acceleration = new[] { 0.8f, 1f, 1f, 0.6f }[id];
        p.speed = new[] { 34f, 40f, 38f, 28f }[id];
        p.defaultDrag = 2f;
        p.backwardsDrag = 0.6f;
        p.turningSpeed = new[] { 0.9f, 1f, 1f, 0.7f }[id];
        p.turningAcceleration = 4f;
        p.turningDecceleration = 3f;
        p.baseArmor = new[] { 200f, 120f, 150f, 300f }[id];
        p.baseHealth = new[] { 100f, 80f, 80f, 150f }[id];
        p.batteryCapacity = 100f;
        p.slots = new ushort[] { 8, 6, 7, 10 }[id];
        p.fallingDamageMultiplier = 1.5f;
        p.flipTorque = 0.5f * tankMasses[id];
        p.flipTorqueRight = 200f * tankMasses[id];
        p.flipTorqueUp = 300f * tankMasses[id];
        p.defaultAngularDrag = 2f;
        p.maxAngularVelocity = 4f;
        p.groundCastDistance = half + 0.1f;
        p.groundCastDistanceTorque = half + 0.3f;
        p.groundCastDistanceTurning = half + 0.3f;
        p.precisionAimMod = 0.5f;
        p.rocketsForceLift = 14f;
        p.slopeBoost = 0.5f;
        p.swivel = id == 3 ? 120f : 180f;
        p.swivelXSens = 90f;
        p.swivelYSens = 60f;
        p.swivelDown = 20f;
        p.swivelUp = 30f;
        p.torqueFactor = 50f;
        p.turretRecenterTimer = 0.5f;
        p.baseVolume = 0.5f;
        p.volumeDampener = 20f;
        p.com = new Vector3(0f, -half / 2f, 0f);
        p.tankPhysics = new PhysicsMaterial();
    }
}
