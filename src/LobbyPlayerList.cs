/*
 * Builds the lobby's player roster and redraws it every physics step. Start fills the five emblem
 * colors and spawns a fixed pool of row buttons. Each FixedUpdate hides every row and collects the
 * players sharing the local player's location and derived arena. It groups them by color id and
 * fills one row per player with name, AFK tag, rank, emblem and tank color. PlayerStatsList also
 * reads emblemColors, so this Start must have run before that board draws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LobbyPlayerList : MonoBehaviour
{
    /// <summary>
    /// Number of row buttons created once in Start; players past this are not shown.
    /// </summary>
    public int maxPlayerList;
    int[] playerColorCounter;

    private static LobbyPlayerList _singleton;

    public static LobbyPlayerList Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"LobbyPlayerList instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    public PlayerPool playerPool;
    public Button playerButtonFab;
    public TMP_Text playersOnline;
    public Color emblemGreen;
    public Color emblemBlue;
    public Color emblemPurple;
    public Color emblemRed;
    public Color emblemGold;
    /// <summary>
    /// Filled in Start in the order green, blue, purple, red, gold; an emblem id picks its color by
    /// (emblemId - 1) / 5.
    /// </summary>
    public Color[] emblemColors;

    [SerializeField]
    List<Button> playerButtons;

    private void Awake() => Singleton = this; 

    private void Start()
    {
        emblemColors = new Color[5];
        emblemColors[0] = emblemGreen;
        emblemColors[1] = emblemBlue;
        emblemColors[2] = emblemPurple;
        emblemColors[3] = emblemRed;
        emblemColors[4] = emblemGold;

        playerButtons = new List<Button>(maxPlayerList);
        SpawnButtons();
    }

    private void OnEnable()
    {
        playerColorCounter = new int[5];
    }

    void SpawnButtons()
    {
        for (int i = 0; i < maxPlayerList; i++)
        {
            Button newBtn = Instantiate(playerButtonFab, transform);
            playerButtons.Add(newBtn);
        }
    }

    /// <summary>
    /// Zeroes the tallies for color ids 1 to 4, then hides each row and removes its click listeners
    /// so FixedUpdate can rebuild the roster from scratch.
    /// </summary>
    void ResetList()
    {
        for(int i = 1; i < 5; i++)
        {
            playerColorCounter[i] = 0;
        }

        for (int i = 0; i < maxPlayerList; i++)
        {
            playerButtons[i].onClick.RemoveAllListeners();
            playerButtons[i].gameObject.SetActive(false);
        }
    }

    private void FixedUpdate()
    {
        ResetList();

        ushort locationId = playerPool.localPlayerManager.info.location;
        // Subtracts 10 from the location to get the arena id used for both the player query and
        // the arena-type checks; location 12 gives arena 2.
        int cappableArenaId = locationId - 10;
        List<PlayerManager> playersInSameArena = playerPool.PlayersInLocationIdArenaId(locationId, (ushort)cappableArenaId);
        List<PlayerManager> orderedPlayers = new List<PlayerManager>();

        // ordering players list
        for (int i = 0; i < 5; i++)
        {
            // The outer loop over color ids 0 to 4 groups players by color and keeps their query
            // order within each group; a player whose colorId is outside that range is left out of
            // the roster.
            for (int j = 0; j < playersInSameArena.Count; j++)
            {
                PlayerManager p = playersInSameArena[j];

                if (p.color.colorId == i)
                {
                    orderedPlayers.Add(p);
                }
            }
        }

        for (int i = 0; i < orderedPlayers.Count && i < maxPlayerList; i++)
        {
            PlayerManager player = orderedPlayers[i];
            // Row i matches ordered player i; players past the pool's rows are not shown.
            Button btn = playerButtons[i];
            btn.gameObject.SetActive(true);

            // Insert playername text
            TextMeshProUGUI[] labels = btn.GetComponentsInChildren<TextMeshProUGUI>();
            // labels[0] holds the name and labels[1] the rank, in the order
            // GetComponentsInChildren finds them in the button prefab.
            labels[0].text = player.info.displayName;
            if (player.info.afk)
            {
                labels[0].text += " <color=orange>@afk</color>";
            }
            labels[1].text = RankConversion.IdToRank(player.rankings.idLobby); 

            byte emblemId = player.rankings.emblemId_lobby;
            // The checks run in sequence, so when an arena matches several types the last match
            // wins: phoenix over impulse over cappable, with the lobby emblem as the fallback.
            if(ArenaPool.Singleton.IsCappableArena(cappableArenaId))
            {
                emblemId = player.rankings.emblemId_regular;
            }
            if(ArenaPool.Singleton.IsImpulseWarsArena(cappableArenaId))
            {
                emblemId = player.rankings.emblemId_force;
            }
            if(ArenaPool.Singleton.IsPhoenixWarsArena(cappableArenaId))
            {
                emblemId = player.rankings.emblemId_phoenix;
            }

            // Lobby-wars emblems
            for (int j = 0; j < btn.transform.GetChild(2).childCount; j++)
            {
                // Every emblem is hidden first because rows are reused each step and may still
                // show the previous player's emblem.
                btn.transform.GetChild(2).GetChild(j).gameObject.SetActive(false);
            }
            int indexInEmblemsList = 0; // no emblem, first child object within the emblem list is an empty gameobject
            if (emblemId > 0)
            {
                // Emblem ids cycle through five shapes and five colors, and the shape is child 1
                // to 5 of the emblem container. For example, id 7 gives shape 2 in color 1 (blue),
                // and id 10 gives shape 5 in color 1.
                indexInEmblemsList = emblemId % 5;
                if (indexInEmblemsList == 0)
                    indexInEmblemsList = 5;

                int colorListIndex = 0;
                if (emblemId > 0)
                {
                    colorListIndex = (emblemId - 1) / 5;
                }

                Transform emblem = btn.transform.GetChild(2).GetChild(indexInEmblemsList);
                emblem.gameObject.SetActive(true);
                emblem.GetComponent<Image>().color = emblemColors[colorListIndex];
            }

            // Yellow is the default for color id 0; any other color id takes the tank's own color
            // and is tallied in playerColorCounter.
            labels[0].color = Color.yellow;
            labels[1].color = Color.yellow;
            // set rgb colors, based on tank color
            if (player.color.colorId > 0)
            {
                labels[0].color = player.color.color;
                labels[1].color = player.color.color;

                playerColorCounter[player.color.colorId]++;
            }
        }

        if (playersOnline != null)
        {
            // The online total comes from NetworkManager rather than from counting the rows shown.
            playersOnline.text = NetworkManager.Singleton.playersOnline.ToString();
        }
    }    
}
