// Host: the coordinates of the plain arena layout that the host's scene and the server stand-in both use (bases, flags, recon stations, spawn points); plain C#, so the server can compile it by link.

/// <summary>
/// One layout for every arena, centred on the origin with the ground's top at y = 0. Positions are
/// (x, y, z) in world units. Bases are in colour order (Red, Green, Blue, Grey, Gold), as the code
/// reads the Bases node; recon stations are in child order, which is the server's station order.
/// </summary>
public static class ArenaLayout
{
    // Base markers: a tank spawns above its colour's marker, the flag rests on it.
    public static readonly float[][] bases =
    {
        new[] { -60f, 0f, -60f }, new[] { -60f, 0f, 60f }, new[] { 60f, 0f, 60f }, new[] { 60f, 0f, -60f }, new[] { 0f, 0f, 0f }
    };

    // A flag at home sits 0.1 above its base marker (FlagManager.Reset).
    public const float flagLift = 0.1f;

    // A tank spawns 1.75 above its base marker (Controller._setSpawnPoint), moved by 3 on x and z
    // for the arena colour player ids 1 to 8 (id 9: -1.5 on x; others: on the marker).
    public const float spawnLift = 1.75f;

    // Recon stations: one at each colour's base (a base station of that colour), then two neutral ones.
    public static readonly float[][] stations =
    {
        new[] { -60f, 0f, -60f }, new[] { -60f, 0f, 60f }, new[] { 60f, 0f, 60f }, new[] { 60f, 0f, -60f },
        new[] { 0f, 0f, -40f }, new[] { 0f, 0f, 40f }
    };
    public static readonly int[] stationColors = { 1, 2, 3, 4, 0, 0 };
    public static readonly bool[] baseStations = { true, true, true, true, false, false };

    // A recon pad is a square of this side around its station; its top is this high, low enough for a tank's box to
    // drive onto it.
    public const float padSize = 12f;
    public const float padTop = 0.02f;

    // Drones hover on a ring around their base, drone i at angle 40 * i degrees.
    public const float droneRing = 10f;
    public const float droneHeight = 3f;

    public static float[] Spawn(int colorId, int arenaColorPlayerId)
    {
        float[] b = bases[colorId - 1];
        float x = b[0], z = b[2];
        switch (arenaColorPlayerId)
        {
            case 1: x -= 3f; z -= 3f; break;
            case 2: x -= 3f; z += 3f; break;
            case 3: x += 3f; z -= 3f; break;
            case 4: x += 3f; z += 3f; break;
            case 5: z += 3f; break;
            case 6: x += 3f; break;
            case 7: x -= 3f; break;
            case 8: z -= 3f; break;
            case 9: x -= 1.5f; break;
        }
        return new[] { x, b[1] + spawnLift, z };
    }
}
