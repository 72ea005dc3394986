// Game-server stand-in: the mines of each arena: drops with the limit error, triggers, sweeps and detnos relayed with only the ids each receiver has, the mines on entry, an owner's mines gone when he leaves.
using System;
using System.Collections.Generic;
using System.Linq;
using Riptide;

/// <summary>
/// A mine as the server keeps it: owner, type (0 proximity, 1 deact, 2 impulse, 3 detno) and where it was dropped
/// (the owner's last position, in hundredths). A mine of types 0 to 2 has the client's ids: the local id in the owner's
/// block of 30 (colour slot * 30 + n) and the global id, 300 more per colour before the owner's. A detno has none.
/// </summary>
public class Mine
{
    public ArenaPlayer owner;
    public ushort type;
    public ushort localId;
    public short[] position;

    public ushort GlobalId => (ushort)(localId + 300 * (owner.colorId - 1));
    // What a receiver knows it by: (type, global id), a detno by (3, the owner's client id).
    public (ushort, ushort) Key => (type, type == 3 ? owner.session.id : GlobalId);
}

public partial class GameServer
{
    // A player's block holds 30 ids per type of mine (MinePool.MinesInitialize); a player has one detno at a time.
    public const int minesPerType = 30;

    public Dictionary<Arena, List<Mine>> mines = new Dictionary<Arena, List<Mine>>();
    // Per player in an arena, the mines it has been told of; a player is told of the arena's mines on its first tick there.
    private readonly Dictionary<ArenaPlayer, HashSet<(ushort, ushort)>> minesKnown = new Dictionary<ArenaPlayer, HashSet<(ushort, ushort)>>();

    public List<Mine> MinesOf(Arena arena)
    {
        if (!mines.TryGetValue(arena, out List<Mine> field))
            mines[arena] = field = new List<Mine>();
        return field;
    }

    #region Handlers
    // MinesController.DropRequest: the 2-bit mine type.
    [MessageHandler((ushort)ClientToServerId.MinesSpawn)]
    private static void MinesSpawn(ushort fromClientId, Message message)
    {
        message.GetBits(2, out ushort type);
        current.Received(ClientToServerId.MinesSpawn, fromClientId, type);
        current.LayMine(fromClientId, type);
    }

    // MinePool.SendTriggerRequest: 2-bit type, 3-bit count, 11-bit global ids of other colours' mines.
    [MessageHandler((ushort)ClientToServerId.MinesTriggerRequest)]
    private static void MinesTriggerRequest(ushort fromClientId, Message message)
    {
        message.GetBits(2, out ushort type);
        message.GetBits(3, out ushort count);
        ushort[] ids = new ushort[count];
        for (int i = 0; i < count; i++)
            message.GetBits(11, out ids[i]);
        current.Received(ClientToServerId.MinesTriggerRequest, fromClientId, type, ids);
        ArenaPlayer player = current.ArenaPlayerOf(fromClientId);
        if (player != null)
            current.TriggerMines(player, type, ids);
    }

    // MinesController.SweepRequest: bool detno, bool lists; then per type 0 to 2 a 5-bit count and 11-bit global ids.
    [MessageHandler((ushort)ClientToServerId.MinesSweepRequest)]
    private static void MinesSweepRequest(ushort fromClientId, Message message)
    {
        bool isDetno = message.GetBool();
        bool hasLists = message.GetBool();
        ushort[][] ids = new ushort[3][];
        for (int type = 0; type < 3; type++)
        {
            ushort count = 0;
            if (hasLists)
                message.GetBits(5, out count);
            ids[type] = new ushort[count];
            for (int i = 0; i < count; i++)
                message.GetBits(11, out ids[type][i]);
        }
        current.Received(ClientToServerId.MinesSweepRequest, fromClientId, isDetno, ids);
        ArenaPlayer player = current.ArenaPlayerOf(fromClientId);
        if (player != null)
            current.SweepMines(player, isDetno, ids);
    }
    #endregion

