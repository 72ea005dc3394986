// Game-server stand-in: combat: the hit relay (attackReport), the bounty ledger and its alerts.
using System;
using System.Linq;
using Riptide;

public partial class GameServer
{
    // The bounties at which every logged-in player is told (PlayerPool.BountyAlert stages 1, 2, 3).
    private static readonly uint[] bountyStages = { 10000, 20000, 30000 };

    /// <summary>
    /// Read as ShotBehavior writes it on a hit of another player: 12 victim id, 5 weapon, bool front, 14 force, direction
    /// x, y, z (8 bits each, c * 100 + 100), victim-local contact x, y, z (10 bits each, c * 20 + 100), 12 shooter id.
    /// Relayed to the victim only as attackReport (HealthController.ClientEventAction) in the same order and widths,
    /// the shooter id being the sender's own. A harmless shooter's hits are dropped,
    /// as are hits across arenas, on oneself or on one's own colour (the shooter's client never sends those).
    /// </summary>
    [MessageHandler((ushort)ClientToServerId.PlayerHealthUpdate)]
    private static void PlayerHealthUpdate(ushort fromClientId, Message message)
    {
        message.GetBits(12, out ushort victimId);
        message.GetBits(5, out ushort weaponId);
        bool front = message.GetBool();
        message.GetBits(14, out ushort force);
        ushort[] direction = new ushort[3];
        for (int i = 0; i < 3; i++)
            message.GetBits(8, out direction[i]);
        ushort[] contact = new ushort[3];
        for (int i = 0; i < 3; i++)
            message.GetBits(10, out contact[i]);
        message.GetBits(12, out ushort shooterId);
        current.Received(ClientToServerId.PlayerHealthUpdate, fromClientId, victimId, weaponId, front, force, direction, contact, shooterId);
        current.Hit(fromClientId, victimId, weaponId, front, force, direction, contact);
    }

    private void Hit(ushort shooterId, ushort victimId, ushort weaponId, bool front, ushort force, ushort[] direction, ushort[] contact)
    {
        ArenaPlayer shooter = ArenaPlayerOf(shooterId);
        ArenaPlayer victim = ArenaPlayerOf(victimId);
        if (shooter == null || victim == null || shooter == victim || shooter.arena != victim.arena || shooter.colorId == victim.colorId)
            return;
        if (shooter.session.account.harmless)
            return;
        shooter.lastHeard = tick;

        // The victim's last two attackers, the latest first.
        victim.attackers[1] = victim.attackers[0];
        victim.attackTicks[1] = victim.attackTicks[0];
        victim.attackWeapons[1] = victim.attackWeapons[0];
        victim.attackers[0] = shooterId;
        victim.attackTicks[0] = tick;
        victim.attackWeapons[0] = weaponId;

        Message report = Message.Create(MessageSendMode.Reliable, ServerToClientId.attackReport);
        report.AddBits(victimId, 12);
        report.AddBits(weaponId, 5);
        report.AddBool(front);
        report.AddBits(force, 14);
        foreach (ushort part in direction)
            report.AddBits(part, 8);
        foreach (ushort part in contact)
            report.AddBits(part, 10);
        report.AddBits(shooterId, 12);
        server.Send(report, victimId);
    }

    /// <summary>
    /// Sets a player's bounty (a zeroed account's stays 0) and tells every logged-in player with bountyAlert (12-bit
    /// client id, 2-bit stage) for each of 10k, 20k and 30k that the bounty rises past.
    /// </summary>
    private void SetBounty(ArenaPlayer player, uint bounty)
    {
        if (player.session.account.zero)
            bounty = 0;
        uint before = player.bounty;
        player.bounty = bounty;
        for (int stage = 0; stage < bountyStages.Length; stage++)
        {
            if (before >= bountyStages[stage] || bounty < bountyStages[stage])
                continue;
            Console.WriteLine($"Bounty alert: {player.session.account.name} reached {bountyStages[stage]}");
            foreach (Session receiver in LoggedIn().ToList())
            {
                Message alert = Message.Create(MessageSendMode.Reliable, ServerToClientId.bountyAlert);
                alert.AddBits(player.session.id, 12);
                alert.AddBits((ushort)(stage + 1), 2);
                server.Send(alert, receiver.id);
            }
        }
    }

