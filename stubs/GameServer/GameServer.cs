// Game-server stand-in: the store's accounts, who is online, the answers to the client's login messages and the relays of its events.
using System;
using System.Collections.Generic;
using System.Linq;
using Riptide;

public partial class GameServer
{
    // No port or build version is set in src (both are inspector values), so the stand-in picks them.
    public const ushort defaultPort = 7777;
    public const ushort defaultVersion = 1;
    // The client keeps one tick per physics step at 120 steps per second (GameParams.cs).
    public const int tickRate = 120;
    // Ids 1..99 fit the client's pool of 100 players.
    public const ushort maxClientCount = 99;

    public ushort buildVersion;
    public uint tick;
    public Server server;
    // Names match without regard to case, as the client compares them.
    public Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
    public List<Team> teams = new List<Team>();
    // The store's file; without one the store lives in memory only.
    public string dataFile;
    public Dictionary<ushort, Session> sessions = new Dictionary<ushort, Session>();
    // The fields of the last message received per ClientToServerId, the sender's id first.
    public Dictionary<ushort, object[]> lastReceived = new Dictionary<ushort, object[]>();

    // Server packet id per relayed event type; it only grows, so every relay is newer than the last one a client saw.
    private uint[] relayPacketIds = new uint[64];

    private static GameServer current;

    public GameServer(ushort buildVersion)
    {
        this.buildVersion = buildVersion;
    }

    public void Start(ushort port)
    {
        current = this;
        server = new Server();
        server.ClientConnected += (sender, e) => sessions[e.Client.Id] = new Session(e.Client.Id);
        server.ClientDisconnected += (sender, e) => ClientGone(e.Client.Id);
        server.Start(port, maxClientCount);
        StartHttp();
    }

    public void Update()
    {
        lock (gate)
        {
            server.Update();
            tick++;
            foreach (Session session in LoggedIn())
                SendSync(session.id);
            CheckAfk();
            MinesTick();
            TickBots();
            CheckFlags();
            TickDronesAndStations();
        }
    }

    public void Stop()
    {
        server.Stop();
        StopHttp();
    }

    public void Load(string file)
    {
        dataFile = file;
        Store store = Store.Load(file);
        accounts.Clear();
        foreach (Account account in store.accounts)
            accounts[account.name] = account;
        teams = store.teams;
    }

    // Called on every change of an account.
    public void Save()
    {
        if (dataFile != null)
            new Store { accounts = accounts.Values.ToList(), teams = teams }.Save(dataFile);
    }

    public IEnumerable<Session> LoggedIn()
    {
        foreach (Session session in sessions.Values)
            if (session.loggedIn)
                yield return session;
    }

    public Session Online(string name)
    {
        foreach (Session session in sessions.Values)
            if (session.account != null && string.Equals(session.account.name, name, StringComparison.OrdinalIgnoreCase))
                return session;
        return null;
    }

    #region Handlers
    [MessageHandler((ushort)ClientToServerId.ClientConnect)]
    private static void ClientConnect(ushort fromClientId, Message message)
    {
        string name = message.GetString();
        ushort version = message.GetUShort();
        string password = message.GetString();
        current.Received(ClientToServerId.ClientConnect, fromClientId, name, version, password);
        // A logged-in client has left the intro screen; a late ClientConnect from it is dropped.
        if (!current.sessions[fromClientId].loggedIn)
            current.Connect(current.sessions[fromClientId], name, version, password);
    }

    [MessageHandler((ushort)ClientToServerId.ClientLogin)]
    private static void ClientLogin(ushort fromClientId, Message message)
    {
        string name = message.GetString();
        current.Received(ClientToServerId.ClientLogin, fromClientId, name);
        current.Login(current.sessions[fromClientId], name);
    }

    [MessageHandler((ushort)ClientToServerId.ClientLogout)]
    private static void ClientLogout(ushort fromClientId, Message message)
    {
        current.Received(ClientToServerId.ClientLogout, fromClientId);
        current.LogOut(current.sessions[fromClientId], current.tick);
    }

