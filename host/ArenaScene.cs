// Host: the arena part of the scene: one plain arena layout copied under /ArenaPool per arena name, the weapon and explosion pools, the arena tuning values and the physics layers.
using UnityEngine;

/// <summary>
/// The arenas are boxes: a ground, a ramp, a wall and fast lanes, with the bases, recon stations,
/// teleporters and holders at the child indices the code reads (ArenaDetails.ArenaHierarchy,
/// Distances.SetGameObjectsReferences). Coordinates shared with the server are in ArenaLayout.
/// </summary>
public static partial class Scene
{
    static readonly string[] colorNames = { "Red", "Green", "Blue", "Grey", "Gold" };

    // The layout, inactive under the prefabs; ArenaCopies puts a copy under /ArenaPool for each arena.
    static GameObject ArenaLayoutTemplate(Transform prefabs)
    {
        GameObject arena = Obj("Arena", prefabs, false);

        // 0: the spectator camera, off until the player toggles it; tagged MainCamera, as Camera.main is read while it shows.
        GameObject spectator = Obj("SpectatorCamera", arena.transform);
        spectator.tag = "MainCamera";
        spectator.transform.position = new Vector3(0f, 60f, -110f);
        spectator.transform.LookAt(Vector3.zero);
        spectator.AddComponent<Camera>().enabled = false;
        spectator.AddComponent<AudioListener>().enabled = false;
        spectator.AddComponent<CameraFly>();

        // 1: the level: ground (its top at y = 0), a ramp, a wall and the fast lanes (sibling index = colour - 1, 4 = everyone;
        // 0.02 high, so that a tank's box drives onto them).
        Transform level = Obj("Level", arena.transform).transform;
        Block("Ground", level, new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f), 0);
        // The ramp's box reaches down into the ground under its top face, so there is no room beneath its high end.
        GameObject ramp = Block("Ramp", level, new Vector3(30f, 0.5f, 0f), new Vector3(8f, 3f, 14f), 0);
        ramp.GetComponent<BoxCollider>().center = new Vector3(0f, -1f, 0f);
        ramp.transform.rotation = Quaternion.Euler(-15f, 0f, 0f);
        ramp.AddComponent<RampManager>();
        Block("Wall", level, new Vector3(0f, 2f, 95f), new Vector3(190f, 4f, 1f), 10);
        Transform lanes = Obj("FastLanes", level).transform;
        for (int i = 0; i < 5; i++)
            Block(i < 4 ? colorNames[i] : "All", lanes, new Vector3(-30f + 6f * i, 0.01f, -20f), new Vector3(3f, 0.02f, 30f), 31);
        // Barriers (layer 10, like walls), one per colour 40 units from its base on the diagonal to the centre, across
        // it; TankBarrierInitializer opens the player's own (child colour - 1, its first child's MeshCollider).
        GameObject barriers = Obj("Barriers", level);
        for (int c = 0; c < 4; c++)
        {
            GameObject gate = Obj(colorNames[c], barriers.transform);
            gate.transform.position = Position(ArenaLayout.bases[c]) * (1f / 3f) + new Vector3(0f, 1.5f, 0f);
            gate.transform.rotation = Quaternion.Euler(0f, c % 2 == 0 ? 45f : -45f, 0f);
            GameObject field = Obj("Field", gate.transform);
            field.transform.localScale = new Vector3(8f, 3f, 0.5f);
            field.AddComponent<MeshCollider>();
            field.AddComponent<MeshRenderer>();
            Layer(gate.transform, 10);
        }
        barriers.AddComponent<TankBarrierInitializer>();
        Obj("Effects", arena.transform);

        // 3: the bases, each with its flag (child 0) and drones (children 1 to 9, as many as an arena has per base).
        Transform bases = Obj("Bases", arena.transform).transform;
        for (int b = 0; b < 5; b++)
        {
            GameObject home = Obj(colorNames[b], bases);
            home.transform.position = Position(ArenaLayout.bases[b]);
            home.AddComponent<BaseFeedController>().baseColor = b + 1;
            GameObject flag = Obj("Flag", home.transform);
            flag.transform.localPosition = new Vector3(0f, ArenaLayout.flagLift, 0f);
            // A carried flag rides 2.5 above its carrier's tank.
            flag.AddComponent<FlagManager>().carryOffset = new Vector3(0f, 2.5f, 0f);
            for (int d = 0; d < 9; d++)
                Drone(home.transform, d);
            // The gold base's flag and drones are off until a golden flag event switches them on.
            if (b == 4)
                home.GetComponent<BaseFeedController>().ToggleObjects(false);
        }