    /// <summary>
    /// A player's tank was destroyed. Relayed as event 2 to the others in its arena (the victim has exploded already),
    /// the body as PlayerPool.ClientEventAction case 2 reads it: 16 killer id as the victim sent it; unless 10001,
    /// bool arena-waiting (false: no padding follows), 16 the victim's bounty in tens, 2 the killer's base zone (the
    /// zone bonus); unless the killer reduces to 10000 (a fall), bool assist message (Phoenix: the same killer on the
    /// last two hits within 600 ticks, "pwned"; Impulse: the victim was air-shot capable and the last hit an impulse
    /// missile, "moonshot"), then, when that bool is false or the arena is an Impulse one, bool assist and its 12-bit
    /// client id (the second-last attacker, not the killer, within 1800 ticks, still in the arena).
    /// The server's ledger follows what the readers credit: the killer of another colour gets half the bounty, half
    /// the zone bonus and, for a pwn, 250; the assist half of its 15%; the victim returns to the arena's starting
    /// bounty. Kills, deaths and scores go to the store as dated records (not in practice arenas), then every
    /// logged-in client is told to drop its cached sheets of the players concerned.
    /// </summary>
    private void Exploded(ArenaPlayer victim, uint eventTick, ushort killerId)
    {
        Arena arena = victim.arena;
        Session session = victim.session;
        BotsLetGo(victim);
        uint bountyTens = Math.Min(victim.bounty / 10, ushort.MaxValue);
        uint bounty = bountyTens * 10;

        // The mine bands peeled as the reader peels them.
        ushort owner = killerId;
        if (killerId > 20000)
        {
            owner = (ushort)(owner - 20000);
            for (int i = 0; i < 3; i++)
                if (owner > 5000)
                    owner = (ushort)(owner - 5000);
        }
        bool fell = killerId == 10001 || owner == 10000;
        ArenaPlayer killer = fell || owner == session.id ? null : arena.players.FirstOrDefault(p => p.session.id == owner);
        bool credited = killer != null && killer.colorId != victim.colorId;
        byte zone = credited ? killer.baseZone : (byte)0;

        bool recent0 = victim.attackers[0] != 0 && tick - victim.attackTicks[0] < 1800;
        bool recent1 = victim.attackers[1] != 0 && tick - victim.attackTicks[1] < 1800;
        bool assistMessage = false;
        if (arena.IsPhoenixWars)
            assistMessage = recent0 && recent1 && victim.attackers[0] == owner && victim.attackers[1] == owner && victim.attackTicks[0] - victim.attackTicks[1] < 600;
        else if (arena.IsImpulseWars)
            assistMessage = recent0 && victim.attackers[0] == owner && victim.airShotCapable && (victim.attackWeapons[0] == 10 || victim.attackWeapons[0] == 15);
        bool assistRead = !assistMessage || arena.IsImpulseWars;
        ArenaPlayer assist = recent1 && victim.attackers[1] != owner && victim.attackers[1] != session.id
            ? arena.players.FirstOrDefault(p => p.session.id == victim.attackers[1]) : null;
        if (!assistRead)
            assist = null;

        Console.WriteLine($"{session.account.name} exploded (killer {killerId}{(killer != null ? " " + killer.session.account.name : "")}, bounty {bounty}, zone {zone}, assist message {assistMessage}, assist {assist?.session.account.name ?? "none"})");
        Relay(session, ClientEventId.Exploded, eventTick, arena.players.Where(p => p != victim).Select(p => p.session), relay =>
        {
            relay.AddUShort(killerId);
            if (killerId == 10001)
                return;
            relay.AddBool(false); // arena waiting
            relay.AddBits(bountyTens, 16);
            relay.AddBits(zone, 2);
            if (owner == 10000)
                return;
            relay.AddBool(assistMessage);
            if (assistRead)
            {
                relay.AddBool(assist != null);
                if (assist != null)
                    relay.AddBits(assist.session.id, 12);
            }
        });

        // The readers' sums (PlayerPool case 2): score and half of it as bounty.
        bool practice = arena.IsPracticeWars;
        int killerScore = 0, assistScore = 0;
        if (credited)
        {
            uint zoneScore = (uint)(bounty * (0.05f * zone));
            uint pwnScore = assistMessage && arena.IsPhoenixWars ? 500u : 0u;
            killerScore = (int)((practice ? 0 : bounty) + zoneScore + pwnScore);
            SetBounty(killer, killer.bounty + bounty / 2 + zoneScore / 2 + pwnScore / 2);
        }
        if (assist != null)
        {
            uint assistBounty = 15 * bounty / 100;
            assistScore = (int)assistBounty;
            SetBounty(assist, assist.bounty + assistBounty / 2);
        }
        SetBounty(victim, arena.StartingBounty);
        victim.attackers = new ushort[2];

        if (practice)
            return;
        AddRecord(victim, 0, 1, 0);
        if (credited)
            AddRecord(killer, 1, 0, killerScore);
        if (assist != null)
            AddRecord(assist, 0, 0, assistScore);
        Save();
        ClearDataCache(victim.session.account);
        if (credited)
            ClearDataCache(killer.session.account);
        if (assist != null)
            ClearDataCache(assist.session.account);
    }

    // One dated record of the player's arena and tank; a zeroed account scores nothing.
    private static void AddRecord(ArenaPlayer player, int kills, int deaths, int score)
    {
        Account account = player.session.account;
        account.stats.Add(new StatRecord
        {
            date = DateTime.UtcNow,
            arena = player.arena.id,
            tank = player.tankId,
            kills = kills,
            deaths = deaths,
            score = account.zero ? 0 : score,
        });
    }

    /// <summary>
    /// Read by DataCache.ClearDataCache (clearDataCache), sent to every logged-in client: bool team, its 32-bit id when
    /// the account has a team, then bool player and the account's name.
    /// </summary>
    private void ClearDataCache(Account account)
    {
        Team team = TeamOf(account);
        foreach (Session receiver in LoggedIn().ToList())
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.clearDataCache);
            message.AddBool(team != null);
            if (team != null)
                message.AddUInt(team.id);
            message.AddBool(true);
            message.AddString(account.name);
            server.Send(message, receiver.id);
        }
    }
}
