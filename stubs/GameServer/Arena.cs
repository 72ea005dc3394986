// Game-server stand-in: one arena as the server keeps it: ArenaPool's data for it and its players.
using System.Collections.Generic;
using System.Linq;

public partial class Arena
{
    public ushort id;
    public string name;
    public int ranking;
    public int maxPlayersPerColor;
    public int numColors;
    public int numDronesPerBase;
    public List<ArenaPlayer> players = new List<ArenaPlayer>();

    public Arena(ushort id, string name, int ranking, int maxPlayersPerColor, int numDronesPerBase = 9, int numColors = 4)
    {
        this.id = id;
        this.name = name;
        this.ranking = ranking;
        this.maxPlayersPerColor = maxPlayersPerColor;
        this.numDronesPerBase = numDronesPerBase;
        this.numColors = numColors;
    }

    // The arena's lobby is its id plus 10 (ArenaPool).
    public ushort Lobby => (ushort)(id + 10);

    // Id bands as ArenaPool's Is...Arena tests them.
    public bool IsTotalWars => id >= 10 && id < 20;
    public bool IsImpulseWars => id >= 30 && id < 40;
    public bool IsPhoenixWars => id >= 50 && id < 60;
    public bool IsLaserWars => id >= 70 && id < 80;
    public bool IsPracticeWars => id >= 90 && id < 100;
    public bool IsMissileMayhem => id >= 110 && id < 120;
    public bool IsOpen => IsPracticeWars || IsTotalWars;
    public bool IsMissileWars => IsImpulseWars || IsPhoenixWars || IsMissileMayhem;
    // The arenas whose StateChange carries weapon, shields and zoom (SendClientUpdates' isRegArena).
    public bool IsRegular => IsOpen || IsLaserWars;

    // The tank TankSelector starts a player in (PlayerManager.EnterArena).
    public ushort DefaultTank => (ushort)(IsMissileWars ? 1 : 0);

    // ArenaPool's scoreBooster: the mode factor times the ranking factor.
    public float ScoreBoost
    {
        get
        {
            float mode = IsMissileWars ? 1.0f : IsLaserWars ? 1.75f : IsOpen ? 2.25f : 1.0f;
            float rank = ranking == 0 ? 0.667f : ranking == 2 ? 1.333f : 1.0f;
            return mode * rank;
        }
    }

    // The bounty a player starts with and returns to at death (PlayerManager.ResetBounty, GameParams.startingBounty).
    public uint StartingBounty => (uint)(1200 * ScoreBoost);

    public int CountOfColor(ushort colorId) => players.Count(player => player.colorId == colorId);

    // The lowest slot of the colour no player holds, or -1 when the colour is full.
    public int FreeSlot(ushort colorId)
    {
        for (int slot = 0; slot < maxPlayersPerColor; slot++)
            if (!players.Any(player => player.colorId == colorId && player.colorSlot == slot))
                return slot;
        return -1;
    }
}
