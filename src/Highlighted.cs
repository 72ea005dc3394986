/*
 * Colors a radar dot by the team block its sibling index falls in, then shows highlightColor or
 * that default every frame from the highlighted flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class Highlighted : MonoBehaviour
{
    public Color highlightColor;
    public bool highlighted;

    [SerializeField] Color defaultColor;
    Image image;

    int radarIndex; 

    void Start()
    {
        highlighted = false;
        image = GetComponent<Image>();
        radarIndex = transform.GetSiblingIndex();

        int arena = NetworkManager.Singleton.playerController.config.info.location;
        bool isTeamDuel = (ArenaPool.Singleton.arenaData[arena].numColors == 2);

        // Dots are grouped by maxPlayersPerColor. In a two-color arena, id 2 is skipped to 3. For
        // example, with 10 per color, index 12 gives 1 + 1 = 2, and in a duel that becomes 3.
        int plateColorId = 1 + radarIndex / ArenaPool.Singleton.arenaData[arena].maxPlayersPerColor;
        if (isTeamDuel && plateColorId == 2) plateColorId++;
        defaultColor = ColorConversion.getRGBRadarColor(plateColorId);
        image.color = defaultColor;
    }

    void Update()
    {
        image.color = highlighted ? highlightColor : defaultColor;
    }
}
