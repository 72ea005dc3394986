// Game-server stand-in: the bases' drones of each arena: their health, droneKill and the respawn (spawnDrone), and the drone a player calls (DroneCall, droneLocation).
using System;
using System.Linq;
using Riptide;

/// <summary>
/// A drone of a colour base (1 to 4) as the server keeps it. Its packed id, (colour - 1) * drones per base + index,
/// is the one DroneGun reports hits with (6 bits) and droneKill carries (7 bits).
/// </summary>
public class Drone
{
    public ushort colorId;
    public ushort index;
    public ushort packedId;
    public int hp = GameServer.droneHp;
    public bool alive = true;
    public uint respawnTick;
    // Where it hovers (x, z in world units): its place on the base's ring, or where a DroneCall sent it.
    public float x, z;
    // The station it flies to capture, or -1.
    public int capturing = -1;

    public Drone(ushort colorId, ushort index, int perBase)
    {
        this.colorId = colorId;
        this.index = index;
        packedId = (ushort)((colorId - 1) * perBase + index);
        Home();
    }

    // Back on the ring around its base, drone i at 40 * i degrees, as the host's scene places it.
    public void Home()
    {
        x = HomeX;
        z = HomeZ;
    }

    private float HomeX => ArenaLayout.bases[colorId - 1][0] + ArenaLayout.droneRing * (float)Math.Cos(40 * index * Math.PI / 180);
    private float HomeZ => ArenaLayout.bases[colorId - 1][2] + ArenaLayout.droneRing * (float)Math.Sin(40 * index * Math.PI / 180);

    // Read by SendClientUpdates' entry snapshot, the moved feeds: 7 bits the count, then per live drone a DroneCall
    // moved, 2 bits colour - 1, 4 bits its index, x and z in hundredths (DronePool.SetLocation).
    public static void AddMovedFeeds(Message message, Arena arena)
    {
        Drone[] moved = arena.Drones.Where(d => d.alive && d.capturing < 0 && d.Moved).ToArray();
        message.AddBits((ushort)moved.Length, 7);
        foreach (Drone drone in moved)
        {
            message.AddBits((ushort)(drone.colorId - 1), 2);
            message.AddBits(drone.index, 4);
            message.AddShort((short)Math.Round(drone.x * 100));
            message.AddShort((short)Math.Round(drone.z * 100));
        }
    }

    private bool Moved => Math.Abs(x - HomeX) > 0.01f || Math.Abs(z - HomeZ) > 0.01f;
}

public partial class Arena
{
    private Drone[] drones;

    // The drones of the four colour bases, in packed-id order.
    public Drone[] Drones => drones ??= Enumerable.Range(0, 4 * numDronesPerBase)
        .Select(i => new Drone((ushort)(i / numDronesPerBase + 1), (ushort)(i % numDronesPerBase), numDronesPerBase)).ToArray();
}

public partial class GameServer
{
    // A drone's hit points; the hits come from the shooters' clients with the shot's damage.
    public const int droneHp = 100;
    // The client's own wreck lasts 2 + 1 + 117 s (DroneGun.IRespawn); spawnDrone brings the drone back then.
    public int droneRespawnSeconds = 120;

    /// <summary>
    /// Read as DroneGun.OnCollisionEnter writes it: 6 packed drone id, 7 damage, 5 weapon. A hit on a drone of the
    /// shooter's own colour is refused, as are a harmless shooter's hits and hits on a wreck.
    /// </summary>
    [MessageHandler((ushort)ClientToServerId.DroneHealthUpdate)]
    private static void DroneHealthUpdate(ushort fromClientId, Message message)
    {
        message.GetBits(6, out ushort packedId);
        message.GetBits(7, out ushort damage);
        message.GetBits(5, out ushort weaponId);
        current.Received(ClientToServerId.DroneHealthUpdate, fromClientId, packedId, damage, weaponId);
        ArenaPlayer shooter = current.ArenaPlayerOf(fromClientId);
        Drone drone = shooter != null && packedId < shooter.arena.Drones.Length ? shooter.arena.Drones[packedId] : null;
        if (drone == null || !drone.alive || shooter.session.account.harmless)
            return;
        if (drone.colorId == shooter.colorId)
        {
            Console.WriteLine($"{shooter.session.account.name} hit a drone of its own colour: refused");
            return;
        }
        drone.hp -= damage;
        if (drone.hp <= 0)
            current.DroneKilled(shooter, drone);
    }

