/*
 * Keeps a fixed pool of player objects, one per possible client id, created once at start and
 * switched on or off as the server reports players connecting, entering arenas, moving, dying and
 * leaving. Static Riptide message handlers decode bit-packed server messages, find the pool entry
 * by its 12-bit client id, and write position, rotation, health, module, ranking and team state
 * onto it. Score and bounty awards go to the separately held local player. Active pool entries
 * double as the connected-player list, so the list queries walk the active children of this
 * object. Start must run before any handler indexes the pool, and every handler must read fields
 * in exactly the order and bit widths the server writes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Riptide;

/// <summary>
/// Runs as a single scene component; the static handlers reach the instance and its pool through
/// Singleton.
/// </summary>
public class PlayerPool : MonoBehaviour
{
    /// <summary>
    /// State of the local player, held apart from the pool; handlers switch to it when a decoded
    /// client id equals the Riptide client id, and every score and bounty award in this class lands
    /// here.
    /// </summary>
    public PlayerManager localPlayerManager;

    /// <summary>
    /// Template cloned maxOnlinePlayers times in Start and then deactivated, which keeps it out of
    /// ConnectedPlayers.
    /// </summary>
    public PlayerManager playerManager;
    /// <summary>
    /// Indexed directly by client id, so an id used with it must be below maxOnlinePlayers or the
    /// List indexer throws; entries are only added in Start and afterwards just activated and
    /// deactivated.
    /// </summary>
    public List<PlayerManager> players;
    /// <summary>
    /// Copied from NetworkManager in Start; ClientEventAction compares ids against it to fall back
    /// to entry 0 for out-of-range ids.
    /// </summary>
    private int maxOnlinePlayers;

    public uint[] tankCollisionTimers;

    /// <summary>
    /// Filled only by UpdatePlayersOnlineLocations, which zeroes them and counts each connected
    /// player into one of them.
    /// </summary>
    [Header("Player Locations Counters")]
    public int playersInTotalWars;
    public int playersInImpulseWars;
    public int playersInPhoenixWars;
    public int playersInLaserWars;
    public int playersInPracticeWars;
    public int playersInMissileMayhem;
    public int playersInLobbies;

    #region Singleton
    /// <summary>
    /// The first assignment wins; a later, different instance has its component destroyed (the
    /// GameObject stays), and assigning the same instance again changes nothing.
    /// </summary>
    public static PlayerPool Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log("PlayerPool instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    private static PlayerPool _singleton;
    #endregion Singleton

    /// <summary>
    /// Registers in Awake so the instance exists before any Start method, this class's own
    /// included, can look it up.
    /// </summary>
    private void Awake()
    {
        Singleton = this;
    }

    /// <summary>
    /// Depends on NetworkManager.Singleton already holding maxOnlinePlayers; with a value of 0 the
    /// pool is empty and every players[clientId] lookup throws.
    /// </summary>
    private void Start()
    {
        maxOnlinePlayers = NetworkManager.Singleton.maxOnlinePlayers;

        players = new List<PlayerManager>(maxOnlinePlayers);

        // Add the pool of prefabs to the players list
        for (int i = 0; i < maxOnlinePlayers; i++)
        {
            // Clones are parented under this object, which is how ConnectedPlayers finds them;
            // each is deactivated so it stays out of that list until AddPlayerToPool switches it
            // on.
            PlayerManager newPlayerManager = Instantiate(playerManager, transform);
            players.Add(newPlayerManager);
            newPlayerManager.gameObject.SetActive(false);
        }

        // Turn off the default player pool after instantiating the pool of players
        playerManager.gameObject.SetActive(false);

        // Create 4095 timers for any combination of tanks in arenas
        tankCollisionTimers = new uint[4095];
    }

    private void FixedUpdate()
    {
        // (1 << 14) is 16384, so the award fires on server ticks 0, 16384, 32768 and so on, and
        // only while the local player is in a game.
        if (NetworkManager.Singleton.ServerTick % (1 << 14) == 0 && localPlayerManager.info.isInGame)
        {
            // Example: arenaBaseZoneInt 3 gives 150 base score, which AddScoreToClient scales by
            // the arena booster; passive is true, so no chat line appears, and practice arenas pay
            // nothing.
            uint arenaBaseZoneScore = (uint)(Distances.Singleton.arenaBaseZoneInt * 50);
            AddScoreToClient(arenaBaseZoneScore, "", true);
        }
    }

    /// <summary>
    /// Activating the entry is what makes it count as connected for every ConnectedPlayers-based
    /// query. The playersOnline increment is undone by DisconnectPlayer, so the two calls should
    /// stay paired; a repeated call for an already active id still adds one.
    /// </summary>
    public void AddPlayerToPool(ushort clientId, ushort serverPId, string nameInput, ushort location,
        bool isInGame = false, bool isAFK = false, ushort colorId = 0, ushort tankId = 0, ushort arenaPlayerId = 0)
    {
        players[clientId].gameObject.SetActive(true);

        players[clientId].InitNewPlayer(nameInput, clientId, serverPId, location, isInGame, isAFK, colorId, tankId, false, arenaPlayerId);

        // Increment player count in the network manager
        NetworkManager.Singleton.playersOnline += 1;
    }

    /// <summary>
    /// Writes ranking and emblem ids onto one pool entry only; GetClientRank does the same from a
    /// message and chooses localPlayerManager when the id matches this client.
    /// </summary>
    public void AssignPlayerRankings(ushort clientId, short rankingIdLobby, byte rankingIdRegular, byte rankingIdForce, byte rankingIdPhoenix,
        byte emblemIdLobby, byte emblemIdRegular, byte emblemIdForce, byte emblemIdPhoenix)
    {
        players[clientId].rankings.idLobby = rankingIdLobby;
        players[clientId].rankings.idRegular = rankingIdRegular;
        players[clientId].rankings.idForce = rankingIdForce;
        players[clientId].rankings.idPhoenix = rankingIdPhoenix;

        players[clientId].rankings.emblemId_lobby = emblemIdLobby;
        players[clientId].rankings.emblemId_regular = emblemIdRegular;
        players[clientId].rankings.emblemId_force = emblemIdForce;
        players[clientId].rankings.emblemId_phoenix = emblemIdPhoenix;
    }

    /// <summary>
    /// Brings an already connected pool entry into an arena with its complete state in one call.
    /// Arrays are read by fixed index: shields[0] is front and [1] rear, health[0] smoking and [1]
    /// on fire, so both need at least two elements.
    /// </summary>
    public void AddExistingPlayerToArena(ushort arenaId, ushort clientId, ushort arenaPlayerId, ushort colorId, ushort tankId,
        Vector3 position, Quaternion rotation, Quaternion turretRotation, byte[] shields, bool[] health,
        uint bounty, ushort lastWeaponFiredTick, bool[] inventory, byte magnified)
    {
        players[clientId].info.isInGame = true;
        players[clientId].info.location = arenaId;

        players[clientId].color.arenaPlayerId = arenaPlayerId;
        players[clientId].color.colorId = colorId;
        players[clientId].color.color = ColorConversion.getRGBColor(colorId);
        players[clientId].color.tankId = tankId;

        // Tank models are children of the player object indexed by tankId; tankId 3 keeps its
        // turret one level deeper, hence the extra GetChild for that case.
        Transform tank = players[clientId].transform.GetChild(tankId);
        tank.position = position;
        players[clientId].cache.position = position;
        // Seeds the height slot that StateChange decodes with (short)/100. Example: y = -1.25
        // gives -125, stored as 65411; (short)65411 is -125 again, so -1.25 comes back. Recon
        // updates may send only this slot, so it has to be current.
        players[clientId].uIntDataBuffer[1] = (ushort)(short)(position.y * 100);
        tank.rotation = rotation;
        players[clientId].cache.rotation = rotation;
        (tankId == 3 ? tank.GetChild(0).GetChild(0) : tank.GetChild(0)).localRotation = turretRotation;
        players[clientId].cache.aimingVector = turretRotation;

        players[clientId].health.shieldsFront = shields[0];
        players[clientId].health.shieldsRear = shields[1];

        players[clientId].health.isSmoking = health[0];
        players[clientId].health.isOnFire = health[1];

        players[clientId].stats.bounty = bounty;

        // Slot 17 holds the last fire tick that StateChange compares against; seeding it here
        // keeps the next state update from spawning a shot fired before this client learned of the
        // player.
        players[clientId].uIntDataBuffer[17] = lastWeaponFiredTick;

        // Replaces the whole module set, so magnified must be assigned after construction or it is
        // lost.
        players[clientId].modules = new PlayerManager.PlayerModules(inventory);
        players[clientId].modules.magnified = magnified;

        // Runs last so the tank object switch sees the tankId and colour written above.
        SetTankObject(clientId);
    }

    #region Local Client Arena Logic
    /// <summary>
    /// Order matters: the local tank is hidden and the counters zeroed, Reset deactivates every
    /// other pool entry, the optional logout event is sent, and only then is Disconnect called, so
    /// the logout is handed over before the connection closes.
    /// </summary>
    public void DisconnectClient(bool sendMsg = true)
    {
        // For the local instance of the player, we want to disable the tank first, then reset the player pool.
        localPlayerManager.transform.GetChild(0).gameObject.SetActive(false);

        // Set the number of players online to 0.
        NetworkManager.Singleton.playersOnline = 0;
        NetworkManager.Singleton.playerLoggedIn = false;

        Reset();

        ////Client-side disconnect
        if (sendMsg)
        {
            Riptide.Message message = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.Logout, true);
            NetworkManager.Singleton.SendIfConnected(message);
        }

        NetworkManager.Singleton.Disconnect();
    }

    /// <summary>
    /// Nothing is awarded in practice arenas. Score is base times the arena's scoreBooster and
    /// bounty is half that times bountyMod, each truncated when cast to uint. Example: base 100,
    /// booster 1.5, bountyMod 1 adds 150 score and 75 bounty, and unless passive the chat shows msg
    /// followed by " Score received: 150". arenaData must be indexable by the local location id.
    /// </summary>
    public void AddScoreToClient(float baseScore, string msg, bool passive = false, float bountyMod = 1f) //bounty mod will be used for flags, etc
    {
        if (!ArenaPool.Singleton.isPracticeWarsArena)
        {
            int location = localPlayerManager.info.location;
            float scoreBoost = ArenaPool.Singleton.arenaData[location].scoreBooster;
            float finalScore = baseScore * scoreBoost;
            float finalBounty = (0.5f * finalScore) * bountyMod;            

            localPlayerManager.stats.score += (uint)finalScore;
            localPlayerManager.stats.bounty += (uint)finalBounty;

            StatsUI.Singleton.UpdateStatsText();

            if (!passive)
            {
                string scoreMsg = msg + " Score received: " + ((int)finalScore);
                ChatManager.Singleton.SendMessageToChat(scoreMsg, Message.MessageType.info);
            }
        }
    }
    #endregion

    #region Server Messaging
    /// <summary>
    /// Compares lower-cased strings against both the login name and the display name of each active
    /// entry in hierarchy order; the first hit wins, and -1 means no active player matched.
    /// </summary>
    public int GetClientIdFromName(string userName)
    {
        foreach (PlayerManager player in ConnectedPlayers())
        {
            if (player.info.name.ToLower() == userName.ToLower()) { return player.info.clientId; }

            if (player.info.displayName.ToLower() == userName.ToLower()) { return player.info.clientId; }
        }
        return -1;
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so the result is the active
    /// PlayerManagers under this object in hierarchy order; this is why activation alone marks a
    /// pool entry as connected.
    /// </summary>
    public PlayerManager[] ConnectedPlayers()
    {
        return GetComponentsInChildren<PlayerManager>();
    }

    /// <summary>
    /// Builds a new list on each call; it is empty when no active player has that location id.
    /// </summary>
    public List<PlayerManager> PlayersInLocationId(ushort locationId)
    {
        List<PlayerManager> playersInLocationId = new List<PlayerManager>();

        foreach (PlayerManager player in ConnectedPlayers())
        {
            if (player.info.location == locationId)
            {
                playersInLocationId.Add(player);
            }
        }

        return playersInLocationId;
    }

    /// <summary>
    /// Narrows to players at the location first, then returns the first whose arena player id
    /// matches; 0 is returned when nothing matches.
    /// </summary>
    public ushort GetClientIdFromArenaPlayerId(ushort locationId, ushort arenaPlayerId)
    {
        List<PlayerManager> playersInLocationId = PlayersInLocationId(locationId);
        foreach (PlayerManager player in playersInLocationId)
        {
            if (player.color.arenaPlayerId == arenaPlayerId)
            {
                return player.info.clientId;
            }
        }
        return 0;
    }

    /// <summary>
    /// Collects players whose location equals either of the two ids in a single pass over the
    /// active entries.
    /// </summary>
    public List<PlayerManager> PlayersInLocationIdArenaId(ushort locationId, ushort arenaId)
    {
        List<PlayerManager> playersInLocationId = new List<PlayerManager>();

        foreach (PlayerManager player in ConnectedPlayers())
        {
            if (player.info.location == locationId || player.info.location == arenaId)
            {
                playersInLocationId.Add(player);
            }
        }

        return playersInLocationId;
    }

    /// <summary>
    /// Counterpart of AddPlayerToPool: deactivation removes the entry from ConnectedPlayers and
    /// playersOnline drops by one; the entry's other fields are left as they are.
    /// </summary>
    public void DisconnectPlayer(ushort clientId)
    {
        players[clientId].gameObject.SetActive(false);
        NetworkManager.Singleton.playersOnline -= 1;
    }

    public void EnterArena(ushort clientId, ushort arenaId, ushort colorIdInput, ushort arenaPlayerId, ushort arenaColorPlayerId)
    {
        // True when the local player stands in the arena being entered; the pool entry receives it
        // as its last argument.
        bool playingBool = localPlayerManager.info.location == arenaId;
        players[clientId].EnterArena(arenaId, colorIdInput, arenaColorPlayerId, arenaPlayerId, playingBool);
    }

    public uint GetBounty(ushort clientId)
    {
        return players[clientId].stats.bounty;
    }

    /// <summary>
    /// Maps fixed sender ids to labels and mine ids to owner labels before falling back to a
    /// player's display name. Each mine type owns a band below the next: the exact base means the
    /// victim's own mine, and base plus n means player n's mine. Example: 30007 gives owner 7 and
    /// "a &lt;name&gt; impulse mine", taking the local display name if 7 is this client.
    /// </summary>
    public string getName(ushort clientId)
    {
        if (clientId == 10000)
            return "Server";
        if (clientId == 50001)
            return "a Red Drone";
        if (clientId == 50002)
            return "a Green Drone";
        if (clientId == 50003)
            return "a Blue Drone";
        if (clientId == 50004)
            return "a Grey Drone";
        if (clientId == 50005)
            return "a Gold Drone";
        if (clientId == 60001)
            return "a Red Station Gun";
        if (clientId == 60002)
            return "a Green Station Gun";
        if (clientId == 60003)
            return "a Blue Station Gun";
        if (clientId == 60004)
            return "a Grey Station Gun";
        if (clientId == 60005)
            return "a Gold Station Gun";
        if (clientId == 65535)
            return "RezNet";
        if (clientId == 20000)
            return "their own prox mine";
        if (clientId > 20000 && clientId < 25000)
        {
            int mineOwner = clientId - 20000;
            if (mineOwner == NetworkManager.Singleton.client.Id)
            {
                string username = localPlayerManager.info.displayName;
                return "a " + username + " prox mine";
            }
            else
                return "a " + players[mineOwner].info.displayName + " prox mine";
        }
        if (clientId == 25000)
            return "their own deact mine";
        if (clientId > 25000 && clientId < 30000)
        {
            int mineOwner = clientId - 25000;
            if (mineOwner == NetworkManager.Singleton.client.Id)
            {
                string username = localPlayerManager.info.displayName;
                return "a " + username + " deact mine";
            }
            else
                return "a " + players[mineOwner].info.displayName + " deact mine";
        }
        if (clientId == 30000)
            return "their own impulse mine";
        if (clientId > 30000 && clientId < 35000)
        {
            int mineOwner = clientId - 30000;
            if (mineOwner == NetworkManager.Singleton.client.Id)
            {
                string username = localPlayerManager.info.displayName;
                return "a " + username + " impulse mine";
            }
            else
                return "a " + players[mineOwner].info.displayName + " impulse mine";
        }
        if (clientId == 35000)
            return "their own detno mine";
        if (clientId > 35000 && clientId < 40000)
        {
            int mineOwner = clientId - 35000;
            if (mineOwner == NetworkManager.Singleton.client.Id)
            {
                string username = localPlayerManager.info.displayName;
                return "a " + username + " detno mine";
            }
            else
                return "a " + players[mineOwner].info.displayName + " detno mine";
        }

        // The pool entry is read before the local check, so even this client's own id must be a
        // valid pool index; the local name then comes from localPlayerManager.
        string displayName = players[clientId].info.displayName;
        if (clientId == NetworkManager.Singleton.client.Id)
            displayName = localPlayerManager.info.displayName;
        else
            return displayName;

        return displayName;
    }

    /// <summary>
    /// Filters the active entries by isInGame; the local list hides the players field inside this
    /// method.
    /// </summary>
    public List<PlayerManager> InGamePlayers()
    {
        List<PlayerManager> players = new List<PlayerManager>();
        PlayerManager[] connectedPlayers = ConnectedPlayers();
        for (int i = 0; i < connectedPlayers.Length; i++)
        {
            if (connectedPlayers[i].info.isInGame)
                players.Add(connectedPlayers[i]);
        }
        return players;
    }

    public bool isInArena(ushort clientId)
    {
        // Reads the pool entry only; localPlayerManager is not consulted.
        return players[clientId].info.isInGame;
    }

    public void LeaveArena(ushort clientId)
    {
        players[clientId].LeaveArena();
    }

    /// <summary>
    /// Deactivates every active entry except the one whose clientId equals this client's id,
    /// without touching playersOnline; DisconnectClient zeroes that count separately.
    /// </summary>
    public void Reset()
    {
        foreach (PlayerManager player in ConnectedPlayers())
        {
            if (player.info.clientId != NetworkManager.Singleton.client.Id)
            {
                player.gameObject.SetActive(false);
            }
        }
    }

    public void ToggleTankObject(ushort clientId, bool toggle)
    {
        players[clientId].ToggleTankObject(toggle);
    }

    /// <summary>
    /// In recon every module flag is forced off and magnified set to 10, ignoring items; otherwise
    /// items[0] to items[4] map to cloak, decoy smoke, flag holder, shields doubler and stealth, so
    /// items needs five entries.
    /// </summary>
    public void SetInventory(ushort clientId, bool inRecon, bool[] items, byte magnified)
    {
        players[clientId].modules.cloak = inRecon ? false : items[0];
        players[clientId].modules.decoySmoke = inRecon ? false : items[1];
        players[clientId].modules.flagHolder = inRecon ? false : items[2];
        players[clientId].modules.magnified = inRecon ? (ushort)10 : magnified;
        players[clientId].modules.shieldsDoubler = inRecon ? false : items[3];
        players[clientId].modules.stealth = inRecon ? false : items[4];
    }

    public void SetTankObject(ushort clientId)
    {
        players[clientId].ChangeTankObject();
    }

    /// <summary>
    /// Sends the location-update event, then refreshes the colour choices if the EnterGame screen
    /// exists and recounts colours per arena; the callers write the new location first so both see
    /// it.
    /// </summary>
    private void _ClientLocationUpdate()
    {
        Riptide.Message message = NetworkManager.Singleton.NewClientEventMessage(ClientEventId.UpdateLocation, true);
        NetworkManager.Singleton.SendIfConnected(message);

        if (EnterGame.Singleton != null)
            EnterGame.Singleton.SetColors();

        ArenaPool.Singleton.UpdatePlayersColorCounts();
    }

    //temp local location change from main character
    public void UpdateClientLocation(int locationId)
    {
        // Clears afk before notifying, which the two-argument overload does not do.
        localPlayerManager.info.location = (ushort)locationId;
        localPlayerManager.info.afk = false;
        _ClientLocationUpdate();
    }
    /// <summary>
    /// With forced set the location changes locally only: no server event, colour refresh or
    /// recount happens, and afk is left as it was.
    /// </summary>
    public void UpdateClientLocation(int locationId, bool forced)
    {
        localPlayerManager.info.location = (ushort)locationId;
        if (!forced)
            _ClientLocationUpdate();
    }

    /// <summary>
    /// Remote counterpart of the local update: the pool entry moves, then arena colour counts are
    /// recomputed so they include it.
    /// </summary>
    public void UpdateLocation(ushort clientId, ushort location)
    {
        players[clientId].UpdateLocation(location);
        ArenaPool.Singleton.UpdatePlayersColorCounts();
    }

    public void UpdateTargets(ushort clientId, Vector3 position, Quaternion rotation, Quaternion turretRotation, uint tick, uint packetId)
    {
        // Forwards straight to the pool entry's interpolation targets.
        players[clientId].UpdateTargets(position, rotation, turretRotation, tick, packetId);
    }
    #endregion Server Messaging

    #region Network Messaging
    [MessageHandler((ushort)ServerToClientId.bountyAlert)]
    private static void BountyAlert(Riptide.Message message)
    {
        // A 12-bit client id followed by a 2-bit stage; stages 1 to 3 add "10k", "20k" or "30k",
        // and stage 0 adds no amount.
        message.GetBits(12, out ushort bountyClientId);
        message.GetBits(2, out ushort bountyStage);

        PlayerManager playerManager = (bountyClientId == NetworkManager.Singleton.client.Id) ? Singleton.localPlayerManager : Singleton.players[bountyClientId];

        string displayName = playerManager.info.displayName;
        string bountyMsg = "Bounty alert! " + displayName + " just reached ";

        if (bountyStage == 1) bountyMsg += "10k";
        if (bountyStage == 2) bountyMsg += "20k";
        if (bountyStage == 3) bountyMsg += "30k";

        bountyMsg += " bounty";

        int bountySenderArenaId = playerManager.info.location;
        // The receiver's location comes from the player controller's config rather than
        // localPlayerManager.
        int bountyReceiverLocation = NetworkManager.Singleton.playerController.config.info.location;

        //if message is received in lobby, display in lobby chat the location
        if (bountyReceiverLocation == 1)
        {
            bountyMsg += " in " + ArenaPool.Singleton.LocationModeString(bountySenderArenaId);
            LobbyChatManager.Singleton.SendMessageToChat(bountyMsg, Message.MessageType.bountyAlert);
        }

        //If in an Arena lobby, display message as arenas lobby chat
        else if (ArenaPool.Singleton.IsArenaLobby(bountyReceiverLocation))
        {
            bountyMsg += " in " + ArenaPool.Singleton.LocationModeString(bountySenderArenaId);
            ArenasChatManager.Singleton.SendMessageToChat(bountyMsg, Message.MessageType.bountyAlert);
        }

        else if (ArenaPool.Singleton.IsArena(bountyReceiverLocation))
        {
            // Inside an arena the alert is shown only when the sender is in the same arena and
            // without a location suffix; at any location that is neither lobby nor arena it is
            // dropped.
            if (bountySenderArenaId == bountyReceiverLocation)
            {
                ChatManager.Singleton.SendMessageToChat(bountyMsg, Message.MessageType.bountyAlert);
            }
        }
    }

    [MessageHandler((ushort)ServerToClientId.clientRank)]
    private static void GetClientRank(Riptide.Message message)
    {
        //first lets call client id and player manager object
        message.GetBits(12, out ushort clientId);
        uint serverPId = message.GetUInt();

        bool isLocalPlayer = clientId == NetworkManager.Singleton.client.Id;
        if (isLocalPlayer) Singleton.localPlayerManager.info.serverPId = serverPId;
        else Singleton.players[clientId].info.serverPId = serverPId;

        short rankingIdLobby = message.GetShort();
        message.GetBits(5, out byte rankingIdRegular);
        message.GetBits(5, out byte rankingIdForce);
        message.GetBits(5, out byte rankingIdPhoenix);

        message.GetBits(5, out byte emblemIdLobby);
        message.GetBits(5, out byte emblemIdRegular);
        message.GetBits(5, out byte emblemIdForce);
        message.GetBits(5, out byte emblemIdPhoenix);

        PlayerManager playerManager = isLocalPlayer ? Singleton.localPlayerManager : Singleton.players[clientId];

        playerManager.rankings.idLobby = rankingIdLobby;
        playerManager.rankings.idRegular = rankingIdRegular;
        playerManager.rankings.idForce = rankingIdForce;
        playerManager.rankings.idPhoenix = rankingIdPhoenix;

        playerManager.rankings.emblemId_lobby = emblemIdLobby;
        playerManager.rankings.emblemId_regular = emblemIdRegular;
        playerManager.rankings.emblemId_force = emblemIdForce;
        playerManager.rankings.emblemId_phoenix = emblemIdPhoenix;

        // Team fields are filled before the default team id and display name are refreshed, and
        // the lobby team buttons are redrawn last.
        playerManager.teams.inviteId = message.GetUShort();
        playerManager.teams.teamId = message.GetUShort();
        playerManager.teams.name = message.GetString();
        message.GetBits(2, out ushort teamRanking);
        playerManager.teams.ranking = teamRanking;
        playerManager.teams.tagPresent = message.GetBool();
        playerManager.teams.tag = message.GetString();
        playerManager.teams.tagMandatory = message.GetBool();
        playerManager.teams.tagOn = message.GetBool();

        TeamDataHandler.Singleton.SetDefaultTeamId(true);

        playerManager.info.subbed = message.GetBool();

        playerManager.SetDisplayName();

        LobbyTeamButtons.Singleton.RefreshButtons();
    }

    [MessageHandler((ushort)ServerToClientId.playerConnected)]
    private static void PlayerConnected(Riptide.Message message)
    {
        // New arrivals enter the pool with server id 0 and location 1; GetClientRank is the
        // handler here that later writes serverPId.
        string name = message.GetString();
        message.GetBits(12, out ushort clientId);

        Singleton.AddPlayerToPool(clientId, 0, name, 1);
    }

    [MessageHandler((ushort)ServerToClientId.playerEnterArena)]
    private static void PlayerEnterArena(Riptide.Message message)
    {
        message.GetBits(12, out ushort clientId);
        message.GetBits(8, out ushort arenaId);
        // Colour travels in 2 bits (0 to 3) and is shifted to 1 to 4; the arena player id uses 7
        // bits (0 to 127) and the colour player id 5 bits (0 to 31).
        message.GetBits(2, out ushort colorIdInput);
        colorIdInput++;
        message.GetBits(7, out ushort arenaPlayerId);
        message.GetBits(5, out ushort arenaColorPlayerId);

        Singleton.EnterArena(clientId, arenaId, colorIdInput, arenaPlayerId, arenaColorPlayerId);

        // The join line appears only when the arena is the local player's and the entry already
        // has a non-empty display name.
        if (arenaId == Singleton.localPlayerManager.info.location)
        {
            string displayName = Singleton.players[clientId].info.displayName;

            if (!string.IsNullOrEmpty(displayName))
                ChatManager.Singleton.SendMessageToChat(displayName + " has joined the arena", Message.MessageType.info);
        }
    }

    [MessageHandler((ushort)ServerToClientId.clientEventAction)]
    private static void ClientEventAction(Riptide.Message message)
    {
        // Every event starts with a 12-bit client id, 28-bit packet id, 6-bit action, 8-bit
        // location id and 20-bit server packet id; what follows depends on the action. Each case
        // keeps the highest serverPacketId it applied per player and ignores anything not newer,
        // so duplicates and older repeats are dropped.
        message.GetBits(12, out ushort clientId);
        message.GetBits(28, out uint packetId);
        message.GetBits(6, out ushort action);
        message.GetBits(8, out ushort locationId);
        message.GetBits(20, out uint serverPacketId);

        // Ids at or above the pool size fall back to entry 0 for this lookup; later calls that
        // take clientId still index the pool with the original id.
        PlayerManager playerManager = clientId < Singleton.maxOnlinePlayers ? Singleton.players[clientId] : Singleton.players[0];
        playerManager.info.afk = false;

        PlayerManager clientPlayerManager = Singleton.localPlayerManager;
        ushort clientLocation = clientPlayerManager.info.location;

        switch (action)
        {
            case 2: //tank has been destroyed
                // Destroyed tank: the explosion and kill text happen only in the local player's
                // location, but the packet id is recorded either way. A killer id of 10001 stops
                // reading right after the explosion, so no kill text appears.
                if (playerManager.packetInfo.exploded < serverPacketId)
                {
                    if (locationId == clientLocation)
                    {
                        playerManager.ExplodeTank();

                        ushort killerClientId = message.GetUShort();

                        if (killerClientId != 10001)
                        {
                            if (message.GetBool())
                            {
                                // Moves the read position to the next byte boundary. Example:
                                // after 13 bits the skip is 3, reaching 16; at exactly 16 bits the
                                // formula skips a full 8.
                                int arenaWaitingSkipBits = 8 - (message.ReadBits % 8);
                                message.SkipBits(arenaWaitingSkipBits);
                            }

                            message.GetBits(16, out uint bounty);
                            // Bounty travels in units of ten: raw 250 means 2500. The 2-bit assist
                            // bonus ranges from 0 to 3.
                            bounty *= 10;
                            message.GetBits(2, out ushort assistBonus);

                            ushort modifiedKillerClientId = killerClientId;
                            // Mine ids are folded back to the owner's id by removing 20000 and
                            // then up to three steps of 5000. Example: 35007 becomes 15007, 10007,
                            // 5007 and finally 7; 20007 becomes 7. getName still receives the
                            // unfolded id so the mine type appears in the text.
                            if (killerClientId > 20000)
                            {
                                modifiedKillerClientId = (ushort)(modifiedKillerClientId - 20000);
                                if (modifiedKillerClientId > 5000)
                                {
                                    modifiedKillerClientId = (ushort)(modifiedKillerClientId - 5000);
                                }
                                if (modifiedKillerClientId > 5000)
                                {
                                    modifiedKillerClientId = (ushort)(modifiedKillerClientId - 5000);
                                }
                                if (modifiedKillerClientId > 5000)
                                {
                                    modifiedKillerClientId = (ushort)(modifiedKillerClientId - 5000);
                                }
                            }

                            // When the folded id is 10000 the killer text is "falling" and none of
                            // the bounty or assist reads below take place.
                            string fromUsername = modifiedKillerClientId == 10000 ? "falling" : Singleton.getName(killerClientId);
                            string toUsername = Singleton.getName(clientId);
                            string killMsg = toUsername + " was ";
                            string bountyMsg = null;
                            string bountyAssistMsg = null;

                            if (modifiedKillerClientId != 10000)
                            {
                                bool isLocalPlayerKiller = modifiedKillerClientId == clientPlayerManager.info.clientId;
                                // Bounty is only collected when the victim's colour differs from
                                // the local player's colour.
                                bool isDifferentColor = clientPlayerManager.color.colorId != Singleton.players[clientId].color.colorId;

                                //messages for killer
                                if (isLocalPlayerKiller && isDifferentColor)
                                {
                                    bountyMsg = "Bounty collected: " + bounty;
                                    if (assistBonus > 0)
                                    {
                                        // Example: bounty 2000 with assist bonus 2 gives 2000 ×
                                        // 0.10 = 200 extra score and 100 bounty. The kill then
                                        // adds 2000 score and one kill outside practice arenas,
                                        // and 1000 bounty in any arena.
                                        uint flagScore = (uint)((float)bounty * (0.05f * assistBonus));
                                        clientPlayerManager.stats.score += flagScore;
                                        clientPlayerManager.stats.bounty += (uint)(flagScore / 2);
                                        bountyMsg += " (+" + ((int)flagScore) + (" zone" + assistBonus) + " bonus collected)";
                                    }
                                    if (!ArenaPool.Singleton.isPracticeWarsArena)
                                    {
                                        clientPlayerManager.stats.kills += 1;
                                        clientPlayerManager.stats.score += bounty;
                                    }
                                    clientPlayerManager.stats.bounty += (uint)(bounty / 2);
                                    StatsUI.Singleton.UpdateStatsText();
                                }

                                // Flag order must match the server: this flag comes first; when
                                // false an assist flag and an optional 12-bit assist id follow,
                                // and when true those follow only in impulse arenas.
                                // assistUserToCheck stays 0 when no id is read.
                                bool hasAssistMsgToCheck = message.GetBool();
                                bool hasAssistToCheck = false;
                                ushort assistUserToCheck = 0;

                                if (!hasAssistMsgToCheck)
                                {
                                    hasAssistToCheck = message.GetBool();
                                    if (hasAssistToCheck)
                                    {
                                        message.GetBits(12, out assistUserToCheck);
                                    }
                                }
                                else if (ArenaPool.Singleton.IsImpulseWarsArena(clientLocation))
                                {
                                    hasAssistToCheck = message.GetBool();
                                    if (hasAssistToCheck)
                                    {
                                        message.GetBits(12, out assistUserToCheck);
                                    }
                                }

                                //points for solo phoenix destroys. Be sure to not double count pwnAssist and soloPwn
                                if (isLocalPlayerKiller && hasAssistMsgToCheck && ArenaPool.Singleton.IsPhoenixWarsArena(clientLocation))
                                {
                                    //solo pwn alert bonus collected
                                    ushort soloPwnBonus = 500;
                                    // Phoenix solo bonus: 500 score and 250 bounty for the killer,
                                    // on top of the regular bounty above.
                                    clientPlayerManager.stats.score += soloPwnBonus;
                                    clientPlayerManager.stats.bounty += (uint)(soloPwnBonus / 2);
                                    StatsUI.Singleton.UpdateStatsText();
                                    bountyMsg += " (+" + 500 + " pwned bonus collected)";
                                }

                                //message for bounty and/or flag assist partner
                                bool isLocalPlayerAssist = assistUserToCheck == clientPlayerManager.info.clientId;
                                if (!isLocalPlayerKiller && isLocalPlayerAssist)
                                {
                                    // The assist share is 15% in integer maths: bounty 2000 gives
                                    // 300 score and 150 bounty, and phoenix arenas also count one
                                    // kill assist.
                                    uint bountyAssistReceived = 15 * bounty / 100;
                                    clientPlayerManager.stats.score += bountyAssistReceived;
                                    clientPlayerManager.stats.bounty += (uint)(bountyAssistReceived / 2);
                                    if (ArenaPool.Singleton.IsPhoenixWarsArena(clientLocation))
                                    {
                                        clientPlayerManager.stats.phxKillAssists += 1;
                                    }
                                    StatsUI.Singleton.UpdateStatsText();
                                    bountyAssistMsg = "Assist bounty collected: " + (int)bountyAssistReceived;
                                }

                                //messages for all client destroys
                                if (hasAssistMsgToCheck)
                                {
                                    // Kill wording follows the same flags: the first flag gives
                                    // "moonshot" in impulse arenas or "pwned" elsewhere, an assist
                                    // gives "doubled last" or "finished off", and otherwise plain
                                    // "destroyed by", with matching names reading as their own
                                    // misjudgement.
                                    if (ArenaPool.Singleton.IsImpulseWarsArena(clientLocation))
                                    {
                                        killMsg += "moonshot by " + fromUsername;
                                    }
                                    else
                                    {
                                        killMsg += "pwned by " + fromUsername;
                                    }
                                }
                                else if (hasAssistToCheck)
                                {
                                    if (ArenaPool.Singleton.IsImpulseWarsArena(clientLocation))
                                    {
                                        killMsg += "doubled last by " + fromUsername;
                                    }
                                    else
                                    {
                                        killMsg += "finished off by " + fromUsername;
                                    }
                                }
                                else
                                {
                                    killMsg += "destroyed by ";
                                    if (toUsername == fromUsername) killMsg += "their own misjudgement";
                                    else killMsg += fromUsername;
                                }
                            }
                            else
                            {
                                killMsg += "destroyed by ";
                                if (toUsername == fromUsername) killMsg += "their own misjudgement";
                                else killMsg += fromUsername;
                            }
                            // The kill line goes first, then the bounty and assist lines when they
                            // were set, so chat shows them in that order.
                            ChatManager.Singleton.SendMessageToChat(killMsg, Message.MessageType.killMessage);
                            if (bountyMsg != null) ChatManager.Singleton.SendMessageToChat(bountyMsg, Message.MessageType.info);
                            if (bountyAssistMsg != null) ChatManager.Singleton.SendMessageToChat(bountyAssistMsg, Message.MessageType.info);
                        }
                    }
                    // Recorded even when the local player is elsewhere, so a resent copy cannot
                    // replay the explosion later.
                    playerManager.packetInfo.exploded = serverPacketId;
                }
                break;
            case 3: // Player left arena and probably joined another
                if (playerManager.packetInfo.leaveArena < serverPacketId)
                {
                    // Read before the location check because the arena-closing flag at the end
                    // depends on it; kill credit text and bounty apply only when the leaver shared
                    // the local player's location.
                    bool isDisconnect = message.GetBool();
                    if (locationId == clientLocation)
                    {
                        if (isDisconnect)
                        {
                            bool hasKiller = message.GetBool();
                            if (hasKiller)
                            {
                                message.GetBits(12, out ushort killerClientId);
                                // A killer id of 0 gives no credit line and no bounty.
                                if (killerClientId > 0)
                                {
                                    bool isLocalPlayerKiller = killerClientId == clientPlayerManager.info.clientId;
                                    string killerUserName = isLocalPlayerKiller ?
                                        clientPlayerManager.info.displayName :
                                        Singleton.players[killerClientId].info.displayName;

                                    string disconnectMsg = playerManager.info.displayName;

                                    // Impulse and phoenix arenas each append their own wording; in
                                    // other arenas the line is only the player's name.
                                    if (ArenaPool.Singleton.IsImpulseWarsArena(locationId))
                                    {
                                        disconnectMsg += " disconnected midair; kill credit given to " + killerUserName;
                                    }

                                    if (ArenaPool.Singleton.IsPhoenixWarsArena(locationId))
                                    {
                                        disconnectMsg += " disconnected after taking crit damage; kill awarded to " + killerUserName;
                                    }

                                    ChatManager.Singleton.SendMessageToChat(disconnectMsg, Message.MessageType.info);

                                    if (isLocalPlayerKiller)
                                    {
                                        // Bounty again arrives in tens: raw 300 adds 3000 score
                                        // and one kill outside practice arenas, and 1500 bounty in
                                        // any arena.
                                        int bountyToAdd = message.GetUShort() * 10;

                                        string msg = "Bounty collected: " + bountyToAdd;

                                        if (!ArenaPool.Singleton.isPracticeWarsArena)
                                        {
                                            clientPlayerManager.stats.kills += 1;
                                            clientPlayerManager.stats.score += (uint)bountyToAdd;
                                        }
                                        clientPlayerManager.stats.bounty += (uint)(bountyToAdd / 2);
                                        StatsUI.Singleton.UpdateStatsText();
                                        ChatManager.Singleton.SendMessageToChat(msg, Message.MessageType.info);
                                    }
                                }
                            }
                            else
                            {
                                ChatManager.Singleton.SendMessageToChat(playerManager.info.displayName + " has left the arena", Message.MessageType.info);
                            }
                        }
                        else
                        {
                            ChatManager.Singleton.SendMessageToChat(playerManager.info.displayName + " has left the arena", Message.MessageType.info);
                        }
                    }

                    // The entry always leaves the arena; a disconnect then also deactivates it,
                    // while a closing arena instead marks it afk and adds 10 to its location id.
                    Singleton.LeaveArena(clientId);

                    if (isDisconnect)
                    {
                        Singleton.DisconnectPlayer(clientId);
                    }
                    else if (message.GetBool()) // if not a dc, check if arena is closing
                    {
                        // Remove player instead during arena close
                        playerManager.info.afk = true;
                        playerManager.info.location += 10;
                    }
                    playerManager.packetInfo.leaveArena = serverPacketId;
                }
                break;
            case 4: // Logout
                if (playerManager.packetInfo.logout < serverPacketId)
                {
                    // The leave line is shown only when the player was in a game at the local
                    // location; the entry is deactivated either way.
                    if (playerManager.info.isInGame && locationId == clientLocation)
                    {
                        ChatManager.Singleton.SendMessageToChat(playerManager.info.displayName + " has left the arena", Message.MessageType.info);
                    }

                    // Disconnect client
                    Singleton.DisconnectPlayer(clientId);
                    playerManager.packetInfo.logout = serverPacketId;
                }
                break;
            case 5: //chatbox
                if (playerManager.packetInfo.chatbox < serverPacketId)
                {
                    // Text is read and shown only in the same location with player chat enabled;
                    // otherwise it is left unread, and nothing else in this case reads after it.
                    if (locationId == clientLocation && UserPrefs.Singleton.userOptions.ChatPlayerToggle)
                    {
                        bool isAlsoTeamMsg = message.GetBool();
                        string msg = message.GetString();

                        if (isAlsoTeamMsg)
                        {
                            ChatManager.Singleton.SendMessageToChat(msg, Message.MessageType.teamMessage, clientId);
                        }
                        else
                        {
                            ChatManager.Singleton.SendMessageToChat(msg, Message.MessageType.playerMessage, clientId);
                        }
                    }
                    playerManager.packetInfo.chatbox = serverPacketId;
                }
                break;
            case 6: //lobby chatbox
                if (playerManager.packetInfo.lobbyChatbox < serverPacketId)
                {
                    if (locationId == clientLocation)
                    {
                        string lobbyMsg = message.GetString();
                        LobbyChatManager.Singleton.SendMessageToChat(lobbyMsg, Message.MessageType.playerMessage, clientId);
                    }
                    // Id 4095 (all twelve bits set) paired with location 63 is handled as a
                    // new-account notice carrying two strings, read after the lobby text, which is
                    // consumed first whenever the locations also match.
                    if (clientId == (1 << 12) - 1 && locationId == (1 << 6) - 1)
                    {
                        string newPwMsg = "Your new account " + message.GetString() + " has been assigned password " + message.GetString()
                            + " - please do not lose it as it is not yet possible to recover passwords!";
                        LobbyChatManager.Singleton.SendMessageToChat(newPwMsg, Message.MessageType.info);
                    }
                    playerManager.packetInfo.lobbyChatbox = serverPacketId;
                }
                break;
            case 7: //change of building/arena location
                if (playerManager.packetInfo.locationChange < serverPacketId)
                {
                    // Applied whatever the local location is, since location counts cover every
                    // connected player.
                    Singleton.UpdateLocation(clientId, locationId);
                    playerManager.packetInfo.locationChange = serverPacketId;
                }
                break;
            case 8: //arenas lobby chatbox
                if (playerManager.packetInfo.arenasChatBox < serverPacketId)
                {
                    if (locationId == clientLocation)
                    {
                        ArenasChatManager.Singleton.SendMessageToChat(message.GetString(), Message.MessageType.playerMessage, clientId);
                    }
                    playerManager.packetInfo.arenasChatBox = serverPacketId;
                }
                break;
            case 9: //private message
                if (playerManager.packetInfo.privateMessage < serverPacketId)
                {
                    // The target id is a full ushort rather than 12 bits. Only messages addressed
                    // to the local player are shown, and only those advance the stored packet id.
                    ushort otherClientId = message.GetUShort();
                    if (otherClientId == clientPlayerManager.info.clientId)
                    {
                        string privateMsg = message.GetString();
                        // Location 1 is the main lobby, the arena lobbies (an arena's id + 10) use the
                        // arenas lobby chat, and anything else is treated as an arena.
                        if (clientLocation == 1)
                        {
                            LobbyChatManager.Singleton.SendMessageToChat(privateMsg, Message.MessageType.privateMessage, clientId);
                        }
                        else if (ArenaPool.Singleton.IsArenaLobby(clientLocation))
                        {
                            ArenasChatManager.Singleton.SendMessageToChat(privateMsg, Message.MessageType.privateMessage, clientId);
                        }
                        else
                        {
                            ChatManager.Singleton.SendMessageToChat(privateMsg, Message.MessageType.privateMessage, clientId);
                        }

                        playerManager.packetInfo.privateMessage = serverPacketId;
                    }
                }
                break;
            case 10: //Leagues individual data... do nothing
                break;
            case 11: // Recon - Attempted Base Station Capture
                if (playerManager.packetInfo.reconCaptureRequest < serverPacketId)
                {
                    if (locationId == clientLocation)
                    {
                        // A 6-bit base id, then the same byte alignment as a destroyed tank when
                        // the flag is set, then a signed capture code.
                        message.GetBits(6, out ushort baseId);

                        if (message.GetBool())
                        {
                            int arenaWaitingSkipBits = 8 - (message.ReadBits % 8);
                            message.SkipBits(arenaWaitingSkipBits);
                        }

                        short canCapture = message.GetShort();

                        // Below -20 the code carries a countdown. Example: -620 at a client tick
                        // rate of 60 gives 300 + (-600 / 60) = 290 seconds, shown as 04:50; -21
                        // gives 300 + 0, shown as 05:00; results at or below 0 show 00:00.
                        if (canCapture < -20)
                        {
                            // In seconds, this is the immunity period after leavingh a respawn
                            int immunityPeriodSeconds = 300 + ((canCapture + 20) / (int)NetworkManager.Singleton.clientTickRate);

                            int minutesLeft = 0;
                            int secondsLeft = 0;
                            if (immunityPeriodSeconds > 0)
                            {
                                minutesLeft = immunityPeriodSeconds / 60;
                                secondsLeft = immunityPeriodSeconds % 60;
                            }
                            string secondsZero = secondsLeft < 10 ? "0" : "";

                            ChatManager.Singleton.SendMessageToChat(
                                "Station capture immunity still enabled for another 0" +
                                minutesLeft + ":" + secondsZero + secondsLeft, Message.MessageType.error);
                        }

                        if (canCapture == -2)
                        {
                            ChatManager.Singleton.SendMessageToChat("Station capture already in progress", Message.MessageType.error);
                        }

                        if (canCapture == -4)
                        {
                            ChatManager.Singleton.SendMessageToChat("Gold stations cannot be captured", Message.MessageType.error);
                        }

                        // Non-negative codes pick a drone: with 4 drones per base, code 6 gives
                        // colour 2 and drone 2. The capture starts for every viewer in the arena;
                        // the requester also sees a message and loses the capture module.
                        if (canCapture > -1)
                        {
                            int numDronesPerBase = ArenaPool.Singleton.arenaData[clientLocation].numDronesPerBase;
                            int colorId = (canCapture / numDronesPerBase) + 1;
                            int droneId = (canCapture % numDronesPerBase);
                            NetworkManager.Singleton.dronePool.Capture(colorId, droneId, baseId);
                            
                            if (clientId == clientPlayerManager.info.clientId)
                            {
                                ChatManager.Singleton.SendMessageToChat("Station capture started", Message.MessageType.info);
                                NetworkManager.Singleton.playerController.tankModules.RemoveModule("Station Capture");
                                NetworkManager.Singleton.playerController.tankModules.stationCapture = false;
                            }
                        }
                    }
                    playerManager.packetInfo.reconCaptureRequest = serverPacketId;
                }
                break;
            case 12: // Recon - Gun Spawn
                if (playerManager.packetInfo.reconGunSpawn < serverPacketId)
                {
                    if (locationId == clientLocation)
                    {
                        // A 7-bit index into the arena's recon stations, then optional byte
                        // alignment, then a flag saying whether the gun was placed.
                        message.GetBits(7, out ushort relativeBaseId);

                        if (message.GetBool())
                        {
                            int arenaWaitingSkipBits = 8 - (message.ReadBits % 8);
                            message.SkipBits(arenaWaitingSkipBits);
                        }

                        if (message.GetBool())
                        {
                            BaseConController baseStation = ArenaPool.Singleton
                                .ArenaReconStations()
                                .GetChild(relativeBaseId)
                                .GetComponentInChildren<BaseConController>();
                            baseStation.ToggleGunActive(true);

                            if (clientId == clientPlayerManager.info.clientId)
                            {
                                // Replacing a gun pays 1000 at a base station and 500 otherwise,
                                // scaled through AddScoreToClient and nothing in practice arenas;
                                // the requester's station gun count drops by one.
                                uint bonusReceived = (uint)(baseStation.baseStation ? 1000 : 500);
                                Singleton.AddScoreToClient((float)bonusReceived, "Reload station gun replaced.");
                                NetworkManager.Singleton.playerController.tankModules.stationGuns -= 1;
                                NetworkManager.Singleton.playerController.tankModules.RemoveModule("Station Gun");
                            }
                        }
                        else
                        {
                            // On refusal a 9-bit wait (0 to 511) is subtracted from the
                            // replacement timer. Example: a 300-second timer with 75 waited leaves
                            // 225 seconds, shown as 03:45. A wait of 0 shows nothing.
                            message.GetBits(9, out ushort timeWaited);
                            if (timeWaited > 0)
                            {
                                int secondsToRegen = GameParams.stationGunReplacementTimerSecs - timeWaited;

                                int minutesLeft = secondsToRegen / 60;
                                int secondsLeft = secondsToRegen % 60;
                                string secondsZero = secondsLeft < 10 ? "0" : "";

                                ChatManager.Singleton.SendMessageToChat(
                                    "Station gun may be replaced in 0" +
                                    minutesLeft + ":" + secondsZero + secondsLeft, Message.MessageType.error);
                            }
                        }
                    }
                    playerManager.packetInfo.reconGunSpawn = serverPacketId;
                }
                break;
            case 13: // Flag Pick up Request
                if (playerManager.packetInfo.flagPickUpRequest < serverPacketId)
                {
                    if (locationId == clientLocation)
                    {
                        // A 3-bit team id; 1 to 5 select the Red, Green, Blue, Grey or Gold flag
                        // under the arena's Bases object, and any other value attaches nothing.
                        message.GetBits(3, out ushort teamId);

                        if (message.GetBool())
                        {
                            string arenaName = ArenaPool.Singleton.arenaData[clientLocation].name;
                            // GameObject.Find searches by this full hierarchy path, so the arena
                            // name in arenaData must match the scene object's name and the base
                            // objects must keep these names.
                            string basePath = "/ArenaPool/" + arenaName + "/Bases";
                            switch (teamId)
                            {
                                case 1:
                                    GameObject.Find(basePath + "/Red/Flag").GetComponent<FlagManager>().AttachFlagToPlayer(clientId);
                                    break;
                                case 2:
                                    GameObject.Find(basePath + "/Green/Flag").GetComponent<FlagManager>().AttachFlagToPlayer(clientId);
                                    break;
                                case 3:
                                    GameObject.Find(basePath + "/Blue/Flag").GetComponent<FlagManager>().AttachFlagToPlayer(clientId);
                                    break;
                                case 4:
                                    GameObject.Find(basePath + "/Grey/Flag").GetComponent<FlagManager>().AttachFlagToPlayer(clientId);
                                    break;
                                case 5:
                                    GameObject.Find(basePath + "/Gold/Flag").GetComponent<FlagManager>().AttachFlagToPlayer(clientId);
                                    break;
                            }
                        }
                    }

                    playerManager.packetInfo.flagPickUpRequest = serverPacketId;
                }
                break;
        }
    }

    public void FlagCaptureBounsMsg(uint bountyReceived)
    {
        // Runs the delay as a coroutine on this component, so it needs this object active.
        StartCoroutine(_FlagCaptureBounsMsg(bountyReceived));
    }

    private IEnumerator _FlagCaptureBounsMsg(uint bountyReceived)
    {
        float counter = 0f;
        // Accumulates Time.deltaTime each frame until 0.375 seconds pass, so the delay follows
        // Time.timeScale.
        while (counter < 0.375f)
        {
            counter += Time.deltaTime;
            yield return null;
        }

        ChatManager.Singleton.SendMessageToChat("Flag capture bounty split received " + bountyReceived.ToString(), Message.MessageType.info);
    }

    /// <summary>
    /// Zeroes every counter, then puts each connected player in the first mode whose arena or lobby
    /// test matches, in the order total, impulse, phoenix, laser, practice and missile; anything
    /// else counts as lobbies. A location matching two modes counts only for the first.
    /// </summary>
    public void UpdatePlayersOnlineLocations()
    {
        playersInTotalWars = 0;
        playersInImpulseWars = 0;
        playersInPhoenixWars = 0;
        playersInLaserWars = 0;
        playersInPracticeWars = 0;
        playersInMissileMayhem = 0;
        playersInLobbies = 0;

        foreach (PlayerManager player in ConnectedPlayers())
        {
            int location = player.info.location;
            if (ArenaPool.Singleton.IsTotalWarsArena(location) || ArenaPool.Singleton.IsTotalWarsLobby(location))
            {
                playersInTotalWars += 1;
            }

            else if (ArenaPool.Singleton.IsImpulseWarsArena(location) || ArenaPool.Singleton.IsImpulseWarsLobby(location))
            {
                playersInImpulseWars += 1;
            }

            else if (ArenaPool.Singleton.IsPhoenixWarsArena(location) || ArenaPool.Singleton.IsPhoenixWarsLobby(location))
            {
                playersInPhoenixWars += 1;
            }

            else if (ArenaPool.Singleton.IsLaserWarsArena(location) || ArenaPool.Singleton.IsLaserWarsLobby(location))
            {
                playersInLaserWars += 1;
            }

            else if (ArenaPool.Singleton.IsPracticeWarsArena(location) || ArenaPool.Singleton.IsPracticeWarsLobby(location))
            {
                playersInPracticeWars += 1;
            }

            else if (ArenaPool.Singleton.IsMissileMayhemArena(location) || ArenaPool.Singleton.IsMissileMayhemLobby(location))
            {
                playersInMissileMayhem += 1;
            }
            else
            {
                playersInLobbies += 1;
            }
        }
    }

    // Update player
    [MessageHandler((ushort)ServerToClientId.playerStateChanged)]
    private static void StateChange(Riptide.Message message)
    {
        // The 12-bit id indexes the pool directly; nothing more is read unless the entry has a
        // data buffer and is in a game.
        message.GetBits(12, out ushort clientId);
        PlayerManager playerManager = Singleton.players[clientId];
        uint[] transformDataBuffer = playerManager.uIntDataBuffer;

        if (transformDataBuffer.Length > 0 && playerManager.info.isInGame)
        {
            // The location comes from the entry, not the message, and decides which mode-specific
            // fields follow.
            ushort locationId = playerManager.info.location;
            message.GetBits(28, out uint packetId);
            message.GetBits(20, out uint tick);
            bool pausedInput = message.GetBool();
            // When the cached and incoming states are both paused the handler returns before
            // reading further; a pause that has just begun is still recorded.
            if (playerManager.cache.paused && pausedInput) return;
            playerManager.cache.paused = pausedInput;

            playerManager.health.isAlive = message.GetBool();

            playerManager.health.isSmoking = message.GetBool();
            playerManager.health.isOnFire = message.GetBool();

            bool missedPacket = false;
            bool inRecon = message.GetBool();
            playerManager.info.inRecon = inRecon;
            // Recon updates are shorter: tank id and full x and z only on a recon base after a
            // missed packet, height when flagged and turret aim when flagged; body rotation stays
            // as cached.
            if (inRecon)
            {
                bool onReconBase = message.GetBool();
                playerManager.info.onReconBase = onReconBase;
                if (onReconBase)
                {
                    message.GetBits(2, out ushort tankId);
                    // A changed tank id swaps the model before positions are applied.
                    if (playerManager.color.tankId != tankId) playerManager.UpdateTank(tankId);

                    missedPacket = message.GetBool();
                    if (missedPacket)
                    {
                        message.GetBits(16, out transformDataBuffer[0]);
                        message.GetBits(16, out transformDataBuffer[2]);
                    }
                }
                playerManager.SetInRecon();

                bool hasPos = message.GetBool();
                if (hasPos)
                {
                    message.GetBits(16, out transformDataBuffer[1]);
                }

                bool hasAimPos = message.GetBool(); //turret aim where to look
                if (hasAimPos)
                {
                    message.GetBits(11, out transformDataBuffer[7]);
                    message.GetBits(11, out transformDataBuffer[8]);
                    message.GetBits(11, out transformDataBuffer[9]);
                    message.GetBits(11, out transformDataBuffer[10]);
                }

                // Positions decode a 16-bit value as a signed short over 100, giving 0.01-unit
                // steps from -327.68 to 327.67. Example: raw 65411 is -125, so -1.25.
                Vector3 position = (hasPos || missedPacket) ?
                    new Vector3((short)transformDataBuffer[0] / 100f, (short)transformDataBuffer[1] / 100f, (short)transformDataBuffer[2] / 100f) :
                    playerManager.cache.position;
                playerManager.cache.position = position;
                playerManager.cache.changedPosition = hasPos;

                // Each quaternion part is an 11-bit value (0 to 2047) over 1000 minus 1, covering
                // -1 to 1.047; raw 1707 gives 0.707 and raw 1000 gives 0.
                Quaternion turretRotation = (hasAimPos) ?
                    new Quaternion(transformDataBuffer[7] / 1000f - 1f, transformDataBuffer[8] / 1000f - 1f, transformDataBuffer[9] / 1000f - 1f, transformDataBuffer[10] / 1000f - 1f) :
                    playerManager.cache.aimingVector;
                playerManager.cache.aimingVector = turretRotation;
                playerManager.cache.changedAimingVector = hasAimPos;

                // packetId % ~0U leaves every value below uint.MaxValue unchanged.
                playerManager.UpdateTargets(position, playerManager.cache.rotation, turretRotation, packetId % ~0U, tick);// for interpolation
            }
            else
            {
                playerManager.info.onReconBase = false;
                // Full updates start with a 12-bit ping, then optional position, rotation and
                // turret-aim blocks, each behind its own flag.
                message.GetBits(12, out playerManager.info.pingMs);

                bool hasPos = message.GetBool();
                if (hasPos)
                {
                    message.GetBits(16, out transformDataBuffer[0]);
                    message.GetBits(16, out transformDataBuffer[1]);
                    message.GetBits(16, out transformDataBuffer[2]);
                }

                bool hasRot = message.GetBool();
                if (hasRot)
                {
                    message.GetBits(11, out transformDataBuffer[3]);
                    message.GetBits(11, out transformDataBuffer[4]);
                    message.GetBits(11, out transformDataBuffer[5]);
                    message.GetBits(11, out transformDataBuffer[6]);
                }

                bool hasTurretAim = message.GetBool();
                if (hasTurretAim)
                {
                    message.GetBits(11, out transformDataBuffer[7]);
                    message.GetBits(11, out transformDataBuffer[8]);
                    message.GetBits(11, out transformDataBuffer[9]);
                    message.GetBits(11, out transformDataBuffer[10]);
                }

                // Two bits are consumed without being used so the flags after them stay aligned.
                message.SkipBits(2);

                playerManager.modules.grounded = message.GetBool();
                playerManager.modules.usingThrusters = message.GetBool();

                bool isUsingAirBoost = message.GetBool();
                playerManager.modules.usingAirBoost = isUsingAirBoost;
                if (isUsingAirBoost) { message.GetBits(3, out playerManager.modules.usingAirBoostDir); }

                playerManager.info.airShotCapable = message.GetBool();

                // Compared with slot 17 further down to detect a new shot.
                ushort lastWeaponFiredTick = message.GetUShort();

                bool hasProjOrigSpeed = message.GetBool();
                if (hasProjOrigSpeed)
                {
                    // Shot origin data: three 16-bit offsets, four 11-bit rotation parts and three
                    // 11-bit direction parts, used only if a shot is spawned.
                    message.GetBits(16, out playerManager.uIntDataBufferWeapon[0]);
                    message.GetBits(16, out playerManager.uIntDataBufferWeapon[1]);
                    message.GetBits(16, out playerManager.uIntDataBufferWeapon[2]);
                    message.GetBits(11, out playerManager.uIntDataBufferWeapon[3]);
                    message.GetBits(11, out playerManager.uIntDataBufferWeapon[4]);
                    message.GetBits(11, out playerManager.uIntDataBufferWeapon[5]);
                    message.GetBits(11, out playerManager.uIntDataBufferWeapon[6]);
                    message.GetBits(11, out playerManager.uIntDataBufferWeapon[7]);
                    message.GetBits(11, out playerManager.uIntDataBufferWeapon[8]);
                    message.GetBits(11, out playerManager.uIntDataBufferWeapon[9]);
                }
                ushort weaponFired = 0;

                // Weapon id per mode: impulse arenas send one bit choosing 10 or 15, phoenix fixes
                // it at 11, and laser or total wars send 5 bits with shields and modules, plus the
                // open-arena extras. Any other mode leaves 0, which never spawns a shot.
                if (ArenaPool.Singleton.IsImpulseWarsArena(locationId))
                {
                    weaponFired = message.GetBool() ? (ushort)10 : (ushort)15;
                }

                if (ArenaPool.Singleton.IsPhoenixWarsArena(locationId))
                {
                    weaponFired = 11; //hardcoding the phxLaser and whether using impulse or not
                    playerManager.health.above50hp = message.GetBool();
                }

                if (ArenaPool.Singleton.IsLaserOrTotalWarsArena(locationId))
                {
                    message.GetBits(5, out weaponFired);
                    message.GetBits(8, out playerManager.health.shieldsFront);
                    message.GetBits(8, out playerManager.health.shieldsRear);

                    playerManager.modules.decoySmoke = message.GetBool();
                    playerManager.modules.shieldsDoubler = message.GetBool();
                    playerManager.modules.stealth = message.GetBool();
                    if (message.GetBool()) playerManager.modules.magnified = message.GetByte();

                    if (ArenaPool.Singleton.IsOpenArena(locationId))
                    {
                        playerManager.modules.cloak = message.GetBool();
                        playerManager.modules.dopplerRadar = message.GetBool();
                        playerManager.modules.flagHolder = message.GetBool();
                        playerManager.health.dopplerDetectable = message.GetBool();
                    }
                }

                // A fire tick differing from the stored one means a new shot; tick 0 or weapon ids
                // 0 and 1 only update the stored tick.
                if (lastWeaponFiredTick != transformDataBuffer[17])
                {
                    if (lastWeaponFiredTick > 0 && weaponFired > 1)
                    {
                        Transform turret = Singleton.players[clientId].tankTurretObject;

                        // The origin is offset / 400 plus three quarters of the turret position:
                        // raw 200 with turret x 4 gives 0.5 + 3 = 3.5. Without shot data the
                        // turret's own position, rotation and forward are used.
                        Vector3 position = hasProjOrigSpeed ?
                            new Vector3(((short)playerManager.uIntDataBufferWeapon[0]) / 400f + 0.75f * turret.position.x, ((short)playerManager.uIntDataBufferWeapon[1]) / 400f + 0.75f * turret.position.y, ((short)playerManager.uIntDataBufferWeapon[2]) / 400f + 0.75f * turret.position.z) :
                            turret.position;

                        Quaternion rotation = hasProjOrigSpeed ?
                            new Quaternion(playerManager.uIntDataBufferWeapon[3] / 1000f - 1f, playerManager.uIntDataBufferWeapon[4] / 1000f - 1f, playerManager.uIntDataBufferWeapon[5] / 1000f - 1f, playerManager.uIntDataBufferWeapon[6] / 1000f - 1f) :
                            turret.rotation;

                        Vector3 euler = hasProjOrigSpeed ?
                            new Vector3(playerManager.uIntDataBufferWeapon[7] / 1000f - 1f, playerManager.uIntDataBufferWeapon[8] / 1000f - 1f, playerManager.uIntDataBufferWeapon[9] / 1000f - 1f) :
                            turret.forward;
                        NetworkManager.Singleton.weaponPool.SpawnWeapon(weaponFired, position, rotation, euler, clientId, true);
                        // The whole range 10 to 15 inclusive keeps cloak on; any other shot drops
                        // an active cloak with a 0.5 argument.
                        if (weaponFired < 10 || weaponFired > 15) //dont disable cloak when firing avenger
                        {
                            if (playerManager.modules.cloak)
                                playerManager.DisableCloak(0.5f);
                        }
                    }
                    transformDataBuffer[17] = lastWeaponFiredTick;
                }

                // stats before, here for printable chat message ordering
                uint bounty = message.GetUShort() * 10u;
                // Bounty arrives in tens, raw 420 giving 4200, and replaces the stored value
                // rather than adding to it.
                Singleton.players[clientId].stats.bounty = bounty;

                // missedPacket stays false on this path, so the cached position changes only when
                // hasPos is set.
                Vector3 pos = hasPos || missedPacket ? new Vector3((short)transformDataBuffer[0] / 100f, (short)transformDataBuffer[1] / 100f, (short)transformDataBuffer[2] / 100f) : playerManager.cache.position;
                playerManager.cache.position = pos;
                playerManager.cache.changedPosition = hasPos;

                Quaternion rot = hasRot ? new Quaternion(transformDataBuffer[3] / 1000f - 1f, transformDataBuffer[4] / 1000f - 1f, transformDataBuffer[5] / 1000f - 1f, transformDataBuffer[6] / 1000f - 1f) : playerManager.cache.rotation;
                playerManager.cache.rotation = rot;
                playerManager.cache.changedRotation = hasRot;

                Quaternion turretAim = hasTurretAim ? new Quaternion(transformDataBuffer[7] / 1000f - 1f, transformDataBuffer[8] / 1000f - 1f, transformDataBuffer[9] / 1000f - 1f, transformDataBuffer[10] / 1000f - 1f) : playerManager.cache.aimingVector;
                playerManager.cache.aimingVector = turretAim;
                playerManager.cache.changedAimingVector = hasTurretAim;

                // for interpolation 
                playerManager.UpdateTargets(pos, rot, turretAim, packetId % ~0U, tick);
            }
        }
    }
    #endregion Network Messaging
}