    /// <summary>
    /// Header as NetworkManager.NewClientEventMessage writes it: 12 client id, 28 tick, 6 event,
    /// 8 location, 20 sequence number per event type.
    /// </summary>
    [MessageHandler((ushort)ClientToServerId.ClientEventAction)]
    private static void ClientEventAction(ushort fromClientId, Message message)
    {
        message.GetBits(12, out ushort clientId);
        message.GetBits(28, out uint clientTick);
        message.GetBits(6, out ushort eventId);
        message.GetBits(8, out ushort location);
        message.GetBits(20, out uint sequence);
        current.Received(ClientToServerId.ClientEventAction, fromClientId, clientId, clientTick, eventId, location, sequence);

        Session session = current.sessions[fromClientId];
        if (!session.loggedIn || sequence <= session.lastEventIds[eventId])
            return;
        session.lastEventIds[eventId] = sequence;
        session.location = location;
        // Any event ends the afk state, as it does on the client.
        session.afk = false;
        bool muted = session.account.shutup;
        ArenaPlayer player = current.ArenaPlayerOf(fromClientId);
        if (player != null)
            player.lastHeard = current.tick;

        switch ((ClientEventId)eventId)
        {
            case ClientEventId.Logout:
                current.LogOut(session, clientTick);
                break;
            case ClientEventId.Exploded:
                // HealthController (or the flag-captured handler) writes the killer's id: a client id, 10000 for a
                // fall, 10001 for a lost flag, or a mine owner's id in the 20000..40000 bands.
                ushort killerId = message.GetUShort();
                if (player != null)
                    current.Exploded(player, clientTick, killerId);
                break;
            case ClientEventId.LobbyChatbox:
                // Read by PlayerPool.ClientEventAction case 6 at the sender's location.
                string text = message.GetString();
                if (!muted)
                    current.Relay(session, ClientEventId.LobbyChatbox, clientTick, current.LoggedIn().Where(other => other != session && other.location == location),
                        relay => relay.AddString(text));
                break;
            case ClientEventId.LeaveArena:
                // AltQ writes two bools (false, false), the quit of NetworkManager one (true, forced); the relay is
                // the server's own (see LeaveArena).
                message.GetBool();
                current.LeaveArena(session, clientTick, false);
                break;
            case ClientEventId.Chatbox:
                // Read by PlayerPool.ClientEventAction case 5 in the arena: team lines to the sender's colour only.
                bool isTeam = message.GetBool();
                string line = message.GetString();
                if (!muted && player != null)
                    current.Relay(session, ClientEventId.Chatbox, clientTick,
                        player.arena.players.Where(other => other != player && (!isTeam || other.colorId == player.colorId)).Select(other => other.session),
                        relay =>
                        {
                            relay.AddBool(isTeam);
                            relay.AddString(line);
                        });
                break;
            case ClientEventId.UpdateLocation:
                // A location outside the player's arena takes it out; the readers leave it there themselves.
                if (player != null && location != player.arena.id)
                    player.arena.players.Remove(player);
                current.Relay(session, ClientEventId.UpdateLocation, clientTick, current.LoggedIn().Where(other => other != session), relay => { });
                break;
            case ClientEventId.ArenasChatbox:
                // Read by PlayerPool.ClientEventAction case 8 at the sender's location (an arena's lobby).
                string arenasLine = message.GetString();
                if (!muted)
                    current.Relay(session, ClientEventId.ArenasChatbox, clientTick, current.LoggedIn().Where(other => other != session && other.location == location),
                        relay => relay.AddString(arenasLine));
                break;
            case ClientEventId.TankCollision:
                // PlayerPool.ClientEventAction case 10 reads nothing; the body goes on as TankCollider wrote it
                // (12-bit target id, 12-bit momentum, velocity x, y, z in hundredths).
                message.GetBits(12, out ushort targetId);
                message.GetBits(12, out ushort momentum);
                short[] velocity = { message.GetShort(), message.GetShort(), message.GetShort() };
                if (player != null)
                    current.Relay(session, ClientEventId.TankCollision, clientTick, player.arena.players.Where(other => other != player).Select(other => other.session),
                        relay =>
                        {
                            relay.AddBits(targetId, 12);
                            relay.AddBits(momentum, 12);
                            foreach (short part in velocity)
                                relay.AddShort(part);
                        });
                break;
            case ClientEventId.ReconCaptureRequest:
            case ClientEventId.ReconGunSpawn:
                if (player != null)
                    current.StationRequest(player, (ClientEventId)eventId, clientTick, message);
                break;
            case ClientEventId.PrivateMessage:
                ushort toClientId = message.GetUShort();
                string whisper = message.GetString();
                if (!muted && current.sessions.TryGetValue(toClientId, out Session recipient) && recipient.loggedIn && recipient != session)
                    current.Relay(session, ClientEventId.PrivateMessage, clientTick, new[] { recipient }, relay =>
                    {
                        relay.AddUShort(toClientId);
                        relay.AddString(whisper);
                    });
                break;
        }
    }
    #endregion

    private void Received(ClientToServerId id, ushort fromClientId, params object[] fields)
    {
        object[] record = new object[fields.Length + 1];
        record[0] = fromClientId;
        fields.CopyTo(record, 1);
        lastReceived[(ushort)id] = record;
    }