    /// <summary>
    /// A drone shot down: droneKill (12 killer id, 7 packed drone id) to everyone in the arena, whose clients run the
    /// wreck and credit the killer; a station capture it flew for fails. spawnDrone follows after the respawn time.
    /// </summary>
    private void DroneKilled(ArenaPlayer shooter, Drone drone)
    {
        Arena arena = shooter.arena;
        drone.alive = false;
        drone.respawnTick = tick + (uint)(droneRespawnSeconds * tickRate);
        if (drone.capturing >= 0)
            arena.Stations[drone.capturing].captureDrone = null;
        drone.capturing = -1;
        Console.WriteLine($"{shooter.session.account.name} destroyed drone {drone.index} of colour {drone.colorId} in arena {arena.id}");
        foreach (ArenaPlayer player in arena.players)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.droneKill);
            message.AddBits(shooter.session.id, 12);
            message.AddBits(drone.packedId, 7);
            server.Send(message, player.session.id);
        }
        Award(shooter, 50);
    }

    // Read by DronePool.DroneSpawn (spawnDrone): 3 colour, 6 drone index (the reader wraps it into the drones per base).
    private void RespawnDrones(Arena arena)
    {
        foreach (Drone drone in arena.Drones.Where(d => !d.alive && tick >= d.respawnTick))
        {
            drone.alive = true;
            drone.hp = droneHp;
            drone.Home();
            foreach (ArenaPlayer player in arena.players)
            {
                Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.spawnDrone);
                message.AddBits(drone.colorId, 3);
                message.AddBits(drone.index, 6);
                server.Send(message, player.session.id);
            }
        }
    }

    /// <summary>
    /// DronesController sends DroneCall with nothing in it. A player out of recon with the Drone Controller in its
    /// inventory gets the nearest live drone of its colour that is not capturing and not there already, moved to its
    /// tank: droneLocation (12 caller id, 3 colour, 4 drone index, x and z in hundredths) to everyone in the arena.
    /// </summary>
    [MessageHandler((ushort)ClientToServerId.DroneCall)]
    private static void DroneCall(ushort fromClientId, Message message)
    {
        current.Received(ClientToServerId.DroneCall, fromClientId);
        ArenaPlayer player = current.ArenaPlayerOf(fromClientId);
        if (player == null || player.inRecon || player.inventory == null || !player.inventory.droneController)
            return;
        float x = (short)player.position[0] / 100f, z = (short)player.position[2] / 100f;
        Func<Drone, float> distance = d => (d.x - x) * (d.x - x) + (d.z - z) * (d.z - z);
        Drone drone = player.arena.Drones.Where(d => d.colorId == player.colorId && d.alive && d.capturing < 0 && distance(d) >= 1f)
            .OrderBy(distance).FirstOrDefault();
        if (drone == null)
            return;
        drone.x = x;
        drone.z = z;
        Console.WriteLine($"{player.session.account.name} called drone {drone.index} of colour {drone.colorId} to ({x}, {z})");
        foreach (ArenaPlayer other in player.arena.players)
        {
            Message move = Message.Create(MessageSendMode.Reliable, ServerToClientId.droneLocation);
            move.AddBits(player.session.id, 12);
            move.AddBits(drone.colorId, 3);
            move.AddBits(drone.index, 4);
            move.AddShort((short)player.position[0]);
            move.AddShort((short)player.position[2]);
            current.server.Send(move, other.session.id);
        }
    }

    /// <summary>
    /// The score of a drone, gun, station or gun replacement, as the player's client counts it (AddScoreToClient): the
    /// score boosted by the arena and half of that as bounty; a dated score record (not in practice arenas).
    /// </summary>
    private void Award(ArenaPlayer player, uint baseScore)
    {
        Arena arena = player.arena;
        if (arena.IsPracticeWars)
            return;
        float score = baseScore * arena.ScoreBoost;
        SetBounty(player, player.bounty + (uint)(0.5f * score));
        AddRecord(player, 0, 0, (int)score);
        Save();
        ClearDataCache(player.session.account);
    }
}
