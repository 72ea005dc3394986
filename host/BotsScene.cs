// Host: the practice arena's bots: sixteen RezNet tanks under Units/Bots of the practice arena's copy (BotControllers; per bot EnemyController, BasicMovementController and a body on layer 23).
using UnityEngine;

/// <summary>
/// The bots come four per tank type in BotControllers' child order (EnemyController reads the type as botId / 4, a
/// mover as botId % 4 &lt; 2). Each type's four stand on the diagonal from a base to the centre (Jackals from Red,
/// Lites from Green, Phantoms from Blue, Mammoths from Grey): the fourth, static, 18 m out on the diagonal, which a
/// tank leaving recon at that base faces; the third, static, behind it; the two movers 8 m to either side.
/// </summary>
public static partial class Scene
{
    // Per bot of a type: metres along the diagonal from the base, and across it.
    static readonly Vector2[] botPlaces = { new Vector2(26f, -8f), new Vector2(26f, 8f), new Vector2(34f, 0f), new Vector2(18f, 0f) };

    // After ArenaCopies: the bots in the copy that the practice arena's name finds (ArenaPool.SetArena goes by name).
    static void PracticeBots(ArenaPool arenas)
    {
        foreach (int id in arenas.arenaData.Keys)
        {
            Transform arena = arenas.IsPracticeWarsArena(id) ? arenas.transform.Find(arenas.arenaData[id].name) : null;
            if (arena == null || arena.Find("Units/Bots").GetComponent<BotControllers>() != null)
                continue;
            Transform bots = arena.Find("Units/Bots");
            bots.gameObject.AddComponent<BotControllers>();
            for (int i = 0; i < 16; i++)
                Bot(bots, i);
        }
    }

    static void Bot(Transform bots, int i)
    {
        int type = i / 4;
        Vector3 home = Position(ArenaLayout.bases[type]);
        Vector3 along = -home.normalized;
        Vector3 across = new Vector3(-along.z, 0f, along.x);
        Vector3 size = tankSizes[type];
        GameObject bot = Obj(tankNames[type] + (i % 4 + 1), bots);
        bot.transform.position = home + along * botPlaces[i % 4].x + across * botPlaces[i % 4].y + new Vector3(0f, size.y / 2f, 0f);
        bot.transform.rotation = Quaternion.LookRotation(along);
        bot.AddComponent<Rigidbody>();
        Box(bot, size);
        bot.AddComponent<MeshRenderer>();
        // The turret's box stands on the hull, as a tank's does, so that a level shot hits it; the muzzle is clear of
        // both boxes, so the bot's own shells leave it.
        GameObject turret = Obj("Turret", bot.transform);
        turret.transform.localPosition = new Vector3(0f, size.y / 2f, 0f);
        Box(turret, new Vector3(size.x / 2f, 0.8f, size.x / 2f)).center = new Vector3(0f, 0.4f, 0f);
        GameObject muzzle = Obj("Muzzle", turret.transform);
        muzzle.transform.localPosition = new Vector3(0f, 0.6f, size.z / 2f + 1f);

        // Movement (README, "Scene values"): a push of speed m/s² at full throttle against ground friction (about 5.9
        // m/s²) and damping 2, so a mover crawls at about 3 m/s to its next point 3 m away.
        BasicMovementController move = bot.AddComponent<BasicMovementController>();
        move.mass = tankMasses[type];
        move.linearDamping = 2f;
        move.speed = 12f;
        move.acceleration = 1f;
        move.backwardsDrag = 0.6f;
        move.turningSpeed = 1f;
        move.turningAcceleration = 2f;
        move.turningDeceleration = 2f;

        EnemyController enemy = bot.AddComponent<EnemyController>();
        enemy.botName = bot.name;
        enemy.enemyTurret = turret.transform;
        enemy.weaponSpawn = muzzle.transform;
        enemy.shieldFront = Obj("ShieldFront", bot.transform).AddComponent<MeshRenderer>();
        enemy.shieldRear = Obj("ShieldRear", bot.transform).AddComponent<MeshRenderer>();
        enemy.shieldTop = Obj("ShieldTop", bot.transform).AddComponent<MeshRenderer>();
        // A static bot's shields are cyan, its radar dot's colour (BotHighlighter); a mover's take tank colour 7.
        if (i % 4 >= 2)
            foreach (MeshRenderer shield in new[] { enemy.shieldFront, enemy.shieldRear, enemy.shieldTop })
                shield.material.color = Color.cyan;
        Layer(bot.transform, 23);
    }
}
