// Game-server stand-in: the flags of each open arena: the pick-up by a flag holder near an enemy flag, the capture at home, the reset and the golden flag.
using System;
using System.Collections.Generic;
using System.Linq;
using Riptide;

public partial class GameServer
{
    public const int defaultGoldenSeconds = 600;
    // A flag holder picks up a flag within this distance (on the ground plane) of it, and brings it home within this
    // distance of its own base.
    public const float flagReach = 8f;
    // A golden flag event starts once an open arena has had players this long without one.
    public int goldenSeconds = defaultGoldenSeconds;

    // Per open arena: the carrier of each flag (index colour - 1, 4 the golden flag; null at home), whether the golden
    // flag is out and the tick its wait began.
    private class ArenaFlags
    {
        public ArenaPlayer[] carriers = new ArenaPlayer[5];
        public bool goldenOn;
        public uint goldenSince;
    }

    private readonly Dictionary<Arena, ArenaFlags> arenaFlags = new Dictionary<Arena, ArenaFlags>();

    private ArenaFlags FlagsOf(Arena arena)
    {
        if (!arenaFlags.TryGetValue(arena, out ArenaFlags state))
            arenaFlags[arena] = state = new ArenaFlags { goldenSince = tick };
        return state;
    }

    /// <summary>
    /// Every tick, from the players' last StateChange and inventory: a carried flag whose carrier has left, is in
    /// recon or no longer has the flag holder on goes home; a carrier at its own base with its own flag at home
    /// captures; a player whose flag holder is on (the module in its inventory, switched on in its state) and who
    /// carries nothing picks up an enemy flag (or the golden one) it stands near.
    /// </summary>
    private void CheckFlags()
    {
        foreach (Arena arena in arenas.Values.Where(arena => arena.IsOpen))
        {
            ArenaFlags state = FlagsOf(arena);
            if (arena.players.Count == 0 && !state.goldenOn)
                state.goldenSince = tick;
            else if (!state.goldenOn && tick - state.goldenSince >= (uint)(goldenSeconds * tickRate))
                StartGoldenFlag(arena, state);

            for (int flag = 0; flag < 5; flag++)
            {
                ArenaPlayer carrier = state.carriers[flag];
                if (carrier == null)
                    continue;
                if (!arena.players.Contains(carrier) || carrier.inRecon || !carrier.flagHolder)
                    ResetFlag(arena, state, flag, null);
                else if (state.carriers[carrier.colorId - 1] == null && Near(carrier, carrier.colorId - 1))
                    CaptureFlag(arena, state, flag, carrier);
            }

            foreach (ArenaPlayer player in arena.players.ToList())
            {
                if (!player.flagHolder || player.inRecon || player.inventory == null || !player.inventory.flagHolder
                    || state.carriers.Contains(player))
                    continue;
                for (int flag = 0; flag < 5; flag++)
                {
                    bool present = flag < 4 ? flag < arena.numColors && flag != player.colorId - 1 : state.goldenOn;
                    if (present && state.carriers[flag] == null && Near(player, flag))
                    {
                        PickUpFlag(arena, state, flag, player);
                        break;
                    }
                }
            }
        }
    }

    // Within reach of base b's marker (0 red .. 4 gold), on the ground plane, by the last position the player told.
    private static bool Near(ArenaPlayer player, int b)
    {
        float dx = (short)player.position[0] / 100f - ArenaLayout.bases[b][0];
        float dz = (short)player.position[2] / 100f - ArenaLayout.bases[b][2];
        return dx * dx + dz * dz < flagReach * flagReach;
    }

    // Read by PlayerPool.ClientEventAction case 13 in the arena, the carrier's own client too: 3-bit flag colour, then
    // bool picked up.
    private void PickUpFlag(Arena arena, ArenaFlags state, int flag, ArenaPlayer player)
    {
        state.carriers[flag] = player;
        Console.WriteLine($"{player.session.account.name} picked up flag {flag + 1} in arena {arena.id}");
        Relay(player.session, ClientEventId.FlagPickUpRequest, tick, arena.players.Select(p => p.session), relay =>
        {
            relay.AddBits((ushort)(flag + 1), 3);
            relay.AddBool(true);
        });
    }

