/*
 * Holds a fixed table of arena settings keyed by location id and answers mode questions from
 * location-id ranges. Each mode owns a block of ten ids for its arenas and the next block of ten
 * for their lobbies, so a lobby id minus 10 gives its arena id. Awake fills the table, then builds
 * the id list, the golden-flag map and the per-arena player counters from it; ArenaIndex keeps
 * those aligned. SetArena activates the scene child named like the arena and caches mode flags
 * that other components read. The golden-flag handler and the Arena* transform lookups then work
 * on the arena it set as current.
 */
using System;
using System.Collections.Generic;
using Riptide;
using UnityEngine;

public class ArenaPool : MonoBehaviour
{
    /// <summary>
    /// Plain data for one arena, built once per arena in Awake through _InitArena and read by
    /// location id from arenaData.
    /// </summary>
    [Serializable]
    public struct ArenaData
    {
        public string name;
        public int ranking;
        public int maxPlayersPerColor;
        public int maxPlayersInThisArena;
        public int numColors;
        public int numDronesPerBase;
        public int numDronesInThisArena;
        public int numSpawnsPerBase;
        public float scoreBooster;
        public int hoursOffset;
        public float[] zoneDistances;
        
        /// <summary>
        /// Derived counts scale with the number of colors. "Arch" has 7 players per color and the
        /// default 4 colors, so it gets 28 players, 36 drones and 7 spawns per base. "DecemX" has
        /// 10 per color, 9 drones and 2 colors, so it gets 20 players and 18 drones. Spawns per
        /// base always equal the per-color player cap.
        /// </summary>
        public ArenaData(string _name, int _ranking, int _maxPlayersPerColor,
            float[] _zoneDistances, float _scoreBooster, int _hoursOffset, int _numDronesPerBase = 9, int _numColors = 4)
        {
            name = _name;
            ranking = _ranking;
            maxPlayersPerColor = _maxPlayersPerColor;
            maxPlayersInThisArena = _maxPlayersPerColor * _numColors;
            numColors = _numColors;
            numDronesPerBase = _numDronesPerBase;
            numDronesInThisArena = _numDronesPerBase * _numColors;
            numSpawnsPerBase = _maxPlayersPerColor;
            scoreBooster = _scoreBooster;
            hoursOffset = _hoursOffset;
            // The array is stored by reference, so arenas built from the same array in Awake share
            // it. A change to one arena's zoneDistances shows up in all of them.
            zoneDistances = _zoneDistances;
        }
    }
    
    // singleton references
    private static ArenaPool _singleton;
    public AudioSource goldenFlagAlertSound;

    // public or read only
    public Dictionary<int /*locationId*/, ArenaData> arenaData;
    [Header("ArenaIds")]
    public List<int /*locationIds*/> arenaLocationIds; // obligatory for currently active arenas
    public int numArenas;
    /// <summary>
    /// Has one row per arena, in arenaLocationIds order, with five slots each. Slot 0 counts
    /// players waiting in that arena's lobby, and the other slots count in-game players by color
    /// id. UpdatePlayersColorCounts fills it.
    /// </summary>
    public int[][] playerColorCounter;
    [Header("Current Arena Info")]
    public Transform currentArena;
    public uint enteredTick;
    /// <summary>
    /// SetArena caches these for the current arena. CameraCulling.Reset reads isTotalWarsArena and
    /// isLaserWarsArena, so they only match the arena after SetArena has run for it.
    /// </summary>
    public bool isImpulseWarsArena;
    public bool isLaserWarsArena;
    public bool isPhoenixWarsArena;
    public bool isPracticeWarsArena;
    public bool isTotalWarsArena;
    
