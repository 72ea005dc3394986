/*
 * When enabled, hides the first four children and shows the one button group that matches the
 * arena type at the player's location. The clear inventory button appears only in cappable arenas.
 */
using UnityEngine;


/// <summary>
/// Determines what page is accessed on the main loadout page.
/// </summary>
public class LoadoutButtons : MonoBehaviour
{
    public GameObject regButtons;
    public GameObject chamButtons;
    public GameObject impulseButtons;
    public GameObject phoenixButtons;
    public GameObject clearInventory;

    private void OnEnable()
    {
        // Only the first four children are reset; any later children keep their state.
        for (int i = 0; i < 4; i++)
        {
            base.transform.GetChild(i).gameObject.SetActive(false);
        }
        int l = NetworkManager.Singleton.playerController.config.info.location;

        bool cappableArena = ArenaPool.Singleton.IsCappableArena(l);
        clearInventory.SetActive(cappableArena);

        // Cappable and missile-mayhem arenas take precedence, then impulse, then phoenix. If none
        // of these match, all four groups stay hidden.
        if (cappableArena || ArenaPool.Singleton.IsMissileMayhemArena(l))
        {
            regButtons.SetActive(true);
        }
        else if (ArenaPool.Singleton.IsImpulseWarsArena(l))
        {
            impulseButtons.SetActive(true);
        }
        else if (ArenaPool.Singleton.IsPhoenixWarsArena(l))
        {
            phoenixButtons.SetActive(true);
        }
    }
}