        // 4: the recon stations: the pad is the station's own box on layer 9 "Recon", the gun stands in a corner.
        Transform stations = Obj("ReconStations", arena.transform).transform;
        for (int s = 0; s < ArenaLayout.stations.Length; s++)
        {
            GameObject station = Block("Station" + s, stations, Position(ArenaLayout.stations[s]) + new Vector3(0f, ArenaLayout.padTop / 2f, 0f),
                new Vector3(ArenaLayout.padSize, ArenaLayout.padTop, ArenaLayout.padSize), 9);
            BaseConController con = station.AddComponent<BaseConController>();
            con.colorId = ArenaLayout.stationColors[s];
            con.baseStation = ArenaLayout.baseStations[s];
            con.gunActive = true;
            // The gun stands in a corner off the pad's diagonal to the centre, clear of a tank leaving its base forwards or
            // backwards.
            GameObject gun = Obj("Gun", station.transform);
            float[] at = ArenaLayout.stations[s];
            gun.transform.localPosition = new Vector3(at[0] < 0f ? -5f : 5f, 1.5f, at[2] < 0f ? 5f : -5f);
            gun.AddComponent<BoxCollider>();
            gun.layer = 18;
            ReconGun reconGun = gun.AddComponent<ReconGun>();
            reconGun.model = Obj("Model", gun.transform).transform;
            reconGun.model.gameObject.AddComponent<MeshRenderer>();
            reconGun.exploding = Obj("Exploding", gun.transform, false);
            reconGun.gunSpeed = 60f;
            reconGun.m_shotRate = 1.5f;
        }

        // 5: two teleporters of the first colour, each the other's link; child 0 holds a marker per colour.
        Transform teleporters = Obj("Teleporters", arena.transform).transform;
        TeleportController[] pads = new TeleportController[2];
        for (int t = 0; t < 2; t++)
        {
            GameObject pad = Obj("Teleporter" + t, teleporters);
            // The first behind the Red spawn (a Red tank backs into it), the second in the north-east, short of the wall.
            pad.transform.position = t == 0 ? new Vector3(-72f, 0.5f, -72f) : new Vector3(30f, 0.5f, 70f);
            pad.AddComponent<MeshRenderer>();
            Box(pad, new Vector3(4f, 1f, 4f), true);
            pads[t] = pad.AddComponent<TeleportController>();
            pads[t].colorId = 1;
            Transform markers = Obj("Markers", pad.transform).transform;
            foreach (string color in new[] { "None", "Red", "Green", "Blue", "Grey" })
                Obj(color, markers);
        }
        pads[0].link = pads[1].transform;
        pads[1].link = pads[0].transform;

