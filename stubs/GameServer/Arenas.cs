// Game-server stand-in: the arena side: joins, the players' state relays and inventories, leaving and the afk timeout.
using System;
using System.Collections.Generic;
using System.Linq;
using Riptide;

public partial class GameServer
{
    public const int defaultAfkSeconds = 300;

    public Dictionary<ushort, Arena> arenas = ArenaTable.Make();
    // Idle time (no StateChange or event) after which a player is taken out of the arena.
    public int afkSeconds = defaultAfkSeconds;

    public ArenaPlayer ArenaPlayerOf(ushort clientId) =>
        arenas.Values.SelectMany(arena => arena.players).FirstOrDefault(player => player.session.id == clientId);

    #region Handlers
    /// <summary>
    /// The join request of EnterGame: 8-bit arena id, then the colour zero-based in 2 bits.
    /// </summary>
    [MessageHandler((ushort)ClientToServerId.ClientEnterArena)]
    private static void ClientEnterArena(ushort fromClientId, Message message)
    {
        message.GetBits(8, out ushort arenaId);
        message.GetBits(2, out ushort color);
        current.Received(ClientToServerId.ClientEnterArena, fromClientId, arenaId, color);
        Session session = current.sessions[fromClientId];
        if (session.loggedIn)
            current.EnterArena(session, arenaId, (ushort)(color + 1));
    }

    /// <summary>
    /// Read as SendClientUpdates._SendUpdate_V2 writes it and relayed bit for bit as playerStateChanged to the others
    /// in the arena, the sender's id first and its bounty in the 16 bits the client reserves at the end.
    /// </summary>
    [MessageHandler((ushort)ClientToServerId.StateChange)]
    private static void StateChange(ushort fromClientId, Message message)
    {
        current.Received(ClientToServerId.StateChange, fromClientId);
        ArenaPlayer player = current.ArenaPlayerOf(fromClientId);
        if (player == null)
            return;
        // A player in recon keeps sending its unchanged state, so only a move or a turn counts as heard.
        string before = player.Pose;
        Message relay = Message.Create(MessageSendMode.Unreliable, ServerToClientId.playerStateChanged);
        ReadState(player, message, relay);
        if (player.Pose != before)
            player.lastHeard = current.tick;
        foreach (ArenaPlayer other in player.arena.players)
            if (other != player)
                current.server.Send(relay, other.session.id);
    }

    [MessageHandler((ushort)ClientToServerId.InventoryUpdate)]
    private static void InventoryUpdate(ushort fromClientId, Message message)
    {
        Inventory inventory = Inventory.Read(message);
        current.Received(ClientToServerId.InventoryUpdate, fromClientId, inventory);
        ArenaPlayer player = current.ArenaPlayerOf(fromClientId);
        if (player != null)
            player.inventory = inventory;
    }
    #endregion

    /// <summary>
    /// A join is refused (result 0, "team color is full") unless the arena exists, the player waits in its lobby
    /// and the colour is one of the arena's with a free slot.
    /// </summary>
    private void EnterArena(Session session, ushort arenaId, ushort colorId)
    {
        arenas.TryGetValue(arenaId, out Arena arena);
        string refusal = arena == null ? "no such arena"
            : ArenaPlayerOf(session.id) != null ? "already in an arena"
            : session.location != arena.Lobby ? $"not in the arena's lobby ({session.location})"
            : colorId > arena.numColors ? "no such colour"
            : arena.CountOfColor(colorId) >= arena.maxPlayersPerColor ? "colour full"
            : null;
        Console.WriteLine($"{session.account.name} asks to enter arena {arenaId} as colour {colorId}: {refusal ?? "entered"}");
        if (refusal != null)
        {
            SendEnterArena(session, arenaId, colorId, null);
            return;
        }

        ArenaPlayer player = new ArenaPlayer(session, arena, colorId, (ushort)arena.FreeSlot(colorId), tick);
        List<ArenaPlayer> present = arena.players.ToList();
        arena.players.Add(player);
        session.location = arena.id;
        session.afk = false;
        SendEnterArena(session, arenaId, colorId, player, present);
        foreach (Session other in LoggedIn())
            if (other != session)
                SendPlayerEnterArena(other.id, player);
    }

