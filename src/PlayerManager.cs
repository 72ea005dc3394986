using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One connected player: the pooled copies under PlayerPool stand for the other clients, and
/// LocalPlayer (isLocal) for this client. Child i of a pooled copy is the tank for tank id i.
/// </summary>
public class PlayerManager : MonoBehaviour
{
    [System.Serializable]
    public class PlayerInfo
    {
        public string name = "";
        public string displayName = "";
        public ushort clientId;
        public uint serverPId;
        public ushort location;
        public ushort pingMs;
        public bool isInGame;
        public bool afk;
        public bool isRespawning;
        public bool inRecon;
        public bool onReconBase;
        public bool airShotCapable;
        public bool subbed;
    }

    [System.Serializable]
    public class PlayerCache
    {
        public Vector3 position;
        public Quaternion rotation;
        public Quaternion aimingVector;
        public bool changedPosition;
        public bool changedRotation;
        public bool changedAimingVector;
        public bool paused;
        public uint packetId;
        public uint tick;
    }

    [System.Serializable]
    public class PlayerColor
    {
        public ushort colorId;
        public Color color;
        public ushort tankId;
        public ushort arenaPlayerId;
        public ushort arenaColorPlayerId;
    }

    [System.Serializable]
    public class PlayerEvents
    {
        public uint deactMissileHitTick;
        public uint flashMissileHitTick;
        public uint batteryMissileHitTick;
    }

    [System.Serializable]
    public class PlayerHealth
    {
        public bool isAlive;
        public bool isSmoking;
        public bool isOnFire;
        public bool above50hp;
        public bool dopplerDetectable;
        public byte shieldsFront;
        public byte shieldsRear;
    }

    [System.Serializable]
    public class PlayerModules
    {
        public bool cloak;
        public bool cloakDisabled;
        public bool decoySmoke;
        public bool dopplerRadar;
        public bool flagHolder;
        public bool shieldsDoubler;
        public bool stealth;
        public ushort magnified;
        public bool grounded;
        public bool usingThrusters;
        public bool usingAirBoost;
        public byte usingAirBoostDir;

        public PlayerModules(bool[] inventory)
        {
            // The first five follow PlayerPool.SetInventory; the sixth is the Doppler radar.
            cloak = inventory[0];
            decoySmoke = inventory[1];
            flagHolder = inventory[2];
            shieldsDoubler = inventory[3];
            stealth = inventory[4];
            dopplerRadar = inventory[5];
        }
    }

    // Last server packet id seen per event type; older or repeated events are ignored.
    [System.Serializable]
    public class PlayerPacketInfo
    {
        public uint exploded;
        public uint leaveArena;
        public uint logout;
        public uint chatbox;
        public uint lobbyChatbox;
        public uint locationChange;
        public uint arenasChatBox;
        public uint privateMessage;
        public uint reconCaptureRequest;
        public uint reconGunSpawn;
        public uint flagPickUpRequest;
    }

    [System.Serializable]
    public class PlayerRankings
    {
        public short idLobby;
        public byte idRegular;
        public byte idForce;
        public byte idPhoenix;
        public byte emblemId_lobby;
        public byte emblemId_regular;
        public byte emblemId_force;
        public byte emblemId_phoenix;
    }

    [System.Serializable]
    public class PlayerStats
    {
        public int kills;
        public ushort deaths;
        public uint score;
        public uint bounty;
        public int botKills;
        public int phxKillAssists;
        public int impulseAirShots;
        public bool updated;
    }

    [System.Serializable]
    public class PlayerTeams
    {
        public ushort inviteId;
        public ushort teamId;
        public string name = "";
        public ushort ranking;
        public bool tagPresent;
        public string tag = "";
        public bool tagMandatory;
        public bool tagOn;
    }

