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
