using System.Linq;
using Riptide;
using TMPro;
using UnityEngine;

/// <summary>
/// Arena-select colour choice: shows the colour buttons of the arena whose lobby the player is in.
/// PlayerPool calls SetColors on every location change while this screen exists.
/// </summary>
public class EnterGame : MonoBehaviour
{
    private static EnterGame _singleton;
    public static EnterGame Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"EnterGame instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    /// <summary>
    /// One child per team colour, colorId 1 first.
    /// </summary>
    public Transform colorButtons;
    /// <summary>
    /// One child per arena, in ArenaPool.arenaLocationIds order, with a text for its players.
    /// </summary>
    public Transform arenaList;

    /// <summary>
    /// Each arena shows its name, then the players in its lobby and in each of its colours, as
    /// ArenaPool counts them on every location change.
    /// </summary>
    private void Update()
    {
        for (int i = 0; i < arenaList.childCount && i < ArenaPool.Singleton.numArenas; i++)
        {
            ArenaPool.ArenaData data = ArenaPool.Singleton.arenaData[ArenaPool.Singleton.arenaLocationIds[i]];
            arenaList.GetChild(i).GetComponentInChildren<TMP_Text>().text = data.name + " " + string.Join(" ", ArenaPool.Singleton.playerColorCounter[i].Take(data.numColors + 1));
        }
    }

    /// <summary>
    /// A colour button's call: asks to join the arena of this lobby in that colour (1 to 4), sent
    /// zero-based as the server's enterArena answer carries it.
    /// </summary>
    public void JoinArena(int colorId)
    {
        Riptide.Message message = Riptide.Message.Create(MessageSendMode.Reliable, ClientToServerId.ClientEnterArena);
        message.AddBits((ushort)(NetworkManager.Singleton.playerPool.localPlayerManager.info.location - 10), 8);
        message.AddBits((ushort)(colorId - 1), 2);
        NetworkManager.Singleton.SendIfConnected(message);
    }

    /// <summary>
    /// Only the arena's colours are shown, e.g. two in DecemX. Outside an arena lobby (lobby id =
    /// arena id + 10) the buttons stay as they are.
    /// </summary>
    public void SetColors()
    {
        int arenaId = NetworkManager.Singleton.playerPool.localPlayerManager.info.location - 10;
        if (ArenaPool.Singleton.ArenaIndex(arenaId) > -1)
        {
            int numColors = ArenaPool.Singleton.arenaData[arenaId].numColors;
            for (int i = 0; i < colorButtons.childCount; i++)
                colorButtons.GetChild(i).gameObject.SetActive(i < numColors);
        }
    }
}
