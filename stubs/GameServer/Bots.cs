// Game-server stand-in: the practice arenas' bots: engagements, HP from a damage table, kills with their bounty, respawns, and the botUpdate broadcast.
using System;
using System.Collections.Generic;
using System.Linq;
using Riptide;

public partial class GameServer
{
    // BotControllers' children: four per tank type (Jackal, Lite, Phantom, Mammoth as botId / 4), the first two of each
    // four movers; HP and bounty per type as EnemyController gives them, a mover's bounty doubled.
    public const int botCount = 16;
    public static readonly int[] botHealth = { 320, 280, 200, 400 };
    public static readonly int[] botBounty = { 400, 300, 200, 500 };
    // What a hit of each weapon id takes from a bot: the host's ShotBehavior damages (drone gun, recon gun, packs I, I x2,
    // II, II x2, IV, IV x2, lancer, ion, impulse, phoenix, deact, flash, battery, scorpion, AP, HEAT).
    public static readonly int[] botDamage = { 10, 15, 8, 10, 12, 15, 20, 25, 60, 40, 20, 50, 10, 5, 10, 20, 45, 60 };
    // A bot stays engaged 10 s after the last hit (EnemyController's timer), comes back 10 s after a kill (the client
    // shows it by botSpawn, at the latest 32 s after), and engaged bots are told twice a second.
    public const int botEngageTicks = 10 * tickRate;
    public const int botRespawnTicks = 10 * tickRate;
    public const int botUpdateTicks = tickRate / 2;

    public class Bot
    {
        public int hp;
        public bool dead;
        // The client id of the player it fights (0: none), with the weapon it was last hit by and the tick its
        // engagement ends; a dead bot's tick of return.
        public ushort engagedTo;
        public ushort weaponId;
        public uint until;
        public uint respawnAt;
    }

    // Per practice arena id, made at its first hit.
    public Dictionary<ushort, Bot[]> bots = new Dictionary<ushort, Bot[]>();

    public Bot[] BotsOf(Arena arena)
    {
        if (!bots.TryGetValue(arena.id, out Bot[] list))
        {
            list = new Bot[botCount];
            for (int i = 0; i < botCount; i++)
                list[i] = new Bot { hp = botHealth[i / 4] };
            bots[arena.id] = list;
        }
        return list;
    }

    public static int BotBounty(int botId) => botBounty[botId / 4] * (botId % 4 < 2 ? 2 : 1);

    #region Handlers
    // ShotBehavior's first hit of a bot that is not engaged: 5-bit bot index, 5-bit weapon id.
    [MessageHandler((ushort)ClientToServerId.BotRequest)]
    private static void BotRequest(ushort fromClientId, Message message)
    {
        message.GetBits(5, out ushort botId);
        message.GetBits(5, out ushort weaponId);
        current.Received(ClientToServerId.BotRequest, fromClientId, botId, weaponId);
        current.BotHit(fromClientId, botId, weaponId, true);
    }

    // ShotBehavior's hit of a bot engaged with the shooter: 5-bit bot index, 5-bit weapon id.
    [MessageHandler((ushort)ClientToServerId.BotHealthUpdate)]
    private static void BotHealthUpdate(ushort fromClientId, Message message)
    {
        message.GetBits(5, out ushort botId);
        message.GetBits(5, out ushort weaponId);
        current.Received(ClientToServerId.BotHealthUpdate, fromClientId, botId, weaponId);
        current.BotHit(fromClientId, botId, weaponId, false);
    }
    #endregion

