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
    /// the shooter id being the sender's own. The contact point is re-encoded in the reader's units ((c + 0.2) * 100,
    /// clamped to 10 bits) so the victim reads the point the shooter measured. A harmless shooter's hits are dropped,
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
        {
            // Sent as local * 20 + 100, read as (value - 20) / 100.
            double local = (part - 100) / 20.0;
            report.AddBits((ushort)Math.Clamp(Math.Round(local * 100 + 20), 0, 1023), 10);
        }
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
}
