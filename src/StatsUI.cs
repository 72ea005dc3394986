/*
 * Shows the local player's kills, deaths, score and bounty, plus one extra line for each arena
 * type the player is in. OnEnable caches the local PlayerManager and builds the text, so the
 * player pool must be ready by then. ManagedUpdate toggles the stats board from the keybinding or
 * Escape. It rebuilds the text whenever the stats' updated flag is set, and UpdateStatsText clears
 * that flag so the rebuild happens once per change.
 */
using Enviro;
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class StatsUI : MonoBehaviour
{
    public Controller controller;

    PlayerManager localPlayerManager;

    private static StatsUI _singleton;
    /// <summary>
    /// Keeps the first instance. A later, different instance is logged, and only its component is
    /// destroyed, because Destroy receives the component rather than its GameObject.
    /// </summary>
    public static StatsUI Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"StatsUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    void Awake()
    {
        Singleton = this;
    }

    public TextMeshProUGUI statsText;

    [SerializeField] List<GameObject> statsSummaryList;

    [Header("Stats Board Summary")]
    public GameObject statsBoard;
    [SerializeField] private bool displayStatsBoard = false;

    private void OnEnable()
    {
        localPlayerManager = NetworkManager.Singleton.playerPool.localPlayerManager;
        UpdateStatsText();
    }

    private void Start()
    {
        ToggleStatsBoard(false);
    }

    public void UpdateStatsText()
    {
        // Tabs line the values up, and the coloured lines use TextMeshPro rich-text tags.
        string killText = "Kills\t\t";
        killText += localPlayerManager.stats.kills.ToString();
        killText += "\nDeaths\t";
        killText += localPlayerManager.stats.deaths.ToString();
        killText += "\nScore\t";
        killText += localPlayerManager.stats.score.ToString();
        killText += "\nBounty\t";
        killText += localPlayerManager.stats.bounty.ToString();

        // The arena checks are separate ifs, so a location that matches several arena types shows
        // every matching line.
        if (ArenaPool.Singleton.IsTotalWarsArena(localPlayerManager.info.location))
        {
            killText += "\n<color=#FFC300><size=40>Zone";
            killText += Distances.Singleton.arenaBaseZoneInt.ToString();
            killText += "\t";
            killText += _ZoneToPercent();
            killText += "</size></color>";
        }

        if (ArenaPool.Singleton.IsPracticeWarsArena(localPlayerManager.info.location))
        {
            killText += "\n<color=#FFC300><size=40>(+";
            killText += localPlayerManager.stats.botKills.ToString();
            killText += " RezNet Kills)</size></color>";
        }

        if (ArenaPool.Singleton.IsPhoenixWarsArena(localPlayerManager.info.location))
        {
            killText += "\n<color=#FFC300><size=40>(+";
            killText += localPlayerManager.stats.phxKillAssists.ToString();
            killText += " Assists)</size></color>";
        }

        if (ArenaPool.Singleton.IsImpulseWarsArena(localPlayerManager.info.location))
        {
            killText += "\n<color=#FFC300><size=40>(+";
            killText += localPlayerManager.stats.impulseAirShots.ToString();
            killText += " Moonshots)</size></color>";
        }

        statsText.SetText(killText);

        // Cleared here so ManagedUpdate does not rebuild until the stats change again.
        localPlayerManager.stats.updated = false;
    }
    /// <summary>
    /// Zones 1 to 3 give 5, 10 and 15 percent by day and double that at night; for example, zone 2
    /// at night shows "+20%". Any other zone shows "+0%".
    /// </summary>
    private string _ZoneToPercent()
    {
        string zonePercent = "+0%";
        switch (Distances.Singleton.arenaBaseZoneInt)
        {
            case 1:
                zonePercent = EnviroManager.instance.isNight ? "+10%" : "+5%";
                break;
            case 2:
                zonePercent = EnviroManager.instance.isNight ? "+20%" : "+10%";
                break;
            case 3:
                zonePercent = EnviroManager.instance.isNight ? "+30%" : "+15%";
                break;
            default:
                break;
        }
        return zonePercent;
    }

    public void ManagedUpdate()
    {
        // Ignored while the controller reports chat typing, so typing the key in chat does not
        // open the board.
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.StatsBoard) && !controller.typingInChat)
        {
            displayStatsBoard = !displayStatsBoard;
            ToggleStatsBoard(displayStatsBoard);
        }

        if (Input.GetKey(KeyCode.Escape) && displayStatsBoard)
        {
            displayStatsBoard = !displayStatsBoard;
            if (!displayStatsBoard)
            {
                ToggleStatsBoard(false);
            }
            ToggleStatsBoard(displayStatsBoard);
        }

        if (localPlayerManager.stats.updated == true)
        {
            UpdateStatsText();
        }
    }

    private void ToggleStatsBoard(bool toggle)
    {
        statsBoard.SetActive(toggle);
    }
}