    [Header("Player Data")]
    public bool isLocal;
    public PlayerInfo info = new PlayerInfo();
    public PlayerColor color = new PlayerColor();
    public PlayerCache cache = new PlayerCache();
    public PlayerEvents events = new PlayerEvents();
    public PlayerHealth health = new PlayerHealth();
    public PlayerModules modules = new PlayerModules(new bool[6]);
    public PlayerPacketInfo packetInfo = new PlayerPacketInfo();
    public PlayerRankings rankings = new PlayerRankings();
    public PlayerStats stats = new PlayerStats();
    public PlayerTeams teams = new PlayerTeams();

    [Header("Tank Objects")]
    public GameObject tankObject;
    public Transform tankTurretObject;

    [Header("Network Buffers")]
    // Slots 0-2 position, 3-6 rotation, 7-10 turret aim, 17 the last weapon fire counter.
    public uint[] uIntDataBuffer = new uint[18];
    // Muzzle offset 0-2, shot rotation 3-6, shot direction 7-9.
    public uint[] uIntDataBufferWeapon = new uint[10];
    // Filled by UpdateTargets and consumed by the PlayerInterpolator of the shown tank.
    public List<TransformUpdate> targetsList = new List<TransformUpdate>();
    public Queue<TransformUpdate> targetsQueue = new Queue<TransformUpdate>();

    private Coroutine _cloakCoroutine;

    /// <summary>
    /// Back to a fresh player. The target lists are cleared, not replaced, as the interpolators
    /// keep them.
    /// </summary>
    public void Reset()
    {
        info = new PlayerInfo();
        color = new PlayerColor();
        cache = new PlayerCache();
        events = new PlayerEvents();
        health = new PlayerHealth();
        modules = new PlayerModules(new bool[6]);
        packetInfo = new PlayerPacketInfo();
        rankings = new PlayerRankings();
        stats = new PlayerStats();
        teams = new PlayerTeams();
        targetsList.Clear();
        targetsQueue.Clear();
    }

    public void InitNewPlayer(string name, ushort clientId, ushort serverPId, ushort location, bool isInGame, bool isAFK,
        ushort colorId, ushort tankId, bool inRecon, ushort arenaPlayerId = 0)
    {
        Reset();

        info.name = name;
        info.clientId = clientId;
        info.serverPId = serverPId;
        info.location = location;
        info.isInGame = isInGame;
        info.afk = isAFK;
        info.inRecon = inRecon;

        color.colorId = colorId;
        color.color = ColorConversion.getRGBColor(colorId);
        color.tankId = tankId;
        color.arenaPlayerId = arenaPlayerId;

        SetDisplayName();

        // The local tanks belong to the Controller; a pooled player's tank shows once this client
        // plays in the same arena.
        if (!isLocal)
            ToggleTankObject(false);
    }

    /// <summary>
    /// The team tag is joined to the name with no separator, as on the high score boards, when the
    /// player has one and it is turned on or mandatory.
    /// </summary>
    public void SetDisplayName()
    {
        bool showTag = teams.tagPresent && (teams.tagOn || teams.tagMandatory) && !string.IsNullOrWhiteSpace(teams.tag);
        info.displayName = showTag ? teams.tag + info.name : info.name;
    }

    public void SetNewTeam(ushort teamId, string name, ushort ranking, bool tagPresent, string tag, bool tagMandatory, bool tagOn)
    {
        teams.teamId = teamId;
        teams.name = name;
        teams.ranking = ranking;
        teams.tagPresent = tagPresent;
        teams.tag = tag;
        teams.tagMandatory = tagMandatory;
        teams.tagOn = tagOn;

        SetDisplayName();
    }

    /// <summary>
    /// playing is true when this client is in the same arena, so the tank shows.
    /// </summary>
    public void EnterArena(ushort arenaId, ushort colorId, ushort arenaColorPlayerId, ushort arenaPlayerId, bool playing)
    {
        info.location = arenaId;
        info.isInGame = true;
        info.isRespawning = false;
        // A player enters with the bounty a death leaves (the server's starting bounty).
        ResetBounty();

        color.colorId = colorId;
        color.color = ColorConversion.getRGBColor(colorId);
        color.arenaColorPlayerId = arenaColorPlayerId;
        color.arenaPlayerId = arenaPlayerId;

        targetsList.Clear();

        if (!isLocal)
        {
            // Every player starts in the arena's default tank, as TankSelector picks it.
            color.tankId = (ushort)(ArenaPool.Singleton.IsMissileWarsArena(arenaId) ? 1 : 0);
            ToggleTankObject(playing);
        }
    }