    /// <summary>
    /// A drop at the player's last position, told to everyone in the arena (the dropper spends the mine on it). Past
    /// the player's 30 of a type, or a second detno, the dropper gets minesSpawnError 1 (mine limit); a player in no
    /// arena gets 3 (unknown).
    /// </summary>
    private void LayMine(ushort clientId, ushort type)
    {
        ArenaPlayer player = ArenaPlayerOf(clientId);
        if (player == null)
        {
            SendMineError(clientId, 3);
            return;
        }
        List<Mine> field = MinesOf(player.arena);
        Mine mine = new Mine { owner = player, type = type, position = player.position.Select(part => (short)part).ToArray() };
        int free = Enumerable.Range(player.colorSlot * minesPerType, minesPerType)
            .FirstOrDefault(id => !field.Any(other => other.owner == player && other.type == type && other.localId == id), -1);
        if (type == 3 ? field.Any(other => other.owner == player && other.type == 3) : free < 0)
        {
            Console.WriteLine($"{player.session.account.name} is at the limit of mine type {type}");
            SendMineError(clientId, 1);
            return;
        }
        mine.localId = type == 3 ? (ushort)0 : (ushort)free;
        field.Add(mine);
        Console.WriteLine($"{player.session.account.name} laid mine type {type}, id {mine.Key.Item2}, at ({string.Join(", ", mine.position)})");
        foreach (ArenaPlayer receiver in player.arena.players)
        {
            if (!minesKnown.TryGetValue(receiver, out HashSet<(ushort, ushort)> known))
                continue;
            known.Add(mine.Key);
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.minesSpawn);
            message.AddBits(type, 2);
            if (type < 3)
                message.AddBits(mine.localId, 11);
            message.AddBits(clientId, 12);
            foreach (short part in mine.position)
                message.AddShort(part);
            server.Send(message, receiver.session.id);
        }
    }

    /// <summary>
    /// The mines of other colours among the ids go off: minesTrigger to each player in the arena with the ids it has
    /// (the trigger's sender always gets it: the echo clears its pending list).
    /// </summary>
    private void TriggerMines(ArenaPlayer player, ushort type, ushort[] ids)
    {
        List<Mine> field = MinesOf(player.arena);
        List<Mine> hit = field.Where(mine => mine.type == type && type < 3 && ids.Contains(mine.GlobalId) && mine.owner.colorId != player.colorId).ToList();
        field.RemoveAll(hit.Contains);
        Console.WriteLine($"{player.session.account.name} triggers mine type {type}, ids [{string.Join(", ", ids)}]: went off [{string.Join(", ", hit.Select(mine => mine.GlobalId))}]");
        foreach (ArenaPlayer receiver in player.arena.players)
        {
            List<ushort> told = Told(receiver, hit);
            if (told == null || (told.Count == 0 && receiver != player))
                continue;
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.minesTrigger);
            message.AddBits(player.session.id, 12);
            message.AddBits(type, 2);
            message.AddBits((ushort)told.Count, 3);
            foreach (ushort id in told)
                message.AddBits(id, 11);
            server.Send(message, receiver.session.id);
        }
    }

    /// <summary>
    /// A sweeper takes the listed mines of other colours; a detno goes off with the listed mines of any colour, and a
    /// detno request from a player without one is dropped. minesSweepRequest to each player in the arena with what it
    /// has; the sweeper's own answer always goes (it spends a sweeper or clears its detno on it).
    /// </summary>
    private void SweepMines(ArenaPlayer player, bool isDetno, ushort[][] ids)
    {
        List<Mine> field = MinesOf(player.arena);
        Mine detno = field.FirstOrDefault(mine => mine.owner == player && mine.type == 3);
        if (isDetno && detno == null)
            return;
        List<Mine> swept = field.Where(mine => mine.type < 3 && ids[mine.type].Contains(mine.GlobalId) && (isDetno || mine.owner.colorId != player.colorId)).ToList();
        if (isDetno)
            swept.Insert(0, detno);
        field.RemoveAll(swept.Contains);
        Console.WriteLine($"{player.session.account.name} {(isDetno ? "sets off the detno" : "sweeps")}, ids [{string.Join("; ", ids.Select(list => string.Join(", ", list)))}]: went [{string.Join("; ", Enumerable.Range(0, 3).Select(type => string.Join(", ", swept.Where(mine => mine.type == type).Select(mine => mine.GlobalId))))}]");
        foreach (ArenaPlayer receiver in player.arena.players)
        {
            List<ushort>[] told = new List<ushort>[3];
            for (ushort type = 0; type < 3; type++)
                told[type] = Told(receiver, swept.Where(mine => mine.type == type));
            bool hasDetno = isDetno && Told(receiver, new[] { detno })?.Count == 1;
            bool hasMines = told[0]?.Count + told[1]?.Count + told[2]?.Count > 0;
            if (told[0] == null || (!hasDetno && !hasMines && receiver != player))
                continue;
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.minesSweepRequest);
            message.AddBits(player.session.id, 12);
            message.AddBool(hasDetno);
            message.AddBool(hasMines);
            if (hasMines)
                foreach (List<ushort> list in told)
                {
                    message.AddBits((ushort)list.Count, 5);
                    foreach (ushort id in list)
                        message.AddBits(id, 11);
                }
            server.Send(message, receiver.session.id);
        }
    }

    // The ids of the mines that the receiver has, which it now loses; null for a receiver not yet told of the arena's.
    private List<ushort> Told(ArenaPlayer receiver, IEnumerable<Mine> gone)
    {
        if (!minesKnown.TryGetValue(receiver, out HashSet<(ushort, ushort)> known))
            return null;
        return gone.Where(mine => known.Remove(mine.Key)).Select(mine => mine.Key.Item2).ToList();
    }

    /// <summary>
    /// Every tick: a player new in an arena is told of its mines (minesInitialize per type and colour, detnoHolder),
    /// and the mines of a player gone from its arena go, told to those left with minesDeSpawn.
    /// </summary>
    private void MinesTick()
    {
        foreach (ArenaPlayer gone in minesKnown.Keys.Where(player => !player.arena.players.Contains(player)).ToList())
        {
            minesKnown.Remove(gone);
            List<Mine> owned = MinesOf(gone.arena).Where(mine => mine.owner == gone).ToList();
            if (owned.Count == 0)
                continue;
            MinesOf(gone.arena).RemoveAll(owned.Contains);
            Console.WriteLine($"{gone.session.account?.name ?? "client " + gone.session.id}'s {owned.Count} mines went as the owner left");
            foreach (ArenaPlayer receiver in gone.arena.players)
            {
                if (Told(receiver, owned) == null)
                    continue;
                Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.minesDeSpawn);
                message.AddBits(gone.session.id, 12);
                server.Send(message, receiver.session.id);
            }
        }
        foreach (ArenaPlayer player in arenas.Values.SelectMany(arena => arena.players).Where(player => !minesKnown.ContainsKey(player)).ToList())
            SendMinesInitialize(player);
    }

    /// <summary>
    /// Read by MinePool.MinesInitialize, one message per type (0 to 2) and colour with mines: 2-bit type, the colour
    /// zero-based in 2 bits, then for each of the colour's 300 local ids a bool and, for a mine, x, y, z in tenths (13,
    /// 12, 13 bits; x and z signed, y from 0). Then MinePool.DetnosInitialize (detnoHolder): a bool for
    /// each of 80 arena slots and, for a detno, x, y, z in hundredths (shorts).
    /// </summary>
    private void SendMinesInitialize(ArenaPlayer player)
    {
        HashSet<(ushort, ushort)> known = minesKnown[player] = new HashSet<(ushort, ushort)>();
        List<Mine> field = MinesOf(player.arena);
        for (ushort type = 0; type < 3; type++)
            for (ushort colorId = 1; colorId <= 4; colorId++)
            {
                Dictionary<ushort, Mine> byId = field.Where(mine => mine.type == type && mine.owner.colorId == colorId)
                    .ToDictionary(mine => mine.localId);
                if (byId.Count == 0)
                    continue;
                Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.minesInitialize);
                message.AddBits(type, 2);
                message.AddBits((ushort)(colorId - 1), 2);
                for (ushort id = 0; id < 300; id++)
                {
                    message.AddBool(byId.TryGetValue(id, out Mine mine));
                    if (mine == null)
                        continue;
                    known.Add(mine.Key);
                    int[] bits = { 13, 12, 13 };
                    for (int i = 0; i < 3; i++)
                    {
                        int low = i == 1 ? 0 : -(1 << 12);
                        int tenths = (int)Math.Clamp(Math.Round(mine.position[i] / 10.0), low, low + (1 << bits[i]) - 1);
                        message.AddBits((ushort)(tenths & ((1 << bits[i]) - 1)), bits[i]);
                    }
                }
                server.Send(message, player.session.id);
            }
        Dictionary<ushort, Mine> detnos = field.Where(mine => mine.type == 3).ToDictionary(mine => mine.owner.arenaPlayerId);
        if (detnos.Count == 0)
            return;
        Message holders = Message.Create(MessageSendMode.Reliable, ServerToClientId.detnoHolder);
        for (ushort slot = 0; slot < 80; slot++)
        {
            holders.AddBool(detnos.TryGetValue(slot, out Mine detno));
            if (detno == null)
                continue;
            known.Add(detno.Key);
            foreach (short part in detno.position)
                holders.AddShort(part);
        }
        server.Send(holders, player.session.id);
    }

    // Read by MinePool.MineSpawnError: 2-bit error, 1 the mine limit, 3 unknown.
    private void SendMineError(ushort toClientId, ushort error)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.minesSpawnError);
        message.AddBits(error, 2);
        server.Send(message, toClientId);
    }
}