    /// <summary>
    /// A hit of a bot in the shooter's practice arena. A bot fights one player at a time: a hit of a bot engaged with
    /// another is dropped, as is one of a dead bot. Otherwise the bot is engaged with the shooter (a request is
    /// answered with botEngage to the arena), takes the weapon's damage and, at 0 HP, is killed.
    /// </summary>
    private void BotHit(ushort shooterId, ushort botId, ushort weaponId, bool request)
    {
        ArenaPlayer shooter = ArenaPlayerOf(shooterId);
        if (shooter == null || !shooter.arena.IsPracticeWars || botId >= botCount)
            return;
        shooter.lastHeard = tick;
        Bot bot = BotsOf(shooter.arena)[botId];
        if (bot.dead || (bot.engagedTo != 0 && bot.engagedTo != shooterId))
            return;
        bool engages = request || bot.engagedTo == 0;
        bot.engagedTo = shooterId;
        bot.weaponId = weaponId;
        bot.until = tick + botEngageTicks;
        bot.hp -= weaponId < botDamage.Length ? botDamage[weaponId] : 0;
        if (engages)
            foreach (ArenaPlayer player in shooter.arena.players)
            {
                Message engage = Message.Create(MessageSendMode.Reliable, ServerToClientId.botEngage);
                engage.AddBits(shooterId, 12);
                engage.AddBits(botId, 5);
                engage.AddBits(weaponId, 5);
                server.Send(engage, player.session.id);
            }
        if (bot.hp > 0)
        {
            SendBotUpdate(shooter.arena);
            return;
        }

        // Read by BotControllers.BotKill: the killer, who adds the bot's bounty to its score and half of it to its
        // bounty; the server's ledger follows.
        int bounty = BotBounty(botId);
        Console.WriteLine($"{shooter.session.account.name} killed bot {botId} (bounty {bounty})");
        bot.dead = true;
        bot.engagedTo = 0;
        bot.respawnAt = tick + botRespawnTicks;
        foreach (ArenaPlayer player in shooter.arena.players)
        {
            Message kill = Message.Create(MessageSendMode.Reliable, ServerToClientId.botKill);
            kill.AddBits(shooterId, 12);
            kill.AddBits(botId, 5);
            server.Send(kill, player.session.id);
        }
        SetBounty(shooter, shooter.bounty + (uint)bounty / 2);
    }

    // A destroyed player's bots let go of it (its client disengages the one it fought when it respawns).
    private void BotsLetGo(ArenaPlayer player)
    {
        if (bots.TryGetValue(player.arena.id, out Bot[] list))
            foreach (Bot bot in list.Where(bot => bot.engagedTo == player.session.id))
                BotDisengage(bot, player.arena);
    }

    // Back to full HP, as EnemyController.DisEngage does.
    private void BotDisengage(Bot bot, Arena arena)
    {
        bot.engagedTo = 0;
        bot.hp = botHealth[Array.IndexOf(BotsOf(arena), bot) / 4];
    }

    /// <summary>
    /// Every tick: engagements end 10 s after the last hit or when the player has left the arena; a dead bot returns
    /// after its wait (botSpawn: 8-bit location, 5-bit bot id, as BotControllers.BotSpawn reads it); twice a second the
    /// arena is told of its engaged bots.
    /// </summary>
    private void TickBots()
    {
        foreach (KeyValuePair<ushort, Bot[]> pair in bots)
        {
            Arena arena = arenas[pair.Key];
            bool engaged = false;
            for (int botId = 0; botId < botCount; botId++)
            {
                Bot bot = pair.Value[botId];
                if (bot.engagedTo != 0 && (tick >= bot.until || !arena.players.Any(player => player.session.id == bot.engagedTo)))
                    BotDisengage(bot, arena);
                engaged |= bot.engagedTo != 0;
                if (!bot.dead || tick < bot.respawnAt)
                    continue;
                bot.dead = false;
                bot.hp = botHealth[botId / 4];
                foreach (ArenaPlayer player in arena.players)
                {
                    Message spawn = Message.Create(MessageSendMode.Reliable, ServerToClientId.botSpawn);
                    spawn.AddBits(arena.id, 8);
                    spawn.AddBits((ushort)botId, 5);
                    server.Send(spawn, player.session.id);
                }
            }
            if (engaged && tick % botUpdateTicks == 0)
                SendBotUpdate(arena);
        }
    }

    /// <summary>
    /// Read by BotControllers.BotsUpdate (botUpdate): 8-bit location, then 16 slots, each a bool (engaged) and 31 bits,
    /// zero for a slot not engaged: 12 the client id it fights, 5 the weapon, 4 the seconds gone of its 10 (the reader
    /// takes 10 minus it as the time left), 10 its HP.
    /// </summary>
    private void SendBotUpdate(Arena arena)
    {
        Bot[] list = BotsOf(arena);
        Message message = Message.Create(MessageSendMode.Unreliable, ServerToClientId.botUpdate);
        message.AddBits(arena.id, 8);
        foreach (Bot bot in list)
        {
            message.AddBool(bot.engagedTo != 0);
            if (bot.engagedTo == 0)
            {
                message.AddBits(0u, 31);
                continue;
            }
            message.AddBits(bot.engagedTo, 12);
            message.AddBits(bot.weaponId, 5);
            message.AddBits((uint)Math.Clamp(10 - (int)((bot.until - tick + tickRate - 1) / tickRate), 0, 10), 4);
            message.AddBits((uint)Math.Max(bot.hp, 0), 10);
        }
        foreach (ArenaPlayer player in arena.players)
            server.Send(message, player.session.id);
    }
}
