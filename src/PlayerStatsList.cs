/*
 * Builds a scoreboard column for one color id. Awake spawns ten row prefabs stacked downward. Each
 * enable hides the rows, then fills one row per player at the local player's location whose color
 * id matches, showing name, bounty and an emblem chosen by arena type. The board is redrawn only
 * on enable, and its emblem colors come from LobbyPlayerList's singleton, which must exist and
 * have run Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerStatsList : MonoBehaviour
{
    public int colorId;
    public GameObject statsPrefab;

    private void Awake()
    {
        int initY = 350;

        // The ten rows are placed 70 units apart, from y 350 down to y -280.
        for (int i = 0; i < 10; i++)
        {
            GameObject g = Instantiate(statsPrefab, Vector3.zero, Quaternion.identity, transform);
            g.transform.localPosition = new Vector3(0, initY, 0);
            initY -= 70;
        }
    }

    private void OnEnable()
    {
        // Starts at 2 because the spawned rows follow two existing children, which stay visible.
        for(int i = 2; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        UpdateStatsBoard();
    }

    void UpdateStatsBoard()
    {
        // The raw location serves as the arena id for the type checks below, whereas the lobby
        // list subtracts 10 first.
        int lId = NetworkManager.Singleton.playerPool.localPlayerManager.info.location;
        List<PlayerManager> playerList = NetworkManager.Singleton.playerPool.PlayersInLocationId((ushort)lId);

        int i = 2; // child index where the player rows begin

        foreach (PlayerManager p in playerList)
        {
            // Matching players past the ten rows are not shown.
            if (p.color.colorId == colorId && i < transform.childCount) // verify if current User id with selected color in the board selection
            {
                Transform playerStat = transform.GetChild(i);
                playerStat.gameObject.SetActive(true);

                Color colorRGB = ColorConversion.getRGBRadarColor(p.color.colorId);
                // Color name as selected color (player color)
                for (int j = 0; j < 2; j++)
                    playerStat.transform.GetChild(j).GetComponent<TMP_Text>().color = colorRGB;

                playerStat.transform.GetChild(0).GetComponent<TMP_Text>().text = p.info.displayName;
                playerStat.transform.GetChild(1).GetComponent<TMP_Text>().text = p.stats.bounty.ToString();

                // Lobby-wars emblems
                byte emblemId = 0;
                
                // When no arena type matches, the id stays 0 and no emblem is shown; later checks
                // override earlier ones when several match.
                if(ArenaPool.Singleton.IsCappableArena(lId) || ArenaPool.Singleton.IsLaserWarsArena(lId))
                {
                    emblemId = p.rankings.emblemId_regular;
                }

                if(ArenaPool.Singleton.IsImpulseWarsArena(lId))
                {
                    emblemId = p.rankings.emblemId_force;
                }

                if(ArenaPool.Singleton.IsPhoenixWarsArena(lId))
                {
                    emblemId = p.rankings.emblemId_phoenix;
                }


                for (int j = 0; j < playerStat.transform.GetChild(2).childCount; j++)
                {
                    playerStat.transform.GetChild(2).GetChild(j).gameObject.SetActive(false);
                }
                int indexInEmblemsList = 0; // no emblem, first child object within the emblem list is an empty gameobject
                if (emblemId > 0)
                {
                    // Same mapping as the lobby list: id 12 gives emblem child 2 in color (12 - 1)
                    // / 5 = 2, which is purple.
                    indexInEmblemsList = emblemId % 5;
                    if (indexInEmblemsList == 0)
                        indexInEmblemsList = 5;

                    int colorListIndex = 0;
                    if (emblemId > 0)
                    {
                        colorListIndex = (emblemId - 1) / 5;
                    }

                    Transform emblem = playerStat.transform.GetChild(2).GetChild(indexInEmblemsList);
                    emblem.gameObject.SetActive(true);
                    emblem.GetComponent<Image>().color = LobbyPlayerList.Singleton.emblemColors[colorListIndex];
                }

                // The row index advances only on a match, so rows fill in list order with no gaps.
                i++;
            }
        }
    }
}