    [Header("Golden Flag Events")]
    public Dictionary<int, bool> goldenFlagIsOn;
    public bool enviroCloudsOn;
    public static ArenaPool Singleton
    {
        get => _singleton;
        // The first instance to assign itself wins. A later, different instance has its component
        // destroyed (not its GameObject), and the first stays in place.
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(ArenaPool)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    public void SetRotation(int seed)
    {
        System.Random rand = new System.Random(seed);
    }

    private void Awake()
    {
        Singleton = this;
        // Every _InitArena call below writes into this dictionary, so it must exist before them. A
        // repeated location id replaces the earlier entry.
        arenaData = new Dictionary<int, ArenaData>();
        // These arrays are shared by several arenas each: projXDistances backs ten arenas and
        // waterDamDistances backs three.
        var projXDistances = new[] { 1000f, 2000f, 3000f };
        var waterDamDistances = new[] { 1000f, 2000f, 3000f };
        
        var archDistances = new[] { 38f, 107f, 161f };
        var symmDistances = new[] { 38f, 107f, 161f };
        _InitArena(10, "Arch", 1, 7, archDistances);
        _InitArena(11, "ProjectX", 1, 5, new[] { 36f, 77f, 117f });
        _InitArena(12, "Symmetry", 1, 7, symmDistances);
        _InitArena(13, "Waterdam", 1, 7, new[] { 42f, 100f, 136f });

        // angles, attic, Brualin, Compact, Stacked
        _InitArena(30, "Angles", 1, 7, projXDistances, numDronesPerBase:4);
        _InitArena(31, "Attic", 1, 5, projXDistances, numDronesPerBase:4);
        _InitArena(32, "Braulin", 1, 5, projXDistances, numDronesPerBase:4);
        _InitArena(33, "Compact", 1, 4, projXDistances, numDronesPerBase:4);
        _InitArena(34, "Stacked", 1, 5, projXDistances, numDronesPerBase:4);
        
        _InitArena(50, "Baby Kahuna", 1, 3, projXDistances, numDronesPerBase:4);
        _InitArena(51, "Checkers", 1, 3, projXDistances, numDronesPerBase:4);
        _InitArena(52, "Rattle Cage", 1, 7, projXDistances, numDronesPerBase:4);
        _InitArena(53, "Strife", 1, 5, projXDistances, numDronesPerBase:4);

        // DecemX passes the optional parameters positionally: 9 drones per base and 2 colors.
        _InitArena(70, "DecemX", 1, 10, waterDamDistances, 9, 2);
        _InitArena(71, "Fields Of Glory", 1, 7, waterDamDistances);
        _InitArena(72, "Maulgrounds", 1, 5, waterDamDistances);

        var projXDistances2 = new[] { 33f, 81f, 117f };
        _InitArena(90, "Maulgrounds", 1, 5, projXDistances2);

        _InitArena(110, "Silicon Valley", 1, 7, projXDistances, numDronesPerBase:4);
        
        // The id list, the golden-flag map and the counter rows are all built from arenaData once
        // it is complete. The list order follows the dictionary's enumeration, and ArenaIndex
        // turns an id into the matching row of playerColorCounter.
        arenaLocationIds = new List<int>();
        goldenFlagIsOn = new Dictionary<int, bool>();
        
        foreach(var data in arenaData)
        {
            arenaLocationIds.Add(data.Key);
            goldenFlagIsOn[data.Key] = false;
        }

        numArenas = arenaLocationIds.Count;
        // Five slots per arena cover slot 0 plus color ids up to 4, which matches the default four
        // colors.
        playerColorCounter = new int[numArenas][];
        
        for (var i = 0; i < numArenas; i++)
        {
            playerColorCounter[i] = new int[5];
        }
    }

    /// <summary>
    /// builds a Stats object for an arena with the passed params
    /// </summary>
    /// <param name="locationId"></param>
    /// <param name="name"></param>
    /// <param name="ranking"></param>
    /// <param name="maxPlayersPerColor"></param>
    /// <param name="zoneDistances"> [<see cref="HazardManager"/>.Radius_enum</param>]
    private void _InitArena(int locationId, string name, int ranking, int maxPlayersPerColor, float[] zoneDistances, int numDronesPerBase = 9, int numColors = 4)
    {
        // Worked examples: id 71 is Laser Wars (1.75) at ranking 1 (1.0), giving 1.75. Id 10 is
        // Total Wars, which is cappable, giving 2.25. Id 110 is Missile Mayhem, which counts as
        // missile wars, giving 1.0.
        var scoreBoost = _ScoreBoostByGameType(locationId) * _ScoreBoostByRanking(ranking);
        // The offset is the id's last digit times 3, so id 33 gives 9 and id 110 gives 0.
        var hoursOffset = (locationId % 10) * 3;
        arenaData[locationId] = new ArenaData(name, ranking, maxPlayersPerColor, zoneDistances, scoreBoost, hoursOffset, numDronesPerBase, numColors);
    }

    /// <summary>
    /// The checks run in order and the first match wins. Ids in none of the listed modes get 1.0.
    /// </summary>
    private float _ScoreBoostByGameType(int locationId)
    {
        if (IsMissileWarsArena(locationId))
            return 1.0f;
        if (IsLaserWarsArena(locationId))
            return 1.75f;
        if (IsCappableArena(locationId))
            return 2.25f;
        return 1.0f;
    }
    
    /// <summary>
    /// Rankings 0, 1 and 2 map to about 2/3, 1 and 4/3, and any other value gets 1.0. Every arena
    /// in Awake uses ranking 1.
    /// </summary>
    private float _ScoreBoostByRanking(int ranking)
    {
        if (ranking == 0)
            return 0.667f;
        if (ranking == 1)
            return 1.0f;
        if (ranking == 2)
            return 1.333f;
        return 1.0f;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id that Awake did not register.
    /// </summary>
    public float ScoreBoost(int locationId)
    {
        return arenaData[locationId].scoreBooster;
    }

    /// <summary>
    /// The counters are zeroed first, so each call recounts from scratch instead of adding to the
    /// previous totals.
    /// </summary>
    public void UpdatePlayersColorCounts()
    {
        for (var a = 0; a < numArenas; a++)
        {
            for (var c = 0; c < 5; c++)
            {
                playerColorCounter[a][c] = 0;
            }
        }

        var players = NetworkManager.Singleton.playerPool.ConnectedPlayers();
        foreach (var player in players)
        {
            // In-game players count under their color id, which must be 0 to 4 to fit the row.
            // Players not in a game count in slot 0 of the arena their lobby belongs to.
            if (player.info.isInGame)
            {
                var idx = ArenaIndex(player.info.location);
                if (idx > -1)
                    playerColorCounter[idx][(int)player.color.colorId]++;
            }
            else
            {
                // Lobby ids sit 10 above their arena's id, so a player in lobby 43 counts toward
                // arena 33. Ids that don't map to a registered arena give -1 and are skipped.
                var idx = ArenaIndex(player.info.location - 10);
                if (idx > -1)
                    playerColorCounter[idx][0]++;
            }
        }
    }

    /// <summary>
    /// Returns -1 for an unregistered id.
    /// </summary>
    public int ArenaIndex(int locationId)
    {
        return arenaLocationIds.IndexOf(locationId);
    }
    
    public Transform ArenaReconStations()
    {
        return currentArena.GetChild((int)ArenaDetails.ArenaHierarchy.ReconStations);
    }

    /// <summary>
    /// Reads currentArena, so SetArena must have run first. Color ids from 1 upward map to child
    /// colorId - 1 under the bases node; for example, color 3 gives child 2.
    /// </summary>
    public Transform ArenaBases(int colorId = 0)
    {
        var basesParent = currentArena.GetChild((int)ArenaDetails.ArenaHierarchy.Bases);
        // returns parent transform for all bases if colorId == 0
        return colorId <= 0 ? basesParent : basesParent.GetChild(colorId - 1);
    }
    
    public Transform ArenaBots()
    {
        return currentArena.GetChild((int)ArenaDetails.ArenaHierarchy.Units).GetChild(0);
    }

    /// <summary>
    /// drones decoupled from player base, giving players as well as neutral a chance at capping them all
    /// </summary>
    /// <param name="colorId"></param>
    /// <param name="droneId"></param>
    /// <returns></returns>
    public Transform ArenaDrone(int colorId, int droneId)
    {
        // Child 0 under a base is skipped, so droneId 0 is child 1. With colorId 0, the lookup
        // runs on the bases node itself.
        return ArenaBases(colorId).GetChild(droneId + 1);
    }
    
    public bool IsArena(int locationId)
    {
        // Covers the arena ranges 10–19, 30–39, 50–59, 70–79, 90–99 and 110–119.
        return IsOpenArena(locationId)
               || IsMissileWarsArena(locationId)
               || IsLaserWarsArena(locationId)
               || IsMissileMayhemArena(locationId);
    }

    public bool IsArenaLobby(int locationId)
    {
        // Covers the lobby ranges 20–29, 40–49, 60–69, 80–89, 100–109 and 120–129.
        return IsImpulseWarsLobby(locationId)
               || IsLaserWarsLobby(locationId)
               || IsMissileMayhemLobby(locationId)
               || IsPhoenixWarsLobby(locationId)
               || IsPracticeWarsLobby(locationId)
               || IsTotalWarsLobby(locationId);
    }

    public bool IsOpenArena(int locationId)
    {
        return IsPracticeWarsArena(locationId)
               || IsTotalWarsArena(locationId);
    }
    
    public bool IsMissileWarsArena(int locationId)
    {
        return IsImpulseWarsArena(locationId)
               || IsPhoenixWarsArena(locationId)
               || IsMissileMayhemArena(locationId);
    }

    public bool IsImpulseWarsArena(int locationId)
    {
        return locationId >= 30 && locationId < 40;
    }
    
    public bool IsImpulseWarsLobby(int locationId)
    {
        return locationId >= 40 && locationId < 50;
    }
    
    public bool IsLaserWarsArena(int locationId)
    {
        return locationId >= 70 && locationId < 80;
    }

    public bool IsLaserWarsLobby(int locationId)
    {
        return locationId >= 80 && locationId < 90;
    }
    
    public bool IsMissileMayhemArena(int locationId)
    {
        return locationId >= 110 && locationId < 120;
    }
    
    public bool IsMissileMayhemLobby(int locationId)
    {
        return locationId >= 120 && locationId < 130;
    }

    public bool IsPhoenixWarsArena(int locationId)
    {
        return locationId >= 50 && locationId < 60;
    }
    
    public bool IsPhoenixWarsLobby(int locationId)
    {
        return locationId >= 60 && locationId < 70;
    }

    public bool IsPracticeWarsArena(int locationId)
    {
        return locationId >= 90 && locationId < 100;
    }
    
    public bool IsPracticeWarsLobby(int locationId)
    {
        return locationId >= 100 && locationId < 110;
    }

    public bool IsTotalWarsArena(int locationId)
    {
        return locationId >= 10 && locationId < 20;
    }
    
    public bool IsTotalWarsLobby(int locationId)
    {
        return locationId >= 20 && locationId < 30;
    }

    public bool IsCappableArena(int locationId)
    {
        return IsPracticeWarsArena(locationId) || IsTotalWarsArena(locationId);
    }
    
    public bool IsLaserOrTotalWarsArena(int locationId)
    {
        return IsLaserWarsArena(locationId) || IsCappableArena(locationId);
    }

    /// <summary>
    /// The mode ranges don't overlap, so at most one block below appends text. Missile Mayhem ids
    /// and unmatched ids give an empty string. For a lobby, the name comes from the arena ten ids
    /// below, so 81 gives "Laser Wars Fields Of Glory Lobby". If that arena, or the arena id
    /// itself, isn't registered, the lookup throws KeyNotFoundException.
    /// </summary>
    public string LocationModeString(int locationId)
    {
        var output = "";
        
        if (IsImpulseWarsArena(locationId) || IsImpulseWarsLobby(locationId))
        {
            output += "Impulse Wars ";
            if (IsImpulseWarsArena(locationId))
                output += arenaData[locationId].name;
            if (IsImpulseWarsLobby(locationId))
                output += arenaData[locationId - 10].name + " Lobby";
        }

        if (IsLaserWarsArena(locationId) || IsLaserWarsLobby(locationId))
        {
            output += "Laser Wars ";
            if (IsLaserWarsArena(locationId))
                output += arenaData[locationId].name;
            if (IsLaserWarsLobby(locationId))
                output += arenaData[locationId - 10].name + " Lobby";
        }
        if (IsPhoenixWarsArena(locationId) || IsPhoenixWarsLobby(locationId))
        {
            output += "Phoenix Wars ";
            if (IsPhoenixWarsArena(locationId))
                output += arenaData[locationId].name;
            if (IsPhoenixWarsLobby(locationId))
                output += arenaData[locationId - 10].name + " Lobby";
        }
        if (IsPracticeWarsArena(locationId) || IsPracticeWarsLobby(locationId))
        {
            output += "Practice Wars ";
            if (IsPracticeWarsArena(locationId))
                output += arenaData[locationId].name;
            if (IsPracticeWarsLobby(locationId))
                output += arenaData[locationId - 10].name + " Lobby";
        }
        if (IsTotalWarsArena(locationId) || IsTotalWarsLobby(locationId))
        {
            output += "Total Wars ";
            if (IsTotalWarsArena(locationId))
                output += arenaData[locationId].name;
            if (IsTotalWarsLobby(locationId))
                output += arenaData[locationId - 10].name + " Lobby";
        }
        return output;
    }
    
    
    /// <summary>
    /// Looks up the arena's name, which throws for an unregistered id, and activates the first
    /// direct child whose GameObject name matches. If no child matches, no state changes.
    /// </summary>
    public void SetArena(int toLocationId)
    {
        var str = Singleton.arenaData[toLocationId].name;
        foreach (Transform child in transform)
        {
            if (child.gameObject.name != str)
                continue;
            
            // Location, current arena and mode flags are set together. This keeps location checks
            // such as the one in GoldenFlagOn in step with what ArenaBases and the other Arena*
            // lookups read.
            NetworkManager.Singleton.playerController.config.info.location = (ushort) toLocationId;
            child.gameObject.SetActive(true);
            Singleton.currentArena = child;
            UserPrefs.Singleton.SetGrass(UserPrefs.Singleton.userOptions.GrassEnabled);
            
            isImpulseWarsArena = IsImpulseWarsArena(toLocationId);
            isLaserWarsArena = IsLaserWarsArena(toLocationId);
            isPhoenixWarsArena = IsPhoenixWarsArena(toLocationId);
            isPracticeWarsArena = IsPracticeWarsArena(toLocationId);
            isTotalWarsArena = IsTotalWarsArena(toLocationId);

            break;
        }
    }

    /// <summary>
    /// Received by server initialization
    /// </summary>
    /// <param name="message"></param>
    [MessageHandler((ushort)ServerToClientId.goldenFlagOn)]
    private static void GoldenFlagOn(Riptide.Message message)
    {
        // The arena id arrives as one byte, so only ids up to 255 fit. Messages for an arena other
        // than the local player's location are ignored.
        var arenaLocation = message.GetByte();

        if (NetworkManager.Singleton.playerController.config.info.location != arenaLocation)
            return;
        // Child 4 of the bases node is the one after those that ArenaBases maps to colors 1 to 4.
        // Its feed objects are switched on and its flag is reset before the flag is marked on and
        // the alert plays.
        var colorBases = Singleton.ArenaBases();
        colorBases.GetChild(4).GetComponent<BaseFeedController>().ToggleObjects(true);
        colorBases.GetChild(4).GetComponentInChildren<FlagManager>().Reset();
            
        Singleton.goldenFlagIsOn[arenaLocation] = true;
        ChatManager.Singleton.SendMessageToChat("A golden flag event has begun!", Message.MessageType.bountyAlert);
        Singleton.goldenFlagAlertSound.Play();
    }
}