    /// <summary>
    /// The flag goes home; on a capture the losing colour's players are told FlagFriendlyWasCaptured (their clients
    /// explode and respawn, the Exploded with killer 10001 resets their bounty here), and each player of the winning
    /// colour FlagEnemyWasCaptured: 5 bits the losing players, 16 bits its share of their bounties in tens (the golden
    /// flag: five times the arena's starting bounty, no losers). The ledger follows the readers: score the share, bounty
    /// half of it.
    /// </summary>
    private void CaptureFlag(Arena arena, ArenaFlags state, int flag, ArenaPlayer carrier)
    {
        ResetFlag(arena, state, flag, carrier);
        List<ArenaPlayer> losers = flag < 4 ? arena.players.Where(p => p.colorId == flag + 1).ToList() : new List<ArenaPlayer>();
        List<ArenaPlayer> winners = arena.players.Where(p => p.colorId == carrier.colorId).ToList();
        uint total = flag < 4 ? (uint)losers.Sum(p => p.bounty) : 5 * arena.StartingBounty;
        uint shareTens = Math.Min(total / (uint)winners.Count / 10, ushort.MaxValue);
        ushort kills = (ushort)Math.Min(losers.Count, 31);
        Console.WriteLine($"{carrier.session.account.name} captured flag {flag + 1} in arena {arena.id}: {losers.Count} lost, {shareTens * 10} each to {winners.Count}");
        foreach (ArenaPlayer loser in losers)
            server.Send(Message.Create(MessageSendMode.Reliable, ServerToClientId.FlagFriendlyWasCaptured), loser.session.id);
        foreach (ArenaPlayer winner in winners)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.FlagEnemyWasCaptured);
            message.AddBits(kills, 5);
            message.AddUShort((ushort)shareTens);
            server.Send(message, winner.session.id);
            SetBounty(winner, winner.bounty + shareTens * 10 / 2);
            if (arena.IsPracticeWars)
                continue;
            AddRecord(winner, kills, 0, (int)(shareTens * 10));
            ClearDataCache(winner.session.account);
        }
        Save();
    }

    /// <summary>
    /// Read by SendClientUpdates.ResetFlag (resetFlag) in the arena: location and colour as ushorts, bool captured and,
    /// when captured, the winner's id; a captured golden flag ends its event (the wait for the next one begins).
    /// </summary>
    private void ResetFlag(Arena arena, ArenaFlags state, int flag, ArenaPlayer winner)
    {
        state.carriers[flag] = null;
        if (flag == 4 && winner != null)
        {
            state.goldenOn = false;
            state.goldenSince = tick;
        }
        Console.WriteLine($"Flag {flag + 1} of arena {arena.id} reset{(winner != null ? ", captured by " + winner.session.account.name : "")}");
        foreach (ArenaPlayer receiver in arena.players)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.resetFlag);
            message.AddUShort(arena.id);
            message.AddUShort((ushort)(flag + 1));
            message.AddBool(winner != null);
            if (winner != null)
                message.AddUShort(winner.session.id);
            server.Send(message, receiver.session.id);
        }
    }

    // Read by ArenaPool.GoldenFlagOn (goldenFlagOn): the arena as one byte.
    private void StartGoldenFlag(Arena arena, ArenaFlags state)
    {
        state.goldenOn = true;
        Console.WriteLine($"Golden flag event in arena {arena.id}");
        foreach (ArenaPlayer receiver in arena.players)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.goldenFlagOn);
            message.AddByte((byte)arena.id);
            server.Send(message, receiver.session.id);
        }
    }

    /// <summary>
    /// The flags of the entry snapshot, as SendClientUpdates.ClientEnterArena reads them: red, green, blue and grey,
    /// each its position (zero at home, else its carrier's) and bool carried with the carrier's 12-bit id; then bool
    /// golden flag and, when it is out, the same for it.
    /// </summary>
    private void AddFlags(Message message, Arena arena)
    {
        ArenaFlags state = FlagsOf(arena);
        for (int flag = 0; flag < 5; flag++)
        {
            if (flag == 4)
            {
                message.AddBool(state.goldenOn);
                if (!state.goldenOn)
                    return;
            }
            // A carrier gone since the last tick is no longer in the newcomer's pool: its flag is home.
            ArenaPlayer carrier = arena.players.Contains(state.carriers[flag]) ? state.carriers[flag] : null;
            for (int i = 0; i < 3; i++)
                message.AddFloat(carrier == null ? 0f : (short)carrier.position[i] / 100f);
            message.AddBool(carrier != null);
            if (carrier != null)
                message.AddBits(carrier.session.id, 12);
        }
    }
}