    /// <summary>
    /// Codes as the client reads them: 1 accepted, 2 other build version, 3 invalid name or
    /// password, 4 name already online (the session holding it is logged out).
    /// </summary>
    private void Connect(Session session, string name, ushort version, string password)
    {
        accounts.TryGetValue(name, out Account account);
        Session holder = Online(name);
        ushort code = 1;
        if (version != buildVersion)
            code = 2;
        else if (string.IsNullOrWhiteSpace(name) || name.Length < 3 || name.Length > 16 || password.Length > 16)
            code = 3;
        else if (account != null && account.password != password)
            code = 3;
        else if (holder != null && holder != session)
            code = 4;

        Console.WriteLine($"ClientConnect from {session.id} as '{name}' (build {version}): code {code}");
        if (code == 4)
        {
            SendLogout(holder.id);
            LogOut(holder, tick);
        }
        if (code != 1)
        {
            SendConnected(session.id, code, null);
            return;
        }

        if (account == null)
        {
            // A new account with an empty password is given one, told in the lobby chat after login.
            session.newPassword = password.Length == 0;
            if (session.newPassword)
                password = NewPassword();
            account = new Account(name, password, (uint)accounts.Values.Select(a => (int)a.serverPId).DefaultIfEmpty().Max() + 1);
            accounts[name] = account;
            Save();
        }
        session.account = account;
        SendConnected(session.id, code, account.name);
    }

    private void Login(Session session, string name)
    {
        if (session.loggedIn || session.account == null || !string.Equals(session.account.name, name, StringComparison.OrdinalIgnoreCase))
        {
            Console.WriteLine($"ClientLogin from {session.id} as '{name}' ignored: not accepted or already logged in");
            return;
        }

        List<Session> others = new List<Session>(LoggedIn());
        session.loggedIn = true;
        session.location = 1;
        Console.WriteLine($"{session.account.name} logged in as client {session.id}");

        SendLoggedIn(session, others);
        foreach (Session other in others)
            SendPlayerConnected(other.id, session);
        foreach (Session receiver in LoggedIn())
            SendClientRank(receiver.id, session);
        SendIgnoredPlayerIds(session);
        if (session.newPassword)
            SendNewAccountNotice(session);
        session.newPassword = false;
    }

    private static string NewPassword()
    {
        const string characters = "abcdefghijkmnpqrstuvwxyz23456789";
        char[] password = new char[8];
        for (int i = 0; i < password.Length; i++)
            password[i] = characters[Random.Shared.Next(characters.Length)];
        return new string(password);
    }

    /// <summary>
    /// An event of one client to others, with a server packet id that only grows per event type; the body follows
    /// the header as the client's handler reads it.
    /// </summary>
    private void Relay(Session session, ClientEventId eventId, uint eventTick, IEnumerable<Session> receivers, Action<Message> body)
    {
        uint packetId = ++relayPacketIds[(int)eventId];
        foreach (Session receiver in receivers.ToList())
        {
            Message message = NewEventMessage(session.id, eventTick, eventId, session.location, packetId);
            body(message);
            server.Send(message, receiver.id);
        }
    }

    private void LogOut(Session session, uint eventTick)
    {
        bool wasLoggedIn = session.loggedIn;
        session.loggedIn = false;
        // The logout relay tells the others; the arena only loses the player.
        ArenaPlayer player = ArenaPlayerOf(session.id);
        player?.arena.players.Remove(player);
        if (wasLoggedIn)
        {
            Console.WriteLine($"{session.account.name} (client {session.id}) logged out");
            Relay(session, ClientEventId.Logout, eventTick, LoggedIn(), message => { });
        }
        session.account = null;
    }

    private void ClientGone(ushort clientId)
    {
        LogOut(sessions[clientId], tick);
        sessions.Remove(clientId);
    }

