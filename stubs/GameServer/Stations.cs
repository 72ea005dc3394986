// Game-server stand-in: the recon stations of each arena: their colours, captures (with the capture immunity) and reconIDChangeColor, their guns' health, reconGunKill and replacement, and their part of the entry snapshot.
using System;
using System.Linq;
using Riptide;

/// <summary>
/// A recon station in the child order of the arena's ReconStations (ArenaLayout.stations), which is the index the
/// clients send and read.
/// </summary>
public class Station
{
    public ushort colorId;
    public bool baseStation;
    // A station of a colour starts with its gun; a neutral one has none until captured.
    public bool gunAlive;
    public int gunHp = GameServer.gunHp;
    public uint gunDiedTick;
    public bool captured;
    public uint capturedTick;
    // The capture under way: the capturer's drone, colour and id, and the tick it ends.
    public Drone captureDrone;
    public ushort captureColor;
    public ushort capturerId;
    public uint captureEndTick;
}

public partial class Arena
{
    private Station[] stations;

    public Station[] Stations => stations ??= Enumerable.Range(0, ArenaLayout.stations.Length).Select(i => new Station
    {
        colorId = (ushort)ArenaLayout.stationColors[i],
        baseStation = ArenaLayout.baseStations[i],
        gunAlive = ArenaLayout.stationColors[i] > 0,
    }).ToArray();
}

public partial class GameServer
{
    public const int gunHp = 200;
    // The wait after a gun is shot down before it may be replaced, and the capture immunity after a capture, both
    // on the 300-second windows the answers' readers count down (PlayerPool.ClientEventAction cases 11 and 12).
    public const int gunWaitSeconds = 300;
    public const int captureImmunitySeconds = 300;
    // From the capture request to reconIDChangeColor: the drone's flight (about 11 s) and its beam.
    public int captureSeconds = 20;

    /// <summary>
    /// ModulesController's requests, after the event header: ReconCaptureRequest with the 6-bit station, ReconGunSpawn
    /// with the 7-bit station.
    /// </summary>
    private void StationRequest(ArenaPlayer player, ClientEventId eventId, uint eventTick, Message message)
    {
        message.GetBits(eventId == ClientEventId.ReconCaptureRequest ? 6 : 7, out ushort stationId);
        if (stationId >= player.arena.Stations.Length)
            return;
        if (eventId == ClientEventId.ReconCaptureRequest)
            CaptureRequest(player, eventTick, stationId);
        else
            GunRequest(player, eventTick, stationId);
    }

    /// <summary>
    /// The answer (event 11: 6 station, bool arena-waiting false, short) is a packed drone id when the capture starts,
    /// then it goes to everyone in the arena, whose clients fly that drone to the station; otherwise to the asker only:
    /// -4 a gold station, -2 a capture under way, -20 - the ticks since the last capture within the immunity (the
    /// reader counts 300 s; a short holds 272 s of ticks, so older ones are sent as its least value), -1 refused
    /// without a word (a base station, one's own colour, no Station Capture in the inventory, no free drone).
    /// </summary>
    private void CaptureRequest(ArenaPlayer player, uint eventTick, ushort stationId)
    {
        Arena arena = player.arena;
        Station station = arena.Stations[stationId];
        uint since = tick - station.capturedTick;
        Drone drone = arena.Drones.Where(d => d.colorId == player.colorId && d.alive && d.capturing < 0)
            .OrderBy(d => Math.Abs(d.x - ArenaLayout.stations[stationId][0]) + Math.Abs(d.z - ArenaLayout.stations[stationId][2])).FirstOrDefault();
        short answer = station.colorId > 4 ? (short)-4
            : station.captureDrone != null ? (short)-2
            : station.captured && since < captureImmunitySeconds * tickRate ? (short)Math.Max(short.MinValue, -20 - (long)since)
            : station.baseStation || station.colorId == player.colorId || player.inventory == null || !player.inventory.stationCapture || drone == null ? (short)-1
            : (short)drone.packedId;
        Console.WriteLine($"{player.session.account.name} asks to capture station {stationId} in arena {arena.id}: {answer}");
        if (answer >= 0)
        {
            station.captureDrone = drone;
            station.captureColor = player.colorId;
            station.capturerId = player.session.id;
            station.captureEndTick = tick + (uint)(captureSeconds * tickRate);
            drone.capturing = stationId;
        }
        Relay(player.session, ClientEventId.ReconCaptureRequest, eventTick,
            answer >= 0 ? arena.players.Select(p => p.session) : new[] { player.session }, relay =>
            {
                relay.AddBits(stationId, 6);
                relay.AddBool(false); // arena waiting
                relay.AddShort(answer);
            });
    }

