/*
 * Tints each radar drone dot once, by base: sibling index divided by the arena's drones per base,
 * plus one. For example, with 3 per base, index 4 gets color 2.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadarDroneColor : MonoBehaviour
{
    void Start()
    {
        int location = NetworkManager.Singleton.playerController.config.info.location;
        int dronesPerBase = ArenaPool.Singleton.arenaData[location].numDronesPerBase;
        GetComponent<Image>().color = ColorConversion.getRGBRadarColor(transform.GetSiblingIndex() / dronesPerBase + 1);
    }
}
