/*
 * Spawns one flame prefab at each of four positions. Each Change_Flame call steps the prefab index
 * through 0 to 19, wrapping after 19, destroys four objects tagged "Flames", and spawns the new
 * prefab at the same four positions.
 */
using UnityEngine;

public class ChangeFlame : MonoBehaviour
{
    public Transform[] flamePositions;

    public GameObject[] flames;

    private GameObject[] activeFlames;

    private int flameIndex;

    private void Start()
    {
        for (var i = 0; i < 4; i++)
            Instantiate(flames[flameIndex], flamePositions[i]);
    }

    public void Change_Flame()
    {
        if (flameIndex < 19)
            flameIndex++;
        else
            flameIndex = 0;

        activeFlames = GameObject.FindGameObjectsWithTag("Flames");

        for (var i = 0; i<4; i++)
        {
            Destroy(activeFlames[i]);
        }

        for (var i = 0; i < 4; i++)
            Instantiate(flames[flameIndex], flamePositions[i]);
    }
}
