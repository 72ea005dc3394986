// Game-server stand-in: a player in an arena: colour, slots, tank, bounty, inventory and the last state its
// StateChange messages told, which the entry snapshot of a newcomer carries.
using System;

public class ArenaPlayer
{
    public Session session;
    public Arena arena;
    // 1..4, as the client keeps it (the wire carries it zero-based).
    public ushort colorId;
    // The slot within the colour (arenaColorPlayerId, 5 bits) and in the arena (arenaPlayerId, 7 bits):
    // arenaPlayerId = (colorId - 1) * maxPlayersPerColor + colorSlot.
    public ushort colorSlot;
    public ushort arenaPlayerId;
    public ushort tankId;
    public uint bounty;
    public Inventory inventory;
    // The server tick of the player's last move, turn or event, for the afk timeout.
    public uint lastHeard;

    // The last state, in the StateChange's own units: positions in hundredths (16 bits), quaternion parts as
    // (q * 1000) + 1000 in 11 bits, the chassis and the turret (camera) rotation.
    public ushort[] position = new ushort[3];
    public ushort[] chassisRotation = { 1000, 1000, 1000, 2000 };
    public ushort[] turretRotation = { 1000, 1000, 1000, 2000 };
    public bool inRecon;
    public bool smoking;
    public bool onFire;
    public byte shieldsFront;
    public byte shieldsRear;
    // The low 16 bits of the tick of the player's last shot, so a newcomer draws no shot already fired.
    public ushort lastFireTick;
    // The modules as the StateChange tells them, in the order of PlayerManager.PlayerModules(bool[]).
    public bool cloak;
    public bool decoySmoke;
    public bool flagHolder;
    public bool shieldsDoubler;
    public bool stealth;
    public bool dopplerRadar;
    // Zoom in tenths; the client starts at 10 (CameraCulling).
    public byte magnified = 10;
    // The distance band from its own base (0 safe .. 3 edge) and the air-shot flag of the last StateChange out of recon.
    public byte baseZone;
    public bool airShotCapable;
    // The last two players whose hits were relayed to this one, the latest first (client id, server tick, weapon),
    // for the killer's assist and the kill wording.
    public ushort[] attackers = new ushort[2];
    public uint[] attackTicks = new uint[2];
    public ushort[] attackWeapons = new ushort[2];

    public ArenaPlayer(Session session, Arena arena, ushort colorId, ushort colorSlot, uint tick)
    {
        this.session = session;
        this.arena = arena;
        this.colorId = colorId;
        this.colorSlot = colorSlot;
        arenaPlayerId = (ushort)((colorId - 1) * arena.maxPlayersPerColor + colorSlot);
        tankId = arena.DefaultTank;
        bounty = session.account != null && session.account.zero ? 0 : arena.StartingBounty;
        lastHeard = tick;
        // The player starts in recon at its spawn point, whose height a recon StateChange need never tell, facing its
        // colour's spawn heading, which only a StateChange out of recon tells (Controller._setSpawnRotation).
        float[] spawn = ArenaLayout.Spawn(colorId, colorSlot);
        for (int i = 0; i < 3; i++)
            position[i] = (ushort)(short)Math.Round(spawn[i] * 100);
        double heading = (colorId switch { 1 => 45, 2 => 135, 3 => 225, 4 => -45, _ => 0 }) * Math.PI / 360;
        chassisRotation[1] = (ushort)Math.Round(Math.Sin(heading) * 1000 + 1000);
        chassisRotation[3] = (ushort)Math.Round(Math.Cos(heading) * 1000 + 1000);
    }

    // The position, chassis and turret rotation, to tell a move from a repeated state.
    public string Pose => string.Join(",", position) + ";" + string.Join(",", chassisRotation) + ";" + string.Join(",", turretRotation);

    public bool[] Modules => new[] { cloak, decoySmoke, flagHolder, shieldsDoubler, stealth, dopplerRadar };
}