    /// <summary>
    /// Takes the player out of its arena and tells every other player with event 3 (PlayerPool.ClientEventAction):
    /// bool disconnect (false: the stand-in awards no kill for a disconnect, the logout relay tells of those), then
    /// bool arenaClosing, which moves the player to the arena's lobby as afk on the readers, as the afk timeout does.
    /// </summary>
    private void LeaveArena(Session session, uint eventTick, bool toLobbyAfk)
    {
        ArenaPlayer player = ArenaPlayerOf(session.id);
        if (player == null)
            return;
        player.arena.players.Remove(player);
        Console.WriteLine($"{session.account.name} left arena {player.arena.id}{(toLobbyAfk ? " (afk)" : "")}");
        Relay(session, ClientEventId.LeaveArena, eventTick, LoggedIn().Where(other => other != session), relay =>
        {
            relay.AddBool(false); // disconnect
            relay.AddBool(toLobbyAfk);
        });
    }

    // A player quiet for afkSeconds is sent out of the arena to its lobby, marked afk, as AFKLeaveArena does it on
    // the client without telling the server its new location.
    private void CheckAfk()
    {
        uint limit = (uint)(afkSeconds * tickRate);
        foreach (ArenaPlayer player in arenas.Values.SelectMany(arena => arena.players).ToList())
        {
            if (tick - player.lastHeard < limit)
                continue;
            Session session = player.session;
            server.Send(Message.Create(MessageSendMode.Reliable, ServerToClientId.AFKLeaveArena), session.id);
            LeaveArena(session, tick, true);
            session.location = player.arena.Lobby;
            session.afk = true;
            // The others learn the new location as from a location change, which recounts the arena select's players.
            Relay(session, ClientEventId.UpdateLocation, tick, LoggedIn().Where(other => other != session), relay => { });
        }
    }

    /// <summary>
    /// Reads one StateChange into the player's last state and writes the same bits to the relay. The recon branch
    /// ends with the turret; the other branch ends with the 16 reserved bits, filled with the bounty in tens.
    /// </summary>
    private static void ReadState(ArenaPlayer player, Message message, Message relay)
    {
        message.SkipBits(12); // the sender's id, which the server knows
        relay.AddBits(player.session.id, 12);
        Copy(message, relay, 28); // tick
        Copy(message, relay, 20); // packet counter
        Copy(message, relay, 1); // paused
        Copy(message, relay, 1); // alive
        player.smoking = Copy(message, relay, 1) != 0;
        player.onFire = Copy(message, relay, 1) != 0;
        player.inRecon = Copy(message, relay, 1) != 0;
        Arena arena = player.arena;
        if (player.inRecon)
        {
            if (Copy(message, relay, 1) != 0) // on a recon base
            {
                player.tankId = (ushort)Copy(message, relay, 2);
                if (Copy(message, relay, 1) != 0) // just entered: x and z
                {
                    player.position[0] = (ushort)Copy(message, relay, 16);
                    player.position[2] = (ushort)Copy(message, relay, 16);
                }
            }
            if (Copy(message, relay, 1) != 0)
                player.position[1] = (ushort)Copy(message, relay, 16);
            if (Copy(message, relay, 1) != 0)
                CopyRotation(message, relay, player.turretRotation);
            return;
        }

        // The round trip the sender measured; the Riptide stand-in's server measures none of its own.
        Copy(message, relay, 12);
        if (Copy(message, relay, 1) != 0)
            for (int i = 0; i < 3; i++)
                player.position[i] = (ushort)Copy(message, relay, 16);
        if (Copy(message, relay, 1) != 0)
            CopyRotation(message, relay, player.chassisRotation);
        if (Copy(message, relay, 1) != 0)
            CopyRotation(message, relay, player.turretRotation);
        player.baseZone = (byte)Copy(message, relay, 2); // base zone: 0 safe, 1 zone, 2 danger, 3 edge (Distances)
        Copy(message, relay, 1); // grounded turning
        Copy(message, relay, 1); // thrusters
        if (Copy(message, relay, 1) != 0) // air boost
            Copy(message, relay, 3);
        player.airShotCapable = Copy(message, relay, 1) != 0;
        player.lastFireTick = (ushort)Copy(message, relay, 16);
        if (Copy(message, relay, 1) != 0) // shot: position (3 x 16), rotation and forward (7 x 11)
        {
            Copy(message, relay, 48);
            for (int i = 0; i < 7; i++)
                Copy(message, relay, 11);
        }
        if (arena.IsImpulseWars)
            Copy(message, relay, 1);
        if (arena.IsPhoenixWars)
            Copy(message, relay, 1);
        if (arena.IsRegular)
        {
            Copy(message, relay, 5); // weapon
            player.shieldsFront = (byte)Copy(message, relay, 8);
            player.shieldsRear = (byte)Copy(message, relay, 8);
            player.decoySmoke = Copy(message, relay, 1) != 0;
            player.shieldsDoubler = Copy(message, relay, 1) != 0;
            player.stealth = Copy(message, relay, 1) != 0;
            if (Copy(message, relay, 1) != 0)
                player.magnified = (byte)Copy(message, relay, 8);
            if (arena.IsOpen)
            {
                player.cloak = Copy(message, relay, 1) != 0;
                player.dopplerRadar = Copy(message, relay, 1) != 0;
                player.flagHolder = Copy(message, relay, 1) != 0;
                Copy(message, relay, 1); // moving (doppler detectable)
            }
        }
        message.SkipBits(16);
        relay.AddBits(Math.Min(player.bounty / 10, ushort.MaxValue), 16);
    }

