// Game-server stand-in: the server's copy of the client's arena table; it mirrors ArenaPool.Awake (ids, names,
// ranking, players per colour, drones per base, colours), so keep the two in step.
using System.Collections.Generic;

public static class ArenaTable
{
    public static Dictionary<ushort, Arena> Make()
    {
        Arena[] arenas =
        {
            new Arena(10, "Arch", 1, 7),
            new Arena(11, "ProjectX", 1, 5),
            new Arena(12, "Symmetry", 1, 7),
            new Arena(13, "Waterdam", 1, 7),
            new Arena(30, "Angles", 1, 7, numDronesPerBase: 4),
            new Arena(31, "Attic", 1, 5, numDronesPerBase: 4),
            new Arena(32, "Braulin", 1, 5, numDronesPerBase: 4),
            new Arena(33, "Compact", 1, 4, numDronesPerBase: 4),
            new Arena(34, "Stacked", 1, 5, numDronesPerBase: 4),
            new Arena(50, "Baby Kahuna", 1, 3, numDronesPerBase: 4),
            new Arena(51, "Checkers", 1, 3, numDronesPerBase: 4),
            new Arena(52, "Rattle Cage", 1, 7, numDronesPerBase: 4),
            new Arena(53, "Strife", 1, 5, numDronesPerBase: 4),
            new Arena(70, "DecemX", 1, 10, 9, 2),
            new Arena(71, "Fields Of Glory", 1, 7),
            new Arena(72, "Maulgrounds", 1, 5),
            new Arena(90, "Maulgrounds", 1, 5),
            new Arena(110, "Silicon Valley", 1, 7, numDronesPerBase: 4),
        };
        Dictionary<ushort, Arena> table = new Dictionary<ushort, Arena>();
        foreach (Arena arena in arenas)
            table[arena.id] = arena;
        return table;
    }
}