    #region Replies
    // Read by SendClientUpdates.ClientConnect (connected).
    private void SendConnected(ushort toClientId, ushort code, string name)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.connected);
        message.AddBits(code, 3);
        if (code == 1)
            message.AddString(name);
        server.Send(message, toClientId);
    }

    /// <summary>
    /// Read by SendClientUpdates.ClientLogin (loggedIn): the running event, then each other player with ranks,
    /// emblems and team. A player in an arena goes with its arena slot, the arena as location, its colour and tank.
    /// </summary>
    private void SendLoggedIn(Session session, List<Session> others)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.loggedIn);
        message.AddString(session.account.name);
        message.AddBool(false); // no padding follows
        AddEvent(message, false);
        message.AddBits((ushort)others.Count, 12);
        foreach (Session other in others)
        {
            Account account = other.account;
            message.AddBits(other.id, 12);
            message.AddBits(account.serverPId, 14);
            message.AddString(account.name);
            ArenaPlayer player = ArenaPlayerOf(other.id);
            message.AddBool(player != null); // in game
            if (player != null)
                message.AddBits(player.arenaPlayerId, 7);
            message.AddBool(other.afk);
            message.AddBits(player?.arena.id ?? other.location, 8);
            message.AddBits(player?.colorId ?? 0, 4);
            message.AddBits(player?.tankId ?? 0, 3);
            AddRanks(message, account);
            Team team = TeamOf(account);
            message.AddBool(team != null);
            if (team != null)
            {
                message.AddString(team.name);
                message.AddUShort(team.id);
                message.AddBits(0u, 2); // ranking
                message.AddBool(!string.IsNullOrEmpty(team.tag));
                if (!string.IsNullOrEmpty(team.tag))
                {
                    message.AddString(team.tag);
                    message.AddBool(false); // tag mandatory
                    message.AddBool(false); // tag on
                }
            }
        }
        server.Send(message, session.id);
    }

    // Lobby rank, then the seven 5-bit ranks and emblems, as loggedIn and clientRank carry them.
    private static void AddRanks(Message message, Account account)
    {
        message.AddShort(account.lobbyRank);
        foreach (int rank in account.ranks.Concat(account.emblems))
            message.AddBits((uint)rank, 5);
    }

    private Team TeamOf(Account account) => teams.FirstOrDefault(team => team.id == account.team && account.team != 0);

    // Read by PlayerPool.PlayerConnected (playerConnected).
    private void SendPlayerConnected(ushort toClientId, Session session)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.playerConnected);
        message.AddString(session.account.name);
        message.AddBits(session.id, 12);
        server.Send(message, toClientId);
    }

    // Read by PlayerPool.GetClientRank (clientRank). Team invites and subscriptions have no source.
    private void SendClientRank(ushort toClientId, Session session)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.clientRank);
        message.AddBits(session.id, 12);
        message.AddUInt(session.account.serverPId);
        AddRanks(message, session.account);
        Team team = TeamOf(session.account);
        message.AddUShort(0); // team invite
        message.AddUShort(team?.id ?? 0);
        message.AddString(team?.name ?? "");
        message.AddBits(0u, 2); // team ranking
        message.AddBool(!string.IsNullOrEmpty(team?.tag));
        message.AddString(team?.tag ?? "");
        message.AddBool(false); // tag mandatory
        message.AddBool(false); // tag on
        message.AddBool(false); // subbed
        server.Send(message, toClientId);
    }

    // Read by NetworkManager.IgnoredPlayerIds (ignoredPlayerIds).
    private void SendIgnoredPlayerIds(Session session)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.ignoredPlayerIds);
        message.AddBits((ushort)session.account.ignoredPlayerIds.Count, 8);
        foreach (uint serverPId in session.account.ignoredPlayerIds)
            message.AddUInt(serverPId);
        server.Send(message, session.id);
    }

    // Read by NetworkManager.Sync (sync). The stand-in's loopback link loses nothing, so loss is 0.
    private void SendSync(ushort toClientId)
    {
        Message message = Message.Create(MessageSendMode.Unreliable, ServerToClientId.sync);
        message.AddBits(tick, 28);
        message.AddBits(0u, 10);
        server.Send(message, toClientId);
    }

    // Read by NetworkManager.ClientLogout (logout).
    private void SendLogout(ushort toClientId)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.logout);
        server.Send(message, toClientId);
    }

    // The header of PlayerPool.ClientEventAction (clientEventAction), as the client's own event header.
    private static Message NewEventMessage(ushort clientId, uint eventTick, ClientEventId eventId, ushort location, uint packetId)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.clientEventAction);
        message.AddBits(clientId, 12);
        message.AddBits(eventTick, 28);
        message.AddBits((ushort)eventId, 6);
        message.AddBits(location, 8);
        message.AddBits(packetId, 20);
        return message;
    }

    // Read by PlayerPool.ClientEventAction case 6: the server's notice (client id 4095, location 63) with the name and
    // the password given.
    private void SendNewAccountNotice(Session session)
    {
        Message message = NewEventMessage((1 << 12) - 1, tick, ClientEventId.LobbyChatbox, (1 << 6) - 1, ++relayPacketIds[(int)ClientEventId.LobbyChatbox]);
        message.AddString(session.account.name);
        message.AddString(session.account.password);
        server.Send(message, session.id);
    }
    #endregion
}
