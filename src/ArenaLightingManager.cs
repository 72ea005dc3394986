/*
 * Each frame, turns lightingObjects on from HourStart until hourEnd on Enviro's clock, wrapping
 * past midnight, so the defaults give 18:00 to 05:59.
 */
using UnityEngine;
using Enviro;

public class ArenaLightingManager : MonoBehaviour
{
    public int hourEnd = 6;
    public int HourStart = 18;
    public GameObject lightingObjects;


    private void Update()
    {

        int currentHour = EnviroManager.instance.Time.hours;
        bool activeHours = currentHour >= HourStart || currentHour < hourEnd;

        lightingObjects.SetActive(activeHours);

    }


}