    /// <summary>
    /// The location stays the arena id; the move to the lobby arrives as a location update.
    /// </summary>
    public void LeaveArena()
    {
        info.isInGame = false;
        info.isRespawning = false;
        color.colorId = 0;
        targetsList.Clear();

        if (!isLocal)
            ToggleTankObject(false);
    }

    public void UpdateLocation(ushort location)
    {
        // A player still in game somewhere else has left that arena.
        if (info.isInGame && location != info.location)
            LeaveArena();
        info.location = location;
    }

    public void ChangeTankObject()
    {
        ToggleTankObject(true);
    }

    /// <summary>
    /// Shows or hides the tank for color.tankId and hides the others. The turret is the tank's
    /// child 0, one level deeper for tank id 3.
    /// </summary>
    public void ToggleTankObject(bool on)
    {
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(on && i == color.tankId);

        tankObject = transform.GetChild(color.tankId).gameObject;
        tankTurretObject = color.tankId == 3 ? tankObject.transform.GetChild(0).GetChild(0) : tankObject.transform.GetChild(0);
    }

    public void UpdateTank(ushort tankId)
    {
        bool shown = tankObject.activeSelf;
        color.tankId = tankId;
        ToggleTankObject(shown);
    }

    /// <summary>
    /// Queues a pose for the interpolator. It snaps when 8 packets behind, half of a 16 packet
    /// buffer, so older entries are dropped beyond that.
    /// </summary>
    public void UpdateTargets(Vector3 position, Quaternion rotation, Quaternion turretRotation, uint tick, uint packetId)
    {
        targetsList.Add(new TransformUpdate(packetId, tick, false, position, rotation, turretRotation));
        if (targetsList.Count > 16)
            targetsList.RemoveAt(0);
    }

    /// <summary>
    /// In recon every module is cleared and magnification is 10, as in PlayerPool.SetInventory.
    /// </summary>
    public void SetInRecon()
    {
        info.inRecon = true;
        modules.cloak = false;
        modules.decoySmoke = false;
        modules.flagHolder = false;
        modules.magnified = 10;
        modules.shieldsDoubler = false;
        modules.stealth = false;
    }

    /// <summary>
    /// Shows a cloaked tank for the given time, e.g. after it fired.
    /// </summary>
    public void DisableCloak(float seconds)
    {
        if (_cloakCoroutine != null)
            StopCoroutine(_cloakCoroutine);
        _cloakCoroutine = StartCoroutine(_DisableCloak(seconds));
    }

    private IEnumerator _DisableCloak(float seconds)
    {
        modules.cloakDisabled = true;
        float counter = 0;
        while (counter < seconds)
        {
            counter += Time.deltaTime;
            yield return null;
        }
        modules.cloakDisabled = false;
    }

    /// <summary>
    /// The tank blows up and stays hidden for the 5 s respawn time, as the local tank does.
    /// </summary>
    public void ExplodeTank()
    {
        ExplosionPool.Singleton.SpawnObject(15, tankObject.transform.position);
        StartCoroutine(_Respawn());
    }

    private IEnumerator _Respawn()
    {
        info.isRespawning = true;
        ToggleTankObject(false);

        float counter = 0;
        while (counter < 5)
        {
            counter += Time.deltaTime;
            yield return null;
        }

        info.isRespawning = false;
        ToggleTankObject(info.isInGame && info.location == PlayerPool.Singleton.localPlayerManager.info.location);
    }

    /// <summary>
    /// The bounty goes back to where a death leaves it: 1200 times the arena's score booster.
    /// </summary>
    public void ResetBounty()
    {
        stats.bounty = (uint)(GameParams.startingBounty * ArenaPool.Singleton.ScoreBoost(info.location));
        stats.updated = true;
    }
}