    /// <summary>
    /// A capture's end: the station takes the capturer's colour, a whole gun and its immunity; reconIDChangeColor (4 drone
    /// index, 6 station, 2 colour zero-based, 12 capturer id) to everyone in the arena. The readers score 500 to the
    /// capturer and 125 to its team, doubled for a station that had a colour.
    /// </summary>
    private void FinishCapture(Arena arena, ushort stationId)
    {
        Station station = arena.Stations[stationId];
        Drone drone = station.captureDrone;
        uint doubled = station.colorId > 0 ? 2u : 1u;
        station.colorId = station.captureColor;
        station.gunAlive = true;
        station.gunHp = gunHp;
        station.captured = true;
        station.capturedTick = tick;
        station.captureDrone = null;
        drone.capturing = -1;
        Console.WriteLine($"Station {stationId} in arena {arena.id} captured by colour {station.colorId}");
        foreach (ArenaPlayer player in arena.players)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.reconIDChangeColor);
            message.AddBits(drone.index, 4);
            message.AddBits(stationId, 6);
            message.AddBits((ushort)(station.colorId - 1), 2);
            message.AddBits(station.capturerId, 12);
            server.Send(message, player.session.id);
        }
        foreach (ArenaPlayer player in arena.players.Where(p => p.colorId == station.colorId).ToList())
            Award(player, 125 * doubled + (player.session.id == station.capturerId ? 500 * doubled : 0));
    }

    /// <summary>
    /// The answer (event 12: 7 station, bool arena-waiting false, bool replaced). A player with a Station Gun on its own
    /// colour's station whose gun has been down for the wait gets a new gun: told to everyone in the arena (the asker's
    /// client scores 1000 on a base station, else 500). Otherwise the asker is told the 9-bit seconds the gun has been
    /// down while the wait runs, or 0 (nothing shown).
    /// </summary>
    private void GunRequest(ArenaPlayer player, uint eventTick, ushort stationId)
    {
        Arena arena = player.arena;
        Station station = arena.Stations[stationId];
        uint waited = (tick - station.gunDiedTick) / tickRate;
        bool replaced = station.colorId == player.colorId && !station.gunAlive && waited >= gunWaitSeconds
            && player.inventory != null && player.inventory.stationGuns > 0;
        Console.WriteLine($"{player.session.account.name} asks for a gun on station {stationId} in arena {arena.id}: {(replaced ? "replaced" : "refused")}");
        if (replaced)
        {
            station.gunAlive = true;
            station.gunHp = gunHp;
            Award(player, station.baseStation ? 1000u : 500u);
        }
        Relay(player.session, ClientEventId.ReconGunSpawn, eventTick,
            replaced ? arena.players.Select(p => p.session) : new[] { player.session }, relay =>
            {
                relay.AddBits(stationId, 7);
                relay.AddBool(false); // arena waiting
                relay.AddBool(replaced);
                if (!replaced)
                    relay.AddBits(station.gunAlive || waited >= gunWaitSeconds ? 0u : Math.Max(1u, waited), 9);
            });
    }

    /// <summary>
    /// Read as ReconGun.OnCollisionEnter writes it: 7 station, 7 damage, 5 weapon. Refused on a gun of the shooter's own
    /// colour or of no colour, on a gun that is down, from a harmless shooter. The last hit sends reconGunKill (12 killer
    /// id, 7 station) to everyone in the arena; the killer's client scores 250.
    /// </summary>
    [MessageHandler((ushort)ClientToServerId.ReconGunHealthUpdate)]
    private static void ReconGunHealthUpdate(ushort fromClientId, Message message)
    {
        message.GetBits(7, out ushort stationId);
        message.GetBits(7, out ushort damage);
        message.GetBits(5, out ushort weaponId);
        current.Received(ClientToServerId.ReconGunHealthUpdate, fromClientId, stationId, damage, weaponId);
        ArenaPlayer shooter = current.ArenaPlayerOf(fromClientId);
        Station station = shooter != null && stationId < shooter.arena.Stations.Length ? shooter.arena.Stations[stationId] : null;
        if (station == null || !station.gunAlive || station.colorId == 0 || shooter.session.account.harmless)
            return;
        if (station.colorId == shooter.colorId)
        {
            Console.WriteLine($"{shooter.session.account.name} hit the gun of its own colour's station {stationId}: refused");
            return;
        }
        station.gunHp -= damage;
        if (station.gunHp > 0)
            return;
        station.gunAlive = false;
        station.gunDiedTick = current.tick;
        Console.WriteLine($"{shooter.session.account.name} destroyed the gun of station {stationId} in arena {shooter.arena.id}");
        foreach (ArenaPlayer player in shooter.arena.players)
        {
            Message kill = Message.Create(MessageSendMode.Reliable, ServerToClientId.reconGunKill);
            kill.AddBits(shooter.session.id, 12);
            kill.AddBits(stationId, 7);
            current.server.Send(kill, player.session.id);
        }
        current.Award(shooter, 250);
    }

    // Every tick: the captures that end and the drones that come back.
    private void TickDronesAndStations()
    {
        foreach (Arena arena in arenas.Values)
        {
            for (ushort i = 0; i < arena.Stations.Length; i++)
                if (arena.Stations[i].captureDrone != null && tick >= arena.Stations[i].captureEndTick)
                    FinishCapture(arena, i);
            RespawnDrones(arena);
        }
    }

    // The entry snapshot's stations (6-bit count, 3-bit colour each), read by every regular arena.
    private static void AddStations(Message message, Arena arena)
    {
        message.AddBits((uint)arena.Stations.Length, 6);
        foreach (Station station in arena.Stations)
            message.AddBits(station.colorId, 3);
    }

    // The open arenas' guns (7-bit count, bool alive each) and the drones capturing (6-bit count; 7 station, 7 packed
    // drone id each), which the newcomer puts over their stations.
    private static void AddGunsAndDrones(Message message, Arena arena)
    {
        message.AddBits((uint)arena.Stations.Length, 7);
        foreach (Station station in arena.Stations)
            message.AddBool(station.gunAlive);
        Station[] capturing = arena.Stations.Where(s => s.captureDrone != null).ToArray();
        message.AddBits((uint)capturing.Length, 6);
        foreach (Station station in capturing)
        {
            message.AddBits((uint)Array.IndexOf(arena.Stations, station), 7);
            message.AddBits(station.captureDrone.packedId, 7);
        }
    }
}