    // Reads `bits` bits (at most 64) and writes them unchanged.
    private static ulong Copy(Message from, Message to, int bits)
    {
        from.GetBits(bits, out ulong value);
        to.AddBits(value, bits);
        return value;
    }

    private static void CopyRotation(Message from, Message to, ushort[] rotation)
    {
        for (int i = 0; i < 4; i++)
            rotation[i] = (ushort)Copy(from, to, 11);
    }

    #region Replies
    /// <summary>
    /// Read by SendClientUpdates.ClientEnterArena (enterArena): location, colour zero-based, no padding, result
    /// (0 refused, 1 entered). Entered: the player's slot in its colour (5) and in the arena (7), the players already
    /// there, then for regular arenas (open and laser) the stations, and for open arenas the guns, captured drones,
    /// the four flags, the golden flag and the moved feeds.
    /// </summary>
    private void SendEnterArena(Session session, ushort arenaId, ushort colorId, ArenaPlayer player, List<ArenaPlayer> present = null)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.enterArena);
        message.AddBits(arenaId, 8);
        message.AddBits((ushort)(colorId - 1), 2);
        message.AddBool(false);
        message.AddBits(player == null ? 0u : 1u, 2);
        if (player != null)
        {
            Arena arena = player.arena;
            message.AddBits(player.colorSlot, 5);
            message.AddBits(player.arenaPlayerId, 7);
            message.AddBits((uint)present.Count, 7);
            foreach (ArenaPlayer other in present)
                AddPresentPlayer(message, other);
            if (arena.IsRegular)
                AddArenaState(message, arena);
        }
        server.Send(message, session.id);
    }

    // One player already in the arena, in the order of PlayerPool.AddExistingPlayerToArena's parameters: the chassis
    // rotation before the turret's, the bounty in tens, then the last-fire tick, the six module bools and the zoom.
    private static void AddPresentPlayer(Message message, ArenaPlayer player)
    {
        message.AddBits(player.session.id, 12);
        message.AddBits(player.arenaPlayerId, 7);
        message.AddBits((ushort)(player.colorId - 1), 2);
        if (player.arena.IsOpen)
            message.AddBits(player.tankId, 3);
        foreach (ushort part in player.position)
            message.AddBits(part, 16);
        foreach (ushort part in player.chassisRotation)
            message.AddBits(part, 11);
        foreach (ushort part in player.turretRotation)
            message.AddBits(part, 11);
        message.AddByte(player.shieldsFront);
        message.AddByte(player.shieldsRear);
        message.AddBool(player.smoking);
        message.AddBool(player.onFire);
        message.AddBits(Math.Min(player.bounty / 10, ushort.MaxValue), 16);
        message.AddUShort(player.lastFireTick);
        message.AddBools(player.Modules);
        message.AddByte(player.magnified);
    }

    // The stations' colours, the guns and the drones capturing (Stations.cs); the flags as the server keeps them
    // (Flags.cs); the drones moved by a DroneCall (Drones.cs).
    private static void AddArenaState(Message message, Arena arena)
    {
        AddStations(message, arena);
        if (!arena.IsOpen)
            return;
        AddGunsAndDrones(message, arena);
        current.AddFlags(message, arena);
        Drone.AddMovedFeeds(message, arena);
    }

    // Read by PlayerPool.PlayerEnterArena (playerEnterArena): the arena slot before the colour slot.
    private void SendPlayerEnterArena(ushort toClientId, ArenaPlayer player)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.playerEnterArena);
        message.AddBits(player.session.id, 12);
        message.AddBits(player.arena.id, 8);
        message.AddBits((ushort)(player.colorId - 1), 2);
        message.AddBits(player.arenaPlayerId, 7);
        message.AddBits(player.colorSlot, 5);
        server.Send(message, toClientId);
    }
    #endregion
}
