// Host: the mines: /MinePool with its four pools (MinePoolManager_v2, by mine type) and the mine prefab of each.
using UnityEngine;

/// <summary>
/// MinePool's children in mine-type order (0 proximity, 1 deact, 2 impulse, 3 detno), each pool cloning its prefab. A
/// mine: a Rigidbody that falls until it lands on layer 0, a trigger (its own object, layer 0) that a tank drives into,
/// and at child 0 a small solid body on layer 21 "Mines" that touches only the ground, with the tinted renderer under it.
/// </summary>
public static partial class Scene
{
    static readonly string[] mineNames = { "Proximity", "Deact", "Impulse", "Detno" };
    // Per type: explosion id, damage radii (full damage within the first, none past the second), armour and shield
    // damage, knock-back impulse, delay in seconds after the trigger (README, "Scene values").
    static readonly ushort[] mineExplosions = { 12, 13, 14, 14 };
    static readonly float[][] mineDamage =
    {
        new[] { 3f, 10f, 60f, 40f, 0f, 0f },
        new[] { 3f, 10f, 0f, 20f, 0f, 0f },
        new[] { 3f, 12f, 0f, 0f, 6000f, 0f },
        new[] { 4f, 12f, 120f, 80f, 3000f, 0.5f },
    };

    static void Mines(Transform prefabs)
    {
        LayerMask.layerNames[21] = "Mines";
        for (int layer = 1; layer < 32; layer++)
            Physics.IgnoreLayerCollision(21, layer);
        MinePool pool = Obj("MinePool").AddComponent<MinePool>();
        pool.mineDropAudio = pool.gameObject.AddComponent<AudioSource>();
        for (int type = 0; type < 4; type++)
        {
            GameObject mine = Obj(mineNames[type] + "Mine", prefabs);
            Rigidbody body = mine.AddComponent<Rigidbody>();
            body.mass = 5f;
            body.isKinematic = true;
            MineBehavior behavior = mine.AddComponent<MineBehavior>();
            behavior.mineType = type;
            behavior.explosionId = mineExplosions[type];
            float[] d = mineDamage[type];
            behavior.damageMinRadiusSqr = d[0];
            behavior.damageMaxRadiusSqr = d[1];
            behavior.dmgArmor = d[2];
            behavior.dmgShields = d[3];
            behavior.force = d[4];
            behavior.delay = d[5];
            Box(mine, new Vector3(2f, 1f, 2f), true);
            GameObject model = Obj("Model", mine.transform);
            Box(model, new Vector3(0.6f, 0.2f, 0.6f));
            model.layer = 21;
            Obj("Mesh", model.transform).AddComponent<MeshRenderer>();
            Obj(mineNames[type], pool.transform).AddComponent<MinePoolManager_v2>().m_MinePrefab = mine;
        }
    }
}