        // 6: units, the practice bots' parent first; 7: grass, its patch first.
        Obj("Bots", Obj("Units", arena.transform).transform);
        Obj("Patch", Obj("Grass", arena.transform).transform);
        return arena;
    }

    // A drone of a base: the gun on the base's child, with its model, flames, explosion and capture beam (child 3).
    static void Drone(Transform home, int d)
    {
        GameObject drone = Obj("Drone" + d, home);
        float angle = 40f * d * Mathf.Deg2Rad;
        drone.transform.localPosition = new Vector3(ArenaLayout.droneRing * Mathf.Cos(angle), ArenaLayout.droneHeight, ArenaLayout.droneRing * Mathf.Sin(angle));
        drone.AddComponent<BoxCollider>();
        drone.layer = 18;
        DroneGun gun = drone.AddComponent<DroneGun>();
        gun.spawnLocation = drone.transform.position;
        gun.movingTo = gun.spawnLocation;
        gun.gunSpeed = 60f;
        gun.drone = Obj("Model", drone.transform);
        gun.drone.AddComponent<MeshRenderer>();
        gun.flaming = Obj("Flaming", drone.transform, false);
        gun.exploding = Obj("Exploding", drone.transform, false);
        GameObject capture = Obj("Capture", drone.transform, false);
        gun.captureBeam = capture.AddComponent<ParticleSystem>();
        gun.captureLight = capture.AddComponent<Light>();
        gun.captureLine = Obj("Line", capture.transform).AddComponent<ParticleSystem>();
    }

    // A box of the level on its layer.
    static GameObject Block(string name, Transform parent, Vector3 position, Vector3 size, int layer)
    {
        GameObject block = Obj(name, parent);
        block.layer = layer;
        block.transform.position = position;
        Box(block, size);
        block.AddComponent<MeshRenderer>();
        return block;
    }

    // A box collider of a size, a trigger or solid.
    static BoxCollider Box(GameObject go, Vector3 size, bool trigger = false)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static Vector3 Position(float[] xyz) => new Vector3(xyz[0], xyz[1], xyz[2]);

    // After the scene has woken: a copy of the layout under /ArenaPool for every arena name, with as many drones
    // per base as the arena has. The copies stay inactive until ArenaPool.SetArena picks one.
    static void ArenaCopies(GameObject template)
    {
        ArenaPool arenas = ArenaPool.Singleton;
        foreach (ArenaPool.ArenaData data in arenas.arenaData.Values)
        {
            if (arenas.transform.Find(data.name) != null)
                continue;
            GameObject arena = Object.Instantiate(template, arenas.transform);
            arena.name = data.name;
            foreach (Transform home in arena.transform.GetChild((int)ArenaDetails.ArenaHierarchy.Bases))
                while (home.childCount > data.numDronesPerBase + 1)
                {
                    Transform extra = home.GetChild(home.childCount - 1);
                    extra.gameObject.SetActive(false);
                    extra.SetParent(null, false);
                    Object.Destroy(extra.gameObject);
                }
        }
    }

    // The weapon pool: a manager per weapon id (the child index) with its shell prefab; the explosion pool: a
    // manager per explosion id. Values per weapon: damage, force, speed, lifetime, seconds per charge, battery
    // drain, explosion id.
    static WeaponPool Pools(Transform prefabs)
    {
        string[] weapons = { "DroneGun", "ReconGun", "PackI", "PackIx2", "PackII", "PackIIx2", "PackIV", "PackIVx2", "Lancer", "Ion",
            "Impulse", "Phoenix", "Deact", "Flash", "Battery", "Scorpion", "AP", "HEAT" };
        float[,] values =
        {
            { 10, 200, 60, 1.5f, 2.25f, 0, 0 }, { 15, 300, 60, 1.5f, 1.5f, 0, 0 },
            { 8, 100, 80, 1.5f, 0.25f, 2, 1 }, { 10, 120, 80, 1.5f, 0.25f, 3, 1 }, { 12, 150, 80, 1.5f, 0.35f, 4, 1 },
            { 15, 180, 80, 1.5f, 0.35f, 5, 1 }, { 20, 250, 80, 1.5f, 0.5f, 6, 1 }, { 25, 300, 80, 1.5f, 0.5f, 8, 1 },
            { 60, 1500, 120, 2, 3, 30, 2 }, { 40, 800, 100, 2, 1.5f, 15, 3 },
            { 20, 8000, 40, 4, 2, 0, 4 }, { 50, 4000, 35, 5, 2, 0, 5 }, { 10, 500, 40, 4, 2, 0, 6 }, { 5, 300, 40, 4, 2, 0, 7 },
            { 10, 300, 40, 4, 2, 0, 8 }, { 20, 6000, 45, 4, 2, 0, 9 }, { 45, 1200, 90, 2, 1, 0, 10 }, { 60, 2500, 70, 2, 1.5f, 0, 11 }
        };
        WeaponPool pool = Obj("WeaponPool").AddComponent<WeaponPool>();
        for (int id = 0; id < weapons.Length; id++)
        {
            GameObject shell = Obj(weapons[id], prefabs);
            // A shell of mass 1 flies straight at its speed (the impulse is speed x mass 1), where the crosshair aims.
            shell.AddComponent<Rigidbody>().useGravity = false;
            Box(shell, new Vector3(0.3f, 0.3f, 0.6f));
            ShotBehavior shot = shell.AddComponent<ShotBehavior>();
            shot.m_weaponId = (ushort)id;
            shot.damage = values[id, 0];
            shot.force = values[id, 1];
            shot.speed = values[id, 2];
            shot.lifetime = values[id, 3];
            shot.shotRate = values[id, 4];
            shot.batteryDrain = values[id, 5];
            shot.explosionId = (ushort)values[id, 6];
            Obj("Visual", shell.transform).AddComponent<MeshRenderer>();
            WeaponPoolManager manager = Obj(weapons[id], pool.transform).AddComponent<WeaponPoolManager>();
            manager.m_Prefab = shell;
            manager.poolSize = 20;
        }
        // Explosion ids are the child indices: 0 guns, 1 pack lasers, 2 lancer, 3 ion, 4 to 11 the missiles, AP and HEAT
        // (the shots' explosionId above), 12 to 14 spare, 15 a tank's or bot's explosion (PlayerManager, BotControllers).
        GameObject explosions = Obj("ExplosionPool");
        explosions.AddComponent<ExplosionPool>();
        for (int id = 0; id < 16; id++)
        {
            string name = id == 15 ? "TankExplosion" : "Explosion" + id;
            GameObject boom = Obj(name, prefabs);
            boom.AddComponent<ObjectBehavior>().lifetime = id == 15 ? 3f : 1.5f;
            Obj("Visual", boom.transform).AddComponent<MeshRenderer>();
            ObjectPoolManager manager = Obj(name, explosions.transform).AddComponent<ObjectPoolManager>();
            manager.m_Prefab = boom;
            manager.poolSize = 5;
            manager.maxSize = 20;
        }
        return pool;
    }

    // Tuning values the code leaves to the scene (README, "Scene values"): wall and ramp bounces, knock-backs, drag
    // recovery, air boost (a speed change of power / mass) and falling damage.
    static void Tuning()
    {
        // The fast lanes and recon pads are plates on the ground that the tank's rays read; the local tank runs over them
        // and never touches them, or its box would catch on a plate's edge.
        Physics.IgnoreLayerCollision(6, 31);
        Physics.IgnoreLayerCollision(6, 9);
        ImpulseParams p = Obj("ImpulseParams").AddComponent<ImpulseParams>();
        p.minWallBounciness = 0.1f;
        p.wallBounceScaler = 0.5f;
        p.maxWallBounciness = 0.8f;
        p.rampBounceTimer = 0.5f;
        p.rampBounceTimerConsecutive = 1f;
        p.rampBounceTimerFromWall = 60f;
        p.minRampBounceVelocitySqr = 9f;
        p.bounceVelocityScaler = 0.5f;
        p.maxRampBounceVelocity = 15f;
        p.finalBounceScaler = 1f;
        p.rampTorqueScaling = 1f;
        p.rampTorqueDelayTime = 0.1f;
        p.ticksCutOff1 = 50;
        p.ticksCutOff2 = 150;
        p.ticksFactor1 = 1f;
        p.ticksFactor2 = 0.5f;
        p.missilePower = 8000f;
        p.missilePowerScorpion = 6000f;
        p.scorpionAirShootBooster = 1.5f;
        p.maxContactPointsInc = 4;
        p.missileContactPointsInc = 0.1f;
        p.maxDTicksForDirMod = 60;
        p.missileUpMod = 0.3f;
        p.missileUpModMax = 0.6f;
        p.missileDownMod = 0.2f;
        p.missileDownModMax = 0.4f;
        p.momentumSlopeFactor = 0.5f;
        p.momentumFinalScaling = 1f;
        p.upsideDownPower = 2f;
        p.torqueScaling = 1f;
        p.modTimer = 1f;
        p.dragFrac1 = 0.1f;
        p.fricFrac1 = 0.1f;
        p.weightModTimer = 1f;
        p.throttleReactivationTicks = 60;
        p.missilePowerPhx = 4000f;
        p.modTimerPhx = 1f;
        p.airBoostPower = 4800f;
        p.fallingDamageVelocity = 6f;
        p.fallingDamagePlanarMod = 0.5f;
        p.fallingDamageGlobalMod = 1f;
        p.fallingDamageImmunityTimer = 1f;
        p.fallingDamageImmunityTimerInit = 3f;
        p.fallingDamageImmunityTimerScorp = 2f;
    }
}
